namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// The documents of the environment, as extensions see them.
  /// </summary>
  public interface VSDIEngineVSEnvironment
  {
    event VSDDocumentOpenedHandler DocumentOpened;

    /// <summary>
    /// The open text document of that name, or null.
    /// </summary>
    VSDIDocumentController GetDocument(string iFullName);
  }
}
