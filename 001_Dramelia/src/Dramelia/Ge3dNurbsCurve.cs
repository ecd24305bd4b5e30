/*
 * Holds a NURBS curve as control points, optional weights, a flat knot vector, a degree and a
 * closed flag, and lets the program build, edit, transform and store it. Degree change, knot
 * insertion, opening and reversal convert the curve to an Ellano B-spline through asEllanoCurve,
 * let that library do the work, and copy the fields of the curve returned by FromEllano back in.
 * Fitting instead builds Ellano points directly. The weighted constructor drops weights that are
 * all 1 within 1e-6, and isRational, the weight indexer and asEllanoCurve branch on whether the
 * weights are null. Skin, block and joint matrices map control points to and from grip points, and
 * two binary formats write the fields in the fixed order their readers expect.
 */
namespace Dramelia
{
    using Dramelia.Ellano;
    using Dramelia.StPL;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Nurbs曲线
    /// </summary>
    public partial class Ge3dNurbsCurve : Ge3dCurve
    {
        /// <summary>
        /// 控制点
        /// </summary>
        protected Ge3dPoint[] m_controlPoints;
        /// <summary>
        /// 权重
        /// </summary>
        protected double[] m_weights;
        /// <summary>
        /// 节点向量
        /// </summary>
        protected double[] m_knots;
        /// <summary>
        /// 阶数
        /// </summary>
        protected int m_degree;
        /// <summary>
        /// 是否闭合
        /// </summary>
        protected bool m_closed;
        /// <summary>
        /// 复制对象
        /// </summary>
        public Ge3dNurbsCurve CopyCurve()
        {
            // Casts the result of the inherited Clone back to the NURBS type so callers need no
            // cast of their own.
            return (Ge3dNurbsCurve)this.Clone();
        }
        /// <summary>
        /// 克隆对象
        /// </summary>
        public Ge3dNurbsCurve clone()
        {
            // MemberwiseClone is shallow: the copy shares the control point, weight and knot
            // arrays with this curve, so editing one array in place, as setZ or transformBy do,
            // changes both curves.
            return (Ge3dNurbsCurve)this.MemberwiseClone();
        }

        #region 构造函数
        /// <summary>
        /// Nurbs曲线的构造函数
        /// </summary>
        public Ge3dNurbsCurve(int degree, Ge3dPoint[] points, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            // Builds a uniform, unclamped knot vector of n + degree + 1 consecutive integers from
            // -degree to n, where n is the point count; for degree 3 and 4 points the knots are
            // -3, -2, -1, 0, 1, 2, 3, 4. Weights stay null, so the curve is non-rational, and the
            // points array is kept by reference.
            int num;
            int num2 = points.Length;
            this.m_degree = degree;
            this.m_closed = closed;
            this.m_controlPoints = points;
            this.m_weights = null;
            this.m_knots = new double[(num2 + degree) + 1];
            int index = -degree;
            for (num = index; num <= num2; num++)
            {
                // Shifting by -index maps the value num to slot num + degree, so slot 0 holds
                // -degree and the last slot holds n.
                this.m_knots[(-index + num)] = num;
            }
        }

        /// <summary>
        /// Nurbs曲线的另一个构造函数
        /// </summary>
        public Ge3dNurbsCurve(Ge3dPoint[] points, double[] knots, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            // Keeps both arrays by reference and has no weights.
            this.m_controlPoints = points;
            this.m_weights = null;
            this.m_knots = knots;
            // Degree follows from knots = points + degree + 1; 8 knots with 4 points give 3. Too
            // few knots give zero or a negative value.
            this.m_degree = -1 - points.Length + knots.Length;
            this.m_closed = closed;
        }
        /// <summary>
        /// Nurbs的另一个构造函数
        /// </summary>
        public Ge3dNurbsCurve(Ge3dPoint[] points, double[] weights, double[] knots, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_controlPoints = points;
            this.m_weights = weights;
            this.m_knots = knots;
            this.m_degree = -1 - points.Length + knots.Length;
            this.m_closed = closed;
            // A weight array whose every entry lies within 1e-6 of 1 is set to null, so such a
            // curve reports isRational false and converts to a plain B-spline. The first entry
            // outside that band returns early and keeps the array. An empty array also ends as
            // null because the loop never runs.
            if (weights != null)
            {
                for (int i = 0; i < weights.Length; i++)
                {
                    double num2 = weights[i] - 1.0;
                    if (Math.Abs(num2) > 1E-06)
                    {
                        return;
                    }
                }
                this.m_weights = null;
            }
        }
        /// <summary>
        /// Nurbs曲线的构造函数
        /// </summary>
        public Ge3dNurbsCurve()
        {
            // Leaves all three arrays null. readFrom or readFromSpeed fill them, and only for
            // counts above zero.
            this.m_degree = 0;
            this.m_closed = false;
        }
        #endregion

