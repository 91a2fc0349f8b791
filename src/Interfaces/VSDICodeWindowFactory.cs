namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Code windows that the package offers to extensions.
  /// </summary>
  public interface VSDICodeWindowFactory
  {
  }
}
