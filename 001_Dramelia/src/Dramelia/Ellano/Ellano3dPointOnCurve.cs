/*
 * Represents a 3D point tied to a curve by storing the curve and a parameter alongside the x, y
 * and z it inherits. Its coordinates are either copied from a given point or evaluated on the
 * curve at that parameter, once, at construction. Later changes to entity or parameter do not
 * recompute them.
 */
namespace Dramelia.Ellano
{
    public class Ellano3dPointOnCurve:Ellano3dPoint
    {
        protected EllanoCurve m_entity;
        protected double m_parameter;
        public Ellano3dPointOnCurve copy()
        {
            // The cast throws InvalidCastException if Clone returns something other than this
            // type.
            return (Ellano3dPointOnCurve) this.Clone();
        }

        public  Ellano3dPointOnCurve clone()
        {
            // MemberwiseClone is shallow, so the copy shares the same curve reference.
            return (Ellano3dPointOnCurve) this.MemberwiseClone();
        }

        public  new static int Dimension()
        {
            return 3;
        }
      
        public new static GhlType NameInGeometryType()
        {
            return GhlType.cKJGT3dPointOnCurve;
        }
        public override int dimension()
        {
            return 3;
        }
        public override GhlType nameInGeometryType()
        {
            return GhlType.cKJGT3dPointOnCurve;
        }

        public Ellano3dPointOnCurve(EllanoCurve curve, double parameter, Ellano3dPoint coordinate)
        {
            m_entity = curve;
            m_parameter = parameter;
            x = coordinate.x;
            y = coordinate.y;
            z = coordinate.z;
        }
        public Ellano3dPointOnCurve(EllanoCurve curve, double parameter)
        {
            m_entity = curve;
            m_parameter = parameter;
            // Throws NullReferenceException on a null curve, and InvalidCastException if the
            // evaluated coordinates are not a 3D point.
            Ellano3dPoint coordinates = (Ellano3dPoint)curve.coordinatesAt(parameter);
            x = coordinates.x;
            y = coordinates.y;
            z = coordinates.z;
        }
        protected Ellano3dPointOnCurve()
        {
                    
        }
        public EllanoCurve entity {
            get { return m_entity; }
            set { m_entity = value; }
        }
        public double parameter {
            get { return m_parameter; }
            set { m_parameter=value; }
        }
    }
}