        #region Interpolate
        /// <summary>
        /// 插值一个曲线
        /// </summary>
        public static Ge3dNurbsCurve Interpolate(Ge3dPoint[] points, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            // Copies each point into an Ellano3dPoint, lets the library fit a curve through them,
            // and converts the result back. A null result from the library is passed on as null
            // rather than thrown.
            int num;
            int length = points.Length;
            Ellano3dBsplineCurve curve;
            List<EllanoPoint> arrayPoint = new List<EllanoPoint>(length);
            for (num = 0; num < length; num++)
            {
                arrayPoint.Add(new Ellano3dPoint(points[num]));
            }
            curve = Ellano3dBsplineCurve.Interpolate(arrayPoint, closed);
            if (curve == null)
            {
                return null;
            }
            return FromEllano(curve);
        }
        /// <summary>
        /// 通过近似算法逼近一个曲线
        /// </summary>
        public static Ge3dNurbsCurve Approximate(Ge3dPoint[] points, [MarshalAs(UnmanagedType.U1)] bool closed, double tol)
        {
            // Same flow as Interpolate, except the library fits within tolerance tol instead of
            // passing through every point. tol is passed on as given.
            int num;
            int length = points.Length;
            Ellano3dBsplineCurve curve;
            List<EllanoPoint> arrayPoint = new List<EllanoPoint>(length);
            for (num = 0; num < length; num++)
            {
                arrayPoint.Add(new Ellano3dPoint(points[num]));
            }

            curve = Ellano3dBsplineCurve.Approximate(arrayPoint, closed, tol);
            if (curve == null)
            {
                return null;
            }
            return FromEllano(curve);
        }
        #endregion

        #region 成员函数
        /// <summary>
        /// 从一个Kjo曲线转化为Ge3dNurbs曲线
        /// </summary>
        public static Ge3dNurbsCurve FromEllano(EllanoRationalBsplineCurve curve)
        {
            // Rebuilds a curve from the library's compact knot form, where each distinct knot
            // appears once with a multiplicity, into the flat knot array this class stores.
            int num;
            Ge3dPoint[] pointArray;
            int num2;
            Ge3dNurbsCurve curve2;
            List<double> list = new List<double>();
            // Expands each distinct knot by its multiplicity: knots 0, 1, 2 with multiplicities 3,
            // 1, 3 give 0, 0, 0, 1, 2, 2, 2.
            for (num2 = 0; num2 < curve.knotData.knots.Length; num2++)
            {
                for (num = 0; num < curve.knotData.knotMulti[num2]; num++)
                {
                    list.Add(curve.knotData.knots[num2]);
                }
            }
            num2 = curve.controlPoints.Count;
            pointArray = new Ge3dPoint[num2];
            for (num = 0; num < num2; num++)
            {
                // Fields are written into the array slots in place, so each element starts from
                // its default and takes only x, y and z.
                pointArray[num].x = curve.controlPoints[num].X;
                pointArray[num].y = curve.controlPoints[num].Y;
                pointArray[num].z = curve.controlPoints[num].Z;
            }
            // The constructor derives the degree from the counts and drops all-one weights, so a
            // rational source with unit weights comes back non-rational. Seven flat knots and four
            // points give degree 2.
            curve2 = new Ge3dNurbsCurve(pointArray, curve.weights, list.ToArray(), curve.isPeriodic());
            // For periodic curves the count formula is not used; the library's own degree replaces
            // it.
            if (curve.isPeriodic())
            {
                curve2.m_degree = curve.degree;
            }
            return curve2;
        }

