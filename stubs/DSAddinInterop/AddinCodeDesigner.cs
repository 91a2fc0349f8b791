// Stand-in for the host's code designer add-in interop library DSAddinInterop, which cannot be
// had here. Without the add-in no licence is granted and nothing is simulated.
using System;
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace DSAddinInterop
{
  /// <summary>
  /// Calls into the code designer add-in.
  /// </summary>
  public class AddinCodeDesigner
  {
    private static AddinCodeDesigner _instance = new AddinCodeDesigner();

    public static AddinCodeDesigner GetInstance()
    {
      return _instance;
    }

    /// <summary>
    /// Answers LicenseNOK.
    /// </summary>
    public ExecutionStatus RequestLicense(IServiceProvider iServiceProvider, ref VSDAddinLicenseStatus ioLicenseStatus)
    {
      ioLicenseStatus = VSDAddinLicenseStatus.LicenseNOK;
      return ExecutionStatus.Ok;
    }

    /// <summary>
    /// Leaves the level it is given.
    /// </summary>
    public ExecutionStatus GetAuthorizationLevel(IServiceProvider iServiceProvider, ref VSDAddinAuthorizationLevel ioAuthorizationLevel)
    {
      return ExecutionStatus.Ok;
    }

    /// <summary>
    /// Answers CodeDesignerNotFound.
    /// </summary>
    public ExecutionStatus Simulate(IServiceProvider iServiceProvider, string iDSGenFilePath, VSDIDDSimulationConfig iSimulationConfig)
    {
      return ExecutionStatus.CodeDesignerNotFound;
    }
  }
}
