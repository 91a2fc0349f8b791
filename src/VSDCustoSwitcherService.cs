/*
 * Decides, for a Visual Studio package, which component handles license checks, authorization
 * levels and simulation runs: a customization loaded in-process, a code-designer add-in, or a
 * customization add-in found through the DTE add-in list. CheckLicenseSwitcher records in
 * statusAssembly whether the customization assembly is loaded, and the authorization and
 * simulation methods branch on that field, so it should be called before them. Add-in ProgIds are
 * picked from the major version read from the shell's application data directory. Failing statuses
 * are turned into VSDErrorException by CheckStatus.
 */
using System;
using System.Reflection;
using System.Windows;

using Microsoft.VisualStudio.Package;

using VSD = com.quavanex.alsavel.codegen.Infra.Interfaces;

using DSAddinInterop;

using EnvDTE;


namespace com.quavanex.alsavel.codegen.Infra
{
    /// <summary>
    /// Routes each licensing, authorization or simulation request by three tests in order: the
    /// SimulatorMode flag, then the cached assembly status, then which add-ins are registered.
    /// </summary>
    class VSDCustoSwitcherService : VSD.VSDICustoSwitcherService
    {
        // Constructor
        public VSDCustoSwitcherService(VSDPackage iParentPackage)
        {
            // The package is passed as the IServiceProvider to every add-in lookup and to the
            // add-in and simulator singletons.
            _parentPackage = iParentPackage;
            // Starts as Unknown; the document info provider sets it to Current through
            // VSDPackage.CustoSwitcherService when its registry key is absent.
            _wsEnvStatus = VSD.VSDWSEnvironmentStatus.Unknown;
        }


        // Switch en Simulator mode/Normal mode
        #region ISwitch functions definition
        public bool SimulatorMode
        {
            get { return _simulMode; }
            set { _simulMode = value; }
        }

        /// <summary>
        /// Read-write state shared with other components; this class never reads it itself.
        /// </summary>
        public VSD.VSDWSEnvironmentStatus WSEnvStatus
        {
            get { return _wsEnvStatus; }
            set { _wsEnvStatus = value; }
        }
        #endregion

        #region Assembly and AddIn check functions definition

        /// <summary>
        /// Searches the assemblies already loaded in the domain for the first one whose simple name
        /// equals iAssemblyName, using an ordinal, case-sensitive comparison. It never loads
        /// anything, so it only reports Ok once the assembly is already in memory.
        /// </summary>
        private ExecutionStatus AssemblyCheck(AppDomain currentDomain, string iAssemblyName)
        {
            Assembly []assemblies = currentDomain.GetAssemblies();
            Assembly assembly = null;
            foreach(Assembly thisAssembly in assemblies)
            {
                if(thisAssembly.GetName().Name == iAssemblyName)
                {
                    assembly = thisAssembly;
                    break;
                }
            }

            if (null == assembly)
            {
                return ExecutionStatus.CustoNotFound;
            }

            return ExecutionStatus.Ok;
        }

        /// <summary>
        /// Finds the add-in whose ProgID matches iAddinProgId exactly and hands back its automation
        /// object as a command target. CodeDesignerNotFound is returned both when the DTE service
        /// is missing and when no add-in matches, whichever ProgId was asked for, and in either
        /// case cmdTarget stays null.
        /// </summary>
        private ExecutionStatus AddinCheck(
            System.IServiceProvider iServiceProvider, 
            string iAddinProgId,
            out IDTCommandTarget cmdTarget)
        {
            cmdTarget = null;

            DTE dte = iServiceProvider.GetService(typeof(DTE)) as DTE;
            if (null == dte)
            {
                return ExecutionStatus.CodeDesignerNotFound;
            }

            AddIns addins = dte.AddIns;
            AddIn addIn = null;
            foreach (AddIn thisAddin in addins)
            {
                string name = thisAddin.Name;
                if (thisAddin.ProgID == iAddinProgId)
                {
                    addIn = thisAddin;
                    break;
                }
            }
            if (null == addIn)
            {
                return ExecutionStatus.CodeDesignerNotFound;
            }

            // The add-in's Object is what receives Exec calls in IsCustoVersionCompatible; it is
            // null when the add-in exposes no object.
            cmdTarget = (IDTCommandTarget)addIn.Object;

            return ExecutionStatus.Ok;
        }
        #endregion

