using System;
using System.Runtime.InteropServices;
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.Interfaces.CodeModel;
using com.quavanex.alsavel.codegen.Infra.MTLLanguageService;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell;

namespace com.quavanex.alsavel.codegen.Infra
{
	/// <summary>
	/// Controller of the editor (Multiview)
	/// Contains the views.
	/// Contains the model.
	/// Handles the notifications of the document view 
	/// by Undo/Redo/Discard, Shows the Views,...
	/// </summary>
	internal class VSDEditorController : VSDIEngineEditorController, VSDIUndoManager, VSDIMessaging, VSDIEngineServiceProvider, VSDIEngineDocumentHandler
	{
		/// <summary>
		/// Occurs when closes the editor
		/// </summary>
		public event EventHandler Closed;
		/// <summary>
		/// Occurs when saving the editor
		/// </summary>
		public event System.ComponentModel.CancelEventHandler Saving;
		/// <summary>
		/// Occurs when the document name has changed
		/// </summary>
		public event EventHandler DocumentNameChanged;
		/// <summary>
		/// Occurs when the code view is closed
		/// </summary>
		public event CodeEditorClosingHandler CodeViewClosed;
		VSDEditorCodeView _codeImplementEditor = null;
		VSDEditorCodeView _codeHeaderEditor = null;
		VSDEditorFactory _editorFactory;
		VSDFileHandler _fileHandler;
		VSDEditorDesignView _designEditor;
		VSDDocumentInfoProvider _documentInfoProvider;
		ServiceProvider _vsServiceProvider;
		VSDCodeWindowUtils _codeWindowUtils;
		VSDCodeWindowFactory _codeWindowFactory;
		bool _loaded = false;
		string _documentName;
		IntPtr _docDataPtr;
		uint _docCookie;
		bool _modifyingText = false;
		VSDTextBuffer _fileText;
		EnvDTE.DTE _dte;

		/// <summary>
		/// Gets or sets the DocumentCookie
		/// </summary>
		/// <value>The document cookie.</value>
		public uint DocumentCookie
		{
			get { return _docCookie; }
			set { _docCookie = value; }
		}
		/// <summary>
		/// The name of the document
		/// </summary>
		/// <value>The name.</value>
		public string DocumentName
		{
			get { return _documentName; }
			set
			{
				_documentName = value;
				if (DocumentNameChanged != null)
					DocumentNameChanged(this, null);
				CalculateCodeFileNames();
			}
		}

		/// <summary>
		/// L'editor Factory qui a cree ce controller
		/// </summary>
		/// <value>The editor factory.</value>
		internal VSDEditorFactory EditorFactory
		{
			get { return _editorFactory; }
		}


		/// <summary>
		/// Name of the code file which is used in generated documents
		/// </summary>
		public string CodeImplementDocumentName
		{
			get
			{
				if (_codeImplementEditor == null)
					return null;
				return _codeImplementEditor.Filename;
			}
		}
		/// <summary>
		/// Name of the code file which is used in generated documents
		/// </summary>
		public string CodeHeaderDocumentName
		{
			get
			{
				if (_codeHeaderEditor == null)
					return null;
				return _codeHeaderEditor.Filename;
			}
		}
		public IntPtr DocDataPtr
		{
			get { return _docDataPtr; }
		}

		/// <summary>
		/// Gets the code editor.
		/// </summary>
		/// <value>The code editor.</value>
		public VSDEditorCodeView CodeImplementEditor
		{
			get { return _codeImplementEditor; }
		}
		public VSDEditorCodeView CodeHeaderEditor
		{
			get { return _codeHeaderEditor; }
		}

		/// <summary>
		/// Gets the design editor.
		/// </summary>
		/// <value>The design editor.</value>
		public VSDEditorDesignView DesignEditor
		{
			get { return _designEditor; }
		}
		public VSDEditorController(ServiceProvider iServiceProvider, VSDEditorFactory iEditorFactory, IVsTextLines iTextLines, string iFilename)
		{
			_vsServiceProvider = iServiceProvider;
			_editorFactory = iEditorFactory;
			_codeWindowUtils = iEditorFactory.CodeWindowUtils;
			_codeWindowFactory = new VSDCodeWindowFactory(iServiceProvider, _codeWindowUtils, this);
			_designEditor = new VSDEditorDesignView(this, iEditorFactory, this);
			_designEditor.Closed += new EventHandler(_designEditor_Closed);
			_dte = GetVSService(typeof(EnvDTE._DTE)) as EnvDTE.DTE;
			_documentInfoProvider = new VSDDocumentInfoProvider(this);
			// Keeps the IUnknown pointer of the text buffer, which is exposed through DocDataPtr.
			_docDataPtr = Marshal.GetIUnknownForObject(iTextLines);
			_fileText = new VSDTextBuffer(iTextLines);
			_fileText.TextChanged += new EventHandler(_fileText_TextChanged);
			DocumentName = iFilename;
		}


