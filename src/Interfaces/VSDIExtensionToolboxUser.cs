using com.quavanex.alsavel.codegen.Infra.Tools;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A design view that puts items into the toolbox.
  /// </summary>
  public interface VSDIExtensionToolboxUser
  {
    VSDToolboxItem[] GetToolboxItems();
    void SetToolboxController(VSDIEngineToolboxChange iToolboxController);

    /// <summary>
    /// The data of the chosen item, or null when the choice was cleared.
    /// </summary>
    void ToolboxSelectionChanged(VSDDataObject iSelectedItem);
  }
}
