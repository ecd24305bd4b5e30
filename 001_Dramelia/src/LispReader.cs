/*
 * Parses text into Lisp objects in two layers. NextToken classifies the look-ahead character
 * through the charClasses table, then either hands it to a reader chosen by class name or makes it
 * a one-character token, leaving the kind in tokenType and the value in tokenValue. ReadString
 * drives ReadDatum, TryReadAtom, ReadList and ReadByteString, which turn tokens into objects in
 * result until the doIt end token appears. BuildObject then turns a few flat item patterns into
 * points, byte arrays or images. Static helpers parse numbers straight from the stream, including
 * radix integers and exponents.
 */
using Dramelia.Lisp;
using Dramelia.StPL;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

internal class LispReader : StObject
{
	/// <summary>
	/// Token type reported once the input is used up; the loops in ReadString, ReadList and
	/// ReadListTail stop on it.
	/// </summary>
	private static readonly LispSymbol DoItSymbol;

	private static readonly LispSymbol WordSymbol;

	private static readonly LispSymbol AtSymbol;

	private static readonly LispSymbol CommaSymbol;

	private static readonly LispSymbol MinusSymbol;

	private static readonly LispSymbol XKeywordSymbol;

	private static readonly LispSymbol PointSymbol;

	private static readonly LispSymbol Ge3dPointSymbol;

	private static readonly LispSymbol Ge2dPointSymbol;

	private static readonly LispSymbol ByteArraySymbol;

	private static readonly LispSymbol FromPackedStringSymbol;

	private static readonly LispSymbol ImageSymbol;

	private static readonly LispSymbol BitmapSymbol;

	private static readonly LispSymbol ExtentSymbol;

	/// <summary>
	/// No reader method assigns token types like this one, so they can only come from charClasses
	/// entries whose names lack a leading x.
	/// </summary>
	private static readonly LispSymbol RightParenthesisSymbol;

	private static readonly LispSymbol LeftParenthesisSymbol;

	private static readonly LispSymbol LeftBracketSymbol;

	private static readonly LispSymbol RightBracketSymbol;

	private static readonly LispSymbol NumberSymbol;

	private static readonly LispSymbol StringSymbol;

	private static readonly LispSymbol CharacterSymbol;

	private static readonly LispSymbol LiteralQuoteSymbol;

	private static readonly LispSymbol BinarySymbol;

	private static readonly LispSymbol VerticalBarSymbol;

	private static readonly LispSymbol KeywordSymbol;

	/// <summary>
	/// Class names with a leading x are the ones NextToken passes to DispatchCharClass.
	/// </summary>
	private static readonly LispSymbol LetterClassSymbol;

	private static readonly LispSymbol DigitClassSymbol;

	private static readonly LispSymbol DelimiterClassSymbol;

	private static readonly LispSymbol BinaryClassSymbol;

	private static readonly LispSymbol ColonSymbol;

	private static readonly LispSymbol LiteralSymbol;

	/// <summary>
	/// ReadNumberBody and ExponentMarkerKind use the literal values 0 to 3 with these meanings
	/// rather than the names.
	/// </summary>
	private const int KindNone = 0;

	private const int KindInteger = 1;

	private const int KindFloat = 2;

	private const int KindDouble = 3;

	private LispReadStream stream;

	/// <summary>
	/// Value of the current token: a LispString for words and keywords until ReadToken or
	/// ReadKeywordSymbol turns it into a symbol, a number, character, symbol or list, or null at
	/// end of input.
	/// </summary>
	private LispObject tokenValue;

	/// <summary>
	/// Kind of the current token, compared by name against the symbols cast to string.
	/// </summary>
	private string tokenType;

	/// <summary>
	/// Text of the most recent double-quoted comment, stored only while keepComments is set.
	/// </summary>
	private string lastComment;

	/// <summary>
	/// Object produced by the last ReadDatum, TryReadAtom, ReadList or ReadByteString call.
	/// </summary>
	private LispObject result;

	/// <summary>
	/// Maps each character to a class name; NextToken, ReadLetters, ReadBinary and
	/// ReadKeywordSymbol all depend on it.
	/// </summary>
	private SymbolTable charClasses;

	/// <summary>
	/// Stream positions around the current token; tokenStart reaches back over the delimiters
	/// skipped before it.
	/// </summary>
	private int tokenEnd;

	private int tokenStart;

	/// <summary>
	/// One character of look-ahead: the next character not yet consumed into a token, '\0' at end
	/// of input.
	/// </summary>
	private char currentChar;

	private bool keepComments;

	public LispReader Duplicate3()
	{
		return (LispReader)Clone();
	}

	/// <summary>
	/// MemberwiseClone copies field references, so the copy shares the stream, the charClasses
	/// table and the current token value with this reader.
	/// </summary>
	public LispReader ShallowCopy()
	{
		return (LispReader)MemberwiseClone();
	}

	public LispReader()
	{
		keepComments = true;
		charClasses = SymbolTable._Deleted;
		tokenEnd = 0;
		tokenStart = 0;
	}

