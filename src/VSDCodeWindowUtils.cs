using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace com.quavanex.alsavel.codegen.Infra
{
  /// <summary>
  /// Creates the environment's text buffers for the editors.
  /// </summary>
  public class VSDCodeWindowUtils
  {
    private Microsoft.VisualStudio.OLE.Interop.IServiceProvider _site;
    private ServiceProvider _serviceProvider;

    /// <summary>
    /// The shell's service provider, and the site it wraps, which the buffers are sited with.
    /// </summary>
    internal VSDCodeWindowUtils(ServiceProvider iServiceProvider, Microsoft.VisualStudio.OLE.Interop.IServiceProvider iSite)
    {
      _serviceProvider = iServiceProvider;
      _site = iSite;
    }

    /// <summary>
    /// An empty text buffer, sited with the shell's service provider; the shell then loads the file
    /// into it.
    /// </summary>
    internal IVsTextLines CreateTextBuffer()
    {
      ILocalRegistry vLocalRegistry = (ILocalRegistry)_serviceProvider.GetService(typeof(SLocalRegistry));
      Guid vIid = VSConstants.IID_IUnknown;
      IntPtr vUnknown;
      ErrorHandler.ThrowOnFailure(vLocalRegistry.CreateInstance(typeof(VsTextBufferClass).GUID, null, ref vIid, (uint)CLSCTX.CLSCTX_INPROC_SERVER, out vUnknown));
      try
      {
        IVsTextLines vTextLines = (IVsTextLines)Marshal.GetObjectForIUnknown(vUnknown);
        ((IObjectWithSite)vTextLines).SetSite(_site);
        return vTextLines;
      }
      finally
      {
        Marshal.Release(vUnknown);
      }
    }
  }
}
