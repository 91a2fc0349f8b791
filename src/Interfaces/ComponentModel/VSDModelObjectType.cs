namespace com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel
{
  /// <summary>
  /// Kind of a model node.
  /// </summary>
  public enum VSDModelObjectType
  {
    Element
  }
}