        #region ISwitch members
        /// <summary>
        /// Throws VSDErrorException when use is refused and returns normally when it is allowed.
        /// </summary>
        public void CheckLicenseSwitcher()
        {
            // Look for DLL "CATWSViewPkg.dll", which is loaded in Customizer only
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Stored before the simulator test so that a later GetAuthorizationLevelSwitcher or
            // SimulateSwitcher call sees the assembly status even in simulator mode.
            statusAssembly = AssemblyCheck(currentDomain, _codeDesignerAssemlyName);

            // A addin is running in Simulator mode
            if (SimulatorMode == true)
            {
                // Simulator mode skips every license check.
                return;
            }

            if (ExecutionStatus.Ok == statusAssembly) // The custo assembly has been found: a custo is loaded!!!
            {
                // Created on first use and kept, so later checks reuse the same licensing object.
                if (null == _newCustoLicencing)
                    _newCustoLicencing = new VSDNewCustoLicencing();

                bool bAuthorized = _newCustoLicencing.CheckLicense();
                if (false == bAuthorized)
                {
                    throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseNotAuthorized"));
                }
            }
            else
            {
                // With no customization loaded, a customization add-in has to be registered, or
                // the call fails with LicenseCustoNotFound.
                bool bCustoInstalled = IsCustoInstalled(_parentPackage);
                if (false == bCustoInstalled)
                    throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseCustoNotFound"));
                if (ExecutionStatus.Ok == IsDesignerAddinInstalled(_parentPackage))
                {
                    VSD.VSDAddinLicenseStatus LicenseStatusValue = default(VSD.VSDAddinLicenseStatus);
                    // The add-in reports through the ref argument; CheckStatus throws first when
                    // the call itself fails, so LicenseNOK is only tested after a successful call.
                    ExecutionStatus status = AddinCodeDesigner.GetInstance().RequestLicense(_parentPackage, ref LicenseStatusValue);
                    CheckStatus(status);
                    if (LicenseStatusValue == VSD.VSDAddinLicenseStatus.LicenseNOK)
                    {
                        throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseNotAuthorized"));
                    }
                }
                else
                {
                    // Check version compatibility when custo License is off
                    IsCustoVersionCompatible(_parentPackage);

                    // With neither a loaded customization nor the designer add-in, the license
                    // counts as granted; the version query runs, but its result does not affect
                    // the outcome.
                    return;
                }
            }
        }

        // Gérer les warnings de niveau CID
        public VSD.VSDAddinAuthorizationLevel GetAuthorizationLevelSwitcher()
        {
            // Starts at the restricted level; it stays there unless a branch below raises it.
            VSD.VSDAddinAuthorizationLevel AuthorizationLevel = VSD.VSDAddinAuthorizationLevel.CIDOnlyLevel1Auth;

            // Simulator mode always gets BasicAuthorization without any check.
            if (SimulatorMode == true)
                return VSD.VSDAddinAuthorizationLevel.BasicAuthorization;
            else
            {
                // The custo assembly has been found: a custo is loaded!!!
                if (statusAssembly == ExecutionStatus.Ok)
                {
                    if (null == _newCustoLicencing)
                        _newCustoLicencing = new VSDNewCustoLicencing();

                    bool bAuthorized = _newCustoLicencing.CheckLicense();
                    if (false == bAuthorized)
                    {
                        throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseNotAuthorized"));
                    }

                    // A granted level maps to BasicAuthorization and a refused one to
                    // CIDOnlyLevel1Auth.
                    bool bGranted = _newCustoLicencing.GetAuthorizationLevel();
                    if (bGranted)
                        AuthorizationLevel = VSD.VSDAddinAuthorizationLevel.BasicAuthorization;
                    else
                        AuthorizationLevel = VSD.VSDAddinAuthorizationLevel.CIDOnlyLevel1Auth;
                }
                else
                {
                    bool bCustoInstalled = IsCustoInstalled(_parentPackage);
                    if (false == bCustoInstalled)
                        throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseCustoNotFound"));

                    if (ExecutionStatus.Ok == IsDesignerAddinInstalled(_parentPackage))
                    {
                        // The designer add-in overwrites AuthorizationLevel through the ref
                        // argument; CheckStatus throws on any non-Ok status.
                        ExecutionStatus status = AddinCodeDesigner.GetInstance().GetAuthorizationLevel(_parentPackage, ref AuthorizationLevel);
                        CheckStatus(status);
                    }
                    else
                    {
                        // A customization that does not answer the version query gets
                        // BasicAuthorization; one that answers keeps CIDOnlyLevel1Auth.
                        if (!IsCustoVersionCompatible(_parentPackage))
                            AuthorizationLevel = VSD.VSDAddinAuthorizationLevel.BasicAuthorization;
                    }
                }
                return AuthorizationLevel;
            }
        }
        #endregion

