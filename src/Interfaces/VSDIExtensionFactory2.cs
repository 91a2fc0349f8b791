namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A factory that offers a creation wizard.
  /// </summary>
  public interface VSDIExtensionFactory2 : VSDIExtensionFactory
  {
    /// <summary>
    /// The wizard, or null when there is none.
    /// </summary>
    VSDIExtensionWizard GetWizard(VSDServiceProvider iServiceProvider);
  }
}
