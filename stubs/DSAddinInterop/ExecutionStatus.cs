// Stand-in for the host's code designer add-in interop library DSAddinInterop, which cannot be
// had here.
namespace DSAddinInterop
{
  /// <summary>
  /// Outcome of a call to the code designer add-in.
  /// </summary>
  public enum ExecutionStatus
  {
    Ok,
    Unknown,
    CustoNotFound,
    CodeDesignerNotFound,
    Incompatible,
    VersionNotSupported,
    eExecSucceeded,
    eExecInConsoleFailure
  }
}
