namespace Dramelia
{
    public partial class GbSlideJoint
    {
        /// <summary>Playback rate: 0 is the lower, 1 the upper slide limit.</summary>
        protected override void setAnimateAlpha(double alpha) { m_alpha = alpha; }
    }
}