	public LispObject ReadString(string text)
	{
		ItemList<LispObject> items;
		// Primes the look-ahead character and the first token; every later step expects
		// currentChar and tokenType to be set this way.
		LispReadStream readStream = (stream = new LispReadStream(text));
		currentChar = readStream.next();
		tokenStart = 0;
		NextToken();
		items = new ItemList<LispObject>();
		// Empty or delimiter-only text skips the loop, and BuildObject returns null for the empty
		// list.
		if (tokenType != (string)DoItSymbol)
		{
			do
			{
				ReadDatum();
				items.c(result);
			}
			while (tokenType != (string)DoItSymbol);
		}
		return BuildObject(items);
	}

	/// <summary>
	/// Example: "3 @ 4" gives items [3, @, 4], which BuildPoint turns into Lisp2dPoint(3, 4); a
	/// single parenthesised datum is unwrapped first, so "(3 @ 4)" builds the same point.
	/// </summary>
	protected LispObject BuildObject(ItemList<LispObject> items)
	{
		if (items._Deleted == 0)
		{
			return null;
		}
		LispObject first = items[0];
		LispObject second;
		ItemList<LispObject> nested = first as ItemList<LispObject>;
		if (items._Deleted == 1 && first != null && nested != null)
		{
			return BuildObject(nested);
		}
		if (items._Deleted == 1)
		{
			return items[0];
		}
		second = items[1];
		// A number followed by @ or , is a coordinate literal; BuildPoint chooses 2D or 3D by item
		// count.
		if (first.isNumber() && (AtSymbol.Equals(second) || CommaSymbol.Equals(second)))
		{
			return BuildPoint(items);
		}
		// Keyword form such as Point x: 1 y: 2, whose values sit at the even indexes.
		if (XKeywordSymbol.Equals(second) && (PointSymbol.Equals(first) || Ge3dPointSymbol.Equals(first) || Ge2dPointSymbol.Equals(first)))
		{
			return BuildPoint(items);
		}
		if (ByteArraySymbol.Equals(first) && FromPackedStringSymbol.Equals(second))
		{
			return BuildByteArray(items);
		}
		if (ImageSymbol.Equals(first) && ExtentSymbol.Equals(second))
		{
			return BuildImage(items);
		}
		if (BitmapSymbol.Equals(first) && ExtentSymbol.Equals(second))
		{
			return BuildBitmap(items);
		}
		// Multi-item text matching none of the patterns gives null.
		return null;
	}

	/// <summary>
	/// Expects items shaped as ByteArray fromPackedString: text; only the first item is checked,
	/// and the third item's text is unpacked.
	/// </summary>
	protected LispByteArray BuildByteArray(ItemList<LispObject> items)
	{
		LispObject first = items[0];
		_ = items[1];
		if (!ByteArraySymbol.Equals(first) && !FromPackedStringSymbol.Equals(first))
		{
			throw new Exception("unexpected error");
		}
		return LispByteArray.FromPackedString(items[2].ToString());
	}

	protected LispImage BuildImage(ItemList<LispObject> items)
	{
		LispObject first = items[0];
		if (ImageSymbol.Equals(first))
		{
			return DecodeImageBits(items);
		}
		return null;
	}

	protected LispImage BuildBitmap(ItemList<LispObject> items)
	{
		LispObject first = items[0];
		if (BitmapSymbol.Equals(first))
		{
			return DecodeImageBits(items);
		}
		return null;
	}

	/// <summary>
	/// Reads the keyword form by position: width at index 2, height at 4, index 6 read and
	/// discarded, bits per pixel at 8, and a parenthesised ByteArray fromPackedString: list at 10.
	/// Each cast throws InvalidCastException when the item has another type.
	/// </summary>
	protected LispImage DecodeImageBits(ItemList<LispObject> items)
	{
		int width = ((LispNumber)items[2]).intValue();
		int height = ((LispNumber)items[4]).intValue();
		((LispNumber)items[6]).intValue();
		int bitsPerPixel = ((LispNumber)items[8]).intValue();
		LispByteArray bytes = BuildByteArray((ItemList<LispObject>)items[10]);
		if (width < 0 || height < 0)
		{
			Fail("invalid image extent");
		}
		// checked makes an oversized width times height throw OverflowException instead of
		// wrapping.
		int[] pixels = new int[checked(height * width)];
		int pixelIndex;
		int byteIndex;
		// Each 24-bit pixel packs three bytes, highest first, starting at byte index 1: bytes
		// 0x12, 0x34, 0x56 give 0x123456.
		if (bitsPerPixel == 24)
		{
			pixelIndex = 0;
			if (0 < pixels.Length)
			{
				byteIndex = 1;
				do
				{
					int middle = bytes[byteIndex + 1] << 8;
					uint high = ((uint)bytes[byteIndex] << 16) | (uint)middle;
					int pixel = bytes[byteIndex + 2] | (int)high;
					pixels[pixelIndex] = pixel;
					pixelIndex++;
					byteIndex += 3;
				}
				while (pixelIndex < pixels.Length);
			}
		}
		else if (bitsPerPixel == 32)
		{
			// Four bytes per pixel, highest first, from byte index 1; bytes 0xFF, 0x00, 0x00, 0x01
			// give 0xFF000001, which is a negative int.
			pixelIndex = 0;
			if (0 < pixels.Length)
			{
				byteIndex = 2;
				do
				{
					uint first = (uint)(bytes[byteIndex - 1] << 8);
					uint second = (uint)(bytes[byteIndex] | first) << 16;
					uint third = ((uint)bytes[byteIndex + 1] << 8) | second;
					int pixel = bytes[byteIndex + 2] | (int)third;
					pixels[pixelIndex] = pixel;
					pixelIndex++;
					byteIndex += 4;
				}
				while (pixelIndex < pixels.Length);
			}
		}
		else
		{
			Debug.Assert(false);
		}
		return new LispImage(width, height, bitsPerPixel, pixels);
	}

