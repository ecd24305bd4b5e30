namespace Dramelia.Ellano
{
    /// <summary>A parameter range given by its start and its signed increase; end = start + increase.</summary>
    public class EllanoParameterSection
    {
        double m_start;
        double m_increase;

        public EllanoParameterSection(double start, double increase)
        {
            m_start = start;
            m_increase = increase;
        }

        public EllanoParameterSection()
        {
        }

        public static EllanoParameterSection StartEnd(double start, double end)
        {
            return new EllanoParameterSection(start, end - start);
        }

        public double start
        {
            get { return m_start; }
            set { m_start = value; }
        }

        public double increase
        {
            get { return m_increase; }
            set { m_increase = value; }
        }

        public double end
        {
            get { return m_start + m_increase; }
            set { m_increase = value - m_start; }
        }

        /// <summary>The parameter at fraction f of the section (0 = start, 1 = end).</summary>
        public double at(double f)
        {
            return m_start + m_increase * f;
        }
    }
}