        #region Simulator functions
        /// <summary>
        /// Sends the simulation to the designer add-in or to the version simulator. Failed
        /// simulation statuses are caught and shown as a SimulationFailed message instead of being
        /// thrown, whereas a missing customization add-in throws LicenseCustoNotFound to the
        /// caller.
        /// </summary>
        public void SimulateSwitcher(string iDSGenFilePath, VSD.VSDIDDSimulationConfig iSimulationConfig)
        {
            ExecutionStatus status;

            if (SimulatorMode == true)
            {
                status = AddinCodeDesigner.GetInstance().Simulate(_parentPackage, iDSGenFilePath, iSimulationConfig);
                try
                {
                    CheckStatus(status);
                }
                catch (VSD.VSDErrorException)
                {
                    VSD.VSDMessaging.ShowErrorMessage(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "SimulationFailed"));
                }
            }
            else
            {
                // The custo assembly has been found: a custo is loaded!!!
                if (statusAssembly == ExecutionStatus.Ok)
                {
                    // A loaded customization is served by the in-process version simulator and not
                    // by an add-in.
                    status = VSDPackVersionSimulator.GetInstance().Simulate(_parentPackage, iDSGenFilePath, iSimulationConfig);
                    try
                    {
                        CheckStatus(status);
                    }
                    catch (VSD.VSDErrorException)
                    {
                        VSD.VSDMessaging.ShowErrorMessage(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "SimulationFailed"));
                    }
                }
                else
                {
                    // Call Addin Code Designer only if a custo is installed
                    bool bCustoInstalled = IsCustoInstalled(_parentPackage);
                    if (false == bCustoInstalled)
                        throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseCustoNotFound"));

                    if (ExecutionStatus.Ok == IsDesignerAddinInstalled(_parentPackage))
                    {
                        status = AddinCodeDesigner.GetInstance().Simulate(_parentPackage, iDSGenFilePath, iSimulationConfig);
                        try
                        {
                            CheckStatus(status);
                        }
                        catch (VSD.VSDErrorException)
                        {
                            VSD.VSDMessaging.ShowErrorMessage(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "SimulationFailed"));
                        }
                    }
                    else
                    {
                        // If the customization answers the version query, nothing is simulated and
                        // no message is shown; only a failed query falls back to the designer
                        // add-in.
                        bool bVersionCompatible = IsCustoVersionCompatible(_parentPackage);
                        if (false == bVersionCompatible)
                        {
                            status = AddinCodeDesigner.GetInstance().Simulate(_parentPackage, iDSGenFilePath, iSimulationConfig);
                            try
                            {
                                CheckStatus(status);
                            }
                            catch (VSD.VSDErrorException)
                            {
                                VSD.VSDMessaging.ShowErrorMessage(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "SimulationFailed"));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Custo free / licenses functions 
        // Vérifier si une custo est installée ou pas
        public bool IsCustoInstalled(System.IServiceProvider iServiceProvider)
        {
            string mkmkAddinProgId = null;
            ExecutionStatus status = GetMkmkAddinProgId(iServiceProvider, out mkmkAddinProgId);
            if (status != ExecutionStatus.Ok)
            {
                return false;
            }

            IDTCommandTarget cmdTarget = null;
            ExecutionStatus statusGetCommand = AddinCheck(iServiceProvider, mkmkAddinProgId, out cmdTarget);
            if (null == cmdTarget)
            {
                return false;
            }

            return true;
        }

        // Vérifier compatibilité version custo et add-in code designer
        public bool IsCustoVersionCompatible(System.IServiceProvider iServiceProvider)
        {
            string mkmkAddinProgId = null;
            ExecutionStatus status = GetMkmkAddinProgId(iServiceProvider, out mkmkAddinProgId);
            if (status != ExecutionStatus.Ok)
            {
                return false;
            }

            IDTCommandTarget cmdTarget = null;
            ExecutionStatus statusGetCommand = AddinCheck(iServiceProvider, mkmkAddinProgId, out cmdTarget);
            if (null == cmdTarget)
            {
                return false;
            }

            // Interroger la custo pour récupérer le Major Release Number (MRN)
            // Composition de la commande
            System.Object command_in = null;
            System.Object command_out = null;
            bool handled = false;

            // For example, with the 9.x ProgId this builds "Mkmk90.Connect.GetRADEVersion".
            string strVersionCustoCommand = mkmkAddinProgId + "." + _mkmkAddinVersionCommand;

                cmdTarget.Exec(
                        strVersionCustoCommand,
                        vsCommandExecOption.vsCommandExecOptionDoDefault,
                        ref command_in,
                        ref command_out,
                        ref handled);

                if (false == handled)
                {
                    return false;
                }

                // The returned object has to be exactly a System.String; null or any other type
                // counts as incompatible.
                if (null == command_out || command_out.GetType().FullName != "System.String")
                {
                    return false;
                }

                string customerVersion = (string)command_out;
                if (0 == customerVersion.Length)
                {
                    return false;
                }

            return true;
        }
        #endregion

        #region Utilities members

        /// <summary>
        /// Chooses the code-designer ProgId from the last segment of the shell's AppDataDir. For
        /// example, a directory ending in "\9.0" gives "9.0", which starts with "9." and so selects
        /// CodeDesigner90.Connect. A missing shell service or property yields Unknown, and any
        /// other version yields VersionNotSupported with the ProgId left null.
        /// </summary>
        private ExecutionStatus GetCodeDesignerAddinProgId(
            System.IServiceProvider iServiceProvider,
            out string codeDesignerAddinProgId)
        {
            codeDesignerAddinProgId = null;

            Microsoft.VisualStudio.Shell.Interop.IVsShell vsShell = (Microsoft.VisualStudio.Shell.Interop.IVsShell)iServiceProvider.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsShell));
            if (null == vsShell)
            {
                return ExecutionStatus.Unknown;
            }
            object shellProperty = null;
            vsShell.GetProperty((int)Microsoft.VisualStudio.Shell.Interop.__VSSPROPID.VSSPROPID_AppDataDir, out shellProperty);
            String vsAppData = (String)shellProperty;
            if (null == vsAppData)
            {
                return ExecutionStatus.Unknown;
            }

            // Use the ProgId depending on VS major version number
            int lastSlash = vsAppData.LastIndexOf('\\');
            // When the path has no backslash, LastIndexOf returns -1, so Substring(0) tests the
            // whole string.
            if (vsAppData.Substring(lastSlash + 1).StartsWith("8."))
            {
                // Will work with version 8 of VS
                codeDesignerAddinProgId = _codeDesignerAddin80ProgId;
                return ExecutionStatus.Ok;
            }
            else if (vsAppData.Substring(lastSlash + 1).StartsWith("9."))
            {
                // Will work with version 9 of VS
                codeDesignerAddinProgId = _codeDesignerAddin90ProgId;
                return ExecutionStatus.Ok;
            }
            else
                return ExecutionStatus.VersionNotSupported;
        }

