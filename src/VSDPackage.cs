using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System.ComponentModel.Design;
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using System.Reflection;
using System.IO;

using com.quavanex.alsavel.codegen.Infra.MTLLanguageService;


namespace com.quavanex.alsavel.codegen.Infra
{
  // Register LogicalView 
  [ProvideEditorLogicalView(
     typeof(VSDEditorFactory), //the factory that provides the view
     "{66C2DC2C-E189-4192-B4E3-74EB1A9FC207}", //the GUID representing the view
     IsTrusted = true)]

  [ProvideEditorLogicalView(
    typeof(VSDEditorFactory), //the factory that provides the view
    "{5467844C-CA44-46A5-8848-4E0CEE559372}", //the GUID representing the view
    IsTrusted = true)]

  [ProvideEditorLogicalView(
    typeof(VSDEditorFactory), //the factory that provides the view
    "{005B2AC8-99BB-4FCD-8C31-C7117E8B5869}",
    IsTrusted = true)]

  [ProvideEditorLogicalView(
    typeof(VSDEditorFactory), //the factory that provides the view
    "{7F983573-0DC4-4EBE-A11E-8E2BD24E28EC}",
    IsTrusted = true)]

  [ProvideEditorLogicalView(
    typeof(VSDEditorFactory), //the factory that provides the view
    "{62914DB5-35F2-4082-AB58-4A5B48A7A53D}",
    IsTrusted = true)]

  // Register Language
  [ProvideLanguageService(typeof (MTLLangServ), "DS MTL Language", 106, CodeSense=true,
    DefaultToInsertSpaces = true, EnableCommenting = true, MatchBraces = true, ShowCompletion = true, ShowMatchingBrace = true)]
  [ProvideLanguageCodeExpansion(typeof(MTLLangServ), "DS MTL Language", 106, 
    "dsmtl",
    @"..\..\..\AlsaVelVisualDesigner\CNext.specifics_Windows\resources\DSMTL\Snippets\SnippetsIndex.xml",
    SearchPaths = @"..\..\..\AlsaVelVisualDesigner\CNext.specifics_Windows\resources\DSMTL\Snippets\%LCID%\Language\" + ";" + // User language snippets
                     @"..\..\..\AlsaVelVisualDesigner\CNext.specifics_Windows\resources\DSMTL\Snippets\%LCID%\Usage\" +";" +  // User usage snippets
                     @"%MyDocs%\Code Snippets\DSMTL\My Code Snippets") // Custom language snippets
    ]
  [ProvideLanguageExtension(typeof(MTLLangServ), ".dsmtl")]
  
  // Register Extension
  [ProvideEditorExtension(typeof(VSDEditorFactory), ".DSGen",50,
                          ProjectGuid = "{8bc9ceb8-8b4a-11d0-8d11-00a0c91bc942}",
                          TemplateDir = @"..\..\..\AlsaVelVisualDesigner\CNext.specifics_Windows\resources\VisualStudio\Templates\FENDELORTemplates\IDDTemplates",
                          NameResourceID = 105, DefaultName = "CodeGenPlatform")]

