namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// An MTL template processor.
  /// </summary>
  public interface MTLIProcessor
  {
  }
}
