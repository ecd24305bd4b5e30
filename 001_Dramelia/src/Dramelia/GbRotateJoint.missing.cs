namespace Dramelia
{
    public partial class GbRotateJoint
    {
        /// <summary>Playback rate: 0 is the lower, 1 the upper limit angle.</summary>
        protected override void setAnimateAlpha(double alpha) { m_alpha = alpha; }
    }
}
