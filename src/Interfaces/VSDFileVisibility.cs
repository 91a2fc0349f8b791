namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Visibility of a generated header; it decides the folder the header goes to.
  /// </summary>
  public enum VSDFileVisibility
  {
    Private,
    Protected,
    Public,
    Client
  }
}
