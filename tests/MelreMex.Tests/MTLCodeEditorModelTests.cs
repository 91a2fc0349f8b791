/*
 * Checks MTLCodeEditorModel on one text of three read-only parts around two user blocks: the
 * joined code, the span of each part, edits inside a user block that rewrite its VSDUserCode and
 * shift later spans, and refused edits to read-only code.
 */
using System;
using System.Collections.Generic;
using com.quavanex.alsavel.codegen.Infra.CodeEditorModel;
using com.quavanex.alsavel.codegen.Infra.Interfaces.CodeModel;
using Xunit;

namespace com.quavanex.alsavel.codegen.Infra.Tests
{
  public class MTLCodeEditorModelTests
  {
    private VSDUserCode _first = new VSDUserCode { Text = "int a;\n" };
    private VSDUserCode _second = new VSDUserCode { Text = "" };
    private MTLCodeEditorModel _model = new MTLCodeEditorModel();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from this five-part model
    /// with an empty second block.
    /// </summary>
    public MTLCodeEditorModelTests()
    {
      // line 0: "// gen"   line 1: "void f() {"   line 2: "int a;"   line 3: "}"   line 4: "// end"
      _model.AddReadOnlyCode("// gen\nvoid f() {\n");
      _model.AddUserCode(_first);
      _model.AddReadOnlyCode("}\n");
      _model.AddUserCode(_second);
      _model.AddReadOnlyCode("// end");
    }

    private static void AssertSpan(MTLCodeSegment iSegment, int iFirstLine, int iFirstIndex, int iSecondLine, int iSecondIndex)
    {
      Assert.Equal(new[] { iFirstLine, iFirstIndex, iSecondLine, iSecondIndex },
                   new[] { iSegment.FirstPosition.Line, iSegment.FirstPosition.Index, iSegment.SecondPosition.Line, iSegment.SecondPosition.Index });
    }

    [Fact]
    public void ReadOnlyBlocksSpanTheGeneratedParts()
    {
      Assert.Equal("// gen\nvoid f() {\nint a;\n}\n// end", _model.GetCode());
      List<MTLCodeSegment> vBlocks = _model.GetReadOnlyBlocks();
      Assert.Equal(3, vBlocks.Count);
      // A span ends at index 0 of the line where the next part starts: the first part stops at
      // 2:0, where "int a;" begins.
      AssertSpan(vBlocks[0], 0, 0, 2, 0);
      AssertSpan(vBlocks[1], 3, 0, 4, 0);
      AssertSpan(vBlocks[2], 4, 0, 4, 6);
      AssertSpan(_model.GetUserCodePosition(_first), 2, 0, 3, 0);
      // The empty block is a zero-width span at 4:0, where the closing brace part ends and the
      // last part starts.
      AssertSpan(_model.GetUserCodePosition(_second), 4, 0, 4, 0);
    }

    [Fact]
    public void EditInsideAUserBlockChangesItAndMovesTheSpansAfterIt()
    {
      // "int a;" becomes "int a = 1;\nint b;" : one line more.
      _model.ChangeText(new MTLCodePosition(2, 5), new MTLCodePosition(2, 6), " = 1;\nint b;");

      Assert.Equal("int a = 1;\nint b;\n", _first.Text);
      Assert.Equal("", _second.Text);
      Assert.Equal("// gen\nvoid f() {\nint a = 1;\nint b;\n}\n// end", _model.GetCode());
      List<MTLCodeSegment> vBlocks = _model.GetReadOnlyBlocks();
      AssertSpan(vBlocks[0], 0, 0, 2, 0);
      AssertSpan(vBlocks[1], 4, 0, 5, 0);
      AssertSpan(_model.GetUserCodePosition(_second), 5, 0, 5, 0);
    }

    [Fact]
    public void TypingIntoAnEmptyUserBlockBetweenReadOnlyPartsFillsThatBlock()
    {
      // 4:0 borders two read-only parts, yet the insertion fills the empty user block there
      // instead of being refused.
      _model.ChangeText(new MTLCodePosition(4, 0), new MTLCodePosition(4, 0), "x();\n");

      Assert.Equal("x();\n", _second.Text);
      Assert.Equal("int a;\n", _first.Text);
    }

    [Fact]
    public void EditOfReadOnlyCodeIsRefused()
    {
      Assert.Throws<ArgumentException>(() => _model.ChangeText(new MTLCodePosition(1, 0), new MTLCodePosition(1, 4), "int"));
      Assert.Equal("// gen\nvoid f() {\nint a;\n}\n// end", _model.GetCode());
    }
  }
}
