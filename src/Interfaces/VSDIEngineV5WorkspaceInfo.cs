namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Where the design file lies in its workspace, and the workspaces concatenated to it.
  /// </summary>
  public interface VSDIEngineV5WorkspaceInfo
  {
    string WorkspaceName { get; }
    string WorkspacePath { get; }
    string FrameworkName { get; }
    string ModuleName { get; }
    string[] Concatenation { get; }
    string OSExtension { get; }
  }
}
