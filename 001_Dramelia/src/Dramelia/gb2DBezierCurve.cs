/*
 * Wraps a 2D Bezier curve geometry as a curve object, linking the two both ways and answering type
 * queries.
 */
namespace Dramelia
{
    using System.Windows.Forms;

    public class Gb2dBezierCurve : GbCurve
    {
        public Gb2dBezierCurve copy()
        {
            return (Gb2dBezierCurve)(this.Clone());
        }

        public Gb2dBezierCurve clone()
        {
            return (Gb2dBezierCurve)MemberwiseClone();
        }

        public Gb2dBezierCurve(Ge2dBezierCurve geom)
        {
            // A null geom makes the back-link assignment throw; the partly built object is then
            // disposed and the exception rethrown.
            try {
                m_geometry = geom;
                geom.obj = this;
            } catch {
                Dispose(true);
                throw;
            }
        }

        public Gb2dBezierCurve()
        {

        }

        public override bool isBezierCurve()
        {
            return true;
        }

        public override ObjectType objectType { get { return ObjectType.BezierCurve2D; } }
    }
}
