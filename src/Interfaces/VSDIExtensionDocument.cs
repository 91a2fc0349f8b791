using com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A design file opened by an extension, with its views.
  /// </summary>
  public interface VSDIExtensionDocument
  {
    VSDIExtensionDesignController GetDesignView();

    /// <summary>
    /// The generated implementation view, or null.
    /// </summary>
    VSDIExtensionCodeController GetCodeImplementView();

    /// <summary>
    /// The generated header view, or null.
    /// </summary>
    VSDIExtensionCodeController GetCodeHeaderView();
    void Reload(VSDModelObject iContent, VSDReloadCause iReloadCause);
    VSDModelObject Save();
    VSDIExtensionFactory GetFactory();
  }
}
