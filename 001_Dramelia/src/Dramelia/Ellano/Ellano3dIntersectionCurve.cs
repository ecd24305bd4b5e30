/*
 * Models a spatial curve lying on two surfaces. It keeps the curve itself, each surface, and for
 * each surface a curve stored as its parameter. All evaluations go to the stored curve, while the
 * surfaces and parameter curves are only carried and exposed through properties. It reports
 * dimension 3 with the point-geometry type tag.
 */
namespace Dramelia.Ellano
{
	public class Ellano3dIntersectionCurve : EllanoCurve
	{
		protected EllanoCurve m_curve;

		protected EllanoSurface m_surface;
		/// <summary>
		/// Parameter curve paired with m_surface; m_parameter2 is paired with m_surface2.
		/// </summary>
		protected EllanoCurve m_parameter;

		protected EllanoSurface m_surface2;
		protected EllanoCurve m_parameter2;

		new public Ellano3dIntersectionCurve Duplicate()
		{
			return (Ellano3dIntersectionCurve)Clone();
		}

		new public Ellano3dIntersectionCurve clone()
		{
			return (Ellano3dIntersectionCurve)MemberwiseClone();
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhlPointGeometry;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhlPointGeometry;
		}

		/// <summary>
		/// The argument order differs from the field order: surface1 and parameter1 fill m_surface
		/// and m_parameter, and the curve itself comes last.
		/// </summary>
		public Ellano3dIntersectionCurve(EllanoSurface surface1, EllanoCurve parameter1,
										EllanoSurface surface2, EllanoCurve parameter2,
										EllanoCurve curve)
		{
			m_curve = curve;
			m_surface = surface1;
			m_parameter = parameter1;
			m_surface2 = surface2;
			m_parameter2 = parameter2;
		}

		protected Ellano3dIntersectionCurve()
		{
		}

		public EllanoCurve curve
		{
			get { return m_curve; }
			set { m_curve = value; }
		}

		public EllanoSurface surface
		{
			get { return m_surface; }
			set { m_surface = value; }
		}

		public EllanoCurve parameter
		{
			get { return m_parameter; }
			set { m_parameter = value; }
		}

		public EllanoSurface surface2
		{
			get { return m_surface2; }
			set { m_surface2 = value; }
		}

		public EllanoCurve parameter2
		{
			get { return m_parameter2; }
			set { m_parameter2 = value; }
		}

		public virtual EllanoParameterDomain parameterDomain()
		{
			return m_curve.parameterDomain();
		}

		/// <summary>
		/// Reads only m_curve, so replacing the surfaces or the parameter curves through the
		/// setters does not change any evaluated point, curvature or tangent.
		/// </summary>
		public override EllanoPoint coordinatesAt(double parameter)
		{
			return m_curve.coordinatesAt(parameter);
		}

		public override double curvatureAt(double parameter)
		{
			return m_curve.curvatureAt(parameter);
		}

		public override EllanoPoint tangentVectorAt(double parameter)
		{
			return m_curve.tangentVectorAt(parameter);
		}

		public override EllanoPolyline asEllanoPolyline(double tol)
		{
			return m_curve.asEllanoPolyline(tol);
		}

		public override EllanoParameterDomain getParameterDomain()
		{
			return m_curve.getParameterDomain();
		}
	}
}
