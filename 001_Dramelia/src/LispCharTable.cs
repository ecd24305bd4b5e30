/*
 * Sorts character codes into class symbols such as delimiter, digit, symbol, sign, comment,
 * parentheses and quote. The static constructor creates the thirteen symbols, and Instance builds
 * a 257-slot lookup table on its first read and returns one shared object. The indexer answers
 * codes 1 to 256 from that table and codes 257 to 65536 by testing num - 1 with Module1.g.
 * Instance therefore has to be read before the indexer is used.
 */
using Dramelia.Lisp;
using Dramelia.StPL;

internal class LispCharTable : StObject
{
    /// <summary>
    /// Entries 1 to 256 of the table, and every indexer answer for codes 1 to 65536, are one of
    /// these thirteen symbols.
    /// </summary>
    private static readonly LispSymbol delimiterSymbol;
    private static readonly LispSymbol binarySymbol;
    private static readonly LispSymbol digitSymbol;
    private static readonly LispSymbol doubleQuoteSymbol;
    private static readonly LispSymbol braceSymbol;
    private static readonly LispSymbol signSymbol;
    private static readonly LispSymbol symbolSymbol;
    private static readonly LispSymbol commentSymbol;
    private static readonly LispSymbol leftParenthesisSymbol;
    private static readonly LispSymbol rightParenthesisSymbol;
    private static readonly LispSymbol periodSymbol;
    private static readonly LispSymbol quoteSymbol;
    private static readonly LispSymbol eofSymbol;
    protected static LispCharTable sharedInstance;
    /// <summary>
    /// Filled on the first read of Instance; the indexer only reads it.
    /// </summary>
    protected static LispSymbol[] symbolTable;

    public LispCharTable Duplicate2()
    {
        return (LispCharTable)Clone();
    }

    public LispCharTable ShallowCopy()
    {
        return (LispCharTable)MemberwiseClone();
    }

    protected LispCharTable() { }

    /// <summary>
    /// Creates each symbol once per type; the table itself is built later, in Instance.
    /// </summary>
    static LispCharTable()
    {
        delimiterSymbol = new LispSymbol("xDelimiter");
        binarySymbol = new LispSymbol("xBinary");
        digitSymbol = new LispSymbol("xDigit");
        doubleQuoteSymbol = new LispSymbol("xDoubleQuote");
        braceSymbol = new LispSymbol("xBrace");
        signSymbol = new LispSymbol("xSign");
        symbolSymbol = new LispSymbol("xSymbol");
        commentSymbol = new LispSymbol("xComment");
        leftParenthesisSymbol = new LispSymbol("leftParenthesis");
        rightParenthesisSymbol = new LispSymbol("rightParenthesis");
        periodSymbol = new LispSymbol("period");
        quoteSymbol = new LispSymbol("quote");
        eofSymbol = new LispSymbol("eof");
        sharedInstance = null;
        symbolTable = null;
    }

    public static LispCharTable Instance
    {
        get
        {
            int num;
            int num2;
            int num3;
            int num4;
            if (symbolTable == null)
            {
                // 257 slots let codes 1 to 256 index directly; slot 0 is never set and stays null.
                symbolTable = new LispSymbol[257];
                num4 = 1;
                do
                {
                    // Every code starts as binary; the assignments below override it, and a later
                    // assignment wins.
                    symbolTable[num4] = binarySymbol;
                    num4 = num4 + 1;
                } while (num4 <= 256);
                // Tab through carriage return (9 to 13) and space are delimiters.
                symbolTable[9] = delimiterSymbol;
                symbolTable[10] = delimiterSymbol;
                symbolTable[11] = delimiterSymbol;
                symbolTable[12] = delimiterSymbol;
                symbolTable[13] = delimiterSymbol;
                symbolTable[32] = delimiterSymbol;
                // Digits 0 to 9 get digitSymbol; A to Z, a to z and every code from 128 to 256
                // then get symbolSymbol.
                num3 = 48;
                do
                {
                    symbolTable[num3] = digitSymbol;
                    num3 = num3 + 1;
                } while (num3 <= 57);
                num2 = 65;
                do
                {
                    symbolTable[num2] = symbolSymbol;
                    num2 = num2 + 1;
                } while (num2 <= 90);
                num = 97;
                do
                {
                    symbolTable[num] = symbolSymbol;
                    num = num + 1;
                } while (num <= 122);
                num = 128;
                do
                {
                    symbolTable[num] = symbolSymbol;
                    num = num + 1;
                } while (num <= 256);
                // Single characters override the ranges: for example 40 and 91 both map to
                // leftParenthesisSymbol, 41 and 93 to rightParenthesisSymbol, and 39 and 96 to
                // quoteSymbol.
                symbolTable[39] = quoteSymbol;
                symbolTable[34] = doubleQuoteSymbol;
                symbolTable[123] = braceSymbol;
                symbolTable[43] = signSymbol;
                symbolTable[45] = signSymbol;
                symbolTable[60] = symbolSymbol;
                symbolTable[62] = symbolSymbol;
                symbolTable[61] = symbolSymbol;
                symbolTable[126] = symbolSymbol;
                symbolTable[42] = symbolSymbol;
                symbolTable[47] = symbolSymbol;
                symbolTable[95] = symbolSymbol;
                symbolTable[58] = symbolSymbol;
                symbolTable[44] = symbolSymbol;
                symbolTable[92] = symbolSymbol;
                symbolTable[37] = commentSymbol;
                symbolTable[40] = leftParenthesisSymbol;
                symbolTable[41] = rightParenthesisSymbol;
                symbolTable[91] = leftParenthesisSymbol;
                symbolTable[93] = rightParenthesisSymbol;
                symbolTable[46] = periodSymbol;
                symbolTable[96] = quoteSymbol;
                symbolTable[33] = eofSymbol;
            }

            // Created once and returned on every later read.
            if (sharedInstance == null)
                sharedInstance = new LispCharTable();
            return sharedInstance;
        }
    }

    public LispSymbol this[int num]
    {
        get
        {
            // Casting num - 257 to uint makes one test cover 257 to 65536: num 300 gives 43 and
            // goes to Module1.g(299), while num 256 gives -1, a huge unsigned value, and uses the
            // table.
            if ((uint)(num - 257) <= 65279u)
            {
                if (Module1.g(num - 1) != 0)
                {
                    return symbolSymbol;
                }
                return binarySymbol;
            }
            // Codes 0 to 256 come from the table, with 0 returning null; negative codes and codes
            // above 65536 also land here and throw IndexOutOfRangeException.
            return symbolTable[num];
        }
    }
}