		/// <summary>
		/// Appelé lorsque le buffer de texte est complèté avec le fichier.
		/// Déclenche l'initialisation de l'éditeur.
		/// Désabonne du coup également le handler.
		/// </summary>
		void _fileText_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// The first TextChanged means the buffer now holds the file, so the handler
				// removes itself to make initialisation run only once; a new delegate for the same
				// instance method removes the existing subscription.
				_fileText.TextChanged -= new EventHandler(_fileText_TextChanged);
				Init();
			}
			catch (VSDErrorException ex)
			{
				ThrowError(ex.Message);
			}
			catch (Exception ex)
			{
				ThrowFailure(ex);
			}
		}

		/// <summary>
		/// Occurs when the some external process or edition changed the text content of the buffer.
		/// This means that the file was modified outside of this designer.
		/// </summary>
		void _fileText_ExternalTextChanged(object sender, EventArgs e)
		{
			if (_modifyingText)
				return;
			ReloadContent(VSDReloadCause.SourceCodeModified);
		}

		/// <summary>
		/// Initialisation du controller 
		/// </summary>
		public void Init()
		{
			_fileHandler = new VSDFileHandler(this);
			_fileHandler.Load(_fileText);
			VSDIExtensionDesignController docView = _fileHandler.Document.GetDesignView();
			_designEditor.Init(docView);
			VSDIExtensionCodeController codeImplementView = _fileHandler.Document.GetCodeImplementView();
			if (codeImplementView != null)
			{
				_codeImplementEditor = new VSDEditorCodeView(this, codeImplementView);
				_codeImplementEditor.Closed += new EventHandler(_codeEditor_Closed);
			}
			VSDIExtensionCodeController codeHeaderView = _fileHandler.Document.GetCodeHeaderView();
			if (codeHeaderView != null)
			{
				_codeHeaderEditor = new VSDEditorCodeView(this, codeHeaderView);
				_codeHeaderEditor.Closed += new EventHandler(_codeEditor_Closed);
				_codeHeaderEditor.VisibilityChanged += new EventHandler(headerCodeEditor_VisibilityChanged);
			}
			CalculateCodeFileNames();
			_fileText.RegisterExternalChangeNotif(_vsServiceProvider, _designEditor);
			_loaded = true;
			// Subscribed only after _loaded is set, so buffer edits made while loading never
			// trigger a reload; from here on every text change not made by this controller reloads
			// the model.
			_fileText.TextChanged += new EventHandler(_fileText_ExternalTextChanged);
		}
		/// <summary>
		/// Code file name calculated based on window extension directory
		/// </summary>
		private void CalculateCodeFileNames()
		{
			// Both generated files hang off the same folder layout, so nothing is computed until
			// Init has created both code views; the call made from the DocumentName setter in the
			// constructor therefore does nothing.
			if (_codeHeaderEditor == null ||
				_codeImplementEditor == null)
				return;
			System.IO.FileInfo fi = new System.IO.FileInfo(_documentName);
			// The document is expected two folder levels below the folder holding the generated
			// trees: for X\M\Sub\doc.ext the implementation goes to
			// X\M\LocalGenerated\<OSExtension>\<FileTitle>.cpp. A document directly under a drive
			// root makes Parent null here and at di.Parent below.
			System.IO.DirectoryInfo di = fi.Directory.Parent;
			string MECAPath = di.FullName;
			string osExtension = VSDEditorFactory.OSExtension;
			string DSPathInLocalGenerated = null;
			if (_dte.ActiveDocument != null)
				DSPathInLocalGenerated = _dte.ActiveDocument.FullName;

			string fileNameImplement = MECAPath + "\\LocalGenerated\\" + osExtension + "\\" + _documentInfoProvider.FileTitle + ".cpp";
			string prevFileNameImplement = CodeImplementEditor.Filename;
			// On a rename, the old generated file is closed only if its window was open and is
			// always deleted, so no stale copy is left under the old name.
			if (fileNameImplement != prevFileNameImplement)
			{
				bool opened = CodeImplementEditor.Opened;
				CodeImplementEditor.Filename = fileNameImplement;
				if (opened)
				{
					_editorFactory.CloseCodeFile(prevFileNameImplement);
				}
				_editorFactory.DeleteCodeFile(prevFileNameImplement);
			}
			// When the window has not yet been open, needs to create the file
			_editorFactory.CreateCodeFile(fileNameImplement, _documentName);

			// Header
			VSDFileVisibility visibility = CodeHeaderEditor.Visibility;
			string MECAFolder = di.Parent.FullName;
			string directory = "";
			// The header folder moves one level wider than the visibility names: Private stays in
			// the document's LocalGenerated, Protected goes to the parent's PrivateGenerated,
			// Public to ProtectedGenerated and Client to PublicGenerated. Any other value leaves
			// directory empty, giving a path relative to the current directory.
			switch (visibility)
			{
				case VSDFileVisibility.Private:
					directory = MECAPath + "\\LocalGenerated\\";
					break;
				case VSDFileVisibility.Protected:
					directory = MECAFolder + "\\PrivateGenerated\\";
					break;
				case VSDFileVisibility.Public:
					directory = MECAFolder + "\\ProtectedGenerated\\";
					break;
				case VSDFileVisibility.Client:
					directory = MECAFolder + "\\PublicGenerated\\";
					break;
			}

			string prevFileNameHeader = CodeHeaderEditor.Filename;
			string fileNameHeader = directory + osExtension + "\\" + _documentInfoProvider.FileTitle + ".h";
			if (fileNameHeader != prevFileNameHeader)
			{
				bool opened = CodeHeaderEditor.Opened;
				CodeHeaderEditor.Filename = fileNameHeader;
				if (opened)
				{
					_editorFactory.CloseCodeFile(prevFileNameHeader);
				}
				_editorFactory.DeleteCodeFile(prevFileNameHeader);
			}
			// When the window has not yet been open, needs to create the file
			_editorFactory.CreateCodeFile(fileNameHeader, _documentName);
		}


		/// <summary>
		/// A visibility change moves the header to another folder, so the paths are recomputed and
		/// the old header is closed and deleted.
		/// </summary>
		void headerCodeEditor_VisibilityChanged(object sender, EventArgs e)
		{
			CalculateCodeFileNames();
		}

		void _codeEditor_Closed(object sender, EventArgs e)
		{
			if (CodeViewClosed != null)
				CodeViewClosed(this, sender as VSDEditorCodeView);
		}

		/// <summary>
		/// Closing the design view also closes both generated code windows before Closed is raised,
		/// so listeners see the code views already closed.
		/// </summary>
		void _designEditor_Closed(object sender, EventArgs e)
		{
			if (CodeImplementDocumentName != null)
			{
				_editorFactory.CloseCodeFile(CodeImplementDocumentName);
			}
			if (CodeHeaderDocumentName != null)
			{
				_editorFactory.CloseCodeFile(CodeHeaderDocumentName);
			}
			if (Closed != null)
				Closed(this, null);
		}
		#region GetVSService
		internal object GetVSService(Type iServiceType)
		{
			return _vsServiceProvider.GetService(iServiceType);
		}
		#endregion

		/// <summary>
		/// Shows the design editor.
		/// </summary>
		public void ShowDesignView()
		{
			_dte.ItemOperations.OpenFile(DocumentName, EnvDTE.Constants.vsViewKindDesigner);
		}

		/// <summary>
		/// Shows the code editor.
		/// </summary>
		public void ShowCodeView(VSDUserCode iUserCodeToShow, string iEditorName)
		{
			VSDEditorCodeView editor = null;
			// Any name other than "Header" selects the implementation view; the selected view is
			// null before Init, or when the document has no such view, and Activate would then
			// throw.
			if (iEditorName == "Header")
				editor = _codeHeaderEditor;
			else
				editor = _codeImplementEditor;

			editor.Activate();

			_editorFactory.OpenCodeView(editor.Filename, _documentName);

			if (iUserCodeToShow != null)
			{
				// The cursor is placed only if the window actually opened; otherwise the requested
				// user code is ignored.
				if (editor.Opened)
				{
					editor.PlaceCursor(iUserCodeToShow);
				}
			}
		}
		#region VSDIEngineController impl

		/// <summary>
		/// Called when the DesignView or the CodeView modifies the model.
		/// </summary>
		/// <param name="iView">The view which actually modified the doc</param>
		public void OnModelChanged(VSDIExtensionController iView)
		{
			if (!_loaded)
				return;
			// Set while this controller writes the model back into the buffer, so the TextChanged
			// it raises is not mistaken for an external edit. It is not reset if Save or
			// ReplaceText throws, which would leave later external changes ignored.
			_modifyingText = true;
			string text = _fileHandler.Save();
			_fileText.ReplaceText(text);

			// Only the views that did not make the change are refreshed: the design view after a
			// code edit, the code views after a design edit.
			if (iView is VSDIExtensionCodeController)
			{
				_designEditor.RefreshView();
			}
			if (iView is VSDIExtensionDesignController)
			{
				RefreshCodeEditors();
			}
			_modifyingText = false;
		}

		public void DiscardUndoRedo()
		{
			Discard();
		}
		#endregion

		void RefreshCodeEditors()
		{
			if (_codeHeaderEditor != null)
			{
				_codeHeaderEditor.RefreshView();
			}
			if (_codeImplementEditor != null)
			{
				_codeImplementEditor.RefreshView();
			}
		}

		void ReloadContent(VSDReloadCause iReloadCause)
		{
			try
			{
				// Cleared during the reload so that any OnModelChanged raised while the model is
				// rebuilt returns early instead of writing the half-loaded model back into the
				// buffer; the finally restores it even when the reload fails.
				_loaded = false;
				string text = _fileText.GetText();
				_fileHandler.ReloadContent(text, iReloadCause);
				RefreshCodeEditors();
			}
			finally
			{
				_loaded = true;
			}
		}

		#region IUndoDirector impl
		public void Undo()
		{
			// Undo changes the buffer itself, so the flag stops the external-change handler from
			// reloading a second time before the explicit reload below.
			_modifyingText = true;
			_fileText.Undo();
			ReloadContent(VSDReloadCause.Undo);
			_modifyingText = false;
		}
		public void Redo()
		{
			_modifyingText = true;
			_fileText.Redo();
			ReloadContent(VSDReloadCause.Redo);
			_modifyingText = false;
		}
		public void Discard()
		{
			_fileText.Discard();
		}
		public bool CanUndo()
		{
			return _fileText.CanUndo();
		}
		public bool CanRedo()
		{
			return _fileText.CanRedo();
		}
		#endregion

		#region IVSDMessaging impl

		/// <summary>
		/// Shows a message box with an exception.
		/// </summary>
		/// <param name="ex"> thrown exception</param>
		public void ThrowFailure(Exception ex)
		{
			VSDMessaging.ShowFailureMessage(ex);
			string filename = DocumentName;
			// After the message, every window showing this document is closed with a save prompt;
			// errors from single windows are swallowed so the rest still get closed.
			foreach (EnvDTE.Window w in _dte.Windows)
				try
				{
					if (w != null && w.Document != null)
						if (w.Document.FullName == filename)
							w.Close(EnvDTE.vsSaveChanges.vsSaveChangesPrompt);
				}
				catch
				{
				}

		}


		/// <summary>
		/// Shows a message box
		/// </summary>
		/// <param name="iMessage">Message</param>
		public void ThrowError(string iMessage)
		{
			VSDMessaging.ShowErrorMessage(iMessage);
			string filename = DocumentName;
			foreach (EnvDTE.Window w in _dte.Windows)
				try
				{
					if (w != null && w.Document != null)
						if (w.Document.FullName == filename)
							w.Close(EnvDTE.vsSaveChanges.vsSaveChangesPrompt);
				}
				catch
				{
				}
		}

		#endregion
		#region VSDIEngineServiceProvider impl
		public object GetVSDService(Type iServiceType)
		{
			// Services known to the editor factory take precedence over the per-document services
			// below.
			object ret = _editorFactory.GetVSDService(iServiceType);
			if (ret != null)
				return ret;

			//fenetre de message pour le document
			if (iServiceType == typeof(VSDIEngineEditorController))
			{
				return this;
			}

			// fenetre de message générale?
			if (iServiceType == typeof(VSDIMessaging))
			{
				// A global messaging service is preferred; this controller, which also closes the
				// document's windows, is the fallback.
				VSDIMessaging messager = GetVSService(typeof(VSDIMessaging)) as VSDIMessaging;
				if (messager != null)
					return messager;
				return this;
			}

			//des informations qui concerne le document
			if (iServiceType == typeof(VSDIEngineDocumentInfo))
			{
				return _documentInfoProvider;
			}

			// The same provider object serves both the document info and the workspace info
			// requests.
			if (iServiceType == typeof(VSDIEngineV5WorkspaceInfo))
			{
				return _documentInfoProvider;
			}
			if (iServiceType == typeof(VSDICodeWindowFactory))
			{
				return _codeWindowFactory;
			}

			//le docHandler de ce document
			if (iServiceType == typeof(VSDIEngineDocumentHandler))
			{
				return this;
			}

			//la vue du document designer
			if (iServiceType == typeof(VSDIOleCommandTargetUser))
			{
				return _designEditor;
			}

			return null;
		}

		#region VSDIEngineDocumentHandler impl

		/// <summary>
		/// Saves the document.
		/// </summary>
		public void Save()
		{
			_editorFactory.SaveDocument(_documentName, false);
		}

		public bool IsSaved()
		{
			return _editorFactory.IsDocumentSaved(_documentName);
		}

		internal void OnSaving()
		{
			if (Saving != null)
			{
				System.ComponentModel.CancelEventArgs cancel = new System.ComponentModel.CancelEventArgs();
				cancel.Cancel = false;
				Saving(this, cancel);
				// A cancelled save marks the document dirty again so the IDE still treats it as
				// unsaved.
				if (cancel.Cancel)
					_editorFactory.MarkDocumentAsDirty(_documentName);
			}
		}
		#endregion
		#endregion
	}
}