	/// <summary>
	/// Number-led items give a 2D point when there are three and a 3D point when there are five;
	/// keyword-led items read values at indexes 2, 4 and, for Ge3dPoint, 6. Any other count or head
	/// reaches Fail, which throws, so the null returns are never reached.
	/// </summary>
	protected LispObject BuildPoint(ItemList<LispObject> items)
	{
		LispObject first = items[0];
		_ = items[1];
		if (first.isNumber())
		{
			if (items._Deleted == 3)
			{
				return new Lisp2dPoint(((LispNumber)items[0]).doubleValue(), ((LispNumber)items[2]).doubleValue());
			}
			if (items._Deleted == 5)
			{
				return new Lisp3dPoint(((LispNumber)items[0]).doubleValue(), ((LispNumber)items[2]).doubleValue(), ((LispNumber)items[4]).doubleValue());
			}
			Fail("unexpected error");
			return null;
		}
		if (!PointSymbol.Equals(first) && !Ge2dPointSymbol.Equals(first))
		{
			if (Ge3dPointSymbol.Equals(first))
			{
				return new Lisp3dPoint(((LispNumber)items[2]).doubleValue(), ((LispNumber)items[4]).doubleValue(), ((LispNumber)items[6]).doubleValue());
			}
			Fail("unexpected error");
			return null;
		}
		return new Lisp2dPoint(((LispNumber)items[2]).doubleValue(), ((LispNumber)items[4]).doubleValue());
	}

	/// <summary>
	/// Called after the opening parenthesis has been consumed. Reads full datums, so atoms, byte
	/// strings and nested lists inside are converted. The final NextToken consumes the closing
	/// parenthesis; end of input throws through Fail.
	/// </summary>
	protected void ReadList()
	{
		ItemList<LispObject> items = new ItemList<LispObject>();
		if (tokenType != (string)RightParenthesisSymbol)
		{
			do
			{
				if (tokenType == (string)DoItSymbol)
				{
					Fail("array element or right parenthesis");
					return;
				}
				ReadDatum();
				items.c(result);
			}
			while (tokenType != (string)RightParenthesisSymbol);
		}
		result = items;
		NextToken();
	}

	/// <summary>
	/// TryReadAtom goes first so that true, false, nil, numbers and quoted forms are taken before
	/// bare words fall through to ReadToken.
	/// </summary>
	protected void ReadDatum()
	{
		if (!TryReadAtom())
		{
			if (tokenType == (string)LeftParenthesisSymbol)
			{
				NextToken();
				ReadList();
			}
			else if (tokenType == (string)LeftBracketSymbol)
			{
				NextToken();
				ReadByteString();
			}
			else
			{
				ReadToken();
				result = tokenValue;
				NextToken();
			}
		}
	}

