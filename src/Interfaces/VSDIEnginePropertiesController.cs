using System.Windows.Forms;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// The properties window, as a design view sees it.
  /// </summary>
  public interface VSDIEnginePropertiesController
  {
    /// <summary>
    /// Shows that selection in the properties window; null clears it.
    /// </summary>
    void OnSelectionChanged(VSDSelectedObjects iSelectionProperties);
    void AddPropertiesContextMenu(ContextMenuStrip iContextMenu);
  }
}
