/*
 * Wraps one open Visual Studio document, its text buffer and its window frame behind the document
 * controller interface. It registers itself as the frame's view helper so that the frame delivers
 * window notifications to it, passes buffer changes on as Modified events, and on frame close
 * disposes the buffer and raises Closed. Text reads and writes go to the buffer wrapper, while
 * save state and saving go to the EnvDTE document.
 */
using System;
using System.Collections.Generic;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;

using EnvDTE;

using Coop = com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
    class VSDDocumentHandler : Coop.VSDIDocumentController, IVsWindowFrameNotify3, IDisposable
    {
        // Constructor
        public VSDDocumentHandler(Document iDocument, IVsTextLines iTextBuffer, IVsWindowFrame iWindowFrame)
        {
            _document = iDocument;
            _textBuffer = new VSDTextBuffer(iTextBuffer);
            // Subscribed before any caller can attach to Modified; the handler checks for
            // listeners each time it fires.
            _textBuffer.TextChanged += new EventHandler(_textBuffer_TextChanged);

            _windowFrame = iWindowFrame;
            // Setting this frame property is what routes the IVsWindowFrameNotify3 callbacks,
            // OnClose included, to this object.
            _windowFrame.SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, this);
        }

        // To notify eventhandler of the text change
        void _textBuffer_TextChanged(object sender, EventArgs e)
        {
            if (null != Modified)
            {
                // The event carries null arguments, so listeners must not read them.
                Modified(this, null);
            }
        }

        #region IDocumentController Members
        public string FullName
        {
            get { return _document.FullName; }
        }

        public event EventHandler Closed;

        public string GetText()
        {
            return _textBuffer.GetText();
        }

        public bool IsSaved()
        {
            return _document.Saved;
        }

        public event EventHandler Modified;

        public void Save()
        {
            _document.Save(null);
        }

        public void SetText(string iText)
        {
            _textBuffer.ReplaceText(iText);
        }

        /// <summary>
        /// Exceptions from disposing or from Closed handlers are swallowed, so the frame always
        /// receives S_OK and the close proceeds.
        /// </summary>
        public int OnClose(ref uint pgrfSaveOptions)
        {
            try
            {
                Dispose();

                // pgrfSaveOptions is set to FRAMECLOSE_PromptSave after Dispose, so the user is
                // asked whatever save choice the caller passed.
                pgrfSaveOptions = (uint)__FRAMECLOSE.FRAMECLOSE_PromptSave;
                if (null != Closed)
                    Closed(this, null);
            }
            catch
            {
                // NOP
            }

            return VSConstants.S_OK;
        }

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

        #region IDispose Members
        /// <summary>
        /// Disposes only the buffer wrapper; the document and frame references are kept.
        /// </summary>
        public void Dispose()
        {
            _textBuffer.Dispose();
        }
        #endregion
        // Members
        private Document _document;
        private VSDTextBuffer _textBuffer;
        private IVsWindowFrame _windowFrame;
    }
}
