/*
 * Represents a 3d point where two entities, each a curve or a surface, meet, storing each entity
 * with its parameter packed into a point value. One constructor evaluates the position on the
 * first entity: it reads only X of the parameter for a curve, and X and Y for a surface. The other
 * constructor copies a supplied position. Properties read and replace the four stored values, and
 * instance type queries delegate to static ones.
 */
using static KendLibrary3d.ModuleEllanoLib;

namespace Dramelia.Ellano
{
    public class Ellano3dIntersectionPoint : Ellano3dPoint
    {
        #region Public Constructors

        public Ellano3dIntersectionPoint(EllanoGeometry entity1, EllanoPoint parameter1,
      EllanoGeometry entity2, EllanoPoint parameter2)
        {
            m_entity = entity1;
            m_parameter = parameter1;
            m_entity2 = entity2;
            m_parameter2 = parameter2;
            // The curve test runs first. If entity1 is neither a curve nor a surface, this
            // constructor assigns nothing to x, y and z. entity2 and parameter2 never affect the
            // position here.
            if (entity1.isCurve())
            {
                // A curve takes one parameter, so only X is read. For example, parameter1 = (0.25,
                // 0, 0) evaluates the curve at 0.25.
                EllanoPoint point = ((EllanoCurve)entity1).coordinatesAt(parameter1.X);
                x = point.X;
                y = point.Y;
                z = point.Z;
            }
            else if (entity1.isSurface())
            {
                // A surface takes two parameters, which are the X and Y of parameter1.
                EllanoPoint point = ((EllanoSurface)entity1).coordinatesAt(parameter1.X, parameter1.Y);
                x = point.X;
                y = point.Y;
                z = point.Z;
            }
        }
        #endregion
        #region Appearance Public Constructors

        public Ellano3dIntersectionPoint(EllanoGeometry entity1, EllanoPoint parameter1,
        EllanoGeometry entity2, EllanoPoint parameter2, Ellano3dPoint coordinate)
        {
            m_entity = entity1;
            m_parameter = parameter1;
            m_entity2 = entity2;
            m_parameter2 = parameter2;
            x = coordinate.x;
            y = coordinate.y;
            z = coordinate.z;
        }
        #endregion

        #region Special Public Generated Members

        public Ellano3dIntersectionPoint copy()
        {
            return (Ellano3dIntersectionPoint)Clone();
        }

        public Ellano3dIntersectionPoint clone()
        {
            // The shallow copy shares both entity objects and both parameter objects with the
            // original.
            return (Ellano3dIntersectionPoint)MemberwiseClone();
        }
        public override int dimension()
        {
            return Ellano3dIntersectionPoint.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano3dIntersectionPoint.NameInGeometryType();
        }

        public static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            // This class has no dedicated geometry type id and reports the none value.
            return GhlType.EllanoIdNone;
        }
        #endregion

        #region Protected Constructors

        protected Ellano3dIntersectionPoint()
        {
        }

        #endregion

        #region Public Accessor Methods

        public EllanoGeometry entity
        {
            get
            {
                return m_entity;
            }
            set
            {
                m_entity = value;
            }
        }
        public EllanoPoint parameter
        {
            get
            {
                return m_parameter;
            }
            set
            {
                m_parameter = value;
            }
        }
        public EllanoGeometry entity2
        {
            get
            {
                return m_entity2;
            }
            set
            {
                m_entity2 = value;
            }
        }
        public EllanoPoint parameter2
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

        /// <summary>
        /// For a curve entity only the X component of its parameter point is meaningful.
        /// </summary>
        private EllanoGeometry m_entity;
        private EllanoPoint m_parameter;
        private EllanoGeometry m_entity2;
        private EllanoPoint m_parameter2;
        #endregion
    }
}
