namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Saves the design file.
  /// </summary>
  public interface VSDIEngineDocumentHandler
  {
    void Save();
    bool IsSaved();
  }
}
