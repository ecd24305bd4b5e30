/*
 * Abstract conic base for parabolas that stores a single focal distance, starting at 0.0, with
 * shallow and Clone-based copies cast to this type.
 */
namespace Dramelia.Ellano
{
    public abstract class EllanoParabola:EllanoConic
    {
        protected double m_focalDist;
        public EllanoParabola Duplicate()
        {
            return (EllanoParabola) this.Clone();
        }

        public EllanoParabola clone()
        {
            return (EllanoParabola) this.MemberwiseClone();
        }
        protected EllanoParabola():base()
        {
            m_focalDist = 0.0;
        }
        public double focalDist {
            get { return m_focalDist; }
            set { m_focalDist = value; }
        }
    }
}
