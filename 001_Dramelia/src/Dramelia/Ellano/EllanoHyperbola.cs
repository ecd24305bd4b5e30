/*
 * Abstract conic base for hyperbolas that holds x and y radii, both starting at 0.0. Unlike the
 * circle and ellipse classes, it overrides no type test.
 */
namespace Dramelia.Ellano
{
    public abstract class EllanoHyperbola:EllanoConic
    {
        protected double m_xRadius;
        protected double m_yRadius;
        public  EllanoHyperbola Duplicate()
        {
            return (EllanoHyperbola) this.Clone();
        }

        public  EllanoHyperbola clone()
        {
            // Shallow copy via MemberwiseClone; the radii are copied by value.
            return (EllanoHyperbola) this.MemberwiseClone();
        }
        protected EllanoHyperbola() : base()
        {
            m_xRadius = 0.0;
            m_yRadius = 0.0;
        }
        
        public double xRadius {
            get { return m_xRadius; }
            set { m_xRadius = value; }
        }
        public double yRadius {
            get { return m_yRadius; }
            set { m_yRadius = value; }
        }

    }
}
