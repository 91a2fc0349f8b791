namespace com.quavanex.alsavel.codegen.Infra.Tools
{
  /// <summary>
  /// The data of a toolbox item.
  /// </summary>
  public class VSDDataObject
  {
    public object Tag { get; set; }
  }
}
