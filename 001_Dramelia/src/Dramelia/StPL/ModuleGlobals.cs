using System.IO;
using System.IO.Compression;

namespace Dramelia.StPL
{
    /// <summary>
    /// Archive file globals: the format version written into block and material files, the
    /// version of the file being loaded, and the compression of the archive payload.
    /// </summary>
    public static class ModuleGlobals
    {
        public static double ArchiveVersion = 1.0;

        public static double LoadedVersion { get; set; } = 1.0;

        /// <summary>
        /// Deflates src from its current position into dst; returns the compressed length.
        /// </summary>
        public static long Compress(MemoryStream dst, MemoryStream src)
        {
            long start = dst.Position;
            using (DeflateStream deflate = new DeflateStream(dst, CompressionMode.Compress, true))
            {
                src.CopyTo(deflate);
            }
            return dst.Position - start;
        }

        /// <summary>
        /// Inflates src into dst and rewinds dst so it can be read; returns the inflated length.
        /// </summary>
        public static long Decompress(MemoryStream dst, MemoryStream src)
        {
            long start = dst.Position;
            using (DeflateStream inflate = new DeflateStream(src, CompressionMode.Decompress, true))
            {
                inflate.CopyTo(dst);
            }
            long length = dst.Position - start;
            dst.Position = start;
            return length;
        }
    }
}
