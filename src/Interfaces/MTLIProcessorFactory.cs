namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Creates MTL template processors.
  /// </summary>
  public interface MTLIProcessorFactory
  {
    MTLIProcessor CreateProcessor();
  }
}
