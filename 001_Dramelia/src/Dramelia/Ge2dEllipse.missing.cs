namespace Dramelia
{
    public partial class Ge2dEllipse
    {
        /// <summary>
        /// Snaps through the 3D twin, so the centre and quadrant snaps are offered too.
        /// </summary>
        public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            return as3dTwin().oSnap(view, point, ref snapPoint);
        }
    }
}
