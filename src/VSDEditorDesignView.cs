/*
 * Hosts a design surface supplied by an extension inside a Visual Studio document window and
 * connects it to IDE services: command routing for Undo and Redo, the toolbox, the Properties
 * window selection and service lookup. The constructor wires the controller, messaging, toolbox
 * controller and undo manager. SetSite then supplies the IDE service provider, Init binds the
 * extension's properties, toolbox and command users and puts its view into a container panel, and
 * CreatePaneWindow parents that panel. Activate and LostFocus load and release toolbox items.
 * Shared flags gate toolbox events and suppress echoes of selection pushes, and an attached
 * command listener takes over command handling. Caught exceptions go to the messaging handler's
 * ThrowFailure.
 */
using System;
using Microsoft.VisualStudio;

namespace com.quavanex.alsavel.codegen.Infra
{
    /// <summary>
    /// The class serves as window pane, command target, toolbox user and service provider for a
    /// single editor session, and is also the controller object that the extension calls back into
    /// for selection, toolbox and command-listener changes.
    /// </summary>
    internal sealed class VSDEditorDesignView : Microsoft.VisualStudio.Shell.Interop.IVsWindowPane, Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget, Microsoft.VisualStudio.Shell.Interop.IVsToolboxUser, Microsoft.VisualStudio.Shell.Interop.IVsToolboxActiveUserHook, Interfaces.VSDIEnginePropertiesController, Interfaces.VSDIEngineToolboxChange, VSDIOleCommandTargetUser, System.IServiceProvider
    {
        /// <summary>
        /// Raised by ClosePane with null event arguments so the owner can drop this view.
        /// </summary>
        public event EventHandler Closed;
        /// <summary>
        /// Supplies the messaging service, the editor factory used to test whether this is the
        /// active view, and the Discard call made on every refresh.
        /// </summary>
        private VSDEditorController _mainController;
        #region VSTools Services

        /// <summary>
        /// Microsoft's Service Provider
        /// </summary>
        private Microsoft.VisualStudio.Shell.ServiceProvider _vsServiceProvider;

        /// <summary>
        /// Selection container currently pushed to the properties window
        /// </summary>
        private Microsoft.VisualStudio.Shell.SelectionContainer _currentSelectionContainer;

        #endregion VSTools Services

        #region Winform-specific private members

        /// <summary>
        /// The top level control. Host for everything else
        /// </summary>
        private System.Windows.Forms.Control _editorView;

        /// <summary>
        /// Properties Menu Item
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _propertiesMenuItem;

        #endregion Winform-specific private members

        #region VisualEditor-specific private members

        /// <summary>
        /// Toolbox controller for this session
        /// </summary>
        private VSDToolboxController _toolboxController;

        /// <summary>
        /// Set by Init; Activate and LostFocus call into it without a null check, so Init must run
        /// before either of them.
        /// </summary>
        private Interfaces.VSDIExtensionDesignController _extensionDesignView = null;
        /// <summary>
        /// One delegate instance is kept so the same handler is attached to each new selection
        /// container built in OnSelectionChanged.
        /// </summary>
        private System.EventHandler _selectionEventHandler;
        private VSDIUndoManager _undoManager;
        private Interfaces.VSDIExtensionPropertiesUser _propertiesUser = null;
        private Interfaces.VSDIExtensionToolboxUser _toolboxUser = null;
        private Interfaces.VSDIExtensionCommandUser _commandUser = null;
        private Interfaces.VSDIMessaging _messagingHandler;
        /// <summary>
        /// The toolbox item last passed to the extension, compared by reference to drop repeated
        /// notifications.
        /// </summary>
        private Tools.VSDDataObject _selectedToolboxItem = null;
        /// <summary>
        /// True while OnSelectionChanged pushes a selection to the IDE, so the handler ignores the
        /// change events that push triggers.
        /// </summary>
        private bool _changingSelection = false;
        /// <summary>
        /// False until Activate finishes loading items, and reset by LostFocus; while false,
        /// ToolboxSelectionChanged ignores every event.
        /// </summary>
        private bool _canUseToolbox = false;
        /// <summary>
        /// The window handed to the IDE; it stays the same across Init calls while its single child
        /// view is replaced.
        /// </summary>
        private System.Windows.Forms.Panel _containerPanel;
        /// <summary>
        /// When set, QueryStatus and Exec forward every call to it and skip their own handling.
        /// </summary>
        private Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget _commandListener;

