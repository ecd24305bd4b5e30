namespace Dramelia.Ellano
{
    /// <summary>A edge of a B-rep solid, held by its kernel handle.</summary>
    public unsafe class EllanoBrepsEdge
    {
        internal BrepEdgeHandle* handle;

        public EllanoBrepsEdge(BrepEdgeHandle* handle)
        {
            this.handle = handle;
        }
    }
}
