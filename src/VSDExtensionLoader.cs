using System ;
using System.Collections.Generic;
using System.IO ;
using System.Reflection ;
using com.quavanex.alsavel.codegen.Infra.Interfaces ;
// Needed for GUID attributes.
using System.Runtime.InteropServices;


namespace com.quavanex.alsavel.codegen.Infra
{
  //==================================================
  // Extension definition management class
  // Allows to load all the extensions availables
  // You need to call the InitExtensions method with the dictionnary containing dlls to be loaded
  //==================================================
  [Guid("6D8B4E85-4329-431E-9D7D-3C46176A17E2")]
  public class VSDExtensionLoader
  {
    /// <summary>
    /// Only these file names are searched for; the loading stops once each has given a factory.
    /// </summary>
    private static string[]                 _extensionToLoad          = { "AlsaVelIDDDesigner.dll" } ;
    private Dictionary<string, VSDIExtensionFactory> _extensionsNodeId         = null ;
    private VSDIExtensionFactory[]          _extensionsDef            = null ;

    #region Public Interface
    public VSDIExtensionFactory[] ExtensionsDefinitions {
      get {
        return _extensionsDef ;
      }
    }
    #endregion Public Interface

    #region Constructor
    public VSDExtensionLoader()
    {
      // Default search folder is the folder of the running assembly, taken as the text before the
      // last backslash of its location.
      Assembly assembly = Assembly.GetExecutingAssembly();
      string executingAssembly = assembly.Location;
      int lastIndex = executingAssembly.LastIndexOf('\\');
      string assemblyPath = executingAssembly.Substring(0, lastIndex);
      InitExtensions(assemblyPath);
    }
    public VSDExtensionLoader(string iExtensionPath)
    {
      InitExtensions(iExtensionPath);
    }
    #endregion Constructor

    #region Public Methods
    internal VSDIExtensionFactory GetExtensionFromName(string iName)
    {
      if (!_extensionsNodeId.ContainsKey(iName)) return null;
      return _extensionsNodeId[iName];
    }
    #endregion Public Methods

    #region Private methods
    /// <summary>
    /// Searches the given folder first, then every absolute PATH entry in order; the first folder
    /// where an assembly yields a factory wins for that assembly. Empty and relative entries, which
    /// would be read against the current folder, are skipped.
    /// </summary>
    private void InitExtensions(string iExtensionPath)
    {
      int              iCurNodeExtension = 0 ;
      int              iMaxNodeExtension = _extensionToLoad.Length;
      Dictionary<string, bool>         extensionDone = new Dictionary<string,bool>();
      _extensionsNodeId = new Dictionary<string,VSDIExtensionFactory>() ;
      Type extensionFactoryType = typeof(VSDIExtensionFactory);
      List<VSDIExtensionFactory> extensionsDef = new List<VSDIExtensionFactory>() ;

      // First we need to filter these DLL to be sure that there are really Document Factory
      string PATH = System.Environment.GetEnvironmentVariable("PATH");
      if (PATH != null && PATH != "")
        PATH = iExtensionPath + ";" + PATH;
      else
        PATH = iExtensionPath;
      
      string[] subDirectories = PATH.Split(';');
      foreach (string subDirectoryName in subDirectories)
      {
        // The counter grows once per factory type found, so an assembly with several factory types
        // can end the search early.
        if (iCurNodeExtension == iMaxNodeExtension) break;
        foreach (string assemblyName in _extensionToLoad)
        {
          try
          {
            // Skips an assembly already taken from an earlier folder.
            if (extensionDone.ContainsKey(assemblyName)) continue;
            if (!Path.IsPathRooted(subDirectoryName)) continue;

            // We use this way of loading because content shouldn't be closed in this way but the one of load
            FileInfo assemblyFileInfo = new FileInfo(subDirectoryName + "\\" + assemblyName);
            AssemblyName assemblyNameStruct = new AssemblyName();
            assemblyNameStruct.CodeBase = assemblyFileInfo.FullName;
            // Loading by CodeBase ties the assembly to its file path; a missing file throws and is
            // ignored by the empty catch.
            Assembly theAssembly = System.Reflection.Assembly.Load(assemblyNameStruct);
            Type[] allTypes = theAssembly.GetExportedTypes();
            foreach (Type type in allTypes)
            {
              Type extensionFactoryInterface = type.GetInterface("VSDIExtensionFactory");
              if (extensionFactoryInterface != null)
              {
                // Each exported type implementing VSDIExtensionFactory is built through its public
                // parameterless constructor.
                object newElement = type.InvokeMember("", BindingFlags.CreateInstance, null, null, null);
                VSDIExtensionFactory newComponentExtensionFactory = (VSDIExtensionFactory)newElement;
                extensionsDef.Add(newComponentExtensionFactory);
                extensionDone[assemblyName] = true;
                iCurNodeExtension++;
              }
            }
          }
          catch
          { // I don't care if it fail
          }
        }
      }
      // With no factory found, ExtensionsDefinitions stays null instead of becoming an empty
      // array.
      if (extensionsDef.Count > 0)
      {
        _extensionsDef = new VSDIExtensionFactory[extensionsDef.Count];
        int iCur = 0;
        foreach (VSDIExtensionFactory newComponentExtensionFactory in extensionsDef)
        {
          _extensionsDef[iCur] = newComponentExtensionFactory;
          // Factories are keyed by their XML node id; a later one with the same id replaces the
          // earlier entry.
          _extensionsNodeId[newComponentExtensionFactory.GetXMLNodeId()] = _extensionsDef[iCur];
          iCur++;
        }
      }
    }
    #endregion Private methods
  }
}
