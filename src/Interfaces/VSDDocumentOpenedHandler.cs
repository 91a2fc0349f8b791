namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Receives the full name of a document shown for the first time.
  /// </summary>
  public delegate void VSDDocumentOpenedHandler(string iFullName);
}
