using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>A shell of a B-rep solid, held by its kernel handle: its vertices and face loops.</summary>
    public unsafe class EllanoBrepsShell
    {
        internal ShellHandle* handle;

        public EllanoBrepsShell(ShellHandle* handle)
        {
            this.handle = handle;
        }

        EllanoBrepsModel.Shell model
        {
            get { return EllanoKernel.Get<EllanoBrepsModel.Shell>(handle); }
        }

        public List<Ellano3dPoint> vertices
        {
            get { return model.vertices; }
        }

        public int countFaces()
        {
            return model.faces.Count;
        }

        /// <summary>Vertex indices of face i, in loop order.</summary>
        public int[] faceLoop(int i)
        {
            return model.faces[i].loop;
        }

        public EllanoSurface faceSurface(int i)
        {
            return model.faces[i].surface;
        }

        /// <summary>Index of the face that face i is a hole of, or -1.</summary>
        public int faceParent(int i)
        {
            EllanoBrepsModel.Face p = model.faces[i].parent;
            return p == null ? -1 : model.faces.IndexOf(p);
        }
    }
}
