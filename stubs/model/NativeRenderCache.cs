// Stand-in for the native render cache of the renderer DLL: `ap` is the per-object cache head
// held in GbObject.a, `bk` the cached block it points to; Module1.b/c/d are the native calls that
// fetch, test and release that block (there are no GL lists behind it here, so releasing marks it).
namespace Dramelia
{
    public unsafe struct ap { public bk* block; }
    public struct bk { public int live; }
}

internal partial class Module1
{
    internal unsafe static Dramelia.bk* b(Dramelia.ap* head) { return head == null ? null : head->block; }

    internal unsafe static bool c(Dramelia.bk* block) { return block != null && block->live != 0; }

    internal unsafe static void d(Dramelia.bk* block) { if (block != null) block->live = 0; }
}
