namespace com.quavanex.alsavel.codegen.Infra.CodeEditorModel
{
  /// <summary>
  /// A place in generated code: a line and a character index in that line, both from 0.
  /// </summary>
  public class MTLCodePosition
  {
    public MTLCodePosition(int iLine, int iIndex)
    {
      Line = iLine;
      Index = iIndex;
    }

    public int Line { get; private set; }
    public int Index { get; private set; }
  }
}
