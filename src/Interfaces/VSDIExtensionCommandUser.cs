namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A design view with commands that can be pending.
  /// </summary>
  public interface VSDIExtensionCommandUser
  {
    void Cancel();
  }
}
