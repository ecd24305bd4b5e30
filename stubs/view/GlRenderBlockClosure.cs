// Stand-in for GlRenderBlockClosure, the renderer's block closure that walks a scene and
// collects the transparent textured geometry to be drawn last. It only collects.
using System.Collections.Generic;
using Dramelia.StPL;

namespace Dramelia
{
    public class GlRenderBlockClosure : IBlockClosure
    {
        public readonly List<GbGeometry> TransparentTextures = new List<GbGeometry>();

        public void addTextureTransparentArray(GbGeometry geometry) { if (geometry != null) TransparentTextures.Add(geometry); }

        public object value(object argument) { return argument; }
    }
}
