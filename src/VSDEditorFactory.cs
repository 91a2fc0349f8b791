/*
 * Creates the design editor that Visual Studio opens for .dsgen documents and links each design
 * document to the generated .cpp and .h code windows that belong to it. CreateEditorInstance wraps
 * each text buffer in one VSDEditorController, keyed by the buffer's IUnknown pointer. The running
 * document table handlers then tie document cookies to those controllers, track which design view
 * is active, and forward saves between a design document and its code documents. SetSite must run
 * first, because it supplies the service provider, the DTE object and the code window helper that
 * every later call uses. Static fields hold the workspace directory, which is taken from the
 * solution path, and the state of the extension loader, which decides whether the menus are shown.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;

using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

using Microsoft.VisualStudio;

using System.ComponentModel.Design;
using System.Windows.Forms;

using EnvDTE;

using Microsoft.Build.Evaluation;

using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.MTLLanguageService;
using com.quavanex.alsavel.codegen.Infra.MTLSyntaxHighlighter;


#endregion

namespace com.quavanex.alsavel.codegen.Infra
{
    /// <summary>
    /// This is the factory that will be registered to provide a VS editor
    /// capable of editing languages that are not known to VS.
    /// </summary>
    /// 
    [Guid(GuidList.guidCodeGenPlatformEditorFactoryString)]
    [ProvideView(LogicalView.Code, null)]
    [ProvideView(LogicalView.ProjectSpecific, null)]
    [ProvideView(LogicalView.Designer, null)]
    [ProvideView(LogicalView.Primary, null)]
    [ProvideView(LogicalView.Text, null)]
    [ProvideView(LogicalView.UserChoose, null)]
    [ComVisible(false)]
    public class VSDEditorFactory : IVsEditorFactory, IVsRunningDocTableEvents, Microsoft.VisualStudio.OLE.Interop.IServiceProvider, VSDIEngineServiceProvider, VSDIEngineVSEnvironment
    {
 
        #region Fields
        /// <summary>
        /// Hosting package. Its VS services are added while a design view is shown and removed when
        /// another window takes its place.
        /// </summary>
        private VSDPackage _parentPackage;
        /// <summary>
        /// Stays null until SetSite runs. GetVSService and the running document table handlers read
        /// it without checking.
        /// </summary>
        private ServiceProvider _serviceProvider = null;   
       
        /// <summary>
        /// Created in SetSite and only exposed read-only afterwards.
        /// </summary>
        private VSDToolboxController _toolboxController;
        private VSDCodeWindowUtils _codeWindowUtils;

        /// <summary>
        /// Holds one controller per document data pointer given out by CreateEditorInstance, so a
        /// second view of the same buffer reuses its controller. controller_Closed removes the
        /// entry.
        /// </summary>
        private Dictionary<IntPtr, VSDEditorController> _editorControllers;
        /// <summary>
        /// Maps the running document table cookie of a shown .dsgen document to its controller.
        /// OnBeforeDocumentWindowShow fills it; OnAfterAttributeChange and OnAfterSave read it.
        /// </summary>
        private Dictionary<uint, VSDEditorController> _documentsCookies;
        /// <summary>
        /// Maps the cookie of a .cpp or .h window that is bound to an internal code editor to the
        /// controller that owns it. The entry goes away when that code view closes.
        /// </summary>
        private Dictionary<uint, VSDEditorController> _codeWndCookies;


        private EnvDTE.DTE _dte = null;
        /// <summary>
        /// Cookie returned when this factory subscribes to running document table events.
        /// </summary>
        private uint _rdtCookie = 0;

        /// <summary>
        /// The controller and design view of the .dsgen window shown most recently. QueryService
        /// answers from them, and controller_Closed clears them when their controller closes.
        /// </summary>
        private VSDEditorController _activeController;
        private VSDEditorDesignView _activeDesignView;


        /// <summary>
        /// Static and shared by all instances; every constructor call replaces it with a new
        /// loader.
        /// </summary>
        private static VSDExtensionLoader _extensionLoader = null;
        /// <summary>
        /// Workspace directory. While it is null, the running document table handlers return S_OK
        /// at once and do nothing else.
        /// </summary>
        private static string _currentWorkspace = null;
        /// <summary>
        /// Set to true only by InitExtensions. ResetExtensions and PrepareExtensions set it back to
        /// false, which makes the next ExtensionLoader read initialise the extensions again.
        /// </summary>
        private static bool _extensionsLoaded = false;
        /// <summary>
        /// Starts as true; the solution Opened and AfterClosing events switch it.
        /// </summary>
        private static bool _solutionLoaded = true;

        private EnvDTE.SolutionEvents _solutionEvents = null;

        #endregion

        #region Props

        /// <summary>
        /// Initialises the extensions lazily. While they are not marked loaded, every read builds a
        /// fresh service provider and calls InitExtensions. If the workspace is null, that call
        /// does nothing, so the next read tries again.
        /// </summary>
        public static VSDExtensionLoader ExtensionLoader
        {
            get
            {
                if (!_extensionsLoaded)
                {
                    VSDServiceProvider vEnvProvider = new VSDServiceProvider();
                    // Uses the one-argument workspace info constructor with the current workspace
                    // only, whereas SetWorkspace also passes a runtime path.
                    vEnvProvider.AddService(typeof(VSDIEngineV5WorkspaceInfo), new VSDDocumentInfoProvider(_currentWorkspace));
                    vEnvProvider.AddService(typeof(MTLIProcessorFactory), new VSDProcessorFactory());
                    vEnvProvider.AddService(typeof(VSDICustoSwitcherService), VSDPackage.CustoSwitcherService);


                    InitExtensions(vEnvProvider);
                }

                return _extensionLoader;
            }
        }

        /// <summary>
        /// take decision to enable/disable menu if the extension loaded or not.
        /// </summary>
        public static bool ExtensionLoaded
        {
            get
            {
                return _extensionsLoaded;
            }
        }

        public static bool SolutionLoaded
        {
            get
            {
                return _solutionLoaded;
            }
        }


        /// <summary>
        /// Read from the environment on every access, and null when the variable is not set.
        /// GetDSGenNameFromCodeFile requires the generated code folder to carry exactly this name.
        /// </summary>
        public static string OSExtension
        {
            get
            {
                return Environment.GetEnvironmentVariable("MkmkOS_Buildtime");
            }
        }

        /// <summary>
        /// Reinitialises the extensions only when the directory changes. A call with the same
        /// directory and a different runtime path changes nothing.
        /// </summary>
        public static void SetWorkspace(string iWorkspaceDir, string iRuntimePath)
        {
            if (_currentWorkspace != iWorkspaceDir)
            {
                _currentWorkspace = iWorkspaceDir;

                VSDServiceProvider vEnvProvider = new VSDServiceProvider();
                vEnvProvider.AddService(typeof(VSDIEngineV5WorkspaceInfo), new VSDDocumentInfoProvider(iWorkspaceDir, iRuntimePath));
                vEnvProvider.AddService(typeof(MTLIProcessorFactory), new VSDProcessorFactory());
                vEnvProvider.AddService(typeof(VSDICustoSwitcherService), VSDPackage.CustoSwitcherService);

                InitExtensions(vEnvProvider);
            }
        }

        public static string CurrentWorkspace
        {
            get
            {
                return _currentWorkspace;
            }
        }

        public VSDToolboxController ToolboxController
        {
            get
            {
                return _toolboxController;
            }
        }

        public VSDCodeWindowUtils CodeWindowUtils
        {
            get
            {
                return _codeWindowUtils;
            }
        }

        internal VSDEditorController ActiveController
        {
            get
            {
                return _activeController;
            }
        }

        internal VSDEditorDesignView ActiveDesignView
        {
            get
            {
                return _activeDesignView;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iParentPackage">Hosting package</param>
        public VSDEditorFactory(VSDPackage iParentPackage)
        {          
            _parentPackage = iParentPackage; 
            _editorControllers = new Dictionary<IntPtr, VSDEditorController>();
            // Replaces the static loader, so after this the static members see only the loader of
            // the latest factory.
            _extensionLoader = new VSDExtensionLoader();

            _documentsCookies = new Dictionary<uint, VSDEditorController>();
            _codeWndCookies = new Dictionary<uint, VSDEditorController>();
        }
        #endregion


        #region Public Methods

        public object GetVSService(Type serviceType)
        {
            // _serviceProvider is set by SetSite, which the shell calls once the factory is
            // registered.
            return _serviceProvider.GetService(serviceType);
        }

        /// <summary>
        /// CreateCodeFile runs first so the file exists on disk and is in the project before DTE
        /// opens it in the text view.
        /// </summary>
        public void OpenCodeView(string iCodeDocumentName, string iParentDocumentName)
        {
            CreateCodeFile(iCodeDocumentName, iParentDocumentName);
            _dte.ItemOperations.OpenFile(iCodeDocumentName, EnvDTE.Constants.vsViewKindTextView);
        }

        /// <summary>
        /// With iForceSave set, nothing is written: the document is only marked Saved, which clears
        /// its dirty state. Otherwise a dirty document is saved and any exception from Save is
        /// swallowed. If the document is not open, nothing happens.
        /// </summary>
        public void SaveDocument(string iDocumentName, bool iForceSave)
        {
            EnvDTE.Document vDoc = FindDocument(iDocumentName);

            if (vDoc != null)
            {
                if (iForceSave)
                {
                    vDoc.Saved = true;
                }
                else
                {
                    
                    if (!vDoc.Saved)
                    {
                        try
                        {
                            vDoc.Save("");
                        }
                        catch
                        { }
                        
                        
                    }
                    
                    
                }

            }
        }

        /// <summary>
        /// Returns true when the document is not open, so closed documents count as saved.
        /// </summary>
        public bool IsDocumentSaved(string iDocumentName)
        {
            EnvDTE.Document vDoc = FindDocument(iDocumentName);
            if (vDoc != null)
            {
                return vDoc.Saved;
            }

            return true;
        }

        /// <summary>
        /// Returns S_OK without doing anything; the factory holds no resources here that need
        /// releasing.
        /// </summary>
        public int Close()
        {

            return VSConstants.S_OK;
        }

        #endregion

        #region IVsEditorFactory implementation
        /// <summary>
        /// Outputs are set before any check, so every return path, including the error paths,
        /// leaves defined values. The returned doc data is the text buffer's IUnknown, and the doc
        /// view is the controller's design view.
        /// </summary>
        public int CreateEditorInstance(uint grfCreateDoc,
            string pszMkDocument, string pszPhysicalView, IVsHierarchy pvHier,
            uint itemid, System.IntPtr punkDocDataExisting, out System.IntPtr ppunkDocView,
            out System.IntPtr ppunkDocData, out string pbstrEditorCaption,
            out Guid pguidCmdUI, out int pgrfCDW)
        {

            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = GuidList.guidCodeGenPlatformEditorFactory;
            pgrfCDW = 0;
            pbstrEditorCaption = "";

            try
            {

                // Runs before the arguments are checked. Any exception it throws lands in the
                // catch blocks below and gives E_FAIL.
                VSDPackage.CustoSwitcherService.CheckLicenseSwitcher();

                IVsTextLines vTextLines = null;


                // Validate inputs
                if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
                {
                    // A request that has neither CEF_OPENFILE nor CEF_SILENT set is refused.
                    return VSConstants.E_INVALIDARG;
                }
                // With no existing doc data a new text buffer is made. Existing doc data must be
                // an IVsTextLines, otherwise VS_E_INCOMPATIBLEDOCDATA is returned.
                if (punkDocDataExisting == IntPtr.Zero)
                {
                    // Create a new IVsTextLines buffer.
                    vTextLines = _codeWindowUtils.CreateTextBuffer();
                }
                else
                {
                    // Use the existing text buffer
                    vTextLines = Marshal.GetObjectForIUnknown(punkDocDataExisting) as IVsTextLines;
                    if (vTextLines == null)
                        return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
                }

                // Assign docData IntPtr to either existing docData or the new text buffer
                ppunkDocData = Marshal.GetIUnknownForObject(vTextLines);

                // The buffer's IUnknown pointer is the dictionary key, so a buffer that already
                // has a controller gets that same controller and its single design view back.
                VSDEditorController vEditorController = null;


                if (_editorControllers.ContainsKey(ppunkDocData))
                {
                    vEditorController = _editorControllers[ppunkDocData];
                }
                else
                {
                    // Create the Document (editor)
                    vEditorController = new VSDEditorController(_serviceProvider,this, vTextLines, pszMkDocument);
                    // These handlers remove the controller and its code window cookies from the
                    // maps when it or its code view closes.
                    vEditorController.Closed += new EventHandler(controller_Closed);
                    vEditorController.CodeViewClosed += new CodeEditorClosingHandler(controller_CodeViewClosed);
                    _editorControllers[ppunkDocData] = vEditorController;                    
                }
                
                VSDEditorDesignView vDesignEditor = vEditorController.DesignEditor;
                ppunkDocView = Marshal.GetIUnknownForObject(vDesignEditor);
                // Caption suffix that the shell shows after the document name.
                pbstrEditorCaption = " [Design]";

                return VSConstants.S_OK;
            }
            catch (System.NotSupportedException vex)
            {
                // Expected failures show only their message; any other exception shows the full
                // failure. All of them return E_FAIL.
                VSDMessaging.ShowErrorMessage(vex.Message);
                return VSConstants.E_FAIL;
            }
            catch (VSDErrorException vex)
            {
                VSDMessaging.ShowErrorMessage(vex.Message);
                return VSConstants.E_FAIL;
            }
            catch (Exception e)
            {
                VSDMessaging.ShowFailureMessage(e); 
                return VSConstants.E_FAIL;
            }
        }

        /// <summary>
        /// Six logical views are accepted, and all map to the null physical view, meaning the one
        /// design view. Any other view gets E_NOTIMPL.
        /// </summary>
        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;    // initialize out parameter
             
            // we support only a single physical view
            if (rguidLogicalView.Equals(VSConstants.LOGVIEWID_Primary))
                return VSConstants.S_OK;        // primary view uses NULL as pbstrPhysicalView
            else if (rguidLogicalView.Equals(VSConstants.LOGVIEWID_Designer))
                return VSConstants.S_OK;        // primary view uses NULL as pbstrPhysicalView
            else if (rguidLogicalView.Equals(VSConstants.LOGVIEWID_Code))
                return VSConstants.S_OK;        // primary view uses NULL as pbstrPhysicalView
            else if (rguidLogicalView.Equals(VSConstants.LOGVIEWID_Debugging))
                return VSConstants.S_OK;
            else if (rguidLogicalView.Equals(VSConstants.LOGVIEWID_UserChooseView))
                return VSConstants.S_OK;
            else if (rguidLogicalView.Equals(VSConstants.LOGVIEWID_TextView))
                return VSConstants.S_OK;
            else
                return VSConstants.E_NOTIMPL;   // you must return E_NOTIMPL for any unrecognized rguidLogicalView values
        }

        /// <summary>
        /// Called by the shell once the factory is registered: takes the services the editors use
        /// and listens to the running documents and to the solution.
        /// </summary>
        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            // Must come first, because the following lines reach their services through
            // GetVSService, which uses this provider.
            _serviceProvider = new ServiceProvider(psp);
            _codeWindowUtils = new VSDCodeWindowUtils(_serviceProvider, psp);
            _toolboxController = new VSDToolboxController();
            _dte = GetVSService(typeof(EnvDTE._DTE)) as EnvDTE.DTE;

            IVsRunningDocumentTable vRdt = (IVsRunningDocumentTable)GetVSService(typeof(SVsRunningDocumentTable));
            // From now on, running document table events for every document reach the On… handlers
            // below, not only events for .dsgen files.
            vRdt.AdviseRunningDocTableEvents(this, out _rdtCookie);

            // The events object is kept in a field, otherwise the handlers go with it.
            _solutionEvents = _dte.Events.SolutionEvents;
            // Opened recomputes the workspace from the new solution path; AfterClosing only
            // updates the menu state.
            _solutionEvents.Opened += new _dispSolutionEvents_OpenedEventHandler(SolutionEvents_Opened);
            _solutionEvents.AfterClosing += new _dispSolutionEvents_AfterClosingEventHandler(SolutionEvents_AfterClosing);

            return VSConstants.S_OK;
        }

        #endregion IVsEditorFactory implementation


        #region Private
        /// <summary>
        /// Dropping the cookie stops later saves of that window from being forwarded to the
        /// controller in OnAfterSave.
        /// </summary>
        private void controller_CodeViewClosed(VSDEditorController iParentController, VSDEditorCodeView iCodeView)
        {
            if (_codeWndCookies.ContainsKey(iCodeView.DocCookie)) _codeWndCookies.Remove(iCodeView.DocCookie);

        }


        /// <summary>
        /// Removes the controller under the pointer and cookie it recorded. A controller that was
        /// never shown has cookie 0, which is simply not found. The active references are cleared
        /// only if they pointed at this controller.
        /// </summary>
        void controller_Closed(object sender, EventArgs e)
        {
            VSDEditorController vEditor = (VSDEditorController)sender;

            _editorControllers.Remove(vEditor.DocDataPtr);

            _documentsCookies.Remove(vEditor.DocumentCookie);

            

            if (vEditor == _activeController)
            {
                _activeController = null;
                _activeDesignView = null;
            }
        }

        /// <summary>
        /// The workspace and the extension state are left as they are; only the flag and the menus
        /// change.
        /// </summary>
        private void SolutionEvents_AfterClosing()
        {
            _solutionLoaded = false;
            VSDPackage.UpdateMenuVisibility();
        }

        /// <summary>
        /// PrepareExtensions resets the extension flag when the path matches, so the extensions
        /// load lazily on the next ExtensionLoader read.
        /// </summary>
        private void SolutionEvents_Opened()
        {
            _solutionLoaded = true;
            PrepareExtensions();
        }

        /// <summary>
        /// Derives the workspace from the solution path. For C:\ws\ToolsData\VisualStudioX\x.sln
        /// the split gives five parts, the third part from the end is "toolsdata" and the second
        /// begins with "visualstudio". The count is 5 + 13 + 9 + 3 for the separators, which makes
        /// 30. The path has 35 characters, so the result is "C:\ws" with no trailing backslash.
        /// </summary>
        private void PrepareExtensions()
        {
            /*
             * Check is the solution path correspond to xx/..VSData/.../.../VisualStudioNNNN/....sln
             * In this case _currentWorkspace = xx/...VSData/.../....
             */


            _currentWorkspace = null;

            // The workspace was cleared just above, so a path that does not match leaves it null,
            // and the running document table handlers then stay idle.
            string vSolutionName = _dte.Solution.FullName;

            string[] vDirs = vSolutionName.Split('\\');

            if (vDirs != null && vDirs.Length >= 4)
            {


                int vLen = vDirs.Length;

                if (vDirs[vLen - 3].ToLower() == "toolsdata" && vDirs[vLen - 2].ToLower().StartsWith("visualstudio"))
                {
                    int vCountChar = vDirs[vLen - 1].Length + vDirs[vLen - 2].Length + vDirs[vLen - 3].Length + 3;

                    string vWorkspaceDir = vSolutionName.Substring(0, vSolutionName.Length - vCountChar);

                    // The workspace was set to null above and a substring is never null, so a
                    // matching path always resets the extension flag here.
                    if (vWorkspaceDir != _currentWorkspace)
                    {
                        _currentWorkspace = vWorkspaceDir;
                        _extensionsLoaded = false;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Marks the extensions as not loaded, so the next ExtensionLoader read runs InitExtensions
        /// again.
        /// </summary>
        public static void ResetExtensions()
        {
            _extensionsLoaded = false;
        }


        /// <summary>
        /// Acts only when a workspace is set and the loader has definitions. It hands the same
        /// service provider to each extension factory in turn, then marks the extensions loaded and
        /// refreshes the menus. Otherwise the flag stays as it was.
        /// </summary>
        public static void InitExtensions(VSDServiceProvider iServiceProvider)
        {
            if (_currentWorkspace != null && _extensionLoader.ExtensionsDefinitions != null)
            {
                foreach (VSDIExtensionFactory vExtFactory in _extensionLoader.ExtensionsDefinitions)
                {

                    vExtFactory.InitExtension(iServiceProvider);
                }
                _extensionsLoaded = true;
                VSDPackage.UpdateMenuVisibility();
            }
        }

        #endregion

        #region IVsRunningDocTableEvents members

        /// <summary>
        /// Handles a rename of a known design document. The attribute flags must equal
        /// RDTA_MkDocument exactly, so a notification that carries other attribute bits as well is
        /// ignored.
        /// </summary>
        public int OnAfterAttributeChange(uint docCookie, uint grfAttribs)
        {
            VSDEditorController vEditorController;
            if (_currentWorkspace == null) return VSConstants.S_OK;
            uint vFlags, vWriteLocks, vReadLocks;
            string vDocPath;
            IVsHierarchy vHierarchy;
            uint vItemId;
            IntPtr vpunk;

            try
            {
                if (grfAttribs == (uint)__VSRDTATTRIB.RDTA_MkDocument)   // __VSRDTATTRIB = only documents with RDTA_MkDocument set should be added to this list
                {
                    if (_documentsCookies.TryGetValue(docCookie, out vEditorController))
                    {
                        // Handles the rename of a .dsgen document that is already tracked: the new
                        // moniker is read from the table and stored in the controller's
                        // DocumentName.
                        IVsRunningDocumentTable vRdt = _serviceProvider.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
                        if (null == vRdt)
                            return VSConstants.S_OK;

                        vpunk = IntPtr.Zero;
                        vRdt.GetDocumentInfo(docCookie, out vFlags, out vReadLocks, out vWriteLocks, out vDocPath, out vHierarchy, out vItemId, out vpunk);
                        // GetDocumentInfo returns an AddRef'd doc data pointer; only the path is
                        // needed, so the reference is released at once.
                        if (IntPtr.Zero != vpunk) Marshal.Release(vpunk);
                        vEditorController.DocumentName = vDocPath;

                    }

                }
            }
            catch (System.Exception ex)
            {
                VSDMessaging.ShowFailureMessage(ex);
            }

            return VSConstants.S_OK;
        }

        public int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
        {

            return VSConstants.S_OK;
        }

        public int OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Forwards saves in both directions. Saving a bound code window saves the design document
        /// if it is dirty. Saving a design document only marks its .cpp and .h documents as saved
        /// and then calls the controller's OnSaving.
        /// </summary>
        public int OnAfterSave(uint docCookie)
        {
            VSDEditorController vController = null;

            if (_currentWorkspace == null) return VSConstants.S_OK;

            try
            {

                if (_codeWndCookies.TryGetValue(docCookie, out vController))
                {
                    // A cookie that matches a code editor which is not Opened leaves the design
                    // document untouched.
                    if (docCookie == vController.CodeImplementEditor.DocCookie && !vController.CodeImplementEditor.Opened)
                    {
                        return VSConstants.S_OK;
                    }
                    else if (docCookie == vController.CodeHeaderEditor.DocCookie && !vController.CodeHeaderEditor.Opened)
                    {
                        return VSConstants.S_OK;
                    }

                    SaveDocument(vController.DocumentName, false);
                }
                else if (_documentsCookies.TryGetValue(docCookie, out vController))
                {
                    
                    // Forced SaveDocument calls: the code documents are marked Saved, not written
                    // to disk.
                    if (vController.CodeImplementDocumentName != null)
                    {
                        SaveDocument(vController.CodeImplementDocumentName, true);
                    }

                    if (vController.CodeHeaderDocumentName != null)
                    {
                        SaveDocument(vController.CodeHeaderDocumentName, true);
                    }

                    vController.OnSaving();
                }


            }
            catch (System.Exception ex)
            {
                VSDMessaging.ShowFailureMessage(ex);
            }

            return VSConstants.S_OK;


        }

        /// <summary>
        /// Binds the window being shown. A .dsgen window becomes the active design view and gets
        /// its cookie recorded. A .cpp or .h window is bound to the code editor of the controller
        /// that names it, or its design file is opened if one can be found.
        /// </summary>
        public int OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
        {
            // Cleared on every call, even before the workspace check, so QueryService answers only
            // while a design window is the one last shown.
            _activeController = null;

            if (_currentWorkspace == null) return VSConstants.S_OK;

            try
            {
                IVsRunningDocumentTable vRdt;

                vRdt = _serviceProvider.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;

                if (null == vRdt) return VSConstants.S_OK;

                uint vFlags, vReadLocksCount, vEditLocksCount;
                string vFullName;
                IVsHierarchy vHierarchy;
                uint vItemId;

                IntPtr vDocData = IntPtr.Zero;
                
                vRdt.GetDocumentInfo(docCookie, out vFlags, out vReadLocksCount, out vEditLocksCount,
                        out vFullName, out vHierarchy, out vItemId, out vDocData);
                // Only the pointer's value is used below, as a key; the reference is given back.
                if (IntPtr.Zero != vDocData) Marshal.Release(vDocData);

                

                // Lower-cased once for the extension and name checks below; DocumentOpened still
                // gets the original spelling.
                string vLowerName = vFullName.ToLower();

                // Raised for the first show of any document, not only design documents.
                if (fFirstShow != 0 && DocumentOpened != null)
                {
                    DocumentOpened(vFullName);
                }

                if (vLowerName.EndsWith(".dsgen"))
                {
                    VSDEditorController vController;

                    // Only .dsgen buffers that CreateEditorInstance has seen are found here; any
                    // other .dsgen window is ignored.
                    if (_editorControllers.TryGetValue(vDocData, out vController))
                    {
                        // When a controller's document gets a new cookie, the old one is removed,
                        // so each controller keeps a single cookie in the map.
                        if (vController.DocumentCookie != docCookie)
                        {
                            if (vController.DocumentCookie != 0)
                            {
                                _documentsCookies.Remove(vController.DocumentCookie);
                            }

                            vController.DocumentCookie = docCookie;
                            _documentsCookies[docCookie] = vController;
                        }

                        // The previous design view loses focus before the new one activates.
                        // Showing the same view again skips both calls.
                        if (_activeDesignView != null && vController.DesignEditor != _activeDesignView)
                        {
                            _activeDesignView.LostFocus();
                        }

                        if (vController.DesignEditor != _activeDesignView)
                        {
                            vController.DesignEditor.Activate();
                        }

                        _activeDesignView = vController.DesignEditor;
                        _activeController = vController;
                        // Package services stay added while a design view is active; the else
                        // branch removes them when another window is shown.
                        _parentPackage.AddVSServices();


                    }
                }
                else
                {

                    // Any window that is not .dsgen ends the active design view, even when the
                    // window has nothing to do with design documents.
                    if (_activeDesignView != null)
                    {
                        _parentPackage.RemoveVSServices();
                        _activeDesignView.LostFocus();
                        _activeDesignView = null;
                    }




                    //this code handle the opening action of code windows (.cpp and .h).
                    // handle the binding of the ide code window with the internal window.
                    if (vLowerName.EndsWith(".cpp") || vLowerName.EndsWith(".h"))
                    {
                        bool vIsHeader = vLowerName.EndsWith(".h");
                        bool vIsImplementation = vLowerName.EndsWith(".cpp");

                        VSDEditorController vSelectedController = null;
                        // The first controller whose header or implementation name matches
                        // case-insensitively wins. Controllers whose code name is null are
                        // skipped.
                        foreach (VSDEditorController vController in _editorControllers.Values)
                        {
                            if (vIsHeader)
                            {
                                if (vController.CodeHeaderDocumentName != null && (vController.CodeHeaderDocumentName.ToLower() == vLowerName))
                                {
                                    vSelectedController = vController;
                                    break;
                                }
                            }
                            else
                            {
                                if (vController.CodeImplementDocumentName != null && (vController.CodeImplementDocumentName.ToLower() == vLowerName))
                                {
                                    vSelectedController = vController;
                                    break;
                                }
                            }
                        }

                        if (vSelectedController != null)
                        {
                            // The design document's DTE document, used below to see whether the
                            // design side has unsaved changes.
                            EnvDTE.Document vDoc = FindDocument(vSelectedController.DocumentName);

                            if (vIsImplementation)
                            {
                                // An implementation editor that is already open keeps its binding.
                                // Otherwise the shell's buffer and code window from this frame are
                                // attached to it, and the cookie is recorded so OnAfterSave can
                                // forward saves.
                                if (vSelectedController.CodeImplementEditor.Opened) 
                                    return VSConstants.S_OK;
                                vSelectedController.CodeImplementEditor.DocCookie = docCookie;
                                _codeWndCookies[docCookie] = vSelectedController;

                                Object vDocTextBuffer;
                                Object vCodeWindow;

                                pFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out vDocTextBuffer);
                                pFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out vCodeWindow);

                                IVsTextLines vTextBuffer = (IVsTextLines)vDocTextBuffer;
                                IVsCodeWindow vWindow = (IVsCodeWindow)vCodeWindow;

                                vSelectedController.CodeImplementEditor.Initialize(vTextBuffer, vWindow, pFrame);
                                // When the design document is clean, the code document's dirty
                                // flag is cleared as well; a forced SaveDocument only sets Saved.
                                if (vDoc != null && vDoc.Saved)
                                {
                                    SaveDocument(vSelectedController.CodeImplementDocumentName, true);
                                }
                            }
                            else
                            {
                                // Same binding steps as for the implementation editor, applied to
                                // the header editor.
                                if (vSelectedController.CodeHeaderEditor.Opened) 
                                    return VSConstants.S_OK;
                                vSelectedController.CodeHeaderEditor.DocCookie = docCookie;
                                _codeWndCookies[docCookie] = vSelectedController;

                                Object vDocTextBuffer;
                                Object vCodeWindow;

                                pFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out vDocTextBuffer);
                                pFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out vCodeWindow);

                                IVsTextLines vTextBuffer = (IVsTextLines)vDocTextBuffer;
                                IVsCodeWindow vWindow = (IVsCodeWindow)vCodeWindow;

                                vSelectedController.CodeHeaderEditor.Initialize(vTextBuffer, vWindow, pFrame);
                                if (vDoc != null && vDoc.Saved)
                                {
                                    SaveDocument(vSelectedController.CodeHeaderDocumentName, true);
                                }
                            }
                        }
                        else
                        {
                            //check if it's a generated file to attach with a dsgen file
                            string vDSGenFilename = GetDSGenNameFromCodeFile(vLowerName);
                            // The code file maps to no design file on disk, so the window is left
                            // as an ordinary text editor.
                            if (string.IsNullOrEmpty(vDSGenFilename)) return VSConstants.S_OK;

                            try
                            {
                                // On first show the design file is opened in the designer, then
                                // the code file is opened again in the text view. Any failure in
                                // either call is ignored.
                                if (fFirstShow != 0)
                                    _dte.ItemOperations.OpenFile(vDSGenFilename, EnvDTE.Constants.vsViewKindDesigner);

                                _dte.ItemOperations.OpenFile(vFullName, EnvDTE.Constants.vsViewKindTextView);
                            }
                            catch
                            { }
                        }


                    }
                }
            }
            catch (System.Exception ex)
            {
                VSDMessaging.ShowFailureMessage(ex);
            }
            return VSConstants.S_OK;
        }

        public int OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Maps a generated code file to its .dsgen file. A .cpp file is accepted only from
        /// …\LocalGenerated\&lt;OS&gt;\. A .h file is accepted from there or from PrivateGenerated,
        /// ProtectedGenerated or PublicInterfaces. foo.cpp or foo.h both become "foo." + "DSGen".
        /// </summary>
        private string GetDSGenNameFromCodeFile(string iFilename)
        {
            FileInfo vInfo = new FileInfo(iFilename);

            DirectoryInfo vParent = vInfo.Directory;


            // The file's own folder must be named exactly like the OSExtension value. If the
            // variable is unset, that value is null, and every lookup returns null.
            if (vParent.Name != OSExtension) return null;


            vParent = vParent.Parent;

            if (vParent == null) return null;

            string vExtensionName = vInfo.Extension.ToLower();
            string vDSGenParentName = null;
            string vExtensionDirName = null;
            string vLowerDirName = vParent.Name.ToLower();

            if (vLowerDirName == "localgenerated")
            {
                if (vParent.Parent == null) return null;

                // For LocalGenerated the extension folder is two levels above the OS folder, and
                // the design file is expected directly under its src folder.
                vExtensionDirName = vParent.Parent.FullName;
            }
            else if (vExtensionName == ".h")
            {
                if (vLowerDirName == "privategenerated")
                {
                }
                else if (vLowerDirName == "protectedgenerated")
                {
                }
                else if (vLowerDirName == "publicinterfaces")
                {
                }
                else
                {
                    return null;
                }

                if (vParent.Parent == null) return null;

                // For the three header folders, the parent folder's subfolders are searched
                // instead of a fixed path.
                vDSGenParentName = vParent.Parent.FullName;



            }
            else
            {
                return null;
            }


            string vDSGenName;

            // Cutting "cpp" (3 characters) or "h" (1 character) keeps the dot: "foo.cpp" gives
            // "foo.", then "foo.DSGen".
            if (vExtensionName == ".cpp")
                vDSGenName = vInfo.Name.Substring(0, vInfo.Name.Length - 3);
            else
                vDSGenName = vInfo.Name.Substring(0, vInfo.Name.Length - 1);

            vDSGenName += "DSGen";

            if (vExtensionDirName != null)
            {
                string vDSGenFilePath = vExtensionDirName + "\\src\\" + vDSGenName;

                if (!File.Exists(vDSGenFilePath)) return null;

                return vDSGenFilePath;
            }


            DirectoryInfo vDirInfo = new DirectoryInfo(vDSGenParentName);

            DirectoryInfo[] vDSDirs = vDirInfo.GetDirectories();

            if (vDSDirs != null)
            {
                foreach (DirectoryInfo vSubDS in vDSDirs)
                {
                    // Only subfolders whose lower-cased name contains ".m" are searched. The first
                    // one holding src\<name>DSGen is returned, in the order GetDirectories lists
                    // them.
                    if (!vSubDS.Name.ToLower().Contains(".m"))
                        continue;

                    string vDSDSGenFilePath = vSubDS.FullName + "\\src\\" + vDSGenName;

                    if (File.Exists(vDSDSGenFilePath))
                        return vDSDSGenFilePath;
                }
            }
            return null;

        }

        #endregion


        #region "DTE features"

        /// <summary>
        /// Linear, case-insensitive scan over the documents DTE has open; returns null when none
        /// matches. If iDocumentName is null and any document is open, this throws.
        /// </summary>
        private EnvDTE.Document FindDocument(string iDocumentName)
        {

            foreach (EnvDTE.Document vDoc in _dte.Documents)
            {
                if (vDoc.FullName.ToLower() == iDocumentName.ToLower())
                {
                    return vDoc;
                }
            }

            return null;
        }

        /// <summary>
        /// Closes the document without saving, so unsaved edits in it are lost. Does nothing if it
        /// is not open.
        /// </summary>
        internal void CloseCodeFile(string iDocumentName)
        {
            EnvDTE.Document vDoc = FindDocument(iDocumentName);
            if (vDoc != null)
            {
                vDoc.Close(vsSaveChanges.vsSaveChangesNo);
            }
        }


        /// <summary>
        /// Acts only when the solution knows the item: it is removed from the project first, then
        /// the file is deleted. A failed delete is reported with a localised message, and the item
        /// stays removed.
        /// </summary>
        internal void DeleteCodeFile(string iDocumentName)
        {
            EnvDTE.ProjectItem vItem = _dte.Solution.FindProjectItem(iDocumentName);


            if (vItem != null)
            {
                vItem.Remove();
                try { File.Delete(iDocumentName); }
                catch {
                    VSDMessaging.ShowNLSErrorMessage("VSDPlatformMsg", "CantDeleteGenFile", iDocumentName);
                }

            }



        }

        /// <summary>
        /// Creates an empty file, and any missing folders, when the file does not exist. It then
        /// adds the file under the parent item in DTE, saves the project, and reloads the project
        /// file through MSBuild to rewrite the DependentUpon metadata. COM and argument exceptions
        /// are swallowed, so the file on disk stays even if the project update fails.
        /// </summary>
        internal void CreateCodeFile(string iCodeDocumentName, string iParentDocumentName)
        {

            FileInfo vInfo = new FileInfo(iCodeDocumentName);

            if (!vInfo.Exists)
            {
                vInfo.Directory.Create();
                FileStream vStream = File.Create(iCodeDocumentName);
                vStream.Close();
            }


            EnvDTE.ProjectItem vItem = _dte.Solution.FindProjectItem(iParentDocumentName);

            // A parent that is not in the solution, or that cannot hold child items, leaves the
            // new file on disk but outside the project.
            if (vItem == null) return;

            if (vItem.ProjectItems == null)
            {
                return;
            }

            try
            {
                EnvDTE.ProjectItem vNewItem = vItem.ProjectItems.AddFromFile(iCodeDocumentName);

                vItem.ContainingProject.Save("");


                // Loads the project file into the global collection; it is unloaded again once the
                // DependentUpon values have been saved.
                Microsoft.Build.Evaluation.Project vProject = new Microsoft.Build.Evaluation.Project(vItem.ContainingProject.FullName);



                //Customize code cpp/ code h files.
                //.cpp and .h must be children of the .DSGen node.
                foreach (Microsoft.Build.Evaluation.ProjectItem vPItem in vProject.GetItems("None"))
                {

                    string vDocumentPath = vPItem.EvaluatedInclude;
                    // A case-sensitive check, so only includes ending exactly in ".DSGen" are
                    // handled.
                    if (vDocumentPath.EndsWith(".DSGen"))
                    {
                        // Keeps the text after the last backslash, so "sub\foo.DSGen" gives
                        // "foo.DSGen". With no backslash, LastIndexOf returns -1 and the whole
                        // include is kept.
                        string vDSGenFileName = vDocumentPath.Substring(vDocumentPath.LastIndexOf("\\") + 1);

                        foreach (Microsoft.Build.Evaluation.ProjectItem vCompile in vProject.GetItems("ClCompile"))
                        {
                            if (vCompile.HasMetadata("DependentUpon"))
                            {
                                Microsoft.Build.Evaluation.ProjectMetadata vMetaData = vCompile.GetMetadata("DependentUpon");
                                string vDependentUpon = vCompile.GetMetadataValue("DependentUpon");

                                // DependentUpon entries holding only the design file name are
                                // replaced by its include path, so the .cpp and .h files show
                                // under the design file node; the project is saved below.
                                if (vDependentUpon.Equals(vDSGenFileName))
                                {
                                    vMetaData.UnevaluatedValue = vDocumentPath;
                                }

                            }
                        }

                        // Same rewrite for header items as for the ClCompile items above.
                        foreach (Microsoft.Build.Evaluation.ProjectItem vCompile in vProject.GetItems("ClInclude"))
                        {
                            if (vCompile.HasMetadata("DependentUpon"))
                            {
                                Microsoft.Build.Evaluation.ProjectMetadata vMetaData = vCompile.GetMetadata("DependentUpon");
                                string vDependentUpon = vCompile.GetMetadataValue("DependentUpon");

                                if (vDependentUpon.Equals(vDSGenFileName))
                                {
                                    vMetaData.UnevaluatedValue = vDocumentPath;
                                }

                            }
                        }


                    }
                }

                // The changed DependentUpon entries are written before the project is unloaded, so
                // that loading it again later reads them from disk rather than the cached copy.
                vProject.Save();
                ProjectCollection.GlobalProjectCollection.UnloadProject(vProject);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            catch (System.ArgumentException)
            {
            }

        }
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Query service with service provider
        /// </summary>
        /// <param name="guidService"></param>
        /// <param name="riid"></param>
        /// <param name="ppvObject"></param>
        /// <returns></returns>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            
            // Only the event binding service is answered, and only from the active design view.
            // Every other request returns E_NOINTERFACE with a null pointer.
            if (guidService == typeof(IEventBindingService).GUID)
            {
                if (_activeController != null)
                {
                    // Asks the active controller's design view for its event binding service.
                    // Marshal.GetIUnknownForObject returns an AddRef'd pointer that becomes the
                    // caller's to release.
                    object ibrs = _activeController.DesignEditor.GetService(typeof(IEventBindingService));

                    ppvObject = Marshal.GetIUnknownForObject(ibrs);

                }

            }
            return (IntPtr.Zero == ppvObject) ? VSConstants.E_NOINTERFACE : VSConstants.S_OK;
        }
        #endregion

        #region IMenuCallbackProvider

        /// <summary>
        /// Closes every open .dsgen document, saving the dirty ones first, and then marks the
        /// extensions as not loaded so they reinitialise. Confirmation is asked only if at least
        /// one .dsgen document is open, and the default answer is No.
        /// </summary>
        public void Refresh()
        {
            try
            {
                bool vFASDGenOpened = false;

                foreach (EnvDTE.Document vDoc in _dte.Documents)
                {
                    string vDocName = vDoc.FullName.ToLower();

                    if (vDocName.EndsWith(".dsgen"))
                    {
                        vFASDGenOpened = true;
                        break;

                    }
                }

                if (vFASDGenOpened)
                {
                    string vMessage = "This will save and close every opened DSGen file. Do you want to proceed?";


                    // Any answer other than Yes leaves all documents open and the extensions as
                    // they were.
                    DialogResult vResult = VSDMessaging.ShowYesNoMessage(vMessage, DialogResult.No);

                    if (vResult != DialogResult.Yes)
                        return;
                }


                foreach (EnvDTE.Document vDoc in _dte.Documents)
                {
                    string vDocName = vDoc.FullName.ToLower();

                    if (vDocName.EndsWith(".dsgen"))
                    {
                        if (!vDoc.Saved)
                        {
                            vsSaveStatus vSaveStatus = vsSaveStatus.vsSaveCancelled;

                            bool vOkFlag = true;
                            try
                            {
                                vSaveStatus = vDoc.Save("");
                            }
                            catch { vOkFlag = false; }

                            // The first save that throws or does not succeed stops the loop and
                            // shows a message. Documents already closed stay closed, and the
                            // extensions are not reset.
                            if (!vOkFlag || vSaveStatus != vsSaveStatus.vsSaveSucceeded)
                            {
                                VSDMessaging.ShowNLSMessage("VSDPlatformMsg", "RefreshAbort", vDoc.FullName);
                                return;
                            }
                        }

                        vDoc.Close(vsSaveChanges.vsSaveChangesNo);


                    }
                }

                // The next ExtensionLoader read runs InitExtensions again with the current
                // workspace.
                ResetExtensions();

                return;
            }
            catch (System.Exception ex)
            {
                VSDMessaging.ShowFailureMessage(ex);
            }
        }

        #endregion IMenuCallbackProvider

        #region VSDIEngineVSEnvironment members

        /// <summary>
        /// Answers four service types. The processor factory and the text buffer factory are new
        /// instances on each call; the switcher service and this factory are shared. Any other type
        /// gives null.
        /// </summary>
        public object GetVSDService(Type iServiceType)
        {
            if (iServiceType == typeof(VSDICustoSwitcherService))
            {
                return VSDPackage.CustoSwitcherService;
            }
            else if(iServiceType == typeof(MTLIProcessorFactory))
            {
                return new VSDProcessorFactory();
            }
            else if(iServiceType == typeof(VSDIEngineVSEnvironment))
            {
                return this;
            }
            else if (iServiceType == typeof(VSDITextBufferFactory))
            {
                return new VSDTextBufferFactory(this);
            }
            
            return null;
        }

        /// <summary>
        /// Raised from OnBeforeDocumentWindowShow with the document's full name the first time any
        /// document window is shown.
        /// </summary>
        public event VSDDocumentOpenedHandler DocumentOpened;

        /// <summary>
        /// Returns null unless the document is open in DTE, has a document window whose moniker
        /// matches case-insensitively, and has IVsTextLines as its doc data. Otherwise the three
        /// are wrapped in a VSDDocumentHandler.
        /// </summary>
        public VSDIDocumentController GetDocument(string iFullName)
        {
            EnvDTE.Document vDoc = FindDocument(iFullName);

            if (vDoc == null) return null;

            IVsUIShell vShell = (IVsUIShell)GetVSService(typeof(SVsUIShell));

            IEnumWindowFrames vEnumFrame;

            // Get enumeration of doc windows

            vShell.GetDocumentWindowEnum(out vEnumFrame);

            // Next fills this array with one frame per call, so the loop stops at the first match
            // or when no frame is returned.
            IVsWindowFrame[] vFrames = new IVsWindowFrame[1];
            


            int vRes;
            uint vFetched;
            IVsWindowFrame vTargetFrame = null;

            for (vRes = vEnumFrame.Next(1, vFrames, out vFetched); vRes == VSConstants.S_OK &&
                         vFetched == 1; vRes = vEnumFrame.Next(1, vFrames, out vFetched))
            {
                object vFullPath;

                vFrames[0].GetProperty((int)__VSFPROPID.VSFPROPID_pszMkDocument, out vFullPath);

                string vDocumentPath = (string)vFullPath;


                if (vDocumentPath.ToLower() == iFullName.ToLower())
                {
                    vTargetFrame = vFrames[0];
                    break;
                }
            }

            if (vTargetFrame == null) return null;

            object vpDocData;
            vTargetFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out vpDocData);

            IVsTextLines vTextLines = vpDocData as IVsTextLines;

            if (vTextLines == null) return null;

            return new VSDDocumentHandler(vDoc, vTextLines, vTargetFrame);
        }

        #endregion

        #region VSDEnvironmentEnvironment members

        /// <summary>
        /// Setting Saved to false makes DTE treat the document as modified. Does nothing if the
        /// document is not open.
        /// </summary>
        internal void MarkDocumentAsDirty(string iDocumentName)
        {
            EnvDTE.Document vDoc = FindDocument(iDocumentName);
            if (vDoc != null)
            {
                vDoc.Saved = false;
            }
        }

        #endregion
    }
}
