namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Authorization level granted to the designer.
  /// </summary>
  public enum VSDAddinAuthorizationLevel
  {
    CIDOnlyLevel1Auth,
    BasicAuthorization
  }
}
