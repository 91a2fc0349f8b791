namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A design view whose selection is shown in the properties window.
  /// </summary>
  public interface VSDIExtensionPropertiesUser
  {
    void SetChangeSelectionRcv(VSDIEnginePropertiesController iPropertiesController);

    /// <summary>
    /// The object the user selected in the properties window.
    /// </summary>
    void SelectionChanged(object iSelectedObject);
  }
}
