using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using com.quavanex.alsavel.codegen.Infra.MTLSyntaxHighlighter;

namespace com.quavanex.alsavel.codegen.Infra.MTLLanguageService
{
  /// <summary>
  /// The DS MTL language service for .dsmtl templates: colouring through the MTL scanner, brace
  /// matching of the tag brackets, and the view filter that opens the snippet browser.
  /// </summary>
  [Guid("6B0F2C1E-5D7A-4E38-9C41-2A8F3D6B7E95")]
  class MTLLangServ : LanguageService
  {
    private VSDIViewFilterFactory _viewFilterFactory;
    private LanguagePreferences _preferences;

    public MTLLangServ(VSDIViewFilterFactory iViewFilterFactory)
    {
      _viewFilterFactory = iViewFilterFactory;
    }

    public override string Name
    {
      get { return "DS MTL Language"; }
    }

    public override LanguagePreferences GetLanguagePreferences()
    {
      if (_preferences == null)
      {
        _preferences = new LanguagePreferences(Site, typeof(MTLLangServ).GUID, Name);
        _preferences.Init();
      }
      return _preferences;
    }

    public override string GetFormatFilterList()
    {
      return "DS MTL files (*.dsmtl)\n*.dsmtl\n";
    }

    public override IScanner GetScanner(IVsTextLines buffer)
    {
      return new MTLScanner();
    }

    public override ViewFilter CreateViewFilter(CodeWindowManager mgr, IVsTextView newView)
    {
      return _viewFilterFactory.buildViewFilter(mgr, newView);
    }

    /// <summary>
    /// Answers brace matching only: the tag bracket next to the caret is paired with its partner.
    /// </summary>
    public override AuthoringScope ParseSource(ParseRequest req)
    {
      if (req.Sink.BraceMatching)
      {
        foreach (TextSpan[] vPair in FindBracketPairs(req.Text))
        {
          if (IsAtCaret(vPair[0], req.Line, req.Col) || IsAtCaret(vPair[1], req.Line, req.Col))
          {
            req.Sink.MatchPair(vPair[0], vPair[1], 1);
            break;
          }
        }
      }
      return null;
    }

    #region Private
    /// <summary>
    /// True when the bracket is just before the caret or under it.
    /// </summary>
    private static bool IsAtCaret(TextSpan iBracket, int iLine, int iCol)
    {
      return iBracket.iStartLine == iLine && (iBracket.iStartIndex == iCol - 1 || iBracket.iStartIndex == iCol);
    }

    /// <summary>
    /// The '[' and ']' of each tag, as the scanner finds them, paired innermost first.
    /// </summary>
    private static List<TextSpan[]> FindBracketPairs(string iText)
    {
      List<TextSpan[]> vPairs = new List<TextSpan[]>();
      Stack<TextSpan> vOpen = new Stack<TextSpan>();
      MTLScanner vScanner = new MTLScanner();
      TokenInfo vToken = new TokenInfo();
      int vState = MTLScanner.TextState;
      string[] vLines = iText.Split('\n');
      for (int vLine = 0; vLine < vLines.Length; vLine++)
      {
        string vLineText = vLines[vLine].TrimEnd('\r');
        vScanner.SetSource(vLineText, 0);
        while (vScanner.ScanTokenAndProvideInfoAboutIt(vToken, ref vState))
        {
          if (vToken.Trigger != TokenTriggers.MatchBraces)
            continue;
          TextSpan vSpan = new TextSpan();
          vSpan.iStartLine = vSpan.iEndLine = vLine;
          vSpan.iStartIndex = vToken.StartIndex;
          vSpan.iEndIndex = vToken.EndIndex + 1;
          if (vLineText[vToken.StartIndex] == '[')
            vOpen.Push(vSpan);
          else if (vOpen.Count > 0)
            vPairs.Add(new TextSpan[] { vOpen.Pop(), vSpan });
        }
      }
      return vPairs;
    }
    #endregion
  }
}
