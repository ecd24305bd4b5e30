/*
 * Holds a planar curve limited to one parameter section, stored as a start and an increase.
 * StartEnd and StartIncrease are the two ways to state that range. asSimple passes the native form
 * of the curve to the native simplify routine, wraps the result as a new managed curve and frees
 * both native buffers.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano2dTrimmedCurve : EllanoTrimmedCurve
	{
		new public Ellano2dTrimmedCurve Duplicate()
		{
			return (Ellano2dTrimmedCurve)Clone();
		}

		new public Ellano2dTrimmedCurve clone()
		{
			return (Ellano2dTrimmedCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano2dTrimmedCurve(p);
		}

		public new static int Dimension()
		{
			return 2;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl2dTrimmedCurve;
		}
		
		public override int dimension()
		{
			return 2;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl2dTrimmedCurve;
		}

		public Ellano2dTrimmedCurve(EllanoCurve curve, EllanoParameterSection trimmingSection)
		{
			m_curve = curve;
			m_trimmingSection = trimmingSection;
		}

		protected Ellano2dTrimmedCurve()
		{
		}

		static public Ellano2dTrimmedCurve StartEnd(EllanoCurve curve, double start, double end)
		{
			// The section takes a start and an increase, so the end becomes end - start: start 2
			// and end 5 give increase 3, and end below start gives a negative increase.
			EllanoParameterSection sec = new EllanoParameterSection(start, end - start);
			return new Ellano2dTrimmedCurve(curve, sec);
		}

		static public Ellano2dTrimmedCurve StartIncrease(EllanoCurve curve, double start, double increase)
		{
			EllanoParameterSection sec = new EllanoParameterSection(start, increase);
			return new Ellano2dTrimmedCurve(curve, sec);
		}

		public override EllanoTrimmedCurve asSimple()
		{
			unsafe
			{
				// The managed result rc is built from copy before ellanoFree releases both native
				// buffers, because copy is no longer usable after it is freed.
				NativeTrimmedCurve* copy, simple = (NativeTrimmedCurve*)ghlGeometry().ToPointer();
				copy = Module1.ellanoTrimmedCurve_ToSimple(simple);
				Ellano2dTrimmedCurve rc = new Ellano2dTrimmedCurve(new System.IntPtr(copy));
				Module1.ellanoFree(simple);
				Module1.ellanoFree(copy);
				return rc;
			}
		}
	}
}