  [ProvideKeyBindingTable(GuidList.guidCodeGenPlatformEditorFactoryString, 102)]
  [ProvideMenuResource("Menus.ctmenu", 1)]
  [ProvideAutoLoad("{8bc9ceb8-8b4a-11d0-8d11-00a0c91bc942}")] // see http://msdn.microsoft.com/en-us/library/bb165133.aspx
  // Register License Key
  [ProvideLoadKey("Professional", "1.1.6", "IDD - Interactive Dialog Designer", "QuavaNex", 1)]
  [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\11.0")]
  [PackageRegistration(UseManagedResourcesOnly = true)]

  [ProvideService(typeof (MTLLangServ), ServiceName = "DS MTL Language Service")]
  [Guid(GuidList.guidCodeGenPlatformPkgString)]
  [ComVisible(false)] 
  public sealed class VSDPackage : Microsoft.VisualStudio.Shell.Package, IOleComponent
  {
    // Filled from the DTE service during Initialize; it stays null when the service cannot be
    // obtained.
    private EnvDTE.DTE _dte;

    private VSDEditorFactory _editorFactory = null;
    private UInt32 m_componentID = 0;

    // Static so that UpdateMenuVisibility, which is static, can reach the command. It stays null
    // until InitMainMenu finds a menu command service.
    private static OleMenuCommand _refreshCmd;

    private static VSDCustoSwitcherService _custoSwitcherService;

    public static VSDICustoSwitcherService CustoSwitcherService
    {
      get { return _custoSwitcherService; }
    }

    // The order matters here. The assembly resolver is hooked before the editor factory is built,
    // so helper libraries that the factory pulls in can be found. The factory also has to exist
    // before the menu and the language service are set up, since both depend on it. Any failure is
    // shown to the user instead of being thrown back to the shell.
    protected override void Initialize()
    {
      try
      {
        base.Initialize();

        // The switcher service is static, so it is created at most once per AppDomain even if
        // Initialize runs for a second package instance.
        lock (_lockObj)
        {
          if (null == _custoSwitcherService)
          {
            _custoSwitcherService = new VSDCustoSwitcherService(this);
          }
        }

        // The resolver stays subscribed for the life of the AppDomain, and no step below removes
        // it.
        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveEditorAssembly);

        // Create the VSDEditorFactory corresponding to our language
        _editorFactory = new VSDEditorFactory(this);
        RegisterEditorFactory(_editorFactory);

        _dte = GetService(typeof(EnvDTE._DTE)) as EnvDTE.DTE;

        InitMainMenu();
        InitializeLanguageService();
      }
      catch(VSDErrorException vsdE)
      {
          VSDMessaging.ShowMessage(vsdE.Message);
      }
      catch (Exception e)
      {
        VSDMessaging.ShowFailureMessage(e);
      }
    }

    // Resolution order: first the bin folder beside a packaged clr install, then the clr folder
    // itself, then every absolute entry on PATH in order. The first file found wins. Returning null
    // lets the runtime report the load failure. The assembly name is cut at the first comma, so
    // "Foo, Version=..." is looked up as Foo.dll.
    private static Assembly ResolveEditorAssembly(object sender, ResolveEventArgs args)
    {
      // Load DLL editor in resource directory
      string[] splittedAssemblyName = args.Name.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
      string libName = splittedAssemblyName[0].Trim();

      // Case of sources or building output: Same directory
      Assembly currentAssembly = Assembly.GetExecutingAssembly();
      string editorDllPath = currentAssembly.Location;
      // Only a packaged layout, where this DLL sits under \clr\MelreMex.dll, gets the bin and clr
      // probes. Source or build output goes straight to the PATH search.
      if (editorDllPath.Contains(@"\clr\MelreMex.dll"))
      {
        // For a packaged version, modify path

        // 1st check in bin folder
        string[] pathList = new string[]{ editorDllPath.Replace(@"\clr\MelreMex.dll", @"\bin")};
        Assembly loadedAssembly = LoadEditorAssembly(pathList, libName);
        if (loadedAssembly != null)
          return loadedAssembly;

        // 2nd check in clr folder
        pathList = new string[]{ editorDllPath.Replace(@"\clr\MelreMex.dll", @"\clr")};
        loadedAssembly = LoadEditorAssembly(pathList, libName);
        if (loadedAssembly != null)
          return loadedAssembly;
      }

      // Browse other paths
      string pathVariable = Environment.GetEnvironmentVariable("Path");
      // An empty or absent Path variable would make Split fail, because GetEnvironmentVariable
      // returns null when the variable is unset.
      string[] allPaths = pathVariable.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      return LoadEditorAssembly(allPaths, libName);
    }

    // A name with no .exe or .dll suffix has .dll appended. The check is case-sensitive, so
    // "X.DLL" becomes "X.DLL.dll". Load errors are swallowed so the next folder can still be
    // tried.
    private static Assembly LoadEditorAssembly(string[] pathList, string libName)
    {
      foreach (string path in pathList)
      {
        string libPath = path + @"\" + libName;
        bool isExecOrDll = libName.EndsWith(".exe") || libName.EndsWith(".dll");
        if (!isExecOrDll)
        {
          libPath += ".dll";
        }
        // A relative folder would be read against the current folder, so it is skipped.
        if (File.Exists(libPath) && Path.IsPathRooted(path))
        {
          try
          {
            Assembly loadedAssembly = Assembly.LoadFrom(libPath);
            return loadedAssembly;
          }
          catch { }
        }
      }

      return null;
    }

    // The servicesCookie is nonzero while the service is proffered, which makes a repeated call a
    // no-op. The editor factory is handed out as the IEventBindingService.
    internal void AddVSServices()
    {
      if (0 != servicesCookie)
        return;

      IProfferService serviceProfferer
          = this.GetService(typeof(IProfferService)) as IProfferService;
      if (null != serviceProfferer)
      {
        Guid guid = typeof(IEventBindingService).GUID;
        serviceProfferer.ProfferService(ref guid, _editorFactory, out servicesCookie);
      }
    }

    // The cookie is reset only when the proffer service was obtained. If it was not, the cookie
    // stays set and a later AddVSServices will do nothing.
    internal void RemoveVSServices()
    {
      if (0 == servicesCookie)
        return;

      IProfferService serviceProfferer
          = this.GetService(typeof(IProfferService)) as IProfferService;
      if (null != serviceProfferer)
      {
        serviceProfferer.RevokeService(servicesCookie);
        servicesCookie = 0;
      }
    }

    uint servicesCookie = 0;


    private void InitializeLanguageService()
    {
      // Register Language Service
      IServiceContainer serviceContainer = this;
      MTLLangServ langServ = new MTLLangServ(new VSDViewFilterFactory());

      langServ.SetSite(this);
      // The final true promotes the service to the parent container, so the shell can find it
      // through the package.
      serviceContainer.AddService(typeof (MTLLangServ), langServ, true);

      // initialize the component manager
      IOleComponentManager manager = GetService(typeof(SOleComponentManager)) as IOleComponentManager;
      // The component is registered only once. The resulting nonzero id is what Dispose uses to
      // revoke it.
      if( m_componentID == 0 && manager != null)
      {
          OLECRINFO[] crinfo = new OLECRINFO[1];
          crinfo[0].cbSize = (uint)Marshal.SizeOf(typeof(OLECRINFO));
          crinfo[0].grfcrf = (uint)_OLECRF.olecrfNeedIdleTime | (uint)_OLECRF.olecrfNeedPeriodicIdleTime;
          crinfo[0].grfcadvf = (uint)_OLECADVF.olecadvfModal|(uint)_OLECADVF.olecadvfRedrawOff|(uint)_OLECADVF.olecadvfWarningsOff; 
          // Periodic idle callbacks are requested every 1000 ms, and FDoIdle forwards them to the
          // language service.
          crinfo[0].uIdleTimeInterval = 1000; 
          manager.FRegisterComponent(this, crinfo, out m_componentID);
      }
    }

    // This hands idle time to the language service so it can do its background parsing. Returning
    // 0 tells the component manager that no further idle time is needed.
    public int FDoIdle(uint grfidlef)
    {
      bool bPeriodic = ((grfidlef & (uint)_OLEIDLEF.oleidlefPeriodic) != 0);

        Microsoft.VisualStudio.Package.LanguageService srv = GetService(typeof(MTLLangServ)) as Microsoft.VisualStudio.Package.LanguageService;
        if (srv != null)
        {
            srv.OnIdle(bPeriodic);
        }
       
       return 0;
    }

    public int FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked)
    {
      // Returning 1 always lets a modal message loop continue.
      return 1;
    }

