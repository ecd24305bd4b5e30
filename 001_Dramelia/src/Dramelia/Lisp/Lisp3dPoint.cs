/*
 * Wraps a Ge3dPoint in a LispObject so the Lisp layer can compare, print, serialise and convert
 * points. Equality goes through Ge3dPoint.Equals with Tolerance2.Tol, so points that are close
 * enough count as equal. Printing, writing and reading are handed to the wrapped point, using the
 * streams the StPL writer and reader hold.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using Dramelia;
using Dramelia.StPL;


namespace Dramelia.Lisp
{
	public class Lisp3dPoint : LispObject
	{
		#region Fields
		protected Ge3dPoint m_point;
		#endregion

		public Lisp3dPoint() { }

		public Lisp3dPoint(double x, double y, double z) { m_point = new Ge3dPoint(x, y, z); }

		public Lisp3dPoint(Ge3dPoint point) { m_point = point; }

		public Lisp3dPoint copy()
		{
			return (Lisp3dPoint)this.Clone();
		}

		public Lisp3dPoint clone()
		{
			return (Lisp3dPoint)this.MemberwiseClone();
		}


		public static bool operator ==(Lisp3dPoint o1, Lisp3dPoint o2)
		{
			// The same reference, including two nulls, is equal. Exactly one null is unequal. Only
			// after those checks are the points compared within the tolerance.
			if (ReferenceEquals(o1, o2)) return true;
			if (ReferenceEquals(o1, null) || ReferenceEquals(o2, null)) return false;
			return o1.m_point.Equals(ref o2.m_point, Dramelia.Tolerance2.Tol);
		}

		public static bool operator !=(Lisp3dPoint o1, Lisp3dPoint o2)
		{
			return !(o1 == o2);
		}

		public override bool Equals(object o)
		{
			Lisp3dPoint o2 = o as Lisp3dPoint;
			if (ReferenceEquals(o2, null))
			{
				return false;
			}
			return this == o2;
		}

		public static implicit operator Ge3dPoint(Lisp3dPoint o)
		{
			// o must not be null, because reading m_point through a null reference throws
			// NullReferenceException.
			return o.m_point;
		}

		public override string ToString()
		{
			return this.m_point.ToString();
		}

		public override void printOn(StreamWriter writer)
		{
			this.m_point.printOn(writer);
		}

		public override void writeObject(Dramelia.StPL.ObjectWriter writer)
		{
			this.m_point.writeTo(writer.writer);
		}

		public override void readObject(Dramelia.StPL.ObjectReader reader)
		{
			this.m_point.readFrom(reader.reader);
		}

		public override bool isPoint()
		{
			return true;
		}

		public override bool is3dPoint()
		{
			return true;
		}
	}
}
