namespace Dramelia.Ellano
{
    /// <summary>
    /// Base of kernel points. X, Y and Z read the coordinates whatever the dimension; the missing
    /// ones read as 0.
    /// </summary>
    public abstract class EllanoPoint : EllanoGeometry
    {
        protected EllanoPoint()
        {
        }

        public new EllanoPoint Duplicate()
        {
            return (EllanoPoint)Clone();
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool isPoint()
        {
            return true;
        }

        public abstract double X { get; }

        public abstract double Y { get; }

        public abstract double Z { get; }
    }
}
