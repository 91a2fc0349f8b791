namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Why an extension document is given its content again.
  /// </summary>
  public enum VSDReloadCause
  {
    SourceCodeModified,
    Undo,
    Redo
  }
}
