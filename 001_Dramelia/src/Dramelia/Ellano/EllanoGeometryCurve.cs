/*
 * Models curves as a class hierarchy in which each abstract kind (line, conic, Bezier, B-spline,
 * rational and trimmed) overrides one virtual type test to return true, while concrete 2d classes
 * add storage, constructors and native-wrapping factories. Conversions and length on the base
 * class first test finiteness through a lazily cached parameter domain and then forward to
 * overloads that take a parameter section. Geometric queries turn managed objects into native
 * handles, call the native library and delete the handles before returning. Each concrete 2d class
 * pairs an instance dimension and type-id query with static versions so both agree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static KendLibrary2d.ModuleEllanoLib;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoCurve : EllanoGeometry
    {
        #region Special Public Generated Members

        /// <summary>
        /// Duplicate goes through Clone, while clone uses MemberwiseClone directly. That is a
        /// shallow copy, sharing every referenced object, including any cached parameter domain.
        /// </summary>
        public EllanoCurve Duplicate()
        {
            return (EllanoCurve)Clone();
        }

        public EllanoCurve clone()
        {
            return (EllanoCurve)MemberwiseClone();
        }

        #endregion
        #region Protected Constructors

        protected EllanoCurve()
        {
        }

        #endregion
        #region Appearance Public Operations

        public EllanoParameterDomain parameterDomain()
        {
            // A null field means the domain has not been computed yet. After the first call the
            // same object is returned, and the base isFinite, isPeriodic and parameterSection all
            // reuse it.
            if (m_parameterDomain == null)
            {
                m_parameterDomain = getParameterDomain();
            }
            return m_parameterDomain;
        }
        #endregion
        #region ReadOnly Public Operations

        public EllanoParameterSection parameterSection()
        {
            // The section of the whole domain, which the conversions below use as their range.
            return parameterDomain().section;
        }

        public virtual EllanoPolyline asEllanoPolyline(double tol)
        {
            // An infinite domain has no whole section to convert, so null is returned and callers
            // must check for it before use. tol is passed on unchanged with the full section.
            if (!isFinite())
                return null;

            EllanoParameterSection domain = parameterSection();
            return asEllanoPolyline(tol, domain);
        }

        public virtual EllanoPolyline asEllanoPolyline(int div)
        {
            // This is the same finiteness gate as the tolerance version; div is passed on
            // unchanged with the full section.
            if (!isFinite())
                return null;

            EllanoParameterSection domain = parameterSection();
            return asEllanoPolyline(div, domain);
        }

        /// <summary>
        /// Returns null for an infinite curve; otherwise it converts over the full section.
        /// </summary>
        public virtual EllanoRationalBsplineCurve asEllanoRationalBspline()
        {
            if (!isFinite())
                return null;

            EllanoParameterSection domain = parameterSection();
            return asEllanoRationalBspline(domain);
        }


        /// <summary>
        /// For an infinite curve the result is null rather than an empty list.
        /// </summary>
        public virtual List<EllanoRationalBezierCurve> asEllanoRationalBezier()
        {
            if (!isFinite())
                return null;

            EllanoParameterSection domain = parameterSection();
            return asEllanoRationalBezier(domain);
        }

        /// <summary>
        /// Unlike the other conversions this entry point is not virtual, so subclasses cannot
        /// replace it; only the section overload shapes the result.
        /// </summary>
        public EllanoBsplineCurve asEllanoBspline(double tol)
        {
            if (!isFinite())
                return null;

            EllanoParameterSection domain = parameterSection();
            return asEllanoBspline(tol, domain);
        }

        public virtual double length()
        {
            // An infinite curve reports 0.0 rather than an infinite length, so a zero result does
            // not by itself mean a degenerate curve.
            if (!isFinite())
                return 0.0;

            EllanoParameterSection domain = parameterSection();
            return length(domain);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isCurve()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isLine()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isPolyline()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isBezierCurve()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isRationalBezierCurve()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isBsplineCurve()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isRationalBsplineCurve()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isConic()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isCircle()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isEllipse()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isTrimmedCurve()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isCompositeCurve()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isFinite()
        {
            return parameterDomain().finite;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isPeriodic()
        {
            return parameterDomain().periodic;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool contains(EllanoPoint p)
        {
            // Curves reporting 2d use the 2d native test and the 2d entity delete. Every other
            // curve falls through to the 3d path below.
            if (this.is2d())
            {
                void* point2d = p.ghlGeometry().ToPointer();
                void* entity2d = ghlEntity().ToPointer();
                int touching2d = DLL_ELLANO_2D_POINT_AND_CURVE_TOUCHING(point2d, entity2d);
                // The result is copied into a local before both native handles are deleted, so
                // nothing native is used after release and each call frees what it created.
                DLL_GEOM_DELETE(point2d);
                DLL_2D_ENTITY_DELETE(entity2d);
                return touching2d == 1;
            }
            void* point3d = p.ghlGeometry().ToPointer();
            void* entity3d = ghlEntity().ToPointer();
            int touching3d = DLL_ELLANO_3D_POINT_AND_CURVE_TOUCHING(point3d, entity3d);
            DLL_GEOM_DELETE(point3d);
            DLL_3D_ENTITY_DELETE(entity3d);
            return touching3d == 1;
        }

        /// <summary>
        /// Has only a 2d path. It returns the native side code unchanged, without mapping it, and
        /// frees both handles first.
        /// </summary>
        public unsafe int sideOf(Ellano2dPoint p)
        {
            void* point = p.ghlGeometry().ToPointer();
            void* entity = ghlEntity().ToPointer();
            int result = DLL_ELLANO_2D_ON_POINT_AND_CURVE_SIDE_OF(point, entity);
            DLL_GEOM_DELETE(point);
            DLL_2D_ENTITY_DELETE(entity);
            return result;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Filled on first use by parameterDomain and null until then.
        /// </summary>
        private EllanoParameterDomain m_parameterDomain;
        #endregion
    }
    /// <summary>
    /// Base of the Bezier, B-spline, rational and trimmed curve classes in this file; it adds only
    /// typed Duplicate and clone.
    /// </summary>
    public abstract class EllanoBoundedCurve : EllanoCurve
    {
        #region Special Public Generated Members

        /// <summary>
        /// new hides the base method so callers get the narrower type. A call made through an
        /// EllanoCurve reference still reaches the base version.
        /// </summary>
        public new EllanoBoundedCurve Duplicate()
        {
            return (EllanoBoundedCurve)Clone();
        }

        public new EllanoBoundedCurve clone()
        {
            return (EllanoBoundedCurve)MemberwiseClone();
        }

        #endregion
        #region Protected Constructors

        protected EllanoBoundedCurve()
        {
        }

        #endregion
    }
    /// <summary>
    /// Overrides only isLine; geometry and storage come from subclasses.
    /// </summary>
    public abstract class EllanoLine : EllanoCurve
    {
        #region Special Public Generated Members

        public new EllanoLine Duplicate()
        {
            return (EllanoLine)Clone();
        }

        public new EllanoLine clone()
        {
            return (EllanoLine)MemberwiseClone();
        }
        #endregion

        #region Protected Constructors

        protected EllanoLine()
        {
        }

        #endregion
        #region ReadOnly Public Operations

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isLine()
        {
            return true;
        }
        #endregion
    }
    /// <summary>
    /// Overrides only isConic; the circle and ellipse types build on conic behaviour through their
    /// own bases.
    /// </summary>
    public abstract class EllanoConic : EllanoCurve
    {
        #region Special Public Generated Members

        public new EllanoConic Duplicate()
        {
            return (EllanoConic)Clone();
        }

        public new EllanoConic clone()
        {
            return (EllanoConic)MemberwiseClone();
        }
        #endregion

        #region Protected Constructors

        protected EllanoConic()
        {
        }

        #endregion
        #region ReadOnly Public Operations

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isConic()
        {
            return true;
        }
        #endregion
    }
    public abstract partial class EllanoBezierCurve : EllanoBoundedCurve
    {
        #region Special Public Generated Members

        public new EllanoBezierCurve Duplicate()
        {
            return (EllanoBezierCurve)Clone();
        }

        public new EllanoBezierCurve clone()
        {
            return (EllanoBezierCurve)MemberwiseClone();
        }
        #endregion

        #region Protected Constructors

        protected EllanoBezierCurve()
        {
        }

        #endregion
        #region ReadOnly Public Operations

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isBezierCurve()
        {
            return true;
        }
        #endregion

        #region Public Accessor Methods

        /// <summary>
        /// The getter returns the list itself, so edits through it change this curve. After a
        /// shallow clone, both curves share the same list.
        /// </summary>
        public List<EllanoPoint> controlPoints
        {
            get
            {
                return m_controlPoints;
            }
            set
            {
                m_controlPoints = value;
            }
        }
        /// <summary>
        /// 제어점의 개수
        /// </summary>
        public int uicp
        {
            // Throws NullReferenceException if no list has been assigned, as after the protected
            // constructor.
            get
            {
                return m_controlPoints.Count;
            }
        }
        #endregion
        #region ReadOnly Public Accessor Methods

        public int degree
        {
            get
            {
                // The degree follows from the point count: 4 points give degree 3, 2 points give
                // 1, and an empty list gives -1.
                return m_controlPoints.Count - 1;
            }
        }
        #endregion

        #region Appearance Protected Fields

        protected List<EllanoPoint> m_controlPoints;
        #endregion
    }
    public abstract partial class EllanoBsplineCurve : EllanoBoundedCurve
    {
        #region Public Abstract Methods

        public abstract EllanoBsplineCurve opened();

        public abstract EllanoBsplineCurve reverse();
        #endregion

        #region Special Public Generated Members

        public new EllanoBsplineCurve Duplicate()
        {
            return (EllanoBsplineCurve)Clone();
        }

        public new EllanoBsplineCurve clone()
        {
            return (EllanoBsplineCurve)MemberwiseClone();
        }
        #endregion

        #region Protected Constructors

        protected EllanoBsplineCurve()
        {
        }

        #endregion
        #region ReadOnly Public Operations

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isBsplineCurve()
        {
            return true;
        }
        #endregion

        #region Public Accessor Methods

        public List<EllanoPoint> controlPoints
        {
            get
            {
                return m_controlPoints;
            }
            set
            {
                m_controlPoints = value;
            }
        }
        #endregion
        #region ReadOnly Public Accessor Methods

        /// <summary>
        /// Unlike the Bezier case, degree is read from the knot data, not derived from the point
        /// count. The setter goes through setDegree instead of writing the knot data directly.
        /// </summary>
        public int degree
        {
            get
            {
                return m_knotData.degree;
            }
            set
            {
                setDegree(value);
            }
        }
        /// <summary>
        /// 제어점의 개수
        /// </summary>
        public int uicp
        {
            get
            {
                return m_controlPoints.Count;
            }
        }
        #endregion

        #region Appearance Public Accessor Methods

        /// <summary>
        /// The setter replaces the knot data alone and leaves the control point list as it is.
        /// </summary>
        public EllanoBsplineKnot knotData
        {
            get
            {
                return m_knotData;
            }
            set
            {
                m_knotData = value;
            }
        }
        #endregion

        #region Appearance Protected Fields

        protected List<EllanoPoint> m_controlPoints;
        protected EllanoBsplineKnot m_knotData;
        #endregion
    }
    public abstract partial class EllanoRationalBezierCurve : EllanoBoundedCurve
    {
        #region Protected Constructors

        protected EllanoRationalBezierCurve()
        {
        }

        #endregion
        #region ReadOnly Public Operations

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isRationalBezierCurve()
        {
            return true;
        }
        #endregion

        #region Public Accessor Methods

        public List<EllanoPoint> controlPoints
        {
            get
            {
                return m_controlPoints;
            }
            set
            {
                m_controlPoints = value;
            }
        }
        #endregion
        #region ReadOnly Public Accessor Methods

        public int uicp
        {
            get
            {
                return m_controlPoints.Count;
            }
        }
        /// <summary>
        /// As for the plain Bezier, the degree is the point count minus one, so 3 points give a
        /// quadratic.
        /// </summary>
        public int degree
        {
            get
            {
                return m_controlPoints.Count - 1;
            }
        }
        #endregion
        #region Appearance Public Accessor Methods

        /// <summary>
        /// Weights live in an array apart from the control points; the setter does not compare its
        /// length with uicp.
        /// </summary>
        public double[] weights
        {
            get
            {
                return m_weights;
            }
            set
            {
                m_weights = value;
            }
        }
        #endregion

        #region Protected Fields

        protected List<EllanoPoint> m_controlPoints;
        protected double[] m_weights;
        #endregion
    }
    public abstract partial class EllanoRationalBsplineCurve : EllanoBoundedCurve
    {
        #region Public Abstract Methods

        public abstract EllanoRationalBsplineCurve opened();

        public abstract EllanoRationalBsplineCurve reverse();
        #endregion

        #region Protected Constructors

        protected EllanoRationalBsplineCurve()
        {
        }

        #endregion
        #region ReadOnly Public Operations

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isRationalBsplineCurve()
        {
            return true;
        }
        #endregion

        #region Public Accessor Methods

        public List<EllanoPoint> controlPoints
        {
            get
            {
                return m_controlPoints;
            }
            set
            {
                m_controlPoints = value;
            }
        }
        #endregion
        #region ReadOnly Public Accessor Methods

        public int uicp
        {
            get
            {
                return m_controlPoints.Count;
            }
        }
        /// <summary>
        /// As for EllanoBsplineCurve, the degree comes from the knot data and is changed through
        /// setDegree.
        /// </summary>
        public int degree
        {
            get
            {
                return m_knotData.degree;
            }
            set
            {
                setDegree(value);
            }
        }
        #endregion
        #region Appearance Public Accessor Methods

        public EllanoBsplineKnot knotData
        {
            get
            {
                return m_knotData;
            }
            set
            {
                m_knotData = value;
            }
        }
        /// <summary>
        /// Stored apart from the control points; assigning it does not compare its length with
        /// uicp.
        /// </summary>
        public double[] weights
        {
            get
            {
                return m_weights;
            }
            set
            {
                m_weights = value;
            }
        }
        #endregion

        #region Protected Fields

        protected List<EllanoPoint> m_controlPoints;
        protected EllanoBsplineKnot m_knotData;
        protected double[] m_weights;
        #endregion
    }
    public abstract partial class EllanoTrimmedCurve : EllanoBoundedCurve
    {
        #region Special Public Generated Members

        public new EllanoTrimmedCurve Duplicate()
        {
            return (EllanoTrimmedCurve)Clone();
        }

        public new EllanoTrimmedCurve clone()
        {
            return (EllanoTrimmedCurve)MemberwiseClone();
        }

        #endregion
        #region Protected Constructors

        protected EllanoTrimmedCurve()
        {
        }

        #endregion
        #region ReadOnly Public Operations

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isTrimmedCurve()
        {
            return true;
        }
        #endregion

        #region Public Accessor Methods

        public EllanoCurve curve
        {
            get
            {
                return m_curve;
            }
            set
            {
                m_curve = value;
            }
        }
        public EllanoParameterSection trimmingSection
        {
            get
            {
                return m_trimmingSection;
            }
            set
            {
                m_trimmingSection = value;
            }
        }
        #endregion
        #region ReadOnly Public Operations

        /// <summary>
        /// The default returns this curve itself, not a copy, so changing the result changes the
        /// original.
        /// </summary>
        public virtual EllanoTrimmedCurve asSimple()
        {
            return this;
        }
        #endregion

        #region Protected Fields

        protected EllanoCurve m_curve;
        protected EllanoParameterSection m_trimmingSection;
        #endregion
    }

    #region 2d curves

    public partial class Ellano2dBezierCurve : EllanoBezierCurve
    {
        #region Public Constructors

        /// <summary>
        /// The list is stored as given and the degree follows from its count, so later edits to the
        /// list change this curve.
        /// </summary>
        public Ellano2dBezierCurve(List<EllanoPoint> points)
        {
            m_controlPoints = points;
        }
        #endregion

        #region Special Public Generated Members

        public new Ellano2dBezierCurve Duplicate()
        {
            return (Ellano2dBezierCurve)Clone();
        }

        public new Ellano2dBezierCurve clone()
        {
            return (Ellano2dBezierCurve)MemberwiseClone();
        }
        /// <summary>
        /// static new hides the base factory of the same name. It wraps a native geometry pointer
        /// and returns the result typed as EllanoGeometry.
        /// </summary>
        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano2dBezierCurve(p);
        }

        /// <summary>
        /// The instance override forwards to the static Dimension, so the type and its objects both
        /// report 2.
        /// </summary>
        public override int dimension()
        {
            return Ellano2dBezierCurve.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano2dBezierCurve.NameInGeometryType();
        }

        public static new int Dimension()
        {
            return 2;
        }

        public static new GhlType NameInGeometryType()
        {
            return GhlType.Ellano2dBezierCurve;
        }
        #endregion

        #region Protected Constructors

        protected Ellano2dBezierCurve()
        {
        }

        #endregion
    }
    public partial class Ellano2dBsplineCurve : EllanoBsplineCurve
    {
        #region Public Constructors

        public Ellano2dBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
            double[] knots, int[] knotMulti, List<EllanoPoint> points)
        {
            // The knot data is built from degree, closed flag, knots, multiplicities and
            // points.Count. The point count therefore fixes how many control points the knots
            // describe, and a null list throws before anything is stored.
            m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots, knotMulti);
            m_controlPoints = points;
        }
        #endregion
        #region Non-uniform Public Constructors

        /// <summary>
        /// Non-uniform form: explicit knot values are given without a multiplicity array.
        /// </summary>
        public Ellano2dBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed, double[] knots, List<EllanoPoint> points)
        {
            m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots);
            m_controlPoints = points;
        }
        #endregion
        #region Uniform Public Constructors

        public Ellano2dBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
            List<EllanoPoint> points)
        {
            // Uniform form: only the degree, point count and closed flag are passed, so
            // EllanoBsplineKnot lays out the knots itself.
            m_knotData = new EllanoBsplineKnot(degree, points.Count, closed);
            m_controlPoints = points;
        }
        #endregion
        #region Public Constructors

        public Ellano2dBsplineCurve(EllanoBsplineKnot knotData,
            List<EllanoPoint> points)
        {
            if (knotData.uicp != points.Count)
                Debug.Assert(true);
            // The given knot data is stored as it is and not rebuilt from points.Count.
            m_knotData = knotData;
            m_controlPoints = points;
        }
        #endregion

        #region Special Public Generated Members

        public new Ellano2dBsplineCurve Duplicate()
        {
            return (Ellano2dBsplineCurve)Clone();
        }

        public new Ellano2dBsplineCurve clone()
        {
            return (Ellano2dBsplineCurve)MemberwiseClone();
        }
        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano2dBsplineCurve(p);
        }

        public override int dimension()
        {
            return Ellano2dBsplineCurve.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano2dBsplineCurve.NameInGeometryType();
        }

        public static new int Dimension()
        {
            return 2;
        }

        public static new GhlType NameInGeometryType()
        {
            return GhlType.Ellano2dBsplineCurve;
        }
        #endregion

        #region Protected Constructors

        protected Ellano2dBsplineCurve()
        {
        }

        #endregion
        #region Public Static Operations

        /// <summary>
        /// A shorthand that passes false as the flag argument of the three-argument Approximate.
        /// </summary>
        public static Ellano2dBsplineCurve Approximate(List<EllanoPoint> points, double tolerace)
        {
            return Approximate(points, false, tolerace);
        }

        /// <summary>
        /// 점을 통과하는 b-Sline곡선을 만든다
        /// </summary>
        public static Ellano2dBsplineCurve Interpolate(List<EllanoPoint> points)
        {
            // Forwards with false as the flag argument.
            return Interpolate(points, false);
        }
        #endregion
    }
    public partial class Ellano2dCircle : EllanoCircle
    {
        #region Public Constructors

        public Ellano2dCircle(Ellano2dPoint location,
      Ellano2dPoint refDirection, double radius)
        {
            // Location and reference direction are combined into one placement object; the radius
            // goes into the inherited m_radius.
            m_position = new Ellano2dAxis2Placement(location, refDirection);
            m_radius = radius;
        }
        #endregion
        #region Appearance Public Constructors

        public Ellano2dCircle(Ellano2dAxis2Placement position, double radius)
        {
            m_position = position;
            m_radius = radius;
        }
        #endregion

        #region Special Public Generated Members

        /// <summary>
        /// copy goes through Clone, while clone uses MemberwiseClone and so shares the placement
        /// object with the original.
        /// </summary>
        public new Ellano2dCircle copy()
        {
            return (Ellano2dCircle)Clone();
        }

        public new Ellano2dCircle clone()
        {
            return (Ellano2dCircle)MemberwiseClone();
        }
        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano2dCircle(p);
        }

        public override int dimension()
        {
            return Ellano2dCircle.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano2dCircle.NameInGeometryType();
        }

        public static new int Dimension()
        {
            return 2;
        }

        public static new GhlType NameInGeometryType()
        {
            return GhlType.Ellano2dCircle;
        }
        #endregion

        #region Protected Constructors

        protected Ellano2dCircle()
        {
        }

        #endregion

        #region Public Accessor Methods

        public Ellano2dAxis2Placement position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }
        #endregion

        #region Appearance Protected Fields

        private Ellano2dAxis2Placement m_position;
        #endregion
    }
    public partial class Ellano2dCompositeCurve : EllanoCompositeCurve
    {
        #region Public Constructors

        /// <summary>
        /// The segment list is stored as given. closed is recorded because isInside expects it to
        /// be true.
        /// </summary>
        public Ellano2dCompositeCurve(List<EllanoTrimmedCurve> segments, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            m_segments = segments;
            m_closed = closed;
        }
        #endregion

        #region Special Public Generated Members

        public new Ellano2dCompositeCurve copy()
        {
            return (Ellano2dCompositeCurve)Clone();
        }

        public new Ellano2dCompositeCurve clone()
        {
            return (Ellano2dCompositeCurve)MemberwiseClone();
        }
        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano2dCompositeCurve(p);
        }

        public override int dimension()
        {
            return Ellano2dCompositeCurve.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano2dCompositeCurve.NameInGeometryType();
        }

        public static new int Dimension()
        {
            return 2;
        }

        public static new GhlType NameInGeometryType()
        {
            return GhlType.Ellano2dCompositeCurve;
        }
        #endregion

        #region Protected Constructors

        protected Ellano2dCompositeCurve()
        {
        }

        #endregion
        #region Appearance Public Operations

        public unsafe int isInside(Ellano2dPoint point)
        {
            #region checkModeAssert
            // Debug.Assert checks this only in debug builds; a release build passes an open curve
            // straight to the native test.
            Debug.Assert(this.m_closed);
            #endregion
            void* pointPtr = point.ghlGeometry().ToPointer();
            void* curvePtr = ghlGeometry().ToPointer();
            // The native point-in-closed-curve result is returned as an int without mapping it to
            // a bool.
            int result = DLL_ELLANO_2D_POINT_IN_CLOSED_CURVE(pointPtr, curvePtr);
            // Both handles are freed after the result has been copied to a local.
            DLL_GEOM_DELETE(pointPtr);
            DLL_3D_GEOM_DELETE(curvePtr);
            return result;
        }
        #endregion
        #region Public Virtual Operations

        public override unsafe EllanoCompositeCurve asSimple()
        {
            // Order matters here. The new managed curve is built from pp before pp is deleted, so
            // it must hold its own data by the time the native result is freed.
            void* source = ghlGeometry().ToPointer();
            IntPtr pp = DLL_ELLANO_3D_CONVERT_COMPOSITECURVE_SIMPLE(source);
            Ellano2dCompositeCurve curve = new Ellano2dCompositeCurve(pp);
            DLL_3D_GEOM_DELETE(source);
            DLL_3D_GEOM_DELETE(pp.ToPointer());
            return curve;
        }
        #endregion
    }
    public partial class Ellano2dEllipse : EllanoEllipse
    {
        #region Public Constructors

        public Ellano2dEllipse(Ellano2dPoint location,
           Ellano2dPoint refDirection, double xRadius, double yRadius)
        {
            // Location and reference direction form the placement, and the two radii go to
            // inherited fields.
            m_position = new Ellano2dAxis2Placement(location, refDirection);
            m_xRadius = xRadius;
            m_yRadius = yRadius;
        }
        #endregion
        #region Appearance Public Constructors

        public Ellano2dEllipse(Ellano2dAxis2Placement position, double xRadius, double yRadius)
        {
            m_position = position;
            m_xRadius = xRadius;
            m_yRadius = yRadius;
        }
        #endregion

        #region Special Public Generated Members

        public new Ellano2dEllipse copy()
        {
            return (Ellano2dEllipse)Clone();
        }

        public new Ellano2dEllipse clone()
        {
            return (Ellano2dEllipse)MemberwiseClone();
        }
        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano2dEllipse(p);
        }

        public override int dimension()
        {
            return Ellano2dEllipse.Dimension();
        }

        public override GhlType nameInGeometryType()
        {
            return Ellano2dEllipse.NameInGeometryType();
        }

        public static new int Dimension()
        {
            return 2;
        }

        public static new GhlType NameInGeometryType()
        {
            return GhlType.Ellano2dEllipse;
        }
        #endregion

        #region Protected Constructors

        protected Ellano2dEllipse()
        {
        }

        #endregion

        #region Public Accessor Methods

        public Ellano2dAxis2Placement position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }
        #endregion

        #region Appearance Protected Fields

        /// <summary>
        /// The field is private, so subclasses reach the placement only through the position
        /// property.
        /// </summary>
        private Ellano2dAxis2Placement m_position;
        #endregion
    }

    #endregion
}
