namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// State of the workspace environment, as the custo switcher tracks it.
  /// </summary>
  public enum VSDWSEnvironmentStatus
  {
    None,
    Unknown,
    Current,
    Branch,
    Starting,
    Started
  }
}