        #endregion VisualEditor-specific private members

        internal VSDEditorDesignView(VSDEditorController iMainController, VSDEditorFactory iEditorFactory, VSDIUndoManager iUndoManager)
        {
            //Create view container
            this._containerPanel = new System.Windows.Forms.Panel();
            this._containerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            //define internals
            this._mainController = iMainController;
            // The messaging handler is looked up once here; every catch block in the class reports
            // through it.
            this._messagingHandler = this._mainController.GetVSDService(typeof(Interfaces.VSDIMessaging)) as Interfaces.VSDIMessaging;
            this._toolboxController = iEditorFactory.ToolboxController;
            this._undoManager = iUndoManager;
            this._currentSelectionContainer = null;
            // Created once so the same instance can be attached to each selection container.
            this._selectionEventHandler = new System.EventHandler(this.selContainer_SelectedObjectsChanged);

            // Created once and shared by every context menu passed to AddPropertiesContextMenu.
            this._propertiesMenuItem = new System.Windows.Forms.ToolStripMenuItem("Properties Window");
            this._propertiesMenuItem.Click += new System.EventHandler(this._propertiesMenuItem_Click);
        }

        /// <summary>
        /// Binds a design controller from the extension to this pane; the three user objects may be
        /// null, and later code checks each one before use.
        /// </summary>
        internal void Init(Interfaces.VSDIExtensionDesignController iExtensionDesignView)
        {
            this._extensionDesignView = iExtensionDesignView;

            //Bind properties
            this._propertiesUser = this._extensionDesignView.GetPropertiesUser();
            this._toolboxUser = this._extensionDesignView.GetToolboxUser();
            this._commandUser = this._extensionDesignView.GetCommandUser();

            //Do the components - events        
            this._editorView = this._extensionDesignView.GetDesignView();

            // Layout is suspended while the old view is cleared and the new one added, so calling
            // Init again swaps the hosted view without an intermediate layout pass.
            this._containerPanel.SuspendLayout();
            this._containerPanel.Controls.Clear();
            this._containerPanel.Controls.Add(this._editorView);
            this._containerPanel.ResumeLayout(true);

            if (null != this._propertiesUser)
            {
                // Registers this pane as the receiver, so the extension reports its selection
                // through OnSelectionChanged.
                this._propertiesUser.SetChangeSelectionRcv(this);
            }

            this.RefreshView();
        }

        /// <summary>
        /// Cancels any pending command on the command user first, even when no site is set yet;
        /// toolbox loading and the extension's Activated call need the service provider, so without
        /// SetSite they are skipped.
        /// </summary>
        internal void Activate()
        {
            if (null != this._commandUser)
            {
                this._commandUser.Cancel();
            }

            if (null == this._vsServiceProvider)
            {
                return;
            }

            // Held false during insertion so toolbox selection events raised while items are being
            // added are ignored.
            this._canUseToolbox = false;

            if (null != this._toolboxUser)
            {
                Interfaces.VSDToolboxItem[] toolboxItems = this._toolboxUser.GetToolboxItems();
                this._toolboxController.InsertToolboxElements(toolboxItems, this._vsServiceProvider);
                // Registers this pane as the toolbox controller so the extension can call
                // ClearToolboxSelection.
                this._toolboxUser.SetToolboxController(this);
            }

            this._canUseToolbox = true;
            this._extensionDesignView.Activated();
        }

        /// <summary>
        /// Unlike Activate, this does not check for a site; it releases the toolbox items and tells
        /// the extension it lost focus.
        /// </summary>
        internal void LostFocus()
        {
            this._canUseToolbox = false;
            this._toolboxController.ReleaseToolboxElements();
            this._extensionDesignView.LostFocus();
        }

        internal void RefreshView()
        {
            // Repaints the hosted view and then calls Discard on the main controller.
            this._editorView.Invalidate();
            this._mainController.Discard();
        }

        #region Context Menu Events

