/*
 * Symbol type that reuses LispString storage, equality and serialization but answers isSymbol true
 * and isString false.
 */
using Dramelia.StPL;

namespace Dramelia.Lisp
{
	public class LispSymbol : LispString
	{
		public LispSymbol() { }

		public LispSymbol(string name) : base(name) { }
		
		public new LispSymbol copy()
		{
			return (LispSymbol)Clone();
		}
		
		public new LispSymbol clone()
		{
			return (LispSymbol)MemberwiseClone();
		}
		
		public override bool isSymbol() {
			return true;
		}
		
		public override bool isString() {
			return false;
		}
	}
}
