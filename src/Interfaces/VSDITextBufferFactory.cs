namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Creates empty text buffers.
  /// </summary>
  public interface VSDITextBufferFactory
  {
    VSDITextBuffer CreateTextBuffer();
  }
}
