/*
 * Turns text into Lisp data: ParseString and Parse each create a fresh parser, bind it to a
 * LispReadStream and read one expression by recursive descent. ReadDatum reads one token and
 * branches on the token symbol the base class leaves in currentToken, with the token's value in
 * result. ReadList builds a list from nested Head_tail cells by recursing for the rest of the
 * list. Quoted forms become (quote datum) lists, and unexpected tokens raise an Exception.
 */
using System;
using System.Windows.Forms;

using Dramelia.Lisp;


#region Classes

#region LispReader
internal class LispParser : LispParserBase
{
	#region Fields

	/// <summary>
	/// One token's worth of saved state for Rewind, so only the most recent ReadToken call can be
	/// undone.
	/// </summary>
	protected int SavedMark;
	protected LispObject SavedValue;
	protected LispSymbol SavedToken;

	private static readonly LispSymbol EofToken = new LispSymbol("eof");
	private static readonly LispSymbol NumberToken = new LispSymbol("number");
	private static readonly LispSymbol StringToken = new LispSymbol("string");
	private static readonly LispSymbol ObjectToken = new LispSymbol("object");
	private static readonly LispSymbol SymbolToken = new LispSymbol("symbol");
	private static readonly LispSymbol QuoteToken = new LispSymbol("quote");
	private static readonly LispSymbol LeftParenToken = new LispSymbol("leftParenthesis");
	private static readonly LispSymbol RightParenToken = new LispSymbol("rightParenthesis");
	private static readonly LispSymbol PeriodToken = new LispSymbol("period");
	private static readonly LispSymbol SyntaxError = new LispSymbol("Syntax error");

	#endregion

	public LispParser Duplicate()
	{
		return (LispParser)this.Clone();
	}

	public LispParser ShallowCopy()
	{
		return (LispParser)this.MemberwiseClone();
	}

	protected LispParser()
	{
	}

	public static LispObject ParseString(string text)
	{
		return new LispParser().ReadExpression(new LispReadStream(text));
	}

	public static LispObject Parse(LispReadStream stream)
	{
		return new LispParser().ReadExpression(stream);
	}

	public LispObject ReadExpression(LispReadStream stream)
	{
		this.Bind(stream);
		return this.ReadNext();
	}

	/// <summary>
	/// Each ReadToken call advances to the next token, and this override also keeps the current
	/// mark, value and token so Rewind can put them back.
	/// </summary>
	protected override LispObject ReadToken()
	{
		this.SavedMark = tokenStart;
		this.SavedValue = result;
		this.SavedToken = currentToken;
		return base.ReadToken();
	}

	protected override void Rewind()
	{
		base.Rewind();
		tokenStart = this.SavedMark;
		result = this.SavedValue;
		currentToken = this.SavedToken;
	}

	/// <summary>
	/// Checks the stream before reading any token, so an exhausted stream yields LispNil.NullList.
	/// </summary>
	public LispObject ReadNext()
	{
		if (stream.atEnd())
		{
			return LispNil.NullList;
		}
		return this.ReadDatum();
	}

	protected LispObject ReadDatum()
	{
		this.ReadToken();
		if (currentToken == EofToken)
		{
			return LispNil.NullList;
		}
		if (currentToken == NumberToken)
		{
			return result;
		}
		if (currentToken == StringToken)
		{
			return result;
		}
		if (currentToken == ObjectToken)
		{
			return result;
		}
		if (currentToken == SymbolToken)
		{
			return result;
		}
		if (currentToken == QuoteToken)
		{
			// Reads the next datum and wraps it, so 'a becomes (quote a) with the QuoteToken
			// symbol as its head.
			LispList quoted = LispCons.Head_tail(this.ReadDatum(), LispNil.NullList);
			return LispCons.Head_tail(QuoteToken, quoted);
		}
		else
		{
			// A right parenthesis or a period in datum position ends up here as a syntax error.
			if (currentToken != LeftParenToken)
			{
				throw new Exception(SyntaxError.ToString());
			}
			return this.ReadList();
		}
	}

	protected LispObject ReadList()
	{
		this.ReadToken();
		// End of input inside a list ends the list without an error, so an unterminated (a b reads
		// as (a b).
		if (currentToken == EofToken)
		{
			return LispNil.NullList;
		}
		if (currentToken == RightParenToken)
		{
			return LispNil.NullList;
		}
		if (currentToken == LeftParenToken)
		{
			// C# evaluates arguments left to right, so the nested list is read before the rest;
			// for (a (b) c) this yields a, then (b), then c.
			return LispCons.Head_tail(this.ReadList(), this.ReadList());
		}
		if (currentToken == NumberToken)
		{
			return LispCons.Head_tail(result, this.ReadList());
		}
		if (currentToken == StringToken)
		{
			return LispCons.Head_tail(result, this.ReadList());
		}
		if (currentToken == ObjectToken)
		{
			return LispCons.Head_tail(result, this.ReadList());
		}
		if (currentToken == SymbolToken)
		{
			return LispCons.Head_tail(result, this.ReadList());
		}
		if (currentToken == PeriodToken)
		{
			// Dotted tail: in (a . b) the datum b becomes the tail itself, and the next token must
			// close the list.
			LispObject o = this.ReadDatum();
			this.ReadToken();
			if (currentToken == RightParenToken)
			{
				return o;
			}
			throw new Exception(SyntaxError.ToString());
		}
		else
		{
			if (currentToken == QuoteToken)
			{
				LispList o = LispCons.Head_tail(this.ReadDatum(), LispNil.NullList);
				o = LispCons.Head_tail(QuoteToken, o);
				return LispCons.Head_tail(o, this.ReadList());
			}
			// Restores the previous token's saved state before throwing.
			this.Rewind();
			throw new Exception(SyntaxError.ToString());
		}
	}
}
#endregion

#endregion
