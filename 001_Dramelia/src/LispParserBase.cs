using System;
using System.Linq;
using System.Text;
using Dramelia.Lisp;

/// <summary>
/// A special Lexer for a stream of chars.
/// </summary>
/// <remarks>
/// Supports Lisp style comments beginning with "!" 
/// and either end-of-line or another "!" as a terminator.
/// </remarks>
class LispParserBase : LispObject
{
    // name of unique delimiter value in xSymbol tables.
    protected static readonly LispSymbol DelimiterToken = new LispSymbol("xDelimiter");

    protected static readonly LispSymbol ObjectToken = new LispSymbol("object");
    protected static readonly LispSymbol NumberToken = new LispSymbol("number");
    protected static readonly LispSymbol StringToken = new LispSymbol("string");
    protected static readonly LispSymbol SymbolToken = new LispSymbol("symbol");

    // Supporting symbols (in xSymbol tables).
    protected static readonly LispSymbol SymbolCharToken = new LispSymbol("xSymbol");
    protected static readonly LispSymbol DigitCharToken = new LispSymbol("xDigit");
    protected static readonly LispSymbol SignCharToken = new LispSymbol("xSign");
    protected const char CarriageReturn = '\r';     // 13: Carriage Return
    protected const char LineFeed = '\n';     // 10: Line Feed

    protected LispReadStream stream;
    protected LispObject result;
    protected LispSymbol currentToken;
    protected LispCharTable charClassTable;          // character class of each char
    protected LispReader formFactory;                // reader for code in braces
    protected int tokenStart;

    protected LispParserBase()
    {
        charClassTable = LispCharTable.Instance;
        formFactory = new LispReader();
    }

    /// <summary>
    /// Return a copy made by the base clone.
    /// </summary>
    /// <returns></returns>
    public LispParserBase Duplicate()
    {
        return (LispParserBase)Clone();
    }

    /// <summary>
    /// Return a member-wise copy of this lexer for backtracking.
    /// </summary>
    /// <returns></returns>
    public LispParserBase ShallowCopy()
    {
        // MemberwiseClone copies references, so the copy shares the stream, the char table and the
        // reader with the original. Only the field values, such as tokenStart, are separate.
        return (LispParserBase)this.MemberwiseClone();
    }

    #region utilities

    protected void Bind(LispReadStream stream)
    {
        this.stream = stream;
        // Makes Rewind before the first ReadToken return to where the stream was bound.
        tokenStart = stream.position;
    }

    /// <summary>
    /// Prepare first token.
    /// </summary>
    protected virtual LispObject ReadToken()
    {
        // tokenStart is set before the delimiters are skipped, so Rewind returns to just before
        // any leading delimiters. After a comment, the nested ReadToken call resets it to the
        // position after the comment.
        tokenStart = stream.position;

        string token;
        char nextch = PeekChar();
        // The table is indexed by the char's code, so it must have an entry for every code that
        // can appear, including '!' and '\r' produced by the folding in PeekChar.
        currentToken = charClassTable[(int)nextch];
        if ((LispString)currentToken == (LispString)DelimiterToken)
        {
            do
            {
                NextChar();
                nextch = PeekChar();
                currentToken = charClassTable[(int)nextch];
            }
            while ((LispString)currentToken == (LispString)DelimiterToken);
        }
        token = ((LispString)currentToken).ToString();

        // Class names starting with 'x' choose a lexer method. Any other class name is itself the
        // token text.
        if (token[0] == 'x')
        {
            DispatchToken(token);
        }
        else
        {
            SetTextResult(token);
        }
        return result;
    }

    protected virtual void Rewind()
    {
        stream.position = tokenStart;
    }

    /// <summary>
    /// Chose which lexer to use.
    /// </summary>
    /// <param name="sym"></param>
    protected void DispatchToken(string sym)
    {
        if (sym == "xBinary")
        {
            ThrowSyntaxError();
        }
        else if (sym == "xBrace")
        {
            ReadBraceForm();
        }
        else if (sym == "xComment")
        {
            SkipComment();
        }
        else if (sym == "xDigit")
        {
            ReadDigits();
        }
        else if (sym == "xDoubleQuote")
        {
            ReadStringLiteral();
        }
        else if (sym == "xSign")
        {
            ReadSignedNumber();
        }
        else if (sym == "xSymbol")
        {
            ReadSymbol();
        }
        else
        {
            string msg = "ShouldNotImplement";
            throw new Exception(msg);
        }
    }

