namespace Dramelia
{
    public partial class Ge2dEllipse
    {
        /// <summary>
        /// Snaps through the 3D twin, so the centre and quadrant snaps are offered too.
        /// </summary>
        public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            Ge3dCurve c = as3dCurve();
            c.obj = m_obj;
            return c.oSnap(view, point, ref snapPoint);
        }

        /// <summary>
        /// Expands through the 3D twin (same shape at z = 0, same skins).
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            Ge3dCurve c = as3dCurve();
            c.obj = m_obj;
            c.expand(buffer, startIndex, tol);
        }
    }
}
