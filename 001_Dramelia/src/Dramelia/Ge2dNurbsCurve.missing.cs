namespace Dramelia
{
    public partial class Ge2dNurbsCurve
    {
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
