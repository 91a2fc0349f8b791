/*
 * Shows the code from an extension controller's code editor model in a Visual Studio code window
 * and feeds the user's edits back into that model. Initialize binds the text buffer, code window
 * and frame, and registers this object as the frame's view helper. It then loads the model text
 * through RefreshView and subscribes to the buffer's text events. OnChangeLineText forwards user
 * edits to the model and tells the main controller, while the shared _packageEditing flag hides
 * the events that this class's own rewrites raise. OnClose removes the markers, unsubscribes and
 * raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;


using TextLineChange = Microsoft.VisualStudio.TextManager.Interop.TextLineChange;
using com.quavanex.alsavel.codegen.Infra.CodeEditorModel;
using com.quavanex.alsavel.codegen.Infra.Interfaces.CodeModel;
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra.MTLLanguageService
{
   internal class VSDEditorCodeView
       : IVsTextLinesEvents,
         IVsWindowFrameNotify3
   {
      /// <summary>
      /// Raised from OnClose after unsubscribing, with this object as sender and null event args.
      /// </summary>
      public event EventHandler Closed;

      /// <summary>
      /// Re-raised with null args whenever the extension controller reports a visibility change.
      /// </summary>
      public event EventHandler VisibilityChanged;

      internal uint DocCookie
      {
         get { return _docCookie; }
         set { _docCookie = value; }
      }

      internal IVsCodeWindow CodeWindow
      {
         get { return _codeWindow; }
      }

      internal bool Opened
      {
         get { return _opened; }
      }

      /// <summary>
      /// Read from the extension controller on every access, never cached here.
      /// </summary>
      internal VSDFileVisibility Visibility
      {
         get { return _extensionCodeController.Visibility; }
      }

      internal string Filename
      {
         get{ return _filename; }
         set{ _filename = value; }
      }

      private VSDEditorController _mainController;
      private VSDIExtensionCodeController _extensionCodeController;
      private IVsCodeWindow _codeWindow = null;
      private IVsTextLines _textLines = null;
      private IVsWindowFrame _windowFrame = null;

      private MTLCodeEditorModel _codeEditorModel;
      private VSDIMessaging _messagingHandler;
      private IOleUndoManager _undoManager;
      private bool _opened = false;
      /// <summary>
      /// True while this class rewrites the buffer or invalidates markers, so OnChangeLineText does
      /// not feed those changes back into the model.
      /// </summary>
      private bool _packageEditing = false;
      private uint _docCookie = 0;
      /// <summary>
      /// Zero means not subscribed; the unsubscribe path returns early when it is zero.
      /// </summary>
      private uint _adviseCookie = 0;
      private string _filename;



      internal VSDEditorCodeView(VSDEditorController iMainController, VSDIExtensionCodeController iExtensionCodeView)
      {
         _mainController = iMainController;
         _messagingHandler = _mainController.GetVSDService( typeof(VSDIMessaging)) as VSDIMessaging;
         _extensionCodeController = iExtensionCodeView;
         _extensionCodeController.VisibilityChanged += new EventHandler(_extensionCodeController_VisibilityChanged);
      }

      private void _extensionCodeController_VisibilityChanged(object sender, EventArgs e)
      {
         if (VisibilityChanged != null)
         {
            VisibilityChanged(this, null);
         }
      }

      internal void Initialize(IVsTextLines iTextLines, IVsCodeWindow iCodeWindow, IVsWindowFrame iWindowFrame)
      {
         // Calling again with the same buffer and window does nothing, so read-only markers and
         // the event subscription are not created twice.
         if ((_textLines == iTextLines) && (_codeWindow == iCodeWindow))
            return;

         _textLines = iTextLines;
         _codeWindow = iCodeWindow;
         _windowFrame = iWindowFrame;
         // As view helper, this object receives the frame's IVsWindowFrameNotify3 calls, such as
         // OnClose.
         _windowFrame.SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, this);

         if (_textLines == null)
            throw new System.Exception("Code editor init failed : invalid text buffer");

         if (_codeWindow == null)
            throw new System.Exception("Code editor init failed : invalid code window");

         _codeWindow.SetBuffer(_textLines);

         // Kept so RefreshView can clear the undo history after each reload.
         _textLines.GetUndoManager(out _undoManager);

         // RefreshView runs before the subscription, so the first load never reaches
         // OnChangeLineText; it also fetches the model that the other methods use.
         RefreshView();
         AdviseTextLinesEvents(true);

         _opened = true;
      }

      internal void Activate()
      {
      }



      internal void RefreshView()
      {
         if (_textLines == null)
            return;  //View has not been initialized yet

         // The model is fetched again on every refresh, so PlaceCursor and OnChangeLineText use
         // the latest one.
         _codeEditorModel = _extensionCodeController.GetCodeEditorModel();

         // Old read-only markers are invalidated first, so the full reload is not blocked and new
         // markers do not pile up on old ones.
         UnlockDocument();
         ReplaceText(_codeEditorModel.GetCode());

         //Marking readonly blocks
         List<MTLCodeSegment> readOnlyBlock = _codeEditorModel.GetReadOnlyBlocks();

         foreach (MTLCodeSegment block in readOnlyBlock)
         {
            MTLCodePosition firstPosition = block.FirstPosition;
            MTLCodePosition secondPosition = block.SecondPosition;

            // Each marker spans from the block's first position to its second, as buffer line and
            // index coordinates.
            _textLines.CreateLineMarker((int)MARKERTYPE.MARKER_READONLY,
                                         firstPosition.Line,
                                         firstPosition.Index,
                                         secondPosition.Line,
                                         secondPosition.Index,
                                         null,
                                         null);
         }

         // Passing null discards the whole undo stack, so the user cannot undo the reload back to
         // the previous text.
         _undoManager.DiscardFrom(null);
      }

      internal void PlaceCursor(VSDUserCode iUserCode)
      {
         IVsTextView iCurView = null;

         // If the window fails or has no primary view, the cursor is left where it is.
         int hr = _codeWindow.GetPrimaryView(out iCurView);

         //invalid code window ?
         if ((0 != hr) || (null == iCurView))
            return;

         MTLCodeSegment codePosition = _codeEditorModel.GetUserCodePosition(iUserCode);
         MTLCodePosition firstPosition = codePosition.FirstPosition;

         iCurView.SetTopLine(Math.Max(firstPosition.Line - 8, 0));
         iCurView.SetCaretPos(firstPosition.Line, 0);
      }



      private void AdviseTextLinesEvents(bool subscribe)
      {
         try
         {
            IConnectionPointContainer iContainer = (IConnectionPointContainer)_textLines;
            IConnectionPoint iCPoint;

            if (iContainer != null)
            {
               Guid tmp = typeof(IVsTextLinesEvents).GUID;

               iContainer.FindConnectionPoint(ref tmp, out iCPoint);

               if (subscribe)
               {
                  iCPoint.Advise(this, out _adviseCookie);
               }
               else
               {
                  // Returning here also skips lowering the file-change ignore count, so a close
                  // without a subscription does not decrement it.
                  if (_adviseCookie == 0)
                  {
                     return;
                  }

                  //Stop listening to events
                  iCPoint.Unadvise(_adviseCookie);
                  _adviseCookie = 0;
               }
            }

            // While the ignore count is positive, the text manager ignores on-disk change
            // notifications for this buffer.
            IVsTextManager iTextMgr = (IVsTextManager)GetVSService( typeof(SVsTextManager) );

            if (iTextMgr != null)
            {
               // Raised on subscribe and lowered again on the close path.
               iTextMgr.AdjustFileChangeIgnoreCount(_textLines, subscribe ? 1 : -1);
            }
         }
         catch (System.Exception excep)
         {
            // Failures are reported through the messaging service instead of being thrown to the
            // caller.
            _messagingHandler.ThrowFailure(excep);
         }
      }

      private void UnlockDocument()
      {
         // Set here because invalidating a read-only marker may raise text events.
         _packageEditing = true;

         int iLastLine;
         int iLastIndex;

         _textLines.GetLastLineIndex(out iLastLine, out iLastIndex);

         IVsEnumLineMarkers iEnumMarkers;

         // Covers the whole buffer, from 0,0 to its last line and index, and lists only read-only
         // markers.
         _textLines.EnumMarkers(0, 0, iLastLine, iLastIndex, (int)MARKERTYPE.MARKER_READONLY, 0, out iEnumMarkers);

         int count;
         iEnumMarkers.GetCount(out count);

         // Next is called exactly as many times as the enumerator reported.
         for (int i = 0; i < count; i++)
         {
            IVsTextLineMarker curMarker;
            iEnumMarkers.Next(out curMarker);

            curMarker.Invalidate();
         }

         _packageEditing = false;
      }

      private void ReplaceText(string iText)
      {
         if (_textLines == null)
            return; //View has not been initialized yet

         _packageEditing = true;

         // Allocated in unmanaged memory for ReloadLines; length is passed in characters, and the
         // finally block frees the memory even if the reload throws.
         IntPtr pText = Marshal.StringToCoTaskMemAuto(iText);

         int lastLine, lastIndex;

         _textLines.GetLastLineIndex(out lastLine, out lastIndex);

         int length = iText.Length;

         try
         {
            // Replaces everything from 0,0 to the current end of the buffer with the new text.
            _textLines.ReloadLines(0, 0, lastLine, lastIndex, pText, length, null);
         }
         finally
         {
            Marshal.FreeCoTaskMem(pText);
         }

         _packageEditing = false;
      }

      #region IVsTextLinesEvents Members
      /// <summary>
      /// Forwards the service lookup to the main controller; AdviseTextLinesEvents uses it.
      /// </summary>
      public object GetVSService(System.Type serviceType)
      {
         return _mainController.GetVSService(serviceType);
      }

      public void OnChangeLineAttributes(int iFirstLine, int iLastLine)
      {
      }

      public void OnChangeLineText(TextLineChange[] pTextLineChange, int fLast)
      {
         try
         {
            // Ignored before the first RefreshView and during this class's own rewrites.
            if ((_codeEditorModel != null) && (!_packageEditing))
            {
               // Changes are applied from last to first. Each replaces the old range, from start
               // to the old end, with the text now in the buffer from start to the new end.
               for (int i = pTextLineChange.Length - 1; i >= 0; i--)
               {
                  TextLineChange aLineChange = pTextLineChange[i];

                  MTLCodePosition firstPosition = new MTLCodePosition(aLineChange.iStartLine, aLineChange.iStartIndex);
                  MTLCodePosition secondPosition = new MTLCodePosition(aLineChange.iOldEndLine, aLineChange.iOldEndIndex);
                  string sText;
                  _textLines.GetLineText(aLineChange.iStartLine, aLineChange.iStartIndex,
                                          aLineChange.iNewEndLine, aLineChange.iNewEndIndex,
                                          out sText);

                  _codeEditorModel.ChangeText(firstPosition, secondPosition, sText);
               }

               // The main controller is notified once per event, after all of its changes have
               // been applied.
               _mainController.OnModelChanged(_extensionCodeController);
            }
         }
         catch (System.Exception excep)
         {
            _messagingHandler.ThrowFailure(excep);
         }
      }

      #endregion

      #region IVsWindowFrameNotify3 Members

      public int OnClose(ref uint pgrfSaveOptions)
      {
        try
        {
          // Cleared first, so Opened reads false even if a later step fails.
          _opened = false;
          UnlockDocument();
          AdviseTextLinesEvents(false);

          // Tells the frame to close without saving; the text is rebuilt from the model.
          pgrfSaveOptions = (uint)__FRAMECLOSE.FRAMECLOSE_NoSave;
          
          if (Closed != null)
            Closed(this, null);
        }
        catch (System.Exception excep)
        {
          _messagingHandler.ThrowFailure(excep);
        }
        
        // Returns S_OK even when an exception was reported above.
        return VSConstants.S_OK;
      }

      /// <summary>
      /// The remaining frame notifications need no handling and just return S_OK.
      /// </summary>
      public int OnDockableChange(int fDockable, int x, int y, int w, int h)
      {
         return VSConstants.S_OK;
      }

      public int OnMove(int x, int y, int w, int h)
      {
         return VSConstants.S_OK;
      }

      public int OnShow(int fShow)
      {
         return VSConstants.S_OK;
      }

      public int OnSize(int x, int y, int w, int h)
      {
         return VSConstants.S_OK;
      }

      #endregion
   }
}
