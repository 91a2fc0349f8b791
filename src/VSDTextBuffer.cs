/*
 * Wraps a Visual Studio IVsTextLines buffer so the editor can read and replace its whole text,
 * undo and redo through the buffer's OLE undo manager, and hear about edits. The constructor
 * subscribes to the buffer's line events, and Dispose unsubscribes. OnChangeLineText raises
 * TextChanged only for edits that did not come from ReplaceText. Dispose also unregisters any view
 * stored by RegisterExternalChangeNotif.
 */
using System;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
  /// <summary>
  /// VSDIUndoManager defines the custom elements of our undo/redo manager aside from the VSDITextBuffer interface
  /// </summary>
  internal interface VSDIUndoManager
  {
    void Undo();
    void Redo();
    void Discard();
    bool CanUndo();
    bool CanRedo();
  }

  /// <summary>
  /// VSDTextBuffer manages the text of a buffer. It implements both our editor's VSDITextBuffer interface, which provides an abstract
  /// interface to all code-generation libraries, and VSDIUndoManager, which provides an interface to code-generation libraries that provide 
  /// undo/redo functionality.
  /// </summary>
  internal class VSDTextBuffer : IVsTextLinesEvents, VSDITextBuffer, VSDIUndoManager, IDisposable
  {
    public IVsTextLines TextLines
    {
      get { return _textLines;  }
    }
    
    private Microsoft.VisualStudio.TextManager.Interop.IVsTextLines _textLines;
    private Microsoft.VisualStudio.OLE.Interop.IOleUndoManager undoManager;

    private bool _isEditing = false;  // Set to true if editing using ReplaceText. throw event if false

    /// <summary>
    /// A value of zero means no subscription is active, so unsubscribing is skipped.
    /// </summary>
    private uint _textLinesEventsCookie = 0;

    IVsWindowPane _notifWindow = null;
    ServiceProvider _notifServiceProvider = null;

    public VSDTextBuffer(IVsTextLines iTextLines)
    {
      _textLines = iTextLines;
      // A failing HRESULT leaves no undo manager; Undo, Redo and Discard then do nothing, and
      // CanUndo and CanRedo return false.
      if (_textLines.GetUndoManager(out undoManager) != 0)
          undoManager = null;

      AdviseTextLinesEvents(true);
    }

    #region private helper methods

    private void AdviseTextLinesEvents(bool subscribe)
    {
      IConnectionPointContainer container = (IConnectionPointContainer)_textLines;

      if (null != container)
      {
        IConnectionPoint connectionPoint;
        Guid guid = typeof(IVsTextLinesEvents).GUID;
        container.FindConnectionPoint(ref guid, out connectionPoint);

        if (subscribe)
        {
          // The cookie saved here is the only handle Dispose has for unsubscribing later.
          connectionPoint.Advise(this, out _textLinesEventsCookie);
        }
        else
        {
          if (0 == _textLinesEventsCookie)
          {
            return;
          }
          connectionPoint.Unadvise(_textLinesEventsCookie);
          _textLinesEventsCookie = 0;
        }
      }
    }

    #endregion

    #region VSDITextBuffer Members

    public void RegisterExternalChangeNotif(ServiceProvider iServiceProvider, IVsWindowPane iWindowPane)
    {
      IVsTextManager textMgr = (IVsTextManager)iServiceProvider.GetService(typeof(SVsTextManager));
      if (null != textMgr)
      {
        // The pane and provider are stored only when the text manager was found, so Dispose
        // unregisters only what was actually registered.
        textMgr.RegisterIndependentView(iWindowPane, _textLines);
        _notifWindow = iWindowPane;
        _notifServiceProvider = iServiceProvider;
      }
    }

    public void UnregisterExternalChangeNotif(ServiceProvider iServiceProvider, IVsWindowPane iWindowPane)
    {
      IVsTextManager textMgr = (IVsTextManager)iServiceProvider.GetService(typeof(SVsTextManager));
      if (null != textMgr)
      {
        textMgr.UnregisterIndependentView(iWindowPane, _textLines);
        _notifWindow = null;
        _notifServiceProvider = null;
      }
    }

    public string Text
    {
      get
      {
        return GetText();
      }
      set
      {
        ReplaceText(value);
      }
    }

    public void ReplaceText(string iText)
    {
      // Set before ReloadLines so that OnChangeLineText does not raise TextChanged for this
      // replacement; finally resets it even if the reload throws.
      _isEditing = true;
      IntPtr ptr = IntPtr.Zero;
      try
      {
        ptr = Marshal.StringToCoTaskMemAuto(iText);

        int lastLine, lastColumn;

        // Get # of the last line and its total length.
        _textLines.GetLastLineIndex(out lastLine, out lastColumn);


        // Length is counted in characters, which matches the Unicode copy that
        // StringToCoTaskMemAuto makes on Windows.
        int length = iText.Length;

        // The span from (0,0) to the last line and column covers the whole buffer. For "ab\ncd" it
        // is (0,0)-(1,2), so all old text is replaced.
        _textLines.ReloadLines(0, 0, lastLine, lastColumn, ptr, length, null);
      }
      finally
      {
        _isEditing = false;
        // The unmanaged copy is freed even if ReloadLines throws.
        Marshal.FreeCoTaskMem(ptr);
      }
    }

    /// <summary>
    /// Get whole text
    /// </summary>
    public string GetText()
    {
      string retval;

      int lastLine, lastColumn;

      // Get # of the last line and its total length.
      _textLines.GetLastLineIndex(out lastLine, out lastColumn);

      // Reads from the start of the buffer to the end of its last line, which is all of its text.
      _textLines.GetLineText(0, 0, lastLine, lastColumn, out retval);

      return retval;
    }

    /// <summary>
    /// Get text from start line to end line
    /// </summary>
    public string GetText(int iStartLine, int iEndLine )
    {
      string retval;

      int lastColumn;

      _textLines.GetLengthOfLine(iEndLine, out lastColumn);

      _textLines.GetLineText(iStartLine, 0, iEndLine, lastColumn, out retval);

      return retval;
    }

    public event EventHandler TextChanged;
    #endregion

    #region VSDIUndoManager Members

    public void Undo()
    {
      // Undo is called only after CanUndo has found at least one unit.
      if (undoManager != null && CanUndo())
        undoManager.UndoTo(null);
    }

    public void Redo()
    {
      if (undoManager != null && CanRedo())
        undoManager.RedoTo(null);
    }

    public void Discard()
    {
      if (undoManager != null)
        undoManager.DiscardFrom(null);
    }

    public bool CanUndo()
    {
      if (undoManager == null)
        return false;

      IEnumOleUndoUnits enumerator;
      // Asks for at most one unit; a fetched count other than zero means the undo stack is not
      // empty.
      undoManager.EnumUndoable(out enumerator);
      IOleUndoUnit[] undoUnit = new IOleUndoUnit[1];
      uint fetched;
      enumerator.Next(1, undoUnit, out fetched);
      return fetched != 0;
    }

    public bool CanRedo()
    {
      if (undoManager == null)
        return false;

      IEnumOleUndoUnits enumerator;
      // Same single-unit probe as CanUndo, applied to the redo stack.
      undoManager.EnumRedoable(out enumerator);
      IOleUndoUnit[] undoUnit = new IOleUndoUnit[1];
      uint fetched;
      enumerator.Next(1, undoUnit, out fetched);
      return fetched != 0;
    }

    #endregion

    #region IVsTextLinesEvents Members

    public void OnChangeLineAttributes(int iFirstLine, int iLastLine)
    {
      // Do nothing; we were only interested in line text changes
    }

    public void OnChangeLineText(Microsoft.VisualStudio.TextManager.Interop.TextLineChange[] pTextLineChange, int fLast)
    {
      // Edits made through ReplaceText are skipped; typing, undo and other views still raise
      // TextChanged, with null event data.
      if (_isEditing)
        return;

      if (null != TextChanged)
        TextChanged(this, null);

    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      // Unsubscribes first, then unregisters the independent view only if
      // RegisterExternalChangeNotif stored one.
      AdviseTextLinesEvents(false);
      if (_notifWindow != null)
      {
        UnregisterExternalChangeNotif(_notifServiceProvider, _notifWindow);
      }
    }

    #endregion
  }
}
