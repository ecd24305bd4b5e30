/*
 * Maps each character to the LispSymbol that names its scanning class. The mapping uses a
 * 256-entry table, built on the first access to _Deleted, and falls back to letter or default for
 * wider characters.
 */
using Dramelia.StPL;

namespace Dramelia.Lisp
{
    /// <summary>
    /// Character classes of LispReader's literal syntax. Class names starting with 'x' choose a
    /// scanning method (letters, digits, binary operators, $char, "comment", #literal,
    /// 'string'); the others are single-character tokens.
    /// </summary>
    public class SymbolTable : StObject
    {
        /// <summary>
        /// All state is static: the indexer reads table, which _Deleted fills on its first call,
        /// and because the constructor is protected, outside code gets the instance from _Deleted.
        /// </summary>
        private static SymbolTable sharedInstance;
        private static LispSymbol[] table;
        /// <summary>
        /// Kept apart from the table so the indexer can reuse them for characters above 255.
        /// </summary>
        private static LispSymbol letterSymbol;
        private static LispSymbol defaultSymbol;

        protected SymbolTable()
        {
        }

        /// <summary>
        /// The shared table.
        /// </summary>
        public static SymbolTable _Deleted
        {
            get
            {
                if (sharedInstance == null)
                {
                    LispSymbol[] t = new LispSymbol[256];
                    letterSymbol = new LispSymbol("xLetter");
                    defaultSymbol = new LispSymbol("xDefault");
                    LispSymbol digit = new LispSymbol("xDigit");
                    LispSymbol delimiter = new LispSymbol("xDelimiter");
                    LispSymbol binary = new LispSymbol("xBinary");
                    // Every entry starts as xDefault and the steps below overwrite the known
                    // ranges; a character no later step names, such as '`', stays xDefault.
                    for (int i = 0; i < 256; i++)
                        t[i] = defaultSymbol;
                    foreach (char ch in "\t\n\v\f\r ")
                        t[ch] = delimiter;
                    for (int i = '0'; i <= '9'; i++)
                        t[i] = digit;
                    for (int i = 'A'; i <= 'Z'; i++)
                        t[i] = letterSymbol;
                    for (int i = 'a'; i <= 'z'; i++)
                        t[i] = letterSymbol;
                    // Codes 192 to 255 count as letters, so Latin-1 accented letters such as 'é'
                    // (233) get the xLetter class.
                    for (int i = 192; i < 256; i++)
                        t[i] = letterSymbol;
                    t['_'] = letterSymbol;
                    // These fifteen characters share one xBinary symbol, just as the digits share
                    // one xDigit and the letters one xLetter.
                    foreach (char ch in "!%&*+,-/<=>?@\\~")
                        t[ch] = binary;
                    t['$'] = new LispSymbol("xDollar");
                    t['"'] = new LispSymbol("xDoubleQuote");
                    t['#'] = new LispSymbol("xLitQuote");
                    t['\''] = new LispSymbol("xSingleQuote");
                    t['('] = new LispSymbol("leftParenthesis");
                    t[')'] = new LispSymbol("rightParenthesis");
                    t['['] = new LispSymbol("leftBracket");
                    t[']'] = new LispSymbol("rightBracket");
                    t['{'] = new LispSymbol("leftBrace");
                    t['}'] = new LispSymbol("rightBrace");
                    t[':'] = new LispSymbol("colon");
                    t['|'] = new LispSymbol("verticalBar");
                    t['.'] = new LispSymbol("period");
                    t[';'] = new LispSymbol("semicolon");
                    t['^'] = new LispSymbol("upArrow");
                    // table is set before sharedInstance, so once sharedInstance is non-null the
                    // table is already in place.
                    table = t;
                    sharedInstance = new SymbolTable();
                }
                return sharedInstance;
            }
        }

        public LispSymbol this[char ch]
        {
            get
            {
                if (ch < 256)
                    return table[ch];
                // Characters above 255 go through char.IsLetter: 'λ' gives xLetter, while '€'
                // gives xDefault.
                return char.IsLetter(ch) ? letterSymbol : defaultSymbol;
            }
        }
    }
}
