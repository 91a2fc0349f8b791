namespace com.quavanex.alsavel.codegen.Infra.CodeEditorModel
{
  /// <summary>
  /// A span of generated code, from its first position up to, not including, its second.
  /// </summary>
  public class MTLCodeSegment
  {
    public MTLCodeSegment(MTLCodePosition iFirstPosition, MTLCodePosition iSecondPosition)
    {
      FirstPosition = iFirstPosition;
      SecondPosition = iSecondPosition;
    }

    public MTLCodePosition FirstPosition { get; private set; }
    public MTLCodePosition SecondPosition { get; private set; }
  }
}
