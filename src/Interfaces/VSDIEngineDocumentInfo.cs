using System;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Name and title of the design file being edited.
  /// </summary>
  public interface VSDIEngineDocumentInfo
  {
    event EventHandler FileNameChanged;
    string FileName { get; }
    string FileTitle { get; }
  }
}
