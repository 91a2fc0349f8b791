/*
 * Derives workspace, framework, module and file-title names from a document path laid out as
 * workspace\framework\module\folder\file, and builds the list of directories (the concatenation)
 * that combines the workspace with sibling workspaces read from its install config file. Every
 * constructor except the one taking a runtime path first reads the OS extension and registry
 * state, which can set the shared switcher service's environment status or throw. When built on an
 * editor controller, it re-derives everything each time the document is renamed and raises
 * FileNameChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

using EnvDTE;

using Coop = com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
    class VSDDocumentInfoProvider : Coop.VSDIEngineDocumentInfo, Coop.VSDIEngineV5WorkspaceInfo
    {
        #region IDocumentInfo implementation
        public event EventHandler FileNameChanged;
        #endregion

        #region Constructor
        internal VSDDocumentInfoProvider(VSDEditorController iDocumentController)
        {
            _documentController = iDocumentController;
            // Subscribed before the first parse, so later renames keep the derived fields in step
            // with the controller's document name.
            _documentController.DocumentNameChanged += new EventHandler(_documentController_DocumentNameChanged);

            WSEnvironementSetting(); 
            _fileName = _documentController.DocumentName;
            UpdateDocumentInfo();
       }

        /// <summary>
        /// Find if the Workspace is in current or branch version 
        /// </summary>
        private void WSEnvironementSetting()
        {
            // Only whether the key exists matters; no value is read from it before it is closed.
            RegistryKey myRegKey = Registry.LocalMachine.OpenSubKey(
            "SOFTWARE\\QuavaNex\\VisualPackage\\1.0");

            _osExtension = VSDEditorFactory.OSExtension;

            // Set only when no OS extension is configured and the key exists; it is combined with
            // a Branch status below to refuse initialisation.
            bool bEnvToProcess = (_osExtension == null && myRegKey != null) ? true : false;
            if (myRegKey != null)
                myRegKey.Close();

            // If the registry key is missing we are in current version
            if (myRegKey == null)
                VSDPackage.CustoSwitcherService.WSEnvStatus = Coop.VSDWSEnvironmentStatus.Current;
           
       
            // Reads the status on the shared switcher service, which may have been set by another
            // component or by the line above.
            if ((bEnvToProcess) && (VSDPackage.CustoSwitcherService.WSEnvStatus == Coop.VSDWSEnvironmentStatus.Branch))
                throw new Coop.VSDErrorException("IDDDesignerMsg", "WorkSpaceInitialisationStart");
        }

        /// <summary>
        /// Runs only the environment setting; names and concatenation stay null.
        /// </summary>
        internal VSDDocumentInfoProvider()
        {
            WSEnvironementSetting(); 
        }

        internal VSDDocumentInfoProvider(string iWorkspacePath)
        {
            if (null == iWorkspacePath)
                throw new Coop.VSDErrorException(Coop.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "WorkspaceNotFound"));
            _workspacePath = iWorkspacePath;

            WSEnvironementSetting();

            string[] splitedWorkspacePath = iWorkspacePath.Split('\\');
            if ((null == splitedWorkspacePath) || (splitedWorkspacePath.Length < 1))
                throw new Coop.VSDErrorException(Coop.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "InvalidWsPath"));
            // The last path segment names the workspace, for example "WS" from "C:\WS".
            _workspaceName = splitedWorkspacePath[splitedWorkspacePath.Length - 1];

            BuildConcatenation(iWorkspacePath);
        }

        /// <summary>
        /// Skips the environment setting, so the OS extension stays null and the concatenation
        /// holds only iRuntimePath.
        /// </summary>
        internal VSDDocumentInfoProvider(string iWorkspacePath, string iRuntimePath)
        {
            if (null == iWorkspacePath)
                throw new Coop.VSDErrorException(Coop.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "WorkspaceNotFound"));
            _workspacePath = iWorkspacePath;

            string[] splitedWorkspacePath = iWorkspacePath.Split('\\');
            if ((null == splitedWorkspacePath) || (splitedWorkspacePath.Length < 1))
                throw new Coop.VSDErrorException(Coop.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "InvalidWsPath"));
            _workspaceName = splitedWorkspacePath[splitedWorkspacePath.Length - 1];

            _concatenation = new string[1];
            _concatenation[0] = iRuntimePath;
        }
        #endregion

        /// <summary>
        /// Re-derives the path fields without raising FileNameChanged, unlike a rename coming from
        /// the controller.
        /// </summary>
        internal void SetDocumentName(string iFilename)
        {
            _fileName = iFilename;
            UpdateDocumentInfo();
        }

        #region Private members
        private void _documentController_DocumentNameChanged(object sender, EventArgs e)
        {
            _fileName = _documentController.DocumentName;
            UpdateDocumentInfo();
            if (null != FileNameChanged)
                FileNameChanged(this, null);
        }

        /// <summary>
        /// Needs at least five backslash-separated segments. For example, "C:\WS\Fw\Mod\Src\a.dtd"
        /// splits into six segments, giving title "a", module "Mod", framework "Fw" and workspace
        /// "WS". A null name returns early and keeps the previous values.
        /// </summary>
        private void UpdateDocumentInfo()
        {
            if (null == _fileName)
                return;

            string[] splitedPath = _fileName.Split('\\');
            if ((null == splitedPath) || (splitedPath.Length < 5))
                throw new Coop.VSDErrorException(Coop.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "InvalidFilePath"));

            int index = splitedPath.Length;
            _fileTitle = splitedPath[index - 1];

			// Only the text after the last dot is removed, so "a.b.dtd" gives the title "a.b".
			if (_fileTitle.Contains("."))//Assuming that the last "." is that of the extension of the file (for example ".dtd").
            {
                int lastDotIndex = _fileTitle.LastIndexOf('.');
                _fileTitle = _fileTitle.Substring(0, lastDotIndex);
            }

            _moduleName = splitedPath[index - 3];
            _frameworkName = splitedPath[index - 4];
            _workspaceName = splitedPath[index - 5];
            // Subtracts the last four segments and their four separators: 22 - (5 + 3 + 3 + 2 + 4)
            // = 5 for the example above, which leaves "C:\WS" with no trailing backslash.
            int szPathLength = _fileName.Length - (splitedPath[index - 1].Length + splitedPath[index - 2].Length + splitedPath[index - 3].Length + splitedPath[index - 4].Length + 4);
            string wsPath = _fileName.Substring(0, szPathLength);

            _workspacePath = wsPath;

            BuildConcatenation(wsPath);

        }

        /// <summary>
        /// The concatenation always starts with the workspace's own OS-extension directory,
        /// followed by one entry per sibling listed on the second line of
        /// Install_config_&lt;extension&gt;; the first line is skipped. A missing file, a read
        /// failure or a file with fewer than two lines leaves only the workspace entry.
        /// </summary>
        private void BuildConcatenation(string iWorkspacePath)
        {
            string install_config_filename = iWorkspacePath + "\\Install_config_" + _osExtension;

            // Read profile TestInstallConfig (if it exists)
            int nAdditionnalWorkspaces = 0;
            string[] siblingWS = null;

            if (File.Exists(install_config_filename))
            {
                StreamReader install_config_file = null;
                try
                {
                    install_config_file = new StreamReader(install_config_filename);
                    install_config_file.ReadLine();
                    string strSiblingWs = install_config_file.ReadLine();
                    // Empty entries are dropped, so ";..\Other;;D:\Ref" yields two siblings.
                    siblingWS = strSiblingWs.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch
                {
                }

                // Closed outside the try, so the reader is released even after a read error.
                if (null != install_config_file)
                    install_config_file.Close();
            }
            if (null != siblingWS)
                nAdditionnalWorkspaces = siblingWS.Length;

            _concatenation = new string[nAdditionnalWorkspaces + 1];
            _concatenation[0] = iWorkspacePath + "\\" + _osExtension;
            for (int nWs = 0; nWs < nAdditionnalWorkspaces; ++nWs)
            {
                string additionalWS;
                try
                {
                    // Relative siblings are resolved against the workspace, while rooted ones
                    // replace it, as Path.Combine does; "D:\Ref" becomes "D:\Ref\<extension>".
                    additionalWS = System.IO.Path.Combine(iWorkspacePath, siblingWS[nWs]);
                    _concatenation[nWs + 1] = System.IO.Path.Combine(additionalWS, _osExtension);
                }
				catch (System.Exception)
                {
                    // When Path.Combine throws, the raw sibling text and the extension are joined
                    // with a backslash.
                    _concatenation[nWs + 1] = siblingWS[nWs] + "\\" + _osExtension;
                }
            }

        }
        #endregion

        // Members
        private VSDEditorController _documentController;
        private string _fileName;
        private string _fileTitle;
        private string _workspaceName;
        private string _workspacePath;
        private string _frameworkName;
        private string _moduleName;
        private string[] _concatenation;
        private string _osExtension;

        #region IEngineDocumentInfo members
        public string FileName
        {
            get { return _fileName; }
        }

        public string FileTitle
        {
            get { return _fileTitle; }
        }
        #endregion

        #region IEngineV5WorkspaceInfo members
        public string WorkspaceName
        {
            get { return _workspaceName; }
        }

        public string WorkspacePath
        {
            get { return _workspacePath; }
        }

        public string FrameworkName
        {
            get { return _frameworkName; }
        }

        public string ModuleName
        {
            get { return _moduleName; }
        }

        public String[] Concatenation
        {
            get { return _concatenation; }
        }

        public string OSExtension
        {
            get { return _osExtension; }
        }
        #endregion
    }
}