        /// <summary>
        /// Uses the same version rule as GetCodeDesignerAddinProgId but returns the Mkmk ProgIds,
        /// which IsCustoInstalled and IsCustoVersionCompatible look up.
        /// </summary>
        private ExecutionStatus GetMkmkAddinProgId(
            System.IServiceProvider iServiceProvider,
            out string mkmkAddinProgId)
        {
            mkmkAddinProgId = null;

            Microsoft.VisualStudio.Shell.Interop.IVsShell vsShell = (Microsoft.VisualStudio.Shell.Interop.IVsShell)iServiceProvider.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsShell));
            if (null == vsShell)
            {
                return ExecutionStatus.Unknown;
            }
            object shellProperty = null;
            vsShell.GetProperty((int)Microsoft.VisualStudio.Shell.Interop.__VSSPROPID.VSSPROPID_AppDataDir, out shellProperty);
            String vsAppData = (String)shellProperty;
            if (null == vsAppData)
            {
                return ExecutionStatus.Unknown;
            }

            // Use the ProgId depending on VS major version number
            int lastSlash = vsAppData.LastIndexOf('\\');
            if (vsAppData.Substring(lastSlash + 1).StartsWith("8."))
            {
                // Will work with version 8 of VS
                mkmkAddinProgId = _mkmkAddin80ProgId;
                return ExecutionStatus.Ok;
            }
            else if (vsAppData.Substring(lastSlash + 1).StartsWith("9."))
            {
                // Will work with version 9 of VS
                mkmkAddinProgId = _mkmkAddin90ProgId;
                return ExecutionStatus.Ok;
            }
            else
                return ExecutionStatus.VersionNotSupported;
        }

        /// <summary>
        /// Returns the ProgId lookup status when it is not Ok, otherwise the add-in search status;
        /// the command target found is discarded.
        /// </summary>
        private ExecutionStatus IsDesignerAddinInstalled(System.IServiceProvider iServiceProvider)
        {
            string codeDesignerAddinProgId = null;
            ExecutionStatus status = GetCodeDesignerAddinProgId(iServiceProvider, out codeDesignerAddinProgId);
            if (ExecutionStatus.Ok != status)
            {
                return status;
            }

            IDTCommandTarget cmdTarget = null;
            return AddinCheck(iServiceProvider, codeDesignerAddinProgId, out cmdTarget);
        }

        /// <summary>
        /// Turns a non-Ok status into a VSDErrorException carrying a matching resource message and
        /// returns silently on Ok; any status not matched explicitly becomes InternalErrorOccured.
        /// </summary>
        private static void CheckStatus(ExecutionStatus status)
        {
            if (status == ExecutionStatus.CustoNotFound)
            {
                throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseCustoNotFound"));
            }
            else if (status == ExecutionStatus.CodeDesignerNotFound)
            {
                throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "CodeDesignerAddinNotFound"));
            }
            else if (status == ExecutionStatus.Incompatible)
            {
                throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "IncompatibleCIDLevel"));
            }
            else if (status != ExecutionStatus.Ok)
            {
                throw new VSD.VSDErrorException(VSD.VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "InternalErrorOccured"));
            }
        }

        #endregion

        // Members
        private VSDPackage _parentPackage;
        /// <summary>
        /// False by default, so real licensing applies until a caller sets SimulatorMode.
        /// </summary>
        private bool _simulMode;
        private VSD.VSDWSEnvironmentStatus _wsEnvStatus;

        /// <summary>
        /// Created lazily by the license and authorization methods.
        /// </summary>
        private VSDNewCustoLicencing _newCustoLicencing;

        // ProgId for JIT-CATCodeDesignerView.Connect in Custo
        static string _codeDesignerAddin80ProgId = "CodeDesigner80.Connect";
        static string _codeDesignerAddin90ProgId = "CodeDesigner90.Connect";
        /// <summary>
        /// Simple assembly name compared in AssemblyCheck, without the file extension.
        /// </summary>
        static string _codeDesignerAssemlyName = "CATWSViewPkg";

        // ProgId for JIT-CATMkmkItf.Connect in Custo
        static string _mkmkAddin80ProgId = "Mkmk80.Connect";
        static string _mkmkAddin90ProgId = "Mkmk90.Connect";
        /// <summary>
        /// Appended to the Mkmk ProgId to form the command name sent to Exec.
        /// </summary>
        static string _mkmkAddinVersionCommand = "GetRADEVersion";

        DSAddinInterop.ExecutionStatus statusAddin;
        // Look for DLL "CATWSViewPkg.dll", which is loaded in Customizer only
        DSAddinInterop.ExecutionStatus statusAssembly;
    }
}
