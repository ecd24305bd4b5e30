namespace Dramelia
{
    /// <summary>
    /// Plain (unmanaged) transform record handed around by pointer, as the font outline code does
    /// (GbChar: Transform3d*). Same layout and meaning as Ge3dMatrix: p' = t + x*u + y*v + z*w.
    /// </summary>
    public struct Transform3d
    {
        public Ge3dPoint t, u, v, w;

        public Transform3d(Ge3dMatrix m) { t = m.t; u = m.u; v = m.v; w = m.w; }
        public Ge3dPoint applyToPoint(Ge3dPoint p)
        {
            return new Ge3dPoint(t.x + u.x * p.x + v.x * p.y + w.x * p.z, t.y + u.y * p.x + v.y * p.y + w.y * p.z, t.z + u.z * p.x + v.z * p.y + w.z * p.z);
        }
    }
}
