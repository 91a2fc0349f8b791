/*
 * Feeds MTLScanner one line at a time through the editor's loop and writes each token as text and
 * type, with '!' for a brace-match trigger. It checks the state carried into the next line, and
 * runs MTLLangServ brace matching into a sink that records the spans.
 */
using System.Collections.Generic;
using com.quavanex.alsavel.codegen.Infra.MTLLanguageService;
using com.quavanex.alsavel.codegen.Infra.MTLSyntaxHighlighter;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using Xunit;

namespace com.quavanex.alsavel.codegen.Infra.Tests
{
  public class MTLScannerTests
  {
    private MTLScanner _scanner = new MTLScanner();

    /// <summary>
    /// Each token of the line as "text:type", with the state carried on.
    /// </summary>
    private List<string> Scan(string iLine, ref int ioState)
    {
      List<string> vTokens = new List<string>();
      TokenInfo vToken = new TokenInfo();
      _scanner.SetSource(iLine, 0);
      // Scanning stops when the call returns false at the end of the line; one TokenInfo serves
      // every token, because each call sets its bounds, type, colour and trigger again.
      while (_scanner.ScanTokenAndProvideInfoAboutIt(vToken, ref ioState))
      {
        // EndIndex is inclusive, hence the +1 in the length.
        string vText = iLine.Substring(vToken.StartIndex, vToken.EndIndex - vToken.StartIndex + 1);
        vTokens.Add(vText + ":" + vToken.Type + (vToken.Trigger == TokenTriggers.MatchBraces ? "!" : ""));
      }
      return vTokens;
    }

    [Fact]
    public void TagHoldsAKeywordAndAStringBetweenMatchingBrackets()
    {
      int vState = 0;

      List<string> vTokens = Scan("Hello [file \"out.cpp\"]done", ref vState);

      Assert.Equal(new[] { "Hello :Text", "[:Delimiter!", "file:Keyword", " :WhiteSpace", "\"out.cpp\":String", "]:Delimiter!", "done:Text" }, vTokens);
      Assert.Equal(0, vState);
    }

    [Fact]
    public void KeywordOfAClosingTagFollowsTheSlash()
    {
      int vState = 0;

      Assert.Equal(new[] { "[:Delimiter!", "/:Delimiter", "template:Keyword", "]:Delimiter!" }, Scan("[/template]", ref vState));
    }

    [Fact]
    public void CommentTagRunsOverTwoLines()
    {
      int vState = 0;

      // The [if] inside is not a tag, and with no /] on the line the scanner ends in the comment
      // state, which the next call picks up.
      Assert.Equal(new[] { "a :Text", "[comment first [if]:Comment" }, Scan("a [comment first [if]", ref vState));
      Assert.Equal(new[] { "second /]:Comment", " b:Text" }, Scan("second /] b", ref vState));
      Assert.Equal(0, vState);
    }

    private class RecordingSink : AuthoringSink
    {
      public List<TextSpan> Matched = new List<TextSpan>();

      public RecordingSink() : base(ParseReason.MatchBraces, 0, 0, 0) { }

      /// <summary>
      /// Records both spans of a pair in order, so Matched[0] and Matched[1] are the first pair
      /// reported.
      /// </summary>
      public override void MatchPair(TextSpan span, TextSpan endContext, int priority)
      {
        Matched.Add(span);
        Matched.Add(endContext);
      }
    }

    [Fact]
    public void LanguageServiceMatchesTheBracketBeforeTheCaretWithItsPartner()
    {
      MTLLangServ vService = new MTLLangServ(new VSDViewFilterFactory());
      RecordingSink vSink = new RecordingSink();
      string vText = "[for x]\n[comment [ /]\nbody\n[/for]";
      // The caret just after the ']' that closes "[/for".
      ParseRequest vRequest = new ParseRequest(3, 6, new TokenInfo(), vText, "a.dsmtl", ParseReason.MatchBraces, null, vSink, true);

      vService.ParseSource(vRequest);

      // The last text line is "[/for]": its '[' is at index 0 and its ']' at index 5, while the
      // '[' inside the comment is never paired.
      Assert.Equal(new[] { "3:0", "3:5" }, new[] { vSink.Matched[0].iStartLine + ":" + vSink.Matched[0].iStartIndex, vSink.Matched[1].iStartLine + ":" + vSink.Matched[1].iStartIndex });
    }
  }
}
