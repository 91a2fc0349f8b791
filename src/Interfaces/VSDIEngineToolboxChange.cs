namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// The toolbox, as a design view sees it.
  /// </summary>
  public interface VSDIEngineToolboxChange
  {
    void ClearToolboxSelection();
  }
}
