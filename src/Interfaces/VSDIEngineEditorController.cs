using com.quavanex.alsavel.codegen.Infra.Interfaces.CodeModel;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// The editor of a design file, as its extension sees it.
  /// </summary>
  public interface VSDIEngineEditorController
  {
    /// <summary>
    /// Called by the view that changed the model.
    /// </summary>
    void OnModelChanged(VSDIExtensionController iView);
    void DiscardUndoRedo();
    void ShowDesignView();

    /// <summary>
    /// Shows the "Header" view, or else the implementation view, at that user code if any.
    /// </summary>
    void ShowCodeView(VSDUserCode iUserCodeToShow, string iEditorName);
  }
}
