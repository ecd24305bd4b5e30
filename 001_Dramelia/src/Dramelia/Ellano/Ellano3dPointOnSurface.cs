/*
 * Represents a 3d point lying on a surface, kept together with the 2d parameter pair at which it
 * lies. The coordinates are either copied from a supplied 3d point or computed by evaluating the
 * surface at the parameter's x and y. The entity and surface properties read and write the same
 * field. The u and v properties read the two components of the stored parameter and have no
 * setters.
 */
using static KendLibrary3d.ModuleEllanoLib;

namespace Dramelia.Ellano
{
    public class Ellano3dPointOnSurface : Ellano3dPoint
    {
        #region Public Constructors

        public Ellano3dPointOnSurface(EllanoSurface surface,
      Ellano2dPoint parameter, Ellano3dPoint coordinate)
        {
            m_entity = surface;
            m_parameter = parameter;
            // The coordinates are copied as given and are not checked against the surface at this
            // parameter.
            x = coordinate.x;
            y = coordinate.y;
            z = coordinate.z;
        }
        #endregion
        #region Appearance Public Constructors

        public Ellano3dPointOnSurface(EllanoSurface surface, Ellano2dPoint parameter)
        {
            m_entity = surface;
            m_parameter = parameter;
            // The x component is passed as the first surface parameter and y as the second. Only
            // the coordinates of the result are kept.
            Ellano3dPoint point = surface.coordinatesAt(parameter.x, parameter.y);
            x = point.x;
            y = point.y;
            z = point.z;
        }
        #endregion

        #region Special Public Generated Members

        public Ellano3dPointOnSurface copy()
        {
            return (Ellano3dPointOnSurface)Clone();
        }

        public Ellano3dPointOnSurface clone()
        {
            return (Ellano3dPointOnSurface)MemberwiseClone();
        }
        public override int dimension()
        {
            return Ellano3dPointOnSurface.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano3dPointOnSurface.NameInGeometryType();
        }

        public static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            return GhlType.EllanoIdNone;
        }
        #endregion

        #region Protected Constructors

        protected Ellano3dPointOnSurface()
        {
        }

        #endregion

        #region Public Accessor Methods

        public EllanoSurface entity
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
        public Ellano2dPoint parameter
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
        /// <summary>
        /// This is an alias of entity: both properties read and write m_entity.
        /// </summary>
        public EllanoSurface surface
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
        /// <summary>
        /// These are read-only views of the stored parameter. To change u or v, assign a new
        /// parameter.
        /// </summary>
        public double uParameter
        {
            get
            {
                return m_parameter.X;
            }
        }
        public double vParameter
        {
            get
            {
                return m_parameter.Y;
            }
        }
        #endregion
        #region Internal Fields

        protected EllanoSurface m_entity;
        protected Ellano2dPoint m_parameter;
        #endregion
    }
}
