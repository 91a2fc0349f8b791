namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Routes licence checks, authorization level and simulation for the extensions.
  /// </summary>
  public interface VSDICustoSwitcherService
  {
    bool SimulatorMode { get; set; }
    VSDWSEnvironmentStatus WSEnvStatus { get; set; }
    void CheckLicenseSwitcher();
    VSDAddinAuthorizationLevel GetAuthorizationLevelSwitcher();
    void SimulateSwitcher(string iDSGenFilePath, VSDIDDSimulationConfig iSimulationConfig);
  }
}
