/*
 * Declares a contract for objects that let an OLE command target be attached and later detached.
 */
using Microsoft.VisualStudio.OLE.Interop;

namespace com.quavanex.alsavel.codegen.Infra
{
    internal interface VSDIOleCommandTargetUser
    {
        void SetCommandListener(IOleCommandTarget iCommandTarget);
        void RemoveCommandListener(IOleCommandTarget iCommandTarget);
    }
}