    // Anon interface methods
    public int FPreTranslateMessage(MSG[] pMsg)
    {
      return 0;
    }

    public int FQueryTerminate(int fPromptUser)
    {
      // Returning 1 always agrees to termination.
      return 1;
    }

    public int FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam)
    {
      return 1;
    }

    public IntPtr HwndGetWindow(uint dwWhich, uint dwReserved)
    {
      return IntPtr.Zero;
    }

    public void OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo, int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved)
    {
    }

    public void OnAppActivate(int fActive, uint dwOtherThreadID)
    {
    }

    public void OnEnterState(uint uStateID, int fEnter)
    {
    }

    public void OnLoseActivation()
    {
    }

    public void Terminate()
    {
    }

    //********************************************************************************
    // Package implementing Dispose for proper cleanup
    //********************************************************************************
    protected override void Dispose(bool disposing)
    {
      // The idle component is revoked before the base dispose runs, so the manager stops calling
      // FDoIdle on a disposed package.
      if( m_componentID != 0 )
      {
        IOleComponentManager mgr = GetService(typeof(SOleComponentManager)) as IOleComponentManager;
        if( mgr != null )
        {
          mgr.FRevokeComponent(m_componentID);
        }
        m_componentID = 0;
      }

      base.Dispose(disposing);
    }

    // ----------------------------------------------
    #region Main Menu integration
    // ----------------------------------------------
    private void OnRefresh(object sender, EventArgs e)
    {
      // This assumes Initialize has already created the factory. The command is only added in
      // InitMainMenu, which runs after that.
      _editorFactory.Refresh();
    }

    private void InitMainMenu()
    {
        // Setup menu for refreshing DMO
        IMenuCommandService mom = GetService(typeof(IMenuCommandService)) as IMenuCommandService;
        if (null != mom)
        {
          // The command id must match the entry in the Menus.ctmenu resource under the same
          // command set.
          CommandID refreshCmdID = new CommandID(GuidList.guidCodeGenPlatformCmdSet, PkgCmdIDList.VSDRefresh);
          _refreshCmd = new OleMenuCommand(new EventHandler(OnRefresh), refreshCmdID);
          _refreshCmd.BeforeQueryStatus += new EventHandler(_refreshCmd_BeforeQueryStatus);
          mom.AddCommand(_refreshCmd);
        }
    }

    void _refreshCmd_BeforeQueryStatus(object sender, EventArgs e)
    {
      UpdateMenuVisibility();
    }    

    // The command is shown only while a solution is loaded and enabled only when the extension is
    // loaded. If _refreshCmd was never created, this throws.
    public static void UpdateMenuVisibility()
    {
    _refreshCmd.Visible = VSDEditorFactory.SolutionLoaded;
    _refreshCmd.Enabled = VSDEditorFactory.ExtensionLoaded;
    }
    

    #endregion Main Menu integration
    // ----------------------------------------------

    private static object _lockObj = new object();

  }
}
