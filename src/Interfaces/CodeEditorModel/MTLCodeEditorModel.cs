using System;
using System.Collections.Generic;
using System.Text;
using com.quavanex.alsavel.codegen.Infra.Interfaces.CodeModel;

namespace com.quavanex.alsavel.codegen.Infra.CodeEditorModel
{
  /// <summary>
  /// Generated code made of read-only parts and user code blocks, in the order they were added.
  /// Only the user code blocks can be edited; an edit goes into the block's VSDUserCode.
  /// </summary>
  public class MTLCodeEditorModel
  {
    // Each part is either a read-only string or a VSDUserCode.
    private List<object> _parts = new List<object>();

    #region Building
    public void AddReadOnlyCode(string iCode)
    {
      _parts.Add(iCode);
    }

    public void AddUserCode(VSDUserCode iUserCode)
    {
      _parts.Add(iUserCode);
    }
    #endregion

    #region Public Methods
    public string GetCode()
    {
      StringBuilder vCode = new StringBuilder();
      foreach (object vPart in _parts)
      {
        vCode.Append(PartText(vPart));
      }
      return vCode.ToString();
    }

    /// <summary>
    /// The spans of the non-empty read-only parts.
    /// </summary>
    public List<MTLCodeSegment> GetReadOnlyBlocks()
    {
      string vCode = GetCode();
      List<MTLCodeSegment> vBlocks = new List<MTLCodeSegment>();
      int vStart = 0;
      foreach (object vPart in _parts)
      {
        int vEnd = vStart + PartText(vPart).Length;
        if (vPart is string && vEnd > vStart)
          vBlocks.Add(new MTLCodeSegment(ToPosition(vCode, vStart), ToPosition(vCode, vEnd)));
        vStart = vEnd;
      }
      return vBlocks;
    }

    /// <summary>
    /// The span of that user code block, or null when it is not in this code.
    /// </summary>
    public MTLCodeSegment GetUserCodePosition(VSDUserCode iUserCode)
    {
      string vCode = GetCode();
      int vStart = 0;
      foreach (object vPart in _parts)
      {
        int vEnd = vStart + PartText(vPart).Length;
        if (vPart == iUserCode)
          return new MTLCodeSegment(ToPosition(vCode, vStart), ToPosition(vCode, vEnd));
        vStart = vEnd;
      }
      return null;
    }

    /// <summary>
    /// Replaces the text from the first position up to the second with the new text. The range
    /// must lie in one user code block, whose text then changes.
    /// </summary>
    public void ChangeText(MTLCodePosition iFirstPosition, MTLCodePosition iSecondPosition, string iText)
    {
      string vCode = GetCode();
      int vFirst = ToOffset(vCode, iFirstPosition);
      int vSecond = ToOffset(vCode, iSecondPosition);
      int vStart = 0;
      foreach (object vPart in _parts)
      {
        string vText = PartText(vPart);
        int vEnd = vStart + vText.Length;
        VSDUserCode vUserCode = vPart as VSDUserCode;
        if (vUserCode != null && vStart <= vFirst && vFirst <= vSecond && vSecond <= vEnd)
        {
          vUserCode.Text = vText.Substring(0, vFirst - vStart) + iText + vText.Substring(vSecond - vStart);
          return;
        }
        vStart = vEnd;
      }
      throw new ArgumentException("The changed range does not lie in a user code block.");
    }
    #endregion

    #region Private
    private static string PartText(object iPart)
    {
      VSDUserCode vUserCode = iPart as VSDUserCode;
      if (vUserCode != null)
        return vUserCode.Text ?? "";
      return (string)iPart ?? "";
    }

    private static MTLCodePosition ToPosition(string iCode, int iOffset)
    {
      int vLine = 0;
      int vLineStart = 0;
      for (int vIndex = 0; vIndex < iOffset; vIndex++)
      {
        if (iCode[vIndex] == '\n')
        {
          vLine++;
          vLineStart = vIndex + 1;
        }
      }
      return new MTLCodePosition(vLine, iOffset - vLineStart);
    }

    private static int ToOffset(string iCode, MTLCodePosition iPosition)
    {
      int vOffset = 0;
      for (int vLine = 0; vLine < iPosition.Line; vLine++)
      {
        int vNewLine = iCode.IndexOf('\n', vOffset);
        if (vNewLine < 0)
          throw new ArgumentOutOfRangeException("iPosition", "The line is past the end of the code.");
        vOffset = vNewLine + 1;
      }
      return vOffset + iPosition.Index;
    }
    #endregion
  }
}
