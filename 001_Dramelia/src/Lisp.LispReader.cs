using System;
using System.Windows.Forms;

using Dramelia.Lisp;


#region Classes

#region LispReader
internal class LispParser : LispParserBase
{
	#region Fields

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
		this.e(stream);
		return this.ReadNext();
	}

	/// <summary>
	/// Each SaveState call advances to the next token, and this override also keeps the current
	/// mark, value and token so RestoreState can put them back.
	/// </summary>
	protected override LispObject SaveState()
	{
		this.SavedMark = xn;
		this.SavedValue = xj;
		this.SavedToken = xk;
		return base.SaveState();
	}

	protected override void RestoreState()
	{
		base.RestoreState();
		xn = this.SavedMark;
		xj = this.SavedValue;
		xk = this.SavedToken;
	}

	/// <summary>
	/// Returns the empty list when the stream is already exhausted, before any token is read.
	/// </summary>
	public LispObject ReadNext()
	{
		if (xi.atEnd())
		{
			return LispNil.NullList;
		}
		return this.ReadDatum();
	}

	protected LispObject ReadDatum()
	{
		this.SaveState();
		if (xk == EofToken)
		{
			return LispNil.NullList;
		}
		if (xk == NumberToken)
		{
			return xj;
		}
		if (xk == StringToken)
		{
			return xj;
		}
		if (xk == ObjectToken)
		{
			return xj;
		}
		if (xk == SymbolToken)
		{
			return xj;
		}
		if (xk == QuoteToken)
		{
			// A quote token wraps the next datum as (quote datum), so 'x reads as a two-element
			// list.
			LispList quoted = LispCons.Head_tail(this.ReadDatum(), LispNil.NullList);
			return LispCons.Head_tail(QuoteToken, quoted);
		}
		else
		{
			if (xk != LeftParenToken)
			{
				throw new Exception(SyntaxError.ToString());
			}
			return this.ReadList();
		}
	}

	protected LispObject ReadList()
	{
		this.SaveState();
		// End of input inside a list closes it as if a closing parenthesis were read, so
		// unbalanced input is not reported.
		if (xk == EofToken)
		{
			return LispNil.NullList;
		}
		if (xk == RightParenToken)
		{
			return LispNil.NullList;
		}
		if (xk == LeftParenToken)
		{
			// A nested opening parenthesis reads the inner list first, then continues the outer
			// list with what follows it.
			return LispCons.Head_tail(this.ReadList(), this.ReadList());
		}
		if (xk == NumberToken)
		{
			return LispCons.Head_tail(xj, this.ReadList());
		}
		if (xk == StringToken)
		{
			return LispCons.Head_tail(xj, this.ReadList());
		}
		if (xk == ObjectToken)
		{
			return LispCons.Head_tail(xj, this.ReadList());
		}
		if (xk == SymbolToken)
		{
			return LispCons.Head_tail(xj, this.ReadList());
		}
		// Dotted tail: the datum after the period becomes the list's tail and must be followed
		// directly by a closing parenthesis.
		if (xk == PeriodToken)
		{
			LispObject o = this.ReadDatum();
			this.SaveState();
			if (xk == RightParenToken)
			{
				return o;
			}
			// Any token other than a closing parenthesis after the dotted tail is rejected.
			throw new Exception(SyntaxError.ToString());
		}
		else
		{
			if (xk == QuoteToken)
			{
				LispList o = LispCons.Head_tail(this.ReadDatum(), LispNil.NullList);
				o = LispCons.Head_tail(QuoteToken, o);
				return LispCons.Head_tail(o, this.ReadList());
			}
			// The saved token state is restored before throwing on an unexpected token.
			this.RestoreState();
			throw new Exception(SyntaxError.ToString());
		}
	}
}
#endregion

#endregion
