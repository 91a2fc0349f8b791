/*
 * Declares an environment buffer's text: read or written whole, replaced, or read by line range,
 * with a change event and change notices registered against a window pane.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// The text of an environment buffer.
  /// </summary>
  public interface VSDITextBuffer
  {
    void RegisterExternalChangeNotif(ServiceProvider iServiceProvider, IVsWindowPane iWindowPane);
    void UnregisterExternalChangeNotif(ServiceProvider iServiceProvider, IVsWindowPane iWindowPane);
    string Text { get; set; }
    void ReplaceText(string iText);
    string GetText();
    string GetText(int iStartLine, int iEndLine);
    event EventHandler TextChanged;
  }
}
