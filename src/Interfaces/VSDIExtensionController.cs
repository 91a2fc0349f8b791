namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A view of an extension document.
  /// </summary>
  public interface VSDIExtensionController
  {
  }
}
