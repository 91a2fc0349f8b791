namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Settings of a dialog simulation run.
  /// </summary>
  public interface VSDIDDSimulationConfig
  {
    string MsgcatalogPath { get; }
    bool UseVirtualNLS { get; }
    string Concatenation { get; }
    bool LightSimulation { get; }
  }
}
