namespace Dramelia.Ellano
{
    /// <summary>A face of a B-rep solid, held by its kernel handle.</summary>
    public unsafe class EllanoBrepsFace
    {
        internal BrepFaceHandle* handle;

        public EllanoBrepsFace(BrepFaceHandle* handle)
        {
            this.handle = handle;
        }
    }
}
