/*
 * Abstract conic base for ellipses that holds two radii along its x and y axes, both starting at
 * 0.0, and answers true to the ellipse type test.
 */
namespace Dramelia.Ellano
{
    public abstract class EllanoEllipse:EllanoConic
    {
        protected double m_xRadius;
        protected double m_yRadius;  
        public  EllanoEllipse Duplicate()
        {
            return (EllanoEllipse) this.Clone();
        }

        public  EllanoEllipse clone()
        {
            // Shallow copy via MemberwiseClone; both radii are copied by value.
            return (EllanoEllipse) this.MemberwiseClone();
        }
        protected EllanoEllipse():base()
        {
            m_xRadius = 0.0;
            m_yRadius = 0.0;
        }
        public double xRadius
        {
            get { return m_xRadius; }
            set { m_xRadius = value; }
        }
        public double yRadius {
            get { return m_yRadius; }
            set { m_yRadius = value; }
        }

        public override bool isEllipse()
        {
            return true;
        }

    }
}
