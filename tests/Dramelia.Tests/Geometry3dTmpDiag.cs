using System;
using System.Collections.Generic;
using Dramelia;
using Dramelia.Ellano;
using Xunit;
namespace Dramelia.Tests
{
    public class Geometry3dTmpDiag
    {
        [Fact]
        public void Diag()
        {
            string o = "";
            var cyl = Ge3dNurbsSurface.Revolve(new Ge3dLine(1, 0, 0, 1, 0, 1), new Ge3dLine(0, 0, 0, 0, 0, 1));
            o += "uk " + string.Join(",", cyl.uKnotVector) + " vk " + string.Join(",", cyl.vKnotVector) + " closed " + cyl.uClosed + cyl.vClosed + "\n";
            var cp = cyl.controlPoints; var w = cyl.weights;
            for (int i = 0; i < cp.GetLength(0); i++) { for (int j = 0; j < cp.GetLength(1); j++) o += "(" + cp[i,j].x.ToString("0.###") + "," + cp[i,j].y.ToString("0.###") + "," + cp[i,j].z + " w" + w[i,j].ToString("0.###") + ")"; o += "\n"; }
            var es = cyl.asEllanoSurface();
            for (double u = 0; u <= 1.001; u += 0.125) { var p = es.coordinatesAt(u, 0.5); o += "u" + u + " r=" + Math.Sqrt(p.x*p.x+p.y*p.y).ToString("0.####") + " z=" + p.z + "; "; }
            o += "\n";
            var cc = new Ge3dNurbsCurve(2, new[] { new Ge3dPoint(1, -1, 0), new Ge3dPoint(1, 1, 0), new Ge3dPoint(-1, 1, 0), new Ge3dPoint(-1, -1, 0) }, true);
            var op = cc.opened();
            o += "opened k " + string.Join(",", op.knots) + " deg " + op.degree + " pts ";
            foreach (var p in op.controlPoints) o += "(" + p.x + "," + p.y + ")";
            Assert.True(false, o);
        }
    }
}
