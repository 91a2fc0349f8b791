namespace com.quavanex.alsavel.codegen.Infra.Interfaces.CodeModel
{
  /// <summary>
  /// A block of user code inside generated code.
  /// </summary>
  public class VSDUserCode
  {
    public string Text { get; set; }
  }
}
