using System.Windows.Forms;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// The design view of an extension document.
  /// </summary>
  public interface VSDIExtensionDesignController : VSDIExtensionController
  {
    /// <summary>
    /// Null when the view has no properties.
    /// </summary>
    VSDIExtensionPropertiesUser GetPropertiesUser();

    /// <summary>
    /// Null when the view uses no toolbox.
    /// </summary>
    VSDIExtensionToolboxUser GetToolboxUser();

    /// <summary>
    /// Null when the view has no pending commands.
    /// </summary>
    VSDIExtensionCommandUser GetCommandUser();
    Control GetDesignView();
    void Activated();
    void LostFocus();
  }
}
