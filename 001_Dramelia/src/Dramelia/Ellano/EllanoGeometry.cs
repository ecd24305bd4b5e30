using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    /// <summary>
    /// Base of every kernel object (points, placements, curves, surfaces, triangle sets). A kernel
    /// handle (ghlGeometry/ghlEntity) stands for a copy of the object on the kernel side; the
    /// (IntPtr) constructors of the subclasses take their fields back from such a handle.
    /// </summary>
    public abstract class EllanoGeometry : Dramelia.StPL.StObject
    {
        protected EllanoGeometry()
        {
        }

        public new EllanoGeometry Duplicate()
        {
            return (EllanoGeometry)Clone();
        }

        public new EllanoGeometry clone()
        {
            return (EllanoGeometry)MemberwiseClone();
        }

        public EllanoGeometry copy()
        {
            return (EllanoGeometry)Clone();
        }

        public static int Dimension()
        {
            return 0;
        }

        public static GhlType NameInGeometryType()
        {
            return GhlType.EllanoIdNone;
        }

        /// <summary>The object a kernel handle stands for, or null for an unknown handle.</summary>
        public static EllanoGeometry FromGhl(IntPtr p)
        {
            return EllanoKernel.Get(p) as EllanoGeometry;
        }

        public virtual int dimension()
        {
            return 3;
        }

        public virtual GhlType nameInGeometryType()
        {
            return GhlType.EllanoIdNone;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isCurve()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isSurface()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isPoint()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool is2d()
        {
            return dimension() == 2;
        }

        /// <summary>A new kernel handle for a copy of this geometry; the caller frees it.</summary>
        public virtual IntPtr ghlGeometry()
        {
            return EllanoKernel.Add(Clone());
        }

        /// <summary>A new kernel handle for this geometry as an entity; the caller frees it.</summary>
        public IntPtr ghlEntity()
        {
            return ghlGeometry();
        }

        /// <summary>
        /// Intersections with another geometry. The base answers as the kernel does for a pair it
        /// cannot intersect (surface with surface): null.
        /// </summary>
        public virtual List<EllanoGeometry> intersectionsWith(EllanoGeometry entity, [MarshalAs(UnmanagedType.U1)] bool makeParamA, [MarshalAs(UnmanagedType.U1)] bool makeParamB)
        {
            return null;
        }

        /// <summary>
        /// Takes the fields of the object behind a kernel handle: every field declared in a class
        /// that both objects share.
        /// </summary>
        protected void fromGhl(IntPtr p)
        {
            object source = EllanoKernel.Get(p);
            if (source == null)
                throw new ArgumentException("unknown kernel handle");
            for (Type t = GetType(); t != null && t != typeof(Dramelia.StPL.StObject); t = t.BaseType)
            {
                if (!t.IsInstanceOfType(source))
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(source));
            }
        }
    }
}
