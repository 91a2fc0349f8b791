using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace com.quavanex.alsavel.codegen.Infra.MTLLanguageService
{
  /// <summary>
  /// Builds the view filter the language service puts on each text view.
  /// </summary>
  interface VSDIViewFilterFactory
  {
    ViewFilter buildViewFilter(CodeWindowManager mgr, IVsTextView view);
  }
}