    protected void SetTextResult(string token)
    {
        // Consumes the one character that was classified. The result is the class name, not that
        // character. NextChar takes CR and LF together as one step.
        NextChar();
        this.result = new LispString(token);
    }

    #endregion utilities

    #region lexer methods

    /// <summary>
    /// Lexer method for binary data, which is not supported.
    /// </summary>
    public void ThrowSyntaxError()
    {
        // Peeks, so the offending character is reported but stays in the stream.
        throw new Exception("Syntax error" + this.stream.peek());
    }

    /// <summary>
    /// Lexer method that scans the content between brackets '{}'.
    /// </summary>
    public void ReadBraceForm()
    {
        // an object token       
        this.currentToken = ObjectToken;
        this.result = ParseBraceExpression(this.stream);
    }

    /// <summary>
    /// Lexer method the scans and comments
    /// </summary>
    public void SkipComment()
    {
        char nextch = NextChar();
        if (nextch != CarriageReturn)
        {
            while (nextch != '!')
            {
                nextch = NextChar();
                if (nextch == CarriageReturn)
                {
                    break;
                }
            }
        }
        // A comment yields no token of its own. The token after it becomes this call's result,
        // through the result field.
        ReadToken();
    }

    /// <summary>
    /// Lexer method that reads tokens that start with a number.
    /// </summary>
    public void ReadDigits()
    {
        // valid lisp number.
        this.currentToken = NumberToken;
        this.result = ParseNumber(this.stream);
    }

    /// <summary>
    /// Lexer method that scans double-quoted strings.
    /// </summary>
    public void ReadStringLiteral()
    {
        // valid lisp doubleQuote string
        this.currentToken = StringToken;
        this.result = ParseString(this.stream);
    }

    /// <summary>
    /// Lexer method that scans numbers and symbols beginning with '+' or '-'.
    /// </summary>
    public void ReadSignedNumber()
    {
        // Sign could be beginning a negative Lisp number or a
        // symbol. Get the next character to find out.

        char ch1 = NextChar();  // consume lead char
        char ch2 = PeekChar();

        if (Module1.IsDigit((int)ch2) != 0)
        {
            // start of a signed Lisp number
            this.currentToken = NumberToken;
            // ParseNumber reads only the digits after the sign, and the sign is applied
            // afterwards. For example, "-12" gives 12, which is then negated; "+12" gives 12
            // unchanged.
            LispNumber anyresult = ParseNumber(this.stream);
            this.result = anyresult;
            if (ch1 == '-')
            {
                LispNumber anyresult2 = anyresult;
                this.result = anyresult2.negate();
            }
        }
        else
        {
            // valid lisp symbol
            Unread();
            this.currentToken = SymbolToken;
            this.result = ParseAtom(this.stream);
        }

    }

    /// <summary>
    /// Lexer method that reads 'extended' symbols from stream. 
    /// </summary>
    public void ReadSymbol()
    {
        this.currentToken = SymbolToken;
        this.result = ParseAtom(this.stream);
    }

    #endregion lexer methods

    #region scanning utilities

    /// <summary>
    /// Read a number from the stream.
    /// </summary>
    protected LispNumber ParseNumber(LispReadStream stream)
    {
        LispNumber number = LispReader.ParseNumber2(stream);
        return number;
    }

    /// <summary>
    /// Read characters up to the closing brace and hand them to the reader.
    /// </summary>
    protected LispObject ParseBraceExpression(LispReadStream stream)
    {
        // Discards the character that was classified as xBrace. Braces do not nest: the first '}'
        // ends the form, and "{}" passes an empty string to the reader.
        stream.next();
        char nextChar = stream.next();
        if (nextChar != '}')
        {
            StringBuilder charBuffer = new StringBuilder();
            do
            {
                // Reaching the end of the stream before a '}' is an error, so nothing is handed to
                // the reader.
                if (stream.atEnd())
                {
                    throw new Exception("Syntax error unmatched ${");
                }
                charBuffer.Append(nextChar);
                nextChar = stream.next();
            }
            while (nextChar != '}');
            return this.formFactory.ReadString(charBuffer.ToString());
        }
        return this.formFactory.ReadString(String.Empty);
    }

