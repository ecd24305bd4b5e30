using Dramelia.StPL;

namespace Dramelia.Lisp
{
    /// <summary>
    /// Root of the Lisp values read by LispParser and LispReader and stored in system variables.
    /// </summary>
    public abstract class LispObject : StObject
    {
        public virtual bool isNumber() { return false; }
        public virtual bool isString() { return false; }
        public virtual bool isSymbol() { return false; }
        public virtual bool isPoint() { return false; }
        public virtual bool is3dPoint() { return false; }
        public virtual bool isBitmap() { return false; }
        public virtual bool isList() { return false; }
        public virtual bool isNil() { return false; }
    }
}