	/// <summary>
	/// Example: "[1 2 255]" gives a char list holding code points 1, 2 and 255.
	/// </summary>
	protected void ReadByteString()
	{
		LispObject value;
		StringBuilder builder = new StringBuilder();
		if (tokenType != (string)RightBracketSymbol)
		{
			do
			{
				value = tokenValue;
				// The uint cast turns negatives into large values, so one comparison rejects
				// values below 0 and above 255; end of input also fails here because its token
				// type is doIt.
				if (tokenType != (string)NumberSymbol || !(value is LispInteger) || (uint)((LispNumber)value).intValue() > 255)
				{
					Fail("8-bit integer or right bracket");
					return;
				}
				builder.Append((char)((LispNumber)value).intValue());
				NextToken();
			}
			while (tokenType != (string)RightBracketSymbol);
		}
		char[] chars = builder.ToString().ToCharArray();
		result = new ItemList<char>(chars);
		NextToken();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool TryReadAtom()
	{
		// Words match true, false and nil ignoring case; any other word returns false unconsumed,
		// leaving ReadToken to make a symbol of it.
		if (tokenType == (string)WordSymbol)
		{
			string word = tokenValue.ToString();
			int length = word.Length;
			if (length == 5 && string.Compare(word, "false", true) == 0)
			{
				NextToken();
				result = LispBoolean.False;
				return true;
			}
			if (length == 4 && string.Compare(word, "true", true) == 0)
			{
				NextToken();
				result = LispBoolean.True;
				return true;
			}
			if (length == 3 && string.Compare(word, "nil", true) == 0)
			{
				NextToken();
				result = null;
				return true;
			}
			return false;
		}
		if ((string)StringSymbol != tokenType && (string)NumberSymbol != tokenType && (string)CharacterSymbol != tokenType)
		{
			// A minus token directly followed by a character for which Module1.h is nonzero is
			// read as a negated number; the first NextToken reads the number and the second moves
			// past it.
			if (MinusSymbol.Equals(tokenValue))
			{
				char next = currentChar;
				if (next != 0 && Module1.h(next) != 0)
				{
					NextToken();
					result = ((LispNumber)tokenValue).negate();
					NextToken();
					return true;
				}
			}
			// After a literal-quote token, the following token decides the result; a word, binary,
			// vertical bar or string becomes a symbol of its text.
			if ((string)LiteralQuoteSymbol != tokenType)
			{
				return false;
			}
			NextToken();
			if ((string)WordSymbol == tokenType || (string)BinarySymbol == tokenType || (string)VerticalBarSymbol == tokenType || (string)StringSymbol == tokenType)
			{
				string name = tokenValue.ToString();
				result = new LispSymbol(name);
				NextToken();
				return true;
			}
			// Consecutive keyword parts are merged first, so a quoted at:put: yields one symbol.
			if ((string)KeywordSymbol == tokenType)
			{
				ReadKeywordSymbol();
				string keyword = tokenValue.ToString();
				result = new LispSymbol(keyword);
				NextToken();
				return true;
			}
			if ((string)LeftParenthesisSymbol == tokenType)
			{
				NextToken();
				ReadList();
				return true;
			}
			if ((string)LeftBracketSymbol == tokenType)
			{
				NextToken();
				ReadByteString();
				return true;
			}
			Fail("word,binary,keyword,(,or [");
			return false;
		}
		// String, number and character tokens are already final values.
		result = tokenValue;
		NextToken();
		return true;
	}

	/// <summary>
	/// Extends the current keyword while the look-ahead is a letter, so at: followed by put:
	/// becomes at:put:. When a letter run turns out to be a plain word, the saved value, look-ahead
	/// and stream position are restored, so that word is read again as its own token. Finishes with
	/// a LispSymbol in tokenValue.
	/// </summary>
	protected void ReadKeywordSymbol()
	{
		while (currentChar != 0 && (LispString)charClasses[currentChar] == (LispString)LetterClassSymbol)
		{
			LispObject previous = tokenValue;
			int position = stream.position;
			char previousChar = currentChar;
			ReadLetters();
			if (tokenType != (string)KeywordSymbol)
			{
				tokenValue = previous;
				currentChar = previousChar;
				stream.position = position;
				tokenType = (string)KeywordSymbol;
				break;
			}
			tokenValue = new LispString(previous.ToString() + tokenValue.ToString());
		}
		string name = tokenValue.ToString();
		tokenValue = new LispSymbol(name);
	}

	/// <summary>
	/// Converts the current token's value in place without advancing; callers call NextToken
	/// afterwards. The exceptions are a parenthesis, which reads up to the closing one, and a minus
	/// before a digit-class character, which reads the number.
	/// </summary>
	protected void ReadToken()
	{
		if (tokenType == (string)LeftParenthesisSymbol)
		{
			NextToken();
			ReadListTail();
		}
		else if ((string)WordSymbol == tokenType)
		{
			string name = tokenValue.ToString();
			tokenValue = new LispSymbol(name);
		}
		else if ((string)KeywordSymbol == tokenType)
		{
			ReadKeywordSymbol();
		}
		else
		{
			SymbolTable classes = charClasses;
			// Unlike TryReadAtom, this test uses the digit class from charClasses.
			if (MinusSymbol.Equals(tokenValue))
			{
				char next = currentChar;
				if (next != 0 && (LispString)DigitClassSymbol == (LispString)classes[next])
				{
					NextToken();
					tokenValue = ((LispNumber)tokenValue).negate();
					return;
				}
			}
			if ((string)CharacterSymbol != tokenType)
			{
				LispObject value = tokenValue;
				// Outside character tokens, a LispByte value is replaced by a LispString of its
				// text.
				if (value is LispByte)
				{
					tokenValue = new LispString(value.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Collects raw tokens, each converted by ReadToken, not datums; so true or nil stay symbols
	/// here and nested parentheses become nested lists. Stops on the closing parenthesis, leaving
	/// it as the current token, or quietly at end of input, which ReadLiteral checks for.
	/// </summary>
	protected void ReadListTail()
	{
		ItemList<LispObject> items = new ItemList<LispObject>();
		if (tokenType != (string)RightParenthesisSymbol)
		{
			while (tokenType != (string)DoItSymbol)
			{
				ReadToken();
				items.c(tokenValue);
				NextToken();
				if (tokenType == (string)RightParenthesisSymbol)
				{
					break;
				}
			}
		}
		tokenValue = items;
	}

	/// <summary>
	/// Reads one token starting at currentChar and leaves currentChar on the first character after
	/// it. A class name starting with x selects a reader through DispatchCharClass; any other class
	/// name becomes the token type, with the single character as a LispChar value.
	/// </summary>
	protected void NextToken()
	{
		char ch = currentChar;
		if (ch == '\0')
		{
			int position = stream.position;
			tokenStart = position;
			tokenEnd = position + 1;
			tokenType = (string)DoItSymbol;
			tokenValue = null;
			return;
		}
		int skipped = 0;
		string charClass = (string)charClasses[ch];
		tokenType = charClass;
		// Delimiters are skipped and counted; reaching the end while skipping yields the doIt
		// token.
		while (charClass == (string)DelimiterClassSymbol)
		{
			skipped++;
			char next = stream.next();
			currentChar = next;
			if (next == '\0')
			{
				int endPosition = stream.position;
				tokenStart = endPosition;
				tokenEnd = endPosition + 1;
				tokenType = (string)DoItSymbol;
				tokenValue = null;
				return;
			}
			charClass = (string)charClasses[next];
			tokenType = charClass;
		}
		int tokenPosition = stream.position;
		tokenEnd = tokenPosition;
		// Example: position 13 after the token's first character with two delimiters skipped gives
		// tokenStart 10 and tokenEnd 13.
		tokenStart = tokenPosition - skipped - 1;
		if (tokenType == (string)LetterClassSymbol)
		{
			ReadLetters();
		}
		else
		{
			string kind = tokenType.ToString();
			if (kind[0] == 'x')
			{
				DispatchCharClass(kind);
			}
			else
			{
				tokenValue = new LispChar(currentChar);
				currentChar = stream.next();
			}
		}
	}

	[return: MarshalAs(UnmanagedType.U2)]
	protected char ReadChar()
	{
		char ch = currentChar;
		currentChar = stream.next();
		return ch;
	}

	/// <summary>
	/// Takes at most two operator characters; a second '-' is left unread, so in +- the minus
	/// starts the next token.
	/// </summary>
	public void ReadBinary()
	{
		tokenType = (string)BinarySymbol;
		char first = currentChar;
		currentChar = stream.next();
		StringBuilder builder = new StringBuilder();
		builder.Append(first);
		if (currentChar != 0 && (LispString)charClasses[currentChar] == (LispString)BinaryClassSymbol && currentChar != '-')
		{
			builder.Append(ReadChar());
		}
		string name = builder.ToString();
		tokenValue = new LispSymbol(name);
	}

	public void ReadUnknown()
	{
		Fail("unknown character");
	}

	public void SkipDelimiter()
	{
		NextToken();
	}

	/// <summary>
	/// Steps the stream back so ParseNumber re-reads the digit held in currentChar; ParseNumber
	/// leaves the stream on the first character after the number, which becomes the new look-ahead.
	/// </summary>
	public void ReadDigits()
	{
		tokenType = (string)NumberSymbol;
		if (currentChar != 0)
		{
			stream.skip(-1);
		}
		tokenValue = ParseNumber2(stream);
		currentChar = stream.next();
	}

	/// <summary>
	/// The character after $ is taken whatever its class, so $ followed by a space gives a space
	/// character.
	/// </summary>
	public void ReadDollar()
	{
		tokenValue = new LispChar(stream.next());
		currentChar = stream.next();
		tokenType = (string)CharacterSymbol;
	}

	/// <summary>
	/// Skips a double-quoted comment, inside which a quote cannot be escaped. It then reads the
	/// following token, so comments never reach the parser, and resets tokenStart so that token's
	/// span starts at the comment. Consecutive comments recurse through NextToken once each.
	/// </summary>
	public void ReadComment()
	{
		int start = tokenStart;
		char ch;
		if (!keepComments)
		{
			ch = stream.next();
			if (ch != '"')
			{
				do
				{
					if (ch == '\0')
					{
						Fail("unmatched comment quote");
					}
					ch = stream.next();
				}
				while (ch != '"');
			}
		}
		else
		{
			StringBuilder builder = new StringBuilder();
			ch = stream.next();
			if (ch != '"')
			{
				do
				{
					if (ch == '\0')
					{
						Fail("unmatched comment quote");
					}
					builder.Append(ch);
					ch = stream.next();
				}
				while (ch != '"');
			}
			lastComment = builder.ToString();
		}
		currentChar = stream.next();
		NextToken();
		tokenStart = start;
	}

	/// <summary>
	/// Collects a letter and the letters and digits after it; if the character ending the run has
	/// the colon class it is appended and the token becomes a keyword, so foo: is a keyword and
	/// foo1 a word.
	/// </summary>
	public void ReadLetters()
	{
		StringBuilder builder = new StringBuilder();
		builder.Append(currentChar);
		LispSymbol charClass = null;
		char ch = stream.next();
		if (ch != 0)
		{
			while (true)
			{
				charClass = charClasses[ch];
				if (!((LispString)charClass == (LispString)LetterClassSymbol) && !((LispString)charClass == (LispString)DigitClassSymbol))
				{
					break;
				}
				builder.Append(ch);
				ch = stream.next();
				if (ch == '\0')
				{
					break;
				}
			}
		}
		// charClass holds the class of the stopping character, the last letter's class when input
		// ended mid-run, or null when a one-letter word ends the input.
		if ((LispString)charClass == (LispString)ColonSymbol)
		{
			builder.Append(ch);
			ch = stream.next();
			tokenType = (string)KeywordSymbol;
		}
		else
		{
			tokenType = (string)WordSymbol;
		}
		currentChar = ch;
		tokenValue = new LispString(builder.ToString());
	}

	/// <summary>
	/// ReadChar drops the literal marker held in currentChar. A parenthesised form becomes a token
	/// list; hitting end of input resets tokenEnd to the opening parenthesis before failing, so the
	/// error points there. Whatever follows, the token type becomes literal.
	/// </summary>
	public void ReadLiteral()
	{
		ReadChar();
		NextToken();
		if (tokenType == (string)LeftParenthesisSymbol)
		{
			int end = tokenEnd;
			NextToken();
			ReadListTail();
			if (tokenType == (string)DoItSymbol)
			{
				tokenEnd = end;
				Fail("unmatched parenthesis");
			}
		}
		else if (tokenType == (string)WordSymbol)
		{
			string name = tokenValue.ToString();
			tokenValue = new LispSymbol(name);
		}
		else if (tokenType == (string)KeywordSymbol)
		{
			ReadKeywordSymbol();
		}
		tokenType = (string)LiteralSymbol;
	}

	/// <summary>
	/// Reads a single-quoted string in which two quotes stand for one: 'it''s' gives it's, and ''
	/// gives an empty string. End of input inside the string fails.
	/// </summary>
	public void ReadQuotedString()
	{
		char ch = stream.next();
		if (ch == '\0')
		{
			Fail("unmatched string quote");
			return;
		}
		StringBuilder builder = new StringBuilder();
		while (true)
		{
			// A quote followed by anything other than another quote ends the string, and that
			// following character becomes the look-ahead.
			if (ch == '\'')
			{
				ch = stream.next();
				if (ch != '\'')
				{
					break;
				}
			}
			if (ch == '\0')
			{
				Fail("unmatched string quote");
				return;
			}
			builder.Append(ch);
			ch = stream.next();
		}
		currentChar = ch;
		tokenValue = new LispString(builder.ToString());
		tokenType = (string)StringSymbol;
	}

	/// <summary>
	/// Class names must match exactly; an unlisted one throws, and xDefault is rejected through
	/// ReadUnknown.
	/// </summary>
	public void DispatchCharClass(string charClass)
	{
		if (charClass == "xBinary")
		{
			ReadBinary();
		}
		else if (charClass == "xDefault")
		{
			ReadUnknown();
		}
		else if (charClass == "xDelimiter")
		{
			SkipDelimiter();
		}
		else if (charClass == "xDigit")
		{
			ReadDigits();
		}
		else if (charClass == "xDollar")
		{
			ReadDollar();
		}
		else if (charClass == "xDoubleQuote")
		{
			ReadComment();
		}
		else if (charClass == "xLetter")
		{
			ReadLetters();
		}
		else if (charClass == "xLitQuote")
		{
			ReadLiteral();
		}
		else if (charClass == "xSingleQuote")
		{
			ReadQuotedString();
		}
		else
		{
			throw new Exception("ShouldNotImplement");
		}
	}

	public static LispNumber ParseNumberText(string text)
	{
		return ParseNumber(new LispReadStream(text));
	}

	public static LispNumber ParseNumber2(LispReadStream input)
	{
		return ParseNumber(input);
	}

	protected void Fail(string message)
	{
		throw new Exception(message);
	}

	/// <summary>
	/// Maps d and q to the double kind 3, e and s to the float kind 2, and anything else to 0,
	/// meaning no exponent marker.
	/// </summary>
	protected static int ExponentMarkerKind([MarshalAs(UnmanagedType.U2)] char marker)
	{
		int kind;
		switch (marker)
		{
		case 'd':
		case 'q':
			kind = 3;
			break;
		case 'e':
		case 's':
			kind = 2;
			break;
		default:
			kind = 0;
			break;
		}
		return kind;
	}

	/// <summary>
	/// Runs after the radix digits. A period followed by a decimal digit smaller than the radix
	/// throws; a period followed by anything else is stepped back over and stays unread. After
	/// 2r101, .1 throws while .5 leaves the period. A character that Module1.f maps to 'e' also
	/// throws, and the value is returned unchanged.
	/// </summary>
	protected static long ValidateRadixInteger(long radix, long value, LispReadStream input)
	{
		if (!input.atEnd() && input.peek() == '.')
		{
			input.next();
			if (!input.atEnd())
			{
				char next = input.peek();
				int digit = next - 48;
				if (digit >= 0 && digit <= radix - 1)
				{
					throw new Exception("Non-radix 10 numbers may not contain decimal points");
				}
				input.skip(-1);
			}
		}
		if (!input.atEnd())
		{
			char next = input.peek();
			next = (char)Module1.f(next);
			if (next == 'e')
			{
				throw new Exception("Non-radix 10 numbers may not contain decimal points");
			}
		}
		return value;
	}

	/// <summary>
	/// Accumulates 0-9 and uppercase A-F, letters counting from 10, and steps back over the first
	/// rejected character so it stays unread. In radix 16, 1F gives 1 * 16 + 15 = 31.
	/// </summary>
	protected static long ReadDigitsInRadix(LispReadStream input, long radix)
	{
		long value = 0L;
		if (!input.atEnd())
		{
			do
			{
				char ch = input.next();
				if ((ushort)(ch - 48) <= 9)
				{
					value = (uint)ch + value * radix - 48;
				}
				else
				{
					if ((ushort)(ch - 65) > 5 || ch - 55 >= radix)
					{
						input.skip(-1);
						return value;
					}
					value = (uint)ch + value * radix - 55;
				}
			}
			while (!input.atEnd());
		}
		return value;
	}

	/// <summary>
	/// Rejects radices below 2. When the first character after the marker is not a digit in the
	/// radix, the stream steps back one position and the radix itself is returned, so 16rG reads as
	/// 16.
	/// </summary>
	protected static long ReadRadix(long radix, LispReadStream input)
	{
		if (radix < 2)
		{
			throw new Exception("INVALID RADIX");
		}
		if (!input.atEnd())
		{
			char ch = input.peek();
			int digit;
			if ((ushort)(ch - 48) <= 9)
			{
				digit = ch - 48;
			}
			else if ((ushort)(ch - 65) <= 5)
			{
				digit = ch - 55;
			}
			else
			{
				digit = -1;
			}
			if (digit < 0 || radix - 1 < digit)
			{
				input.skip(-1);
				return radix;
			}
		}
		return ReadDigitsInRadix(input, radix);
	}

	/// <summary>
	/// Starts with the integer kind. A period followed by a character accepted by Module1.h
	/// switches to double, and each fraction character adds (character - 48) times a scale that
	/// falls by tenths from 0.1, so 2 then 5 add 0.25. A period with nothing accepted after it
	/// stays unread.
	/// </summary>
	protected static LispNumber ReadNumberBody(long integerPart, LispReadStream input)
	{
		int kind = 1;
		double fraction = 0.0;
		double scale = 0.1;
		if (input.peekFor('.'))
		{
			if (!input.atEnd() && Module1.h(input.peek()) != 0)
			{
				kind = 3;
				bool atEnd;
				if (!(atEnd = input.atEnd()))
				{
					do
					{
						char digit = input.next();
						if (Module1.h(digit) == 0)
						{
							if (!atEnd)
							{
								input.skip(-1);
							}
							break;
						}
						fraction = (digit - 48) * scale + fraction;
						scale /= 10.0;
					}
					while (!(atEnd = input.atEnd()));
				}
			}
			else
			{
				input.skip(-1);
			}
		}
		long exponent;
		char marker;
		// A '\0' peek is treated as end of input, meaning no exponent marker.
		if (input.peek() == '\0')
		{
			exponent = 0L;
			marker = '\0';
		}
		else
		{
			marker = (char)Module1.f(input.peek());
			int markerKind = ExponentMarkerKind(marker);
			// A recognised marker is consumed and sets the kind even if no exponent digits follow;
			// in that case only the optional minus is put back.
			if (markerKind != 0)
			{
				input.next();
			}
			exponent = 0L;
			if (markerKind != 0)
			{
				kind = markerKind;
				int position = input.position;
				bool negative = '-' == input.peek();
				if (negative)
				{
					input.next();
				}
				if (input.peek() != 0 && Module1.h(input.peek()) != 0)
				{
					exponent = ReadDigitsInRadix(input, 10L);
					if (negative)
					{
						exponent = -exponent;
					}
				}
				else
				{
					input.position = position;
				}
			}
		}
		// Integers stay 32-bit when the value round-trips through int, otherwise they become
		// LispLong, so 3000000000 is a LispLong.
		if (kind == 1)
		{
			int small = (int)integerPart;
			return (!(small == integerPart)) ? ((LispNumber)new LispLong(integerPart)) : ((LispNumber)new LispInteger(small));
		}
		double value = integerPart + fraction;
		// Exponents scale by repeated multiplication or division by ten, stopping early once the
		// value hits zero or infinity, which bounds the loop for huge exponents. 1.5 with exponent
		// 2 is multiplied twice, giving 150.
		if (exponent != 0)
		{
			switch (marker)
			{
			case 'e':
			{
				long step;
				if (exponent < 0)
				{
					step = 0;
					if (0 > exponent)
					{
						do
						{
							value /= 10.0;
						}
						while (--step > exponent && !IsScaleSaturated(value));
					}
				}
				else
				{
					step = 0;
					if (0 < exponent)
					{
						do
						{
							value *= 10.0;
						}
						while (++step < exponent && !IsScaleSaturated(value));
					}
				}
				return new LispFloat((float)value);
			}
			case 'd':
			case 'q':
			{
				long step;
				if (exponent < 0)
				{
					step = 0;
					if (0 > exponent)
					{
						do
						{
							value /= 10.0;
						}
						while (--step > exponent && !IsScaleSaturated(value));
					}
				}
				else
				{
					step = 0;
					if (0 < exponent)
					{
						do
						{
							value *= 10.0;
						}
						while (++step < exponent && !IsScaleSaturated(value));
					}
				}
				return new LispDouble(value);
			}
			case 's':
				return new LispFloat((float)value);
			}
			return new LispFloat((float)value);
		}
		// With no exponent value, the float kind gives a LispFloat and the double kind, from a
		// fraction or a double marker, gives a LispDouble.
		if (kind == 2)
		{
			return new LispFloat((float)value);
		}
		return new LispDouble(value);
	}

	private static bool IsScaleSaturated(double value)
	{
		return value == 0.0 || double.IsInfinity(value);
	}

	/// <summary>
	/// Empty input or a leading ASCII letter yields 0 without consuming anything. Digits before an
	/// r are the radix, so 16rFF gives 255 and -2r101 gives -5. The sign is applied after the
	/// magnitude is read, and int or long is chosen by whether the value fits in an int.
	/// </summary>
	protected static LispNumber ParseNumber(LispReadStream input)
	{
		if (input.atEnd())
		{
			return new LispInteger(0);
		}
		char first = input.peek();
		if ((first >= 'a' && first <= 'z') || (ushort)(first - 65) <= 25)
		{
			return new LispInteger(0);
		}
		bool negative = input.peekFor('-');
		long value = ReadDigitsInRadix(input, 10L);
		if (input.peekFor('r'))
		{
			long radix = value;
			value = ReadRadix(value, input);
			value = ValidateRadixInteger(radix, value, input);
			int small = (int)value;
			return (!(small == value)) ? ((LispNumber)new LispLong(negative ? (-value) : value)) : ((LispNumber)new LispInteger(negative ? (-small) : small));
		}
		LispNumber number = ReadNumberBody(value, input);
		if (negative)
		{
			number = number.negate();
		}
		return number;
	}

	/// <summary>
	/// These names must match the class names stored in charClasses and the strings
	/// DispatchCharClass tests, since token kinds are compared by name.
	/// </summary>
	static LispReader()
	{
		DoItSymbol = new LispSymbol("doIt");
		WordSymbol = new LispSymbol("word");
		AtSymbol = new LispSymbol("@");
		CommaSymbol = new LispSymbol(",");
		MinusSymbol = new LispSymbol("-");
		XKeywordSymbol = new LispSymbol("x:");
		PointSymbol = new LispSymbol("Point");
		Ge3dPointSymbol = new LispSymbol("Ge3dPoint");
		Ge2dPointSymbol = new LispSymbol("Ge2dPoint");
		ByteArraySymbol = new LispSymbol("ByteArray");
		FromPackedStringSymbol = new LispSymbol("fromPackedString:");
		ImageSymbol = new LispSymbol("Image");
		BitmapSymbol = new LispSymbol("Bitmap");
		ExtentSymbol = new LispSymbol("extent:");
		RightParenthesisSymbol = new LispSymbol("rightParenthesis");
		LeftParenthesisSymbol = new LispSymbol("leftParenthesis");
		LeftBracketSymbol = new LispSymbol("leftBracket");
		RightBracketSymbol = new LispSymbol("rightBracket");
		NumberSymbol = new LispSymbol("number");
		StringSymbol = new LispSymbol("string");
		CharacterSymbol = new LispSymbol("character");
		LiteralQuoteSymbol = new LispSymbol("literalQuote");
		BinarySymbol = new LispSymbol("binary");
		VerticalBarSymbol = new LispSymbol("verticalBar");
		KeywordSymbol = new LispSymbol("keyword");
		LetterClassSymbol = new LispSymbol("xLetter");
		DigitClassSymbol = new LispSymbol("xDigit");
		DelimiterClassSymbol = new LispSymbol("xDelimiter");
		BinaryClassSymbol = new LispSymbol("xBinary");
		ColonSymbol = new LispSymbol("colon");
		LiteralSymbol = new LispSymbol("literal");
	}
}
