/*
 * Represents a 2d point where two curves meet, holding for each curve the parameter at which the
 * point lies. The first curve and parameter go into the inherited point-on-curve fields and the
 * second pair into this class's own fields. The x and y coordinates are either copied from a
 * supplied point or evaluated on the first curve. Instance type queries delegate to static ones,
 * so asking the type and asking an object give the same answer.
 */
using static KendLibrary2d.ModuleEllanoLib;

namespace Dramelia.Ellano
{
    public class Ellano2dIntersectionPoint : Ellano2dPointOnCurve
    {
        #region Public Constructors

        public Ellano2dIntersectionPoint(EllanoCurve curve, double parameter,
      EllanoCurve curve2, double parameter2, Ellano2dPoint coordinate)
        {
            // The first curve and parameter fill the inherited fields, so the object also behaves
            // as an ordinary point on the first curve.
            m_curve = curve;
            m_parameter = parameter;
            m_curve2 = curve2;
            m_parameter2 = parameter2;
            // Only the coordinates are read from the supplied point, and nothing checks that they
            // lie on either curve.
            x = coordinate.x;
            y = coordinate.y;
        }
        #endregion
        #region Appearance Public Constructors

        public Ellano2dIntersectionPoint(EllanoCurve curve, double parameter,
        EllanoCurve curve2, double parameter2)
        {
            m_curve = curve;
            m_parameter = parameter;
            m_curve2 = curve2;
            m_parameter2 = parameter2;
            // The position comes from the first curve alone. parameter2 is stored but plays no
            // part in evaluating the point.
            EllanoPoint point = curve.coordinatesAt(parameter);
            x = point.X;
            y = point.Y;
        }
        #endregion

        #region Special Public Generated Members

        public Ellano2dIntersectionPoint copy()
        {
            return (Ellano2dIntersectionPoint)Clone();
        }

        public Ellano2dIntersectionPoint clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone refers to the same two curve
            // objects as the original.
            return (Ellano2dIntersectionPoint)MemberwiseClone();
        }
        public override int dimension()
        {
            return Ellano2dIntersectionPoint.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano2dIntersectionPoint.NameInGeometryType();
        }

        public static int Dimension()
        {
            return 2;
        }

        public static GhlType NameInGeometryType()
        {
            // This class has no dedicated geometry type id and reports the none value.
            return GhlType.EllanoIdNone;
        }
        #endregion

        #region Protected Constructors

        protected Ellano2dIntersectionPoint()
        {
        }

        #endregion

        #region Public Accessor Methods

        public EllanoCurve curve2
        {
            get
            {
                return m_curve2;
            }
            set
            {
                m_curve2 = value;
            }
        }
        public double parameter2
        {
            get
            {
                return m_parameter2;
            }
            set
            {
                m_parameter2 = value;
            }
        }
        #endregion
        #region Internal Fields

        protected EllanoCurve m_curve2;
        protected double m_parameter2;
        #endregion
    }
}
