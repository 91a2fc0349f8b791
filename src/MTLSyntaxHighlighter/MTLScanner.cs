using Microsoft.VisualStudio.Package;

namespace com.quavanex.alsavel.codegen.Infra.MTLSyntaxHighlighter
{
  /// <summary>
  /// Colours MTL templates line by line: text outside tags is plain text; a tag runs from '[' to
  /// ']', the word after '[' or '[/' is a keyword, quoted strings are strings, and the brackets are
  /// delimiters that trigger brace matching. '[comment' up to '/]' is a comment, also across lines.
  /// </summary>
  internal class MTLScanner : IScanner
  {
    #region States
    // The state carried from one line to the next.
    internal const int TextState = 0;
    internal const int TagStartState = 1;
    internal const int TagState = 2;
    internal const int CommentState = 3;
    #endregion

    private const string _commentStart = "[comment";
    private const string _commentEnd = "/]";

    private string _source;
    private int _offset;

    public void SetSource(string source, int offset)
    {
      _source = source;
      _offset = offset;
    }

    public bool ScanTokenAndProvideInfoAboutIt(TokenInfo tokenInfo, ref int state)
    {
      if (_source == null || _offset >= _source.Length)
        return false;

      int vStart = _offset;
      tokenInfo.Trigger = TokenTriggers.None;

      if (state == CommentState)
      {
        ScanComment(ref state);
        SetToken(tokenInfo, vStart, TokenType.Comment, TokenColor.Comment);
      }
      else if (state == TextState)
      {
        if (IsCommentStart())
        {
          _offset += _commentStart.Length;
          ScanComment(ref state);
          SetToken(tokenInfo, vStart, TokenType.Comment, TokenColor.Comment);
        }
        else if (_source[_offset] == '[')
        {
          _offset++;
          state = TagStartState;
          SetBracket(tokenInfo, vStart);
        }
        else
        {
          while (_offset < _source.Length && _source[_offset] != '[')
            _offset++;
          SetToken(tokenInfo, vStart, TokenType.Text, TokenColor.Text);
        }
      }
      else
      {
        ScanTag(tokenInfo, vStart, ref state);
      }
      return true;
    }

    #region Private
    private void ScanTag(TokenInfo tokenInfo, int iStart, ref int ioState)
    {
      char vChar = _source[_offset];
      if (vChar == ']')
      {
        _offset++;
        ioState = TextState;
        SetBracket(tokenInfo, iStart);
      }
      else if (vChar == '/' && ioState == TagStartState)
      {
        // The '/' of a closing tag: the keyword still follows.
        _offset++;
        SetToken(tokenInfo, iStart, TokenType.Delimiter, TokenColor.Text);
      }
      else if (char.IsWhiteSpace(vChar))
      {
        while (_offset < _source.Length && char.IsWhiteSpace(_source[_offset]))
          _offset++;
        SetToken(tokenInfo, iStart, TokenType.WhiteSpace, TokenColor.Text);
      }
      else if (vChar == '"')
      {
        // A string ends at its closing quote, or at the end of the line when there is none.
        _offset++;
        while (_offset < _source.Length && _source[_offset] != '"')
          _offset++;
        if (_offset < _source.Length)
          _offset++;
        ioState = TagState;
        SetToken(tokenInfo, iStart, TokenType.String, TokenColor.String);
      }
      else if (IsWordChar(vChar))
      {
        while (_offset < _source.Length && IsWordChar(_source[_offset]))
          _offset++;
        if (ioState == TagStartState)
          SetToken(tokenInfo, iStart, TokenType.Keyword, TokenColor.Keyword);
        else
          SetToken(tokenInfo, iStart, TokenType.Identifier, TokenColor.Identifier);
        ioState = TagState;
      }
      else
      {
        _offset++;
        ioState = TagState;
        SetToken(tokenInfo, iStart, TokenType.Operator, TokenColor.Text);
      }
    }

    /// <summary>
    /// Moves past the end of the comment, or to the end of the line and stays in the comment.
    /// </summary>
    private void ScanComment(ref int ioState)
    {
      int vEnd = _source.IndexOf(_commentEnd, _offset, System.StringComparison.Ordinal);
      if (vEnd < 0)
      {
        _offset = _source.Length;
        ioState = CommentState;
      }
      else
      {
        _offset = vEnd + _commentEnd.Length;
        ioState = TextState;
      }
    }

    private bool IsCommentStart()
    {
      if (string.CompareOrdinal(_source, _offset, _commentStart, 0, _commentStart.Length) != 0)
        return false;
      int vNext = _offset + _commentStart.Length;
      return vNext >= _source.Length || !IsWordChar(_source[vNext]);
    }

    private static bool IsWordChar(char iChar)
    {
      return char.IsLetterOrDigit(iChar) || iChar == '_';
    }

    private void SetBracket(TokenInfo tokenInfo, int iStart)
    {
      SetToken(tokenInfo, iStart, TokenType.Delimiter, TokenColor.Text);
      tokenInfo.Trigger = TokenTriggers.MatchBraces;
    }

    private void SetToken(TokenInfo tokenInfo, int iStart, TokenType iType, TokenColor iColor)
    {
      tokenInfo.StartIndex = iStart;
      tokenInfo.EndIndex = _offset - 1;
      tokenInfo.Type = iType;
      tokenInfo.Color = iColor;
    }
    #endregion
  }
}
