/*
 * Models a spatial curve tied to a surface. It stores the curve, the surface and a parameter
 * geometry, and sends every evaluation (point, curvature, tangent, polyline, parameter domain) to
 * the stored curve alone. The surface and the parameter are only held and exposed through
 * properties. It reports dimension 3 with the point-geometry type tag.
 */
namespace Dramelia.Ellano
{
	public class Ellano3dCurveOnSurface : EllanoCurve
	{
		protected EllanoCurve m_curve;
		protected EllanoSurface m_surface;
		/// <summary>
		/// Any EllanoGeometry fits here; no member in this class reads it or the surface.
		/// </summary>
		protected EllanoGeometry m_parameter;

		new public Ellano3dCurveOnSurface Duplicate()
		{
			return (Ellano3dCurveOnSurface)Clone();
		}

		new public Ellano3dCurveOnSurface clone()
		{
			return (Ellano3dCurveOnSurface)MemberwiseClone();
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

		public Ellano3dCurveOnSurface(EllanoCurve curve, EllanoSurface surface, EllanoGeometry parameter)
		{
			m_curve = curve;
			m_surface = surface;
			m_parameter = parameter;
		}

		protected Ellano3dCurveOnSurface()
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

		public EllanoGeometry parameter
		{
			get { return m_parameter; }
			set { m_parameter = value; }
		}

		/// <summary>
		/// Every evaluation goes through m_curve, so it must be set first. With a null curve these
		/// calls throw NullReferenceException.
		/// </summary>
		public virtual EllanoParameterDomain parameterDomain()
		{
			return m_curve.parameterDomain();
		}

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
