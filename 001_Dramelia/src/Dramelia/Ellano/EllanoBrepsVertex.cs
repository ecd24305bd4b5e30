namespace Dramelia.Ellano
{
    /// <summary>A vertex of a B-rep solid, held by its kernel handle.</summary>
    public unsafe class EllanoBrepsVertex
    {
        internal BrepVertexHandle* handle;

        public EllanoBrepsVertex(BrepVertexHandle* handle)
        {
            this.handle = handle;
        }
    }
}
