using System.Collections.Generic;

namespace Dramelia
{
    // 動的変更 (ストレッチ) の条件
    // Points at or beyond baseCoord on the chosen axis move by value. With sideFlag 0 (both sides)
    // the points before it move by -value; isMove moves everything.
    public class GbParametricParam
    {
        public double baseCoord;
        public double value;
        public int direction;
        public int sideFlag;
        public bool isMove;
        public List<List<Ge3dPolyline>> lines;
        public int[] count;
        public bool checkOver;

        private const double Tol = 1.0e-6;

        // +1 beyond the base, -1 before it, 0 on it.
        private int side(double c)
        {
            if (c > baseCoord + Tol) return 1;
            if (c < baseCoord - Tol) return -1;
            return 0;
        }

        private double shift(double c)
        {
            if (isMove || side(c) >= 0) return value;
            return sideFlag == 0 ? -value : 0.0;
        }

        private double coord(ref Ge3dPoint p)
        {
            return direction == 0 ? p.x : direction == 1 ? p.y : p.z;
        }

        // Moves the point; false when a shrink would carry it across the base (the stretch fails).
        public bool parametricPoint(ref Ge3dPoint p)
        {
            double c = coord(ref p), d = shift(c);
            if (crosses(c, d)) return false;
            if (direction == 0) p.x += d; else if (direction == 1) p.y += d; else p.z += d;
            return true;
        }

        public bool parametricPoint(ref Ge2dPoint p)
        {
            if (direction == 2) return true;
            double c = direction == 0 ? p.x : p.y, d = shift(c);
            if (crosses(c, d)) return false;
            if (direction == 0) p.x += d; else p.y += d;
            return true;
        }

        private bool crosses(double c, double d)
        {
            if (isMove) return false;
            int s = side(c);
            return s != 0 && side(c + d) == -s;
        }

        public bool isMovementPoint(Ge3dPoint p)
        {
            return isMove || side(coord(ref p)) >= 0 || sideFlag == 0;
        }

        // True when the points all move the same way, so a rigid object can simply be translated.
        public bool isMovementPoints(Ge3dPoint[] points)
        {
            if (isMove) return true;
            if (points == null || points.Length == 0) return false;
            bool before = false, beyond = false;
            foreach (Ge3dPoint q in points)
            {
                Ge3dPoint p = q;
                if (side(coord(ref p)) < 0) before = true; else beyond = true;
            }
            return before ? (!beyond && sideFlag == 0) : true;
        }

        public bool isMovementCurve(Ge3dCurve c)
        {
            return isMovementPoints(new Ge3dPoint[] { c.startPoint, c.middlePoint, c.endPoint });
        }

        public bool isMovementCurve(Ge2dCurve c)
        {
            Ge2dPoint s = c.startPoint, m = c.middlePoint, e = c.endPoint;
            return isMovementPoints(new Ge3dPoint[] { new Ge3dPoint(ref s), new Ge3dPoint(ref m), new Ge3dPoint(ref e) });
        }
    }
}