        /// <summary>
        /// Same conversion as the rational overload, but null is passed for weights, so the result
        /// is always non-rational.
        /// </summary>
        public static Ge3dNurbsCurve FromEllano(EllanoBsplineCurve curve)
        {
            int num;
            Ge3dPoint[] pointArray;
            int num2;
            Ge3dNurbsCurve curve2;
            List<double> list = new List<double>();
            for (num2 = 0; num2 < curve.knotData.knots.Length; num2++)
            {
                for (num = 0; num < curve.knotData.knotMulti[num2]; num++)
                {
                    list.Add(curve.knotData.knots[num2]);
                }
            }
            num2 = curve.controlPoints.Count;
            pointArray = new Ge3dPoint[num2];
            for (num = 0; num < num2; num++)
            {
                pointArray[num].x = curve.controlPoints[num].X;
                pointArray[num].y = curve.controlPoints[num].Y;
                pointArray[num].z = curve.controlPoints[num].Z;
            }
            curve2 = new Ge3dNurbsCurve(pointArray, null, list.ToArray(), curve.isPeriodic());
            if (curve.isPeriodic())
            {
                curve2.m_degree = curve.degree;
            }
            return curve2;
        }

        /// <summary>
        /// Converts a trimmed curve by cutting its base curve to the trimming range and converting
        /// that piece.
        /// </summary>
        public static Ge3dNurbsCurve FromEllano(EllanoTrimmedCurve curve)
        {
            EllanoCurve curve2;
            EllanoCurve curve3;
            EllanoParameterSection trimmingSection = curve.trimmingSection;
            // A trimming range whose length is within the parameter tolerance of zero yields null.
            if (Math.Abs(trimmingSection.increase) < EllanoSystem.ParameterTolerance)
            {
                return null;
            }
            curve2 = curve.curve;
            EllanoParameterSection section2 = curve2.parameterSection();
            // When start and length both match the base curve's own range within tolerance, the
            // base curve is used as is and no truncation runs.
            if ((Math.Abs((double)(trimmingSection.start - section2.start)) < EllanoSystem.ParameterTolerance) && (Math.Abs((double)(trimmingSection.increase - section2.increase)) < EllanoSystem.ParameterTolerance))
            {
                curve3 = curve2;
            }
            else
            {
                curve3 = curve2.truncateBy(trimmingSection);
            }
            // The type check is made on the base curve, and the truncated piece is cast to the
            // same type. Any other base type returns null after the debug assertion.
            if (curve2.isBsplineCurve())
            {
                return FromEllano((EllanoBsplineCurve)curve3);
            }
            if (curve2.isRationalBsplineCurve())
            {
                return FromEllano((EllanoRationalBsplineCurve)curve3);
            }
            Debug.Assert(false);
            return null;
        }
        /// <summary>
        /// 获得几何键型
        /// </summary>
        public override GeometryType geometryType
        {
            get { return Dramelia.GeometryType.NurbsCurve3D; }
        }
        /// <summary>
        /// 判断是是不是Nurbs曲线
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isNurbsCurve()
        {
            return true;
        }
        /// <summary>
        /// 是否为有理曲线
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isRational()
        {
            return (this.m_weights != null);
        }
        /// <summary>
        /// 获得起点
        /// </summary>
        public override Ge3dPoint startPoint
        {
            // Returns the first control point rather than an evaluated point, and the setter moves
            // that control point.
            get { return this.m_controlPoints[0]; }
            set { this.m_controlPoints[0] = value; }
        }
        /// <summary>
        /// 获得终点
        /// </summary>
        public override Ge3dPoint endPoint
        {
            // Uses the last control point in the same way startPoint uses the first; an empty
            // array makes both throw.
            get { return this.m_controlPoints[this.m_controlPoints.Length - 1]; }
            set { this.m_controlPoints[this.m_controlPoints.Length - 1] = value; }
        }
        /// <summary>
        /// 获得中间点
        /// </summary>
        public override Ge3dPoint middlePoint
        {
            // Evaluates the curve at parameter 0.5 through coordinatesAt. The setter ignores its
            // value.
            get { return coordinatesAt(0.5); }
            set { }
        }
        /// <summary>
        /// 是否闭合
        /// </summary>
        public override bool closed
        {

            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_closed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_closed = value;
            }
        }
        /// <summary>
        /// 获得控制点的值点
        /// </summary>
        public Ge3dPoint get_controlPoint(int i)
        {
            return this.m_controlPoints[i];
        }
        /// <summary>
        /// 声明控制点的值点
        /// </summary>
        public void set_controlPoint(int i, Ge3dPoint v)
        {
            this.m_controlPoints[i] = v;
        }
        /// <summary>
        /// 获得控制点的值点
        /// </summary>
        public Ge3dPoint[] controlPoints
        {
            // Gets and sets the stored array itself, so changes to it reach this curve. Setting it
            // does not adjust knots, weights or degree.
            get { return this.m_controlPoints; }
            set { this.m_controlPoints = value; }
        }
        /// <summary>
        /// 获得控制点的个数
        /// </summary>
        public int controlPointSize()
        {
            return this.m_controlPoints.Length;
        }
        /// <summary>
        /// 获得节点值
        /// </summary>
        public double[] knots
        {
            get { return this.m_knots; }
            set { this.m_knots = value; }
        }
        /// <summary>
        /// 获得曲线的阶
        /// </summary>
        public int degree
        {
            // Setting degree only stores the number; setDegree is the member that rebuilds points
            // and knots for a new degree.
            get { return this.m_degree; }
            set { this.m_degree = value; }
        }
        /// <summary>
        /// 声明曲线的阶
        /// </summary>
        public void setDegree(int v)
        {
            // Changes the degree by building the library curve, setting its degree there and
            // converting back. All five fields are then replaced, so callers holding the old
            // arrays keep the old data.
            Ge3dNurbsCurve curve;
            if (isRational())
            {
                EllanoRationalBsplineCurve curve2 = (EllanoRationalBsplineCurve)this.asEllanoCurve();
                curve2.degree = v;
                curve = FromEllano(curve2);
            }
            else
            {
                EllanoBsplineCurve curve3 = (EllanoBsplineCurve)asEllanoCurve();
                curve3.degree = v;
                curve = FromEllano(curve3);
            }
            this.m_controlPoints = curve.m_controlPoints;
            this.m_weights = curve.m_weights;
            this.m_knots = curve.m_knots;
            this.m_degree = curve.m_degree;
            this.m_closed = curve.m_closed;
        }
        /// <summary>
        /// 获得权重
        /// </summary>
        [IndexerName("weight")]
        public double this[int i]
        {
            get
            {
                // A null weight array means every weight is 1, so any index returns 1.0 then, with
                // no bounds check. Otherwise the index must be in range.
                double[] weights = m_weights;
                if (weights == null)
                {
                    return 1.0;
                }
                return weights[i];
            }
        }
        /// <summary>
        /// 获得权值
        /// </summary>
        public double[] weights
        {
            get { return this.m_weights; }
            set { this.m_weights = value; }
        }
        /// <summary>
        /// 转换为2d曲线
        /// </summary>
        public override Ge2dCurve as2dCurve()
        {
            // Builds a planar copy: control points are converted one by one into a new array, and
            // knots and weights are cloned, so the result shares no array with this curve.
            int num;
            int count = m_controlPoints.Length;
            Ge2dPoint[] points = new Ge2dPoint[count];
            double[] items;
            double[] numArray3;
            for (num = 0; num < count; num++)
            {
                points[num] = m_controlPoints[num];
            }
            items = null;
            if (m_knots != null)
            {
                items = (double[])m_knots.Clone();
            }
            numArray3 = null;
            if (m_weights != null)
            {
                numArray3 = (double[])m_weights.Clone();
            }
            Ge2dNurbsCurve curve = new Ge2dNurbsCurve(points, numArray3, items, m_closed);
            // Degree is copied from this curve's stored value, which for periodic curves may
            // differ from the count formula.
            curve.degree = this.m_degree;
            return curve;
        }
        /// <summary>
        /// 转换为Ge3dNurbsCurve
        /// </summary>
        public override Ge3dNurbsCurve asNurbsCurve()
        {
            // Returns this instance, not a copy, so edits on the result change this curve.
            return this;
        }
        /// <summary>
        /// 转换为KjoCurve
        /// </summary>
        public override EllanoCurve asEllanoCurve()
        {
            // Picks the rational library type exactly when weights are non-null, and passes
            // degree, closed flag, knots and weights straight across.
            int num;
            List<EllanoPoint> pointArray;
            int count = m_controlPoints.Length;
            pointArray = new List<EllanoPoint>(count);
            for (num = 0; num < count; num++)
            {
                pointArray.Add(this.m_controlPoints[num]);
            }
            if (isRational())
            {
                return new Ellano3dRationalBsplineCurve(this.m_degree, this.m_closed, this.m_knots, pointArray, this.m_weights);
            }
            return new Ellano3dBsplineCurve(this.m_degree, this.m_closed, this.m_knots, pointArray);
        }
        /// <summary>
        /// 声明z
        /// </summary>
        public override void setZ(double z)
        {
            // Writes z into each point of the array in place. The local refers to the field's
            // array, so every holder of that array sees the change.
            Ge3dPoint[] points = m_controlPoints; int length = points.Length;
            for (int i = 0; i < length; i++)
            {
                points[i].z = z;
            }
        }
        /// <summary>
        /// 获得本地坐标系
        /// </summary>
        public override Ge3dMatrix localToWorldMatrix()
        {
            // Takes the local frame of the polyline through the control points, not of the
            // evaluated curve.
            return new Ge3dPolyline(this.m_controlPoints).localToWorldMatrix();
        }
        /// <summary>
        /// 在指定点处插入节点
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool insertKnot(Ge3dPoint point)
        {
            // Finds the parameter of point on the curve, inserts a knot there through the library,
            // and takes back points, weights and knots; degree and closed flag stay as they were.
            // A NaN parameter or a null library result returns false with the curve unchanged.
            Ge3dNurbsCurve curve;
            if (isRational())
            {
                Ellano3dRationalBsplineCurve curve3 = (Ellano3dRationalBsplineCurve)this.asEllanoCurve();
                double param = curve3.parameterAt(point);
                if (double.IsNaN(param))
                {
                    return false;
                }
                Ellano3dRationalBsplineCurve curve4 = curve3.insertKnot(param);
                if (curve4 == null)
                {
                    return false;
                }
                curve = FromEllano((EllanoRationalBsplineCurve)curve4);
            }
            else
            {
                Ellano3dBsplineCurve curve5 = (Ellano3dBsplineCurve)this.asEllanoCurve();
                double num2 = curve5.parameterAt(point);
                if (double.IsNaN(num2))
                {
                    return false;
                }
                Ellano3dBsplineCurve curve6 = curve5.insertKnot(num2);
                if (curve6 == null)
                {
                    return false;
                }
                curve = FromEllano((EllanoBsplineCurve)curve6);
            }
            this.m_controlPoints = curve.m_controlPoints;
            this.m_weights = curve.m_weights;
            this.m_knots = curve.m_knots;
            return true;
        }
        /// <summary>
        /// 打开闭合的曲线
        /// </summary>
        public Ge3dNurbsCurve opened()
        {
            // An open curve returns itself, not a copy. A closed one returns a new curve built
            // from the library's opened form, and this curve is unchanged.
            if (m_closed)
            {
                if (isRational())
                {
                    return FromEllano(((Ellano3dRationalBsplineCurve)asEllanoCurve()).opened());
                }
                return FromEllano(((Ellano3dBsplineCurve)asEllanoCurve()).opened());
            }
            return this;
        }
        /// <summary>
        /// 反转控制点和句柄
        /// </summary>
        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            // Reverses through the library and replaces points, weights, knots and degree, but not
            // the closed flag. With withSkins, the skin list is reversed from index 0 over as many
            // entries as there are control points.
            Ge3dNurbsCurve curve;
            if (isRational())
            {
                curve = FromEllano(((EllanoRationalBsplineCurve)asEllanoCurve()).reverse());
            }
            else
            {
                curve = FromEllano(((EllanoBsplineCurve)asEllanoCurve()).reverse());
            }
            this.m_controlPoints = curve.m_controlPoints;
            this.m_weights = curve.m_weights;
            this.m_knots = curve.m_knots;
            this.m_degree = curve.m_degree;
            if (withSkins)
            {
                this.reversedSkins(0);
            }
        }
        /// <summary>
        /// 反转句柄
        /// </summary>
        public override int reversedSkins(int offset)
        {
            int count;
            // Reverses the range of the owner object's skin list that starts at offset and spans
            // one entry per control point, and returns that count. It returns 0 and changes
            // nothing when there is no owner object or no skin list.
            GbObject obj2 = this.m_obj;
            if ((obj2 != null) && (obj2.skins != null))
            {
                count = this.m_controlPoints.Length;
                m_obj.skins.Reverse(offset, count);
                return count;
            }
            return 0;
        }
        /// <summary>
        /// 获得 GripPoints 点
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            int num;
            Ge3dMatrix matrix;
            Ge3dMatrix matrix2;
            // Grip points are copies of the control points, moved first by their own skin matrix
            // and then by the joint matrix. The stored control points are not changed.
            Ge3dPoint[] pointArray = (Ge3dPoint[])this.m_controlPoints.Clone();
            Ge3dMatrix matrix3 = this.getJointMatrix(null);
            matrix2 = this.getBlockMatrix();
            Ge3dMatrix matrix4 = null;
            if (matrix2 != null)
            {
                matrix4 = matrix2.transposedCopy();
            }
            num = 0;
            while (num < this.m_controlPoints.Length)
            {
                matrix = this.getSkinMatrix(num);
                if (matrix != null)
                {
                    if (matrix2 != null)
                    {
                        // With a block matrix B, the skin matrix S is used as transpose(B) * S *
                        // B; matrix4 holds transpose(B).
                        matrix = ((matrix4 * matrix) * matrix2);
                    }
                    matrix.applyToPoint(ref pointArray[num]);
                }
                if (matrix3 != null)
                {
                    matrix3.applyToPoint(ref pointArray[num]);
                }
                num++;
            }
            return pointArray;
        }
        /// <summary>
        /// 声明 GripPoints 点
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            // Maps grip points back to control points in the reverse order of getGripPoints: the
            // transposed joint matrix first, then the transposed, block-adjusted skin matrix. The
            // caller's points array is changed in place. points.Length must not exceed the control
            // point count, since each index is written into m_controlPoints.
            int num;
            Ge3dMatrix matrix;
            Ge3dMatrix matrix2;
            Ge3dMatrix matrix3 = this.getJointMatrix(null);
            if (matrix3 != null)
            {
                // The joint matrix is transposed once before the loop and reused for every point.
                matrix3.transpose();
            }
            matrix2 = this.getBlockMatrix();
            Ge3dMatrix matrix4 = null;
            if (matrix2 != null)
            {
                matrix4 = matrix2.transposedCopy();
            }
            num = 0;
            while (num < points.Length)
            {
                if (matrix3 != null)
                {
                    matrix3.applyToPoint(ref points[num]);
                }
                matrix = this.getSkinMatrix(num);
                if (matrix != null)
                {
                    if (matrix2 != null)
                    {
                        matrix = ((matrix4 * matrix) * matrix2);
                    }
                    matrix.transpose();
                    matrix.applyToPoint(ref points[num]);
                }
                this.m_controlPoints[num] = points[num];
                num++;
            }
        }

        /// <summary>
        /// 参数化点
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            // Applies param to each control point in place and stops at the first failure,
            // returning false. Points before the failing one stay changed.
            for (int i = 0; i < m_controlPoints.Length; i++)
            {
                if (!param.parametricPoint(ref m_controlPoints[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 利用三维矩阵变换
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            // Moves only the control points; weights and knots are untouched.
            int num;
            int length = this.m_controlPoints.Length;
            for (num = 0; num < length; num++)
            {
                m.applyToPoint(ref this.m_controlPoints[num]);
            }
        }
        /// <summary>
        /// 利用二维矩阵变换
        /// </summary>
        public override void transformBy(Ge2dMatrix m)
        {
            // Same as the 3D overload but with a 2D matrix.
            int index;
            int length = this.m_controlPoints.Length;
            for (index = 0; index < length; index++)
            {
                m.applyToPoint(ref this.m_controlPoints[index]);
            }
        }
        /// <summary>
        /// 应用刷子
        /// </summary>
        public override GeEntity applySkin()
        {
            // Returns a clone whose control points are moved by each point's skin matrix,
            // block-adjusted as in getGripPoints. The joint matrix is not applied here, and points
            // with no skin matrix keep their position.
            int num2;
            Ge3dMatrix matrix;
            Ge3dMatrix matrix2;
            Ge3dMatrix matrix3;
            int num3;
            Ge3dNurbsCurve curve = (Ge3dNurbsCurve)this.Clone();
            num3 = this.m_controlPoints.Length;
            matrix2 = this.getBlockMatrix();
            matrix3 = null;
            if (matrix2 != null)
            {
                matrix3 = matrix2.transposedCopy();
            }
            num2 = 0;
            while (num2 < num3)
            {
                matrix = this.getSkinMatrix(num2);
                if (matrix != null)
                {
                    if (matrix2 != null)
                    {
                        matrix = ((matrix3 * matrix) * matrix2);
                    }
                    matrix.applyToPoint(ref curve.m_controlPoints[num2]);
                }
                num2++;
            }
            return curve;
        }
        /// <summary>
        /// 反转刷子
        /// </summary>
        public override GeEntity unapplySkin()
        {
            // Reverse of applySkin: each block-adjusted skin matrix is transposed before it moves
            // the clone's point. As in applySkin, the joint matrix plays no part.
            int num2;
            Ge3dMatrix matrix;
            int num3;
            Ge3dMatrix matrix2;
            Ge3dMatrix matrix3;
            Ge3dNurbsCurve curve = (Ge3dNurbsCurve)this.Clone();
            num3 = this.m_controlPoints.Length;
            matrix2 = this.getBlockMatrix();
            matrix3 = null;
            if (matrix2 != null)
            {
                matrix3 = matrix2.transposedCopy();
            }
            num2 = 0;
            while (num2 < num3)
            {
                matrix = this.getSkinMatrix(num2);
                if (matrix != null)
                {
                    if (matrix2 != null)
                    {
                        matrix = ((matrix3 * matrix) * matrix2);
                    }
                    matrix.transpose();
                    matrix.applyToPoint(ref curve.m_controlPoints[num2]);
                }
                num2++;
            }
            return curve;
        }
        
        /// <summary>
        /// 复制
        /// </summary>
        public override StObject postCopy()
        {
            // After the base copy, the control point, knot and weight arrays are cloned so the
            // copy no longer shares them with its source. Null weights stay null.
            base.postCopy();
            this.m_controlPoints = (Ge3dPoint[])this.m_controlPoints.Clone();
            this.m_knots = (double[])this.m_knots.Clone();
            double[] weights = this.m_weights;
            if (weights != null)
            {
                this.m_weights = (double[])weights.Clone();
            }
            return this;
        }
        /// <summary>
        /// 写文件
        /// </summary>
        public override void writeTo(BinaryWriter writer)
        {
            // Stored layout, read back by readFrom in the same order: version 0, then point count
            // and points, weight count and weights, knot count and knots, the degree as a 7-bit
            // encoded int, and the closed flag. A null array is written as count 0, so null and
            // empty arrays are stored the same way.
            StObject.WriteVersionNumber(writer, 0);
            int length;
            if (this.m_controlPoints == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                length = this.m_controlPoints.Length;
                StObject.Write7BitEncodedInt(writer, length);
                for (int i = 0; i < length; i++)
                {
                    this.m_controlPoints[i].writeTo(writer);
                }
            }
            if (this.m_weights == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                length = this.m_weights.Length;
                StObject.Write7BitEncodedInt(writer, length);
                for (int j = 0; j < length; j++)
                {
                    writer.Write(this.m_weights[j]);
                }
            }
            if (this.m_knots == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                length = this.m_knots.Length;
                StObject.Write7BitEncodedInt(writer, length);
                for (int k = 0; k < length; k++)
                {
                    writer.Write(this.m_knots[k]);
                }
            }
            StObject.Write7BitEncodedInt(writer, this.m_degree);
            writer.Write(this.m_closed);
        }
        /// <summary>
        /// 读文件
        /// </summary>
        public override void readFrom(BinaryReader reader)
        {
            int num;
            // For each array, a count of 0 leaves the field as it was. On a fresh curve it
            // therefore stays null, and a non-rational curve reads back with null weights.
            StObject.ReadVersionNumber(reader);
            int capacity = StObject.Read7BitEncodedInt(reader);
            if (capacity > 0)
            {
                this.m_controlPoints = new Ge3dPoint[capacity];
                for (num = 0; num < capacity; num++)
                {
                    this.m_controlPoints[num].readFrom(reader);
                }
            }
            capacity = StObject.Read7BitEncodedInt(reader);
            if (capacity > 0)
            {
                this.m_weights = new double[capacity];
                for (num = 0; num < capacity; num++)
                {
                    this.m_weights[num] = reader.ReadDouble();
                }
            }
            capacity = StObject.Read7BitEncodedInt(reader);
            if (capacity > 0)
            {
                this.m_knots = new double[capacity];
                for (num = 0; num < capacity; num++)
                {
                    this.m_knots[num] = reader.ReadDouble();
                }
            }
            this.m_degree = StObject.Read7BitEncodedInt(reader);
            this.m_closed = reader.ReadBoolean();
        }
        /// <summary>
        /// 快速写文件
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
            // Writes the same fields as writeTo but with no version number. They are buffered in a
            // memory stream whose 96-byte start size only sets its first capacity, and
            // WriteToBlock then moves the buffered bytes into writer as one block.
            using (MemoryStream stream = new MemoryStream(0x60))
            using (BinaryWriter writer2 = new BinaryWriter(stream, StSystem.Encoding))
            {
                int length;
                if (this.m_controlPoints == null)
                {
                    StObject.Write7BitEncodedInt(writer2, 0);
                }
                else
                {
                    length = this.m_controlPoints.Length;
                    StObject.Write7BitEncodedInt(writer2, length);
                    for (int i = 0; i < length; i++)
                    {
                        this.m_controlPoints[i].writeToSpeed(writer2);
                    }
                }
                if (this.m_weights == null)
                {
                    StObject.Write7BitEncodedInt(writer2, 0);
                }
                else
                {
                    length = this.m_weights.Length;
                    StObject.Write7BitEncodedInt(writer2, length);
                    for (int j = 0; j < length; j++)
                    {
                        writer2.Write(this.m_weights[j]);
                    }
                }
                if (this.m_knots == null)
                {
                    StObject.Write7BitEncodedInt(writer2, 0);
                }
                else
                {
                    length = this.m_knots.Length;
                    StObject.Write7BitEncodedInt(writer2, length);
                    for (int k = 0; k < length; k++)
                    {
                        writer2.Write(this.m_knots[k]);
                    }
                }
                StObject.Write7BitEncodedInt(writer2, this.m_degree);
                writer2.Write(this.m_closed);
                StObject.WriteToBlock(writer2, writer);
            }
        }
        /// <summary>
        /// 快速读文件
        /// </summary>
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            // Takes a 7-bit length and then exactly that many bytes, so the outer reader ends
            // after the block even if parsing inside it fails.
            int num4 = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream stream = new MemoryStream(reader.ReadBytes(num4)))
            using (BinaryReader reader2 = new BinaryReader(stream, StSystem.Encoding))
            {
                int num3;
                // An early end of the block is swallowed. Fields read so far keep their new values
                // and the rest keep their old ones.
                try
                {
                    num4 = StObject.Read7BitEncodedInt(reader2);
                    if (num4 > 0)
                    {
                        this.m_controlPoints = new Ge3dPoint[num4];
                        for (num3 = 0; num3 < num4; num3++)
                        {
                            this.m_controlPoints[num3].readFromSpeed(reader2, model);
                        }
                    }
                    num4 = StObject.Read7BitEncodedInt(reader2);
                    if (num4 > 0)
                    {
                        this.m_weights = new double[num4];
                        for (num3 = 0; num3 < num4; num3++)
                        {
                            this.m_weights[num3] = reader2.ReadDouble();
                        }
                    }
                    num4 = StObject.Read7BitEncodedInt(reader2);
                    if (num4 > 0)
                    {
                        this.m_knots = new double[num4];
                        for (num3 = 0; num3 < num4; num3++)
                        {
                            this.m_knots[num3] = reader2.ReadDouble();
                        }
                    }
                    this.m_degree = StObject.Read7BitEncodedInt(reader2);
                    this.m_closed = reader2.ReadBoolean();
                }
                catch (EndOfStreamException)
                {
                }
            }
        }
        #endregion 
    }
}
