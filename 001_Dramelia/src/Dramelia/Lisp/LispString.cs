/*
 * Lisp string wrapping a .NET string with value equality. The == operator compares the wrapped
 * text, Equals delegates to ==, and the object converts implicitly to string. Serialization goes
 * through the object writer's string methods.
 */
using System;
using System.IO;
using Dramelia.StPL;

namespace Dramelia.Lisp
{
	public class LispString : LispObject
	{
		protected string m_string;

		public LispString() { }

		public LispString(string aString) { m_string = aString; }
		
		public LispString copy()
		{
			return (LispString)Clone();
		}
		
		public LispString clone()
		{
			return (LispString)MemberwiseClone();
		}
		
		public static implicit operator string(LispString o) {
			// Converting a null LispString throws NullReferenceException, because o is
			// dereferenced.
			return o.m_string;
		}
	
		public static bool operator ==(LispString o1, LispString o2) {
			// Catches the case where both sides are null, so two nulls compare equal.
			if(ReferenceEquals(o1, o2))
			    return true;
			
			if(ReferenceEquals(o1, null) || ReferenceEquals(o2, null))
			    return false;
			
			// Ordinal, case-sensitive comparison; two instances whose wrapped strings are both
			// null compare equal.
			return String.Equals(o1.m_string, o2.m_string);
		}

		public static bool operator !=(LispString o1, LispString o2) {
			return !(o1 == o2);
		}
		
		public override bool Equals(object o) {
			// A LispSymbol is also a LispString, so a symbol and a string with the same text are
			// equal here.
			LispString anotherSt = o as LispString;
			if(ReferenceEquals(anotherSt, null))
				return false;
			else
				return this == anotherSt;
		}

		public override string ToString() {
			return m_string;
		}
		
		public override void printOn(StreamWriter writer) {
			writer.Write(m_string);
		}
		
		public override void writeObject(ObjectWriter writer) {
			writer.writeString(m_string);
		}

		public override void readObject(ObjectReader reader) {
			m_string = reader.readString();
		}
		
		//-----------------------------------------------------------------------
		//--  Types Testing
		//-----------------------------------------------------------------------
		public override bool isString() {
			return true;
		}
	}
}