    /// <summary>
    /// Read characters in a doubleQuote.
    /// </summary>
    protected LispString ParseString(LispReadStream stream)
    {
        // read one end delimiter '"' and pass over it.
        char ch = stream.next();
        if (ch == '"')
        {
            ch = stream.peek();
            if (ch != '\0')
            {
                StringBuilder charBuffer = new StringBuilder();
                do
                {
                    // did we find another?         
                    if (ch == '"')
                    {
                        // read and pass over it.
                        stream.next();
                        // A doubled quote stands for one literal quote. For example, "a""b" gives
                        // a"b: the first quote is skipped here and the second is appended below.
                        if (stream.peek() != '"')
                        {
                            // we're done
                            return new LispString(charBuffer.ToString());
                        }
                    }
                    // get another character or EOD.
                    charBuffer.Append(stream.next());
                    ch = stream.peek();
                }
                while (ch != '\0');
            }
        }
        // In the event of an unmatched doubleQuote the incomplete
        // remnant is consumed.

        stream.upToEnd();
        throw new Exception("Syntax error unmatched '\"'");
    }

    /// <summary>
    /// Read one sequence of xSymbol characters.
    /// </summary>
    protected LispObject ParseAtom(LispReadStream stream)
    {
        StringBuilder charBuffer = new StringBuilder();

        char ch = stream.peek();
        LispSymbol classmap;
        if (ch != '\0')
        {
            do
            {
                classmap = charClassTable[(int)ch];
                // Digits and signs may continue a symbol, so "a-1" is one atom. The atom stops at
                // the first character of any other class.
                if ((LispString)classmap != (LispString)SymbolCharToken && (LispString)classmap != (LispString)DigitCharToken && (LispString)classmap != (LispString)SignCharToken)
                {
                    break;
                }
                charBuffer.Append(stream.next());
                ch = stream.peek();
            }
            while (ch != '\0');
        }
        string word = charBuffer.ToString();
        // These words are matched ignoring case, so "TRUE" and "Nil" also give the constants
        // rather than symbols.
        if (string.Compare(word, "false", true) == 0)
        {
            return LispBoolean.False;
        }
        if (string.Compare(word, "true", true) == 0)
        {
            return LispBoolean.True;
        }
        if (string.Compare(word, "nil", true) == 0)
        {
            return LispNil.NullList;
        }
        return new LispSymbol(word);
    }

   
    /// <summary>
    /// Get next char, folding line ends into a carriage return
    /// and the end of the stream into '!'.
    /// </summary>
    /// <returns></returns>
    protected char NextChar()
    {
        char ch = this.stream.next();
        if (ch == LineFeed)
        {
            // LF, CR and CRLF all come back as a single CR. Callers such as SkipComment only test
            // for CR.
            return CarriageReturn;
        }
        if (ch == CarriageReturn)
        {
            if (this.stream.peek() == LineFeed)
            {
                this.stream.next();
            }
            return CarriageReturn;
        }
        if (ch != '\0')
        {
            return ch;
        }
        // Folding the end of the stream into '!' lets a comment that has no terminator stop its
        // loop.
        return '!';
    }

    /// <summary>
    /// Get the peek of the next character.
    /// </summary>
    /// <returns></returns>
    protected char PeekChar()
    {
        char ch = stream.peek();
        if (ch == LineFeed)
        {
            // Unlike NextChar, this does not look past a CR for an LF, because peeking must not
            // consume anything.
            return CarriageReturn;
        }
        if (ch == CarriageReturn)
        {
            return CarriageReturn;
        }
        if (ch != '\0')
        {
            return ch;
        }
        return '!';
    }

    /// <summary>
    /// Back up the stream by one character.
    /// </summary>
    protected void Unread()
    {
        stream.skip(-1);
    }

    #endregion scanning 
}
