using System.IO;

namespace Dramelia.Lisp
{
    /// <summary>
    /// The empty list, also read for nil.
    /// </summary>
    public class LispNil : LispList
    {
        public static readonly LispNil NullList = new LispNil();

        protected LispNil()
        {
        }

        public override bool isNil() { return true; }

        public override void printOn(StreamWriter writer)
        {
            writer.Write("nil");
        }
    }
}
