using System;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// An open text document: its text, its saved state and its close.
  /// </summary>
  public interface VSDIDocumentController
  {
    string FullName { get; }
    event EventHandler Closed;
    event EventHandler Modified;
    string GetText();
    void SetText(string iText);
    bool IsSaved();
    void Save();
  }
}
