/*
 * Wraps a 3D triangle geometry as a general geometry object rather than a curve, linking geometry
 * and wrapper both ways.
 */
namespace Dramelia
{
    using System.Windows.Forms;

    public class Gb3dTriangles : GbGeometry
    {
        public Gb3dTriangles copy()
        {
            return (Gb3dTriangles)(this.Clone());
        }

        public Gb3dTriangles clone()
        {
            return (Gb3dTriangles)MemberwiseClone();
        }

        public Gb3dTriangles(Ge3dTriangles geom)
        {
            try {
                m_geometry = geom;
                geom.obj = this;
            } catch {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Being private, this constructor leaves code outside the class only the one taking a
        /// Ge3dTriangles.
        /// </summary>
        private Gb3dTriangles()
        {

        }

        public override bool isTriangles()
        {
            return true;
        }

        public override ObjectType objectType { get { return ObjectType.Triangles; } }
    }
}
