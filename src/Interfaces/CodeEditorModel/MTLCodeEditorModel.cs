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
      List<int> vOffsets = PartOffsets();
      List<MTLCodeSegment> vBlocks = new List<MTLCodeSegment>();
      for (int vIndex = 0; vIndex < _parts.Count; vIndex++)
      {
        if (_parts[vIndex] is string && vOffsets[vIndex + 1] > vOffsets[vIndex])
          vBlocks.Add(new MTLCodeSegment(ToPosition(vCode, vOffsets[vIndex]), ToPosition(vCode, vOffsets[vIndex + 1])));
      }
      return vBlocks;
    }

    /// <summary>
    /// The span of that user code block, or null when it is not in this code.
    /// </summary>
    public MTLCodeSegment GetUserCodePosition(VSDUserCode iUserCode)
    {
      int vIndex = _parts.IndexOf(iUserCode);
      if (vIndex < 0)
        return null;
      string vCode = GetCode();
      List<int> vOffsets = PartOffsets();
      return new MTLCodeSegment(ToPosition(vCode, vOffsets[vIndex]), ToPosition(vCode, vOffsets[vIndex + 1]));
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
      List<int> vOffsets = PartOffsets();
      for (int vIndex = 0; vIndex < _parts.Count; vIndex++)
      {
        VSDUserCode vUserCode = _parts[vIndex] as VSDUserCode;
        int vStart = vOffsets[vIndex];
        if (vUserCode != null && vStart <= vFirst && vFirst <= vSecond && vSecond <= vOffsets[vIndex + 1])
        {
          string vText = PartText(vUserCode);
          vUserCode.Text = vText.Substring(0, vFirst - vStart) + iText + vText.Substring(vSecond - vStart);
          return;
        }
      }
      throw new ArgumentException("The changed range does not lie in a user code block.");
    }
    #endregion

    #region Private
    /// <summary>
    /// Where each part starts in GetCode(), followed by the length of the whole code.
    /// </summary>
    private List<int> PartOffsets()
    {
      List<int> vOffsets = new List<int>();
      int vOffset = 0;
      vOffsets.Add(vOffset);
      foreach (object vPart in _parts)
      {
        vOffset += PartText(vPart).Length;
        vOffsets.Add(vOffset);
      }
      return vOffsets;
    }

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
