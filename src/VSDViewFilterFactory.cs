/*
 * Builds the VSDViewFilter for each text view, so a code window gets the snippet command handling.
 */
using com.quavanex.alsavel.codegen.Infra.MTLLanguageService;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace com.quavanex.alsavel.codegen.Infra
{
    class VSDViewFilterFactory : VSDIViewFilterFactory
    {
        public ViewFilter buildViewFilter(CodeWindowManager mgr, IVsTextView view)
        {
            return new VSDViewFilter(mgr, view);
        }
    }
}
