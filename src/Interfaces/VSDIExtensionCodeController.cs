using System;
using com.quavanex.alsavel.codegen.Infra.CodeEditorModel;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A generated code view of an extension document.
  /// </summary>
  public interface VSDIExtensionCodeController : VSDIExtensionController
  {
    event EventHandler VisibilityChanged;
    VSDFileVisibility Visibility { get; }
    MTLCodeEditorModel GetCodeEditorModel();
  }
}
