using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dNurbsSurface
    {
        /// <summary>
        /// Points of the surface's kernel form on a grid within tol of it; the kernel gives a
        /// non-rational or a rational B-spline surface, as the surface has weights or not.
        /// </summary>
        internal Ellano.Ellano3dPoint[,] grid(double tol)
        {
            Ellano.EllanoSurface es = this.asEllanoSurface();
            return es is Ellano.Ellano3dBsplineSurface ? ((Ellano.Ellano3dBsplineSurface) es).grid(tol) : ((Ellano.Ellano3dRationalBsplineSurface) es).grid(tol);
        }

        /// <summary>
        /// Renders the iso-curve wireframe that expand produces, like displayOn does on GDI.
        /// </summary>
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            if (m_controlPoints == null) return;
            renderExpansion(rc, buffer, pen, enableBreak, rc.projection.m_pixelAccuracy);
        }
    }
}
