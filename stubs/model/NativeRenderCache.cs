// Stand-in for the native render-cache records of the renderer DLL: `ap` is the per-object cache
// head held in GbObject.a, `bk` the block it points to. Only their addresses are handled here.
namespace Dramelia
{
    public struct ap { private int reserved; }
    public struct bk { private int reserved; }
}