        private void _propertiesMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {

                // Resolved through this class's GetService, which for this type falls through to
                // the IDE service provider.
                Microsoft.VisualStudio.Shell.Interop.IVsUIShell uiShell = this.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.IVsUIShell)) as Microsoft.VisualStudio.Shell.Interop.IVsUIShell;
                Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame frm;
                // FindToolWindow creates the properties window if needed; the pane is shown only
                // when the lookup returns S_OK.
                System.Guid guid = Microsoft.VisualStudio.VSConstants.StandardToolWindows.Properties;
                // FTW_fForceCreate makes the IDE create the Properties tool window if it does not
                // exist yet.
                int result = uiShell.FindToolWindow((uint)Microsoft.VisualStudio.Shell.Interop.__VSFINDTOOLWIN.FTW_fForceCreate, ref guid, out frm);
                if (VSConstants.S_OK == result)
                {
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(frm.Show());
                }
            }
            catch (System.Exception vsException)
            {
                // Any failure, including a failed Show, is passed to the messaging handler instead
                // of propagating to the menu.
                this._messagingHandler.ThrowFailure(vsException);
            }
        }
        #endregion Context Menu Events

        #region IOleCommandTarget implementations
        /// <summary>
        /// Only the first entry of prgCmds is examined and updated; cCmds is not used to loop over
        /// more commands.
        /// </summary>
        public int QueryStatus(ref System.Guid pguidCmdGroup, uint cCmds, Microsoft.VisualStudio.OLE.Interop.OLECMD[] prgCmds, System.IntPtr pCmdText)
        {
            try
            {
                //If a VSD-side listener exists return this job to him
                if (null != this._commandListener)
                {
                    return this._commandListener.QueryStatus(
                        ref pguidCmdGroup,
                        cCmds,
                        prgCmds,
                        pCmdText);
                }

                if (null == prgCmds)
                {
                    return VSConstants.E_INVALIDARG;
                }
                // Starts as SUPPORTED and gains ENABLED only when the undo manager allows it, so
                // Undo with an empty history shows as supported but greyed; with history the flags
                // become 1 | 2 = 3.
                Microsoft.VisualStudio.OLE.Interop.OLECMDF cmdf = Microsoft.VisualStudio.OLE.Interop.OLECMDF.OLECMDF_SUPPORTED;

                if (pguidCmdGroup == Microsoft.VisualStudio.VSConstants.GUID_VSStandardCommandSet97)
                {
                    switch (prgCmds[0].cmdID)
                    {
                        case (int)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.Undo:
                            if (this._undoManager.CanUndo())
                                cmdf |= Microsoft.VisualStudio.OLE.Interop.OLECMDF.OLECMDF_ENABLED;
                            break;

                        case (int)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.Redo:
                            if (this._undoManager.CanRedo())
                                cmdf |= Microsoft.VisualStudio.OLE.Interop.OLECMDF.OLECMDF_ENABLED;
                            break;

                        default:
                            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
                    }
                }
                else if (pguidCmdGroup == GuidList.guidCodeGenPlatformCmdSet)
                {
                    // Every ID in the package's own command group goes to the default branch and
                    // reports not supported.
                    switch (prgCmds[0].cmdID)
                    {
                        default:
                            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
                    }
                }
                else
                {
                    // Other groups answer NOTSUPPORTED here, while Exec answers UNKNOWNGROUP for
                    // the same case.
                    return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
                }

                // Reached only for Undo and Redo, since every other path returns before this line.
                prgCmds[0].cmdf = (uint)cmdf;
            }
            catch (System.Exception vsException)
            {
                // After the failure is reported, control falls through and S_OK is returned.
                this._messagingHandler.ThrowFailure(vsException);
            }
            return VSConstants.S_OK;
        }

        public int Exec(ref System.Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, System.IntPtr pvaIn, System.IntPtr pvaOut)
        {
            try
            {
                //If a VSD-side listener exists pass the command to him
                if (null != this._commandListener)
                {
                    // An attached listener fully replaces this pane's own handling, as in
                    // QueryStatus.
                    return this._commandListener.Exec(
                        ref pguidCmdGroup,
                        nCmdID,
                        nCmdexecopt,
                        pvaIn,
                        pvaOut);
                }

                if (pguidCmdGroup == Microsoft.VisualStudio.VSConstants.GUID_VSStandardCommandSet97)
                {
                    switch (nCmdID)
                    {
                        case (uint)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.Undo:
                            // The view is invalidated after each undo or redo so the surface
                            // repaints the restored state.
                            this._undoManager.Undo();
                            this._editorView.Invalidate();
                            break;

                        case (uint)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.Redo:
                            this._undoManager.Redo();
                            this._editorView.Invalidate();
                            break;

                        default:
                            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
                    }
                }
                else if (pguidCmdGroup == GuidList.guidCodeGenPlatformCmdSet)
                {
                    switch (nCmdID)
                    {
                        default:
                            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
                    }
                }
                else
                {
                    // Command groups other than the two known ones return UNKNOWNGROUP, so the IDE
                    // can route the command elsewhere.
                    return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_UNKNOWNGROUP;
                }
            }
            catch (System.Exception vsException)
            {
                this._messagingHandler.ThrowFailure(vsException);
            }
            return VSConstants.S_OK;
        }
        #endregion IOleCommandTarget implementations

        #region IVsToolboxUser
        public int IsSupported(Microsoft.VisualStudio.OLE.Interop.IDataObject pDO)
        {
            // Toolbox items are accepted only when their data carries the VSDDataObject format;
            // all others get S_FALSE.
            Microsoft.VisualStudio.Shell.OleDataObject dataobject = new Microsoft.VisualStudio.Shell.OleDataObject(pDO);
            if (dataobject.GetDataPresent(typeof(Tools.VSDDataObject)))
                return VSConstants.S_OK;
            else
                return VSConstants.S_FALSE;
        }

        public int ItemPicked(Microsoft.VisualStudio.OLE.Interop.IDataObject pDO)
        {
            // Picking is not handled here; the chosen item reaches the extension through
            // ToolboxSelectionChanged.
            return VSConstants.S_FALSE;
        }

        #endregion IVsToolboxUser

        #region IVsToolboxActiveUserHook
        public int InterceptDataObject(Microsoft.VisualStudio.OLE.Interop.IDataObject pIn, out Microsoft.VisualStudio.OLE.Interop.IDataObject ppOut)
        {
            // The data object passes through unchanged.
            ppOut = pIn;
            return VSConstants.S_OK;
        }

        public int ToolboxSelectionChanged(Microsoft.VisualStudio.OLE.Interop.IDataObject pSelected)
        {
            //If we are not active return
            if (!this._canUseToolbox)
                return VSConstants.S_OK;

            try
            {
                // A null selection means the toolbox selection was cleared; the extension is told
                // only if something had been selected, so repeated clears send nothing.
                if (null == pSelected)
                {
                    //Clear editor selection
                    if (null != this._selectedToolboxItem)
                    {
                        this._selectedToolboxItem = null;
                        if (null != this._toolboxUser)
                        {
                            this._toolboxUser.ToolboxSelectionChanged(this._selectedToolboxItem);
                            // Focus goes back to the container panel so the design surface
                            // receives the next mouse action.
                            this._containerPanel.Focus();
                        }
                    }
                    return VSConstants.S_OK;
                }

                Microsoft.VisualStudio.Shell.OleDataObject dataobject = new Microsoft.VisualStudio.Shell.OleDataObject(pSelected);

                if (dataobject.GetDataPresent(typeof(Tools.VSDDataObject)))
                {
                    Tools.VSDDataObject toolboxItem = (Tools.VSDDataObject)dataobject.GetData(typeof(Tools.VSDDataObject));
                    // Reference comparison, so reselecting the same item object does not notify
                    // the extension again.
                    if (toolboxItem != this._selectedToolboxItem)
                    {
                        this._selectedToolboxItem = toolboxItem;
                        if (null != this._toolboxUser)
                        {
                            this._toolboxUser.ToolboxSelectionChanged(this._selectedToolboxItem);
                            this._containerPanel.Focus();
                        }
                    }
                }
            }
            catch (System.Exception vsException)
            {
                this._messagingHandler.ThrowFailure(vsException);
            }
            return VSConstants.S_OK;
        }
        #endregion IVsToolboxActiveUserHook

        #region VSDIEnginePropertiesController implementation

        #region ISelectionProperties implementation
        /// <summary>
        /// Handles selection changes made from the Properties window and forwards them to the
        /// extension.
        /// </summary>
        private void selContainer_SelectedObjectsChanged(object sender, System.EventArgs e)
        {
            //Ignore event since we're the allegedly one that took the decision
            if (this._changingSelection)
                return;

            try
            {
                // The handler is attached only in OnSelectionChanged, always to a
                // SelectionContainer, so this cast matches the sender.
                Microsoft.VisualStudio.Shell.SelectionContainer selContainer = (Microsoft.VisualStudio.Shell.SelectionContainer)sender;
                //Ignore component changes if there is no properties client or the selection is empty
                if (null != this._propertiesUser && null != selContainer.SelectedObjects)
                {
                    // Only the first selected object is forwarded; for a selection of three
                    // objects, the extension receives the first one.
                    System.Collections.IEnumerator enumerator = selContainer.SelectedObjects.GetEnumerator();
                    // Only the first selected object is forwarded; an empty collection is ignored.
                    if (enumerator.MoveNext())
                        this._propertiesUser.SelectionChanged(enumerator.Current);
                }
            }
            catch (System.Exception vsException)
            {
                this._messagingHandler.ThrowFailure(vsException);
            }
        }

        #endregion


        /// <summary>
        /// Builds a SelectionContainer from the extension's selection and hands it to
        /// ITrackSelection, which updates the Properties window; a null selection clears it.
        /// </summary>
        public void OnSelectionChanged(Interfaces.VSDSelectedObjects iSelectionProperties)
        {
            if (null == this._vsServiceProvider)
                return;

            // Without the tracking service the call does nothing and the stored container is left
            // unchanged.
            Microsoft.VisualStudio.Shell.Interop.ITrackSelection trackSel = this.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.ITrackSelection)) as Microsoft.VisualStudio.Shell.Interop.ITrackSelection;
            if (null == trackSel)
                return;

            this._changingSelection = true;
            try
            {
                if (null == iSelectionProperties)
                {
                    this._currentSelectionContainer = null;
                    trackSel.OnSelectChange(null);
                    this._changingSelection = false;
                    return;
                }

                // A new container is built on every call, so the previous one and its attached
                // handler are no longer fed by this pane.
                Microsoft.VisualStudio.Shell.SelectionContainer tySelection = new Microsoft.VisualStudio.Shell.SelectionContainer(false, false);
                // Null collections are replaced by empty ArrayLists, so the container never
                // exposes a null list to the IDE.
                if (null == iSelectionProperties.SelectedObjects)
                {
                    tySelection.SelectedObjects = new System.Collections.ArrayList();
                }
                else
                {
                    tySelection.SelectedObjects = iSelectionProperties.SelectedObjects;
                }

                if (null == iSelectionProperties.SelectableObjects)
                {
                    tySelection.SelectableObjects = new System.Collections.ArrayList();
                }
                else
                {
                    tySelection.SelectableObjects = iSelectionProperties.SelectableObjects;
                }
                // Attached so choices made in the Properties window flow back to the extension
                // through selContainer_SelectedObjectsChanged.
                tySelection.SelectedObjectsChanged += this._selectionEventHandler;

                // Stored so GetService can find the first selected component when an event binding
                // service is requested.
                this._currentSelectionContainer = tySelection;
                trackSel.OnSelectChange(tySelection);
                this._changingSelection = false;
            }
            finally
            {
                // The finally block clears the flag even when OnSelectChange throws, so later
                // selection events are not silently ignored.
                this._changingSelection = false;
            }
        }
        #endregion VSDIEnginePropertiesController implementation

        #region VSDIEnginePropertiesController context menu
        public void AddPropertiesContextMenu(System.Windows.Forms.ContextMenuStrip iContextMenu)
        {
            // A separator goes in front of the shared Properties item, and both are appended after
            // the menu's existing items.
            iContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            iContextMenu.Items.Add(this._propertiesMenuItem);
        }
        #endregion VSDIEnginePropertiesController context menu

        #region VSDIEngineToolboxChange implementation
        public void ClearToolboxSelection()
        {
            // Resolved through this class's GetService, which passes SVsToolbox to the IDE
            // provider.
            Microsoft.VisualStudio.Shell.Interop.IVsToolbox tbx = (Microsoft.VisualStudio.Shell.Interop.IVsToolbox)this.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsToolbox));
            tbx.SelectItem(null);
        }
        #endregion VSDIEngineToolboxChange implementation

        #region IVsWindowPane implementation
        /// <summary>
        /// This method notifies the pane that it is being closed.
        /// </summary>		
        public int ClosePane()
        {
            // Toolbox items are released only if this pane is the factory's active view, so
            // closing a background view keeps the items of the active one.
            if (this._mainController.EditorFactory.ActiveDesignView == this)
            {
                this._toolboxController.ReleaseToolboxElements();
            }

            //Notify the parent that the view was closed
            if (null != this.Closed)
                this.Closed(this, null);
            return VSConstants.S_OK;
         }


        /// <summary>
        /// cx and cy size the panel; when the parent handle belongs to a WinForms control the panel
        /// is added as a child, otherwise it is attached with a native SetParent.
        /// </summary>
        public int CreatePaneWindow(System.IntPtr hwndParent, int x, int y, int cx, int cy, out System.IntPtr hwnd)
        {
            this._containerPanel.SuspendLayout();
            // cx and cy are the pane's width and height; x and y only place it.
            this._containerPanel.Size = new System.Drawing.Size(cx, cy);
            //Create the container and add it to the parent window
            System.Windows.Forms.Control container = System.Windows.Forms.Control.FromHandle(hwndParent);
            // FromHandle returns null when the handle does not belong to a WinForms control.
            if (null != container) //IDE has handed a winforms Form
            {
                container.Controls.Add(this._containerPanel);
            }
            else //IDE has handed a native
            {
                Microsoft.VisualStudio.Win32Methods.SetParent(this._containerPanel.Handle, hwndParent);
            }

            // return the new window's handle. Our user control has only 1 child window, so we return that one.
            hwnd = this._containerPanel.Handle;

            this._containerPanel.ResumeLayout(true);
            return VSConstants.S_OK;
        }


        /// <summary>
        /// This method returns the default size of the window for a given system.
        /// </summary>
        public int GetDefaultSize(Microsoft.VisualStudio.OLE.Interop.SIZE[] pSize)
        {
            // Reports the panel's current size, normally the cx and cy set in CreatePaneWindow; an
            // empty array is left unchanged.
            if (0 < pSize.Length)
            {
                pSize[0].cx = this._containerPanel.Size.Width;
                pSize[0].cy = this._containerPanel.Size.Height;
            }

            return VSConstants.S_OK;
        }

        public int LoadViewState(Microsoft.VisualStudio.OLE.Interop.IStream pStream)
        {
            // No view state is read; the call reports success.
            return VSConstants.S_OK;
        }


        public int SaveViewState(Microsoft.VisualStudio.OLE.Interop.IStream pStream)
        {
            // No view state is written; the call reports success.
            return VSConstants.S_OK;
        }


        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            // Until this runs, Activate and OnSelectionChanged return early, and GetService has no
            // provider to fall back on.
            this._vsServiceProvider = new Microsoft.VisualStudio.Shell.ServiceProvider(psp);
            return VSConstants.S_OK;
        }


        public int TranslateAccelerator(Microsoft.VisualStudio.OLE.Interop.MSG[] lpmsg)
        {
            // S_FALSE leaves every keystroke to normal message processing.
            return VSConstants.S_FALSE;
        }
        #endregion IVsWindowPane implementation


        #region VSDIOleCommandTargetUser implementation
        public void SetCommandListener(Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget iListener)
        {
            // Replaces any listener already attached.
            this._commandListener = iListener;
        }

        public void RemoveCommandListener(Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget iListener)
        {
            //Only remove the listener if it is the currently active editor
            if (iListener == this._commandListener)
                this._commandListener = null;
        }
        #endregion VSDIOleCommandTargetUser implementation

        #region interface IServiceProvider
        public object GetService(System.Type serviceType)
        {
            // Requests for the event binding service go to the first object of the current
            // selection.
            if (serviceType == typeof(System.ComponentModel.Design.IEventBindingService))
            {
                if (null != this._currentSelectionContainer && null != this._currentSelectionContainer.SelectedObjects && (0 < this._currentSelectionContainer.SelectedObjects.Count))
                {
                    System.Collections.IEnumerator enumerator = this._currentSelectionContainer.SelectedObjects.GetEnumerator();
                    enumerator.MoveNext();

                    com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel.VSDComponent selComponent = enumerator.Current as com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel.VSDComponent;
                    // With two components selected, the first one's GetService answers the
                    // request.
                    return selComponent.GetService(typeof(System.ComponentModel.Design.IEventBindingService));
                }
            }
            // Every other service type, and event binding requests with no selection, go to the
            // IDE service provider.
            return this._vsServiceProvider.GetService(serviceType);
        }
        #endregion interface IServiceProvider
    }
}
