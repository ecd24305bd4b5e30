/*
 * Abstract conic base for circles that adds a radius, starting at 0.0, and answers true to the
 * circle type test.
 */
namespace Dramelia.Ellano
{
    public abstract class EllanoCircle:EllanoConic
    {
        protected double m_radius;

        public  EllanoCircle Duplicate()
        {
            return (EllanoCircle) this.Clone();
        }

        public  EllanoCircle clone()
        {
            // Shallow copy via MemberwiseClone; the radius is copied by value.
            return (EllanoCircle) this.MemberwiseClone();
        }
        protected EllanoCircle():base()
        {
            m_radius = 0.0;
        }
        public double radius {
            get { return m_radius; }
            set { m_radius = value; }
        }

        public override bool isCircle()
        {
            return true;
        }

    }
}
