/*
 * Applied to each object of a block. For a path replicator, it first reverses the preceding curve
 * when the given transform mirrors, then has the replicator rebuild its copies. Other objects are
 * left untouched.
 */
using System.Windows.Forms;
using Dramelia;
using Dramelia.Lisp;
using Dramelia.StPL;

internal class MirrorPathClosure : IBlockClosure
{
    public bool IsMirrored;

    public MirrorPathClosure(Ge3dMatrix transform)
    {
        this.IsMirrored = false;
        if (transform != null)
        {
            Ge3dMatrix matrix = Ge3dMatrix.FromVector(ref transform.t, ref transform.u, ref transform.v);
            // Mirroring is detected when w differs in angle by more than Tolerance2.ATol from the
            // w of a matrix rebuilt from t, u and v.
            this.IsMirrored = transform.w.innerAngle(ref matrix.w) > Tolerance2.ATol;
        }
    }

    public virtual object value(object o)
    {
        if (((GbObject)o).isPathReplicator())
        {
            if (this.IsMirrored)
            {
                GbObject prev = ((GbObject)o).prev();
                if (prev != null)
                {
                    if (prev.isCurve())
                    {
                        ((GbGeometry)prev).reversed();
                    }
                }
            }
            ((GbPathReplicator)o).makeReplicated();
        }
        // Always returns null.
        return null;
    }
}
