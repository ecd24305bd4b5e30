/*
 * Holds a two-dimensional NURBS curve as control points, optional weights, a knot vector, a degree
 * and a closed flag. A null weight array means the curve is non-rational, and isRational and the
 * indexer depend on that. Curves come from uniform knots, from explicit knots with the degree
 * derived from array lengths, or from Ellano kernel curves whose knots are expanded by
 * multiplicity. Editing operations such as setDegree, insertKnot, reversed and opened build a
 * kernel curve with asEllanoCurve, let the kernel do the work, convert back with FromEllano and
 * copy the fields back in. The writers store points, weights, knots, degree and closed in one
 * fixed order, and the readers must follow that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Dramelia.Ellano;
using Dramelia.StPL;
using System.Diagnostics;

namespace Dramelia
{
  public class Ge2dNurbsCurve : Ge2dCurve
  {
    /// <summary>
    /// Edited in place by the transforms and parametric through ref to each element, so callers
    /// holding this array see those changes.
    /// </summary>
    protected Ge2dPoint[] m_controlPoints;
    /// <summary>
    /// Null means non-rational; otherwise entry i is the weight of control point i, as the indexer
    /// reads it.
    /// </summary>
    protected double[]    m_weights;
    /// <summary>
    /// Constructors that take knots derive the degree as knots minus points minus one, so this
    /// length and m_degree must stay consistent.
    /// </summary>
    protected double[]    m_knots;
    protected int         m_degree;
    protected bool        m_closed;

    /// <summary>
    /// clone() uses MemberwiseClone, which is shallow, so the copy shares the point, weight and
    /// knot arrays with this curve until postCopy replaces them.
    /// </summary>
    public Ge2dNurbsCurve CopyCurve()    {return (Ge2dNurbsCurve)Clone();}
    public Ge2dNurbsCurve clone()   {return (Ge2dNurbsCurve)MemberwiseClone();}

    /// <summary>
    /// Builds uniform integer knots from -degree to n, so there are n + degree + 1 of them; with
    /// degree 3 and 4 points this gives -3, -2, ... 4, eight knots and no clamping at the ends.
    /// </summary>
    public Ge2dNurbsCurve(int degree, Ge2dPoint[] points, bool closed)
    {
      int i;
      int n = points.Length;

      m_degree        = degree;
      m_closed        = closed;
      m_controlPoints = points;
      m_weights       = null;
      m_knots         = new double[n + degree + 1];

      int first = -degree;

      for (i = first; i <= n; ++i)
      {
        // Shifts by -first so the first knot, valued -degree, lands at index 0.
        m_knots[-first + i] = i;
      }
    }

    /// <summary>
    /// The degree comes from the array lengths: 4 points with 8 knots gives 8 - 4 - 1 = 3.
    /// </summary>
    public Ge2dNurbsCurve(Ge2dPoint[] points, double[] knots, bool closed)
    {
      m_controlPoints = points;
      m_weights       = null;
      m_knots         = knots;
      m_degree        = -1 - points.Length + knots.Length;
      m_closed        = closed;
    }

    /// <summary>
    /// Drops the weight array when every weight is within 1e-6 of 1, so an effectively uniform
    /// weighting is stored as non-rational.
    /// </summary>
    public Ge2dNurbsCurve(Ge2dPoint[] points, double[] weights, double[] knots, bool closed)
    {
      m_controlPoints = points;
      m_weights       = weights;
      m_knots         = knots;
      m_degree        = -1 - points.Length + knots.Length;
      m_closed        = closed;

      if (weights != null)
      {
        int i;
        int n = weights.Length;

        for (i = 0; i < n; ++i)
        {
          double v = weights[i] - 1.0;

          // Absolute deviation from 1; the first weight outside the tolerance stops the loop with
          // i < n.
          if (( v<0.0 ? -v : v ) > 1.0e-6)
            break;
        }

        // すべての重みが1の場合は非有理として扱う

        if (i == n)
        {
          // i reaches n only when no weight broke the loop.
          m_weights = null;
        }
      }
    }

    /// <summary>
    /// Leaves all three arrays null, so readFrom or readFromSpeed must fill them before the curve
    /// is evaluated or copied.
    /// </summary>
    public Ge2dNurbsCurve()
    {
      m_degree        = 0;
      m_closed        = false;
    }

    /// <summary>
    /// Returns null when the kernel cannot interpolate; otherwise the result is converted through
    /// FromEllano.
    /// </summary>
    public static Ge2dNurbsCurve Interpolate(Ge2dPoint[] points, bool closed)
    {
      int i;
      int n = points.Length;

      List<EllanoPoint> kPoints = new List<EllanoPoint>(n);

      for (i = 0; i < n; ++i)
      {
        kPoints.Add(new Ellano2dPoint(points[i]));
      }

      // The kernel interpolation decides the knots and degree, and closed is passed straight
      // through.
      Ellano2dBsplineCurve kcur = Ellano2dBsplineCurve.Interpolate(kPoints, closed);

      if (kcur == null)
      {
        return null;
      }

      return FromEllano(kcur);
    }

    /// <summary>
    /// Same flow as Interpolate, but tol is handed to the kernel approximation unchanged.
    /// </summary>
    public static Ge2dNurbsCurve Approximate(Ge2dPoint[] points, bool closed, double tol)
    {
      int i;
      int n = points.Length;

      List<EllanoPoint> kPoints = new List<EllanoPoint>(n);

      for (i = 0; i < n; ++i)
      {
        kPoints.Add(new Ellano2dPoint(points[i]));
      }

      Ellano2dBsplineCurve kcur = Ellano2dBsplineCurve.Approximate(kPoints, closed, tol);

      if (kcur == null)
      {
        return null;
      }

      return FromEllano(kcur);
    }

    /// <summary>
    /// Expands the kernel's distinct knots and their multiplicities into a flat vector: knots {0,
    /// 1, 2} with multiplicities {4, 1, 4} become 0,0,0,0,1,2,2,2,2.
    /// </summary>
    public static Ge2dNurbsCurve FromEllano(EllanoRationalBsplineCurve curve)
    {
      int i, j;
      int n;
      Ge2dPoint[]   points;
      List<double>  knots = new List<double>();
      Ge2dNurbsCurve ret;

      // ノットベクトルを展開

      for (i = 0; i < curve.knotData.knots.Length; ++i)
      {
        for (j = 0; j < curve.knotData.knotMulti[i]; ++j)
        {
          knots.Add(curve.knotData.knots[i]);
        }
      }

      // 点群を作成
      n      = curve.controlPoints.Count;
      // Allocates a new array, so the result does not share point storage with the kernel curve.
      points = new Ge2dPoint[n];

      for (i = 0; i < n; ++i)
      {
        points[i].x = curve.controlPoints[i].X;
        points[i].y = curve.controlPoints[i].Y;
      }

      // Weights pass through the constructor, so a kernel curve whose weights are all about 1
      // still comes back non-rational.
      ret = new Ge2dNurbsCurve (points, curve.weights, knots.ToArray(), curve.isPeriodic() );

      // For periodic curves the degree is taken from the kernel instead of the length-based
      // formula used by the constructor.
      if (curve.isPeriodic())
      {
        ret.m_degree = curve.degree;
      }

      return ret;
    }

    /// <summary>
    /// Same conversion as the rational overload, but the result always has null weights.
    /// </summary>
    public static Ge2dNurbsCurve FromEllano(EllanoBsplineCurve curve)
    {
      int i, j;
      int n;
      Ge2dPoint[]   points;
      List<double>  knots = new List<double>();
      Ge2dNurbsCurve ret;

      // ノットベクトルを展開

      for (i = 0; i < curve.knotData.knots.Length; ++i)
      {
        for (j = 0; j < curve.knotData.knotMulti[i]; ++j)
        {
          knots.Add(curve.knotData.knots[i]);
        }
      }

      // 点群を作成
      n      = curve.controlPoints.Count;
      points = new Ge2dPoint[n];

      for (i = 0; i < n; ++i)
      {
        points[i].x = curve.controlPoints[i].X;
        points[i].y = curve.controlPoints[i].Y;
      }

      ret = new Ge2dNurbsCurve (points, null, knots.ToArray(), curve.isPeriodic() );

      if (curve.isPeriodic())
      {
        ret.m_degree = curve.degree;
      }

      return ret;
    }

    /// <summary>
    /// Converts a trimmed kernel curve by cutting its base curve to the trim section, and returns
    /// null when the section has no width or the base curve is neither kind of B-spline.
    /// </summary>
    public static Ge2dNurbsCurve FromEllano(EllanoTrimmedCurve curve)
    {
      // The trimming section gives a start and an increase, and the increase is its width.
      var tsec      = curve.trimmingSection;			  // TRIM処理を行っているセクション

      // 範囲の幅がない場合は変換しない

      if (Math.Abs(tsec.increase) < EllanoSystem.ParameterTolerance)
      {
        return null;
      }

      EllanoCurve kcur	= curve.curve;
      var csec      = kcur.parameterSection();			  // カーブ自身のセクション
      EllanoCurve curve2;

      // 範囲がカーブに等しい場合はカーブをそのまま使う

      if (Math.Abs(tsec.start - csec.start) < EllanoSystem.ParameterTolerance && Math.Abs(tsec.increase - csec.increase) < EllanoSystem.ParameterTolerance)
      {
        curve2 = kcur;
      }
      else
      {
        // Only a partial range needs truncation; a range equal to the whole curve reuses it as it
        // is.
        curve2 = kcur.truncateBy(tsec);
      }

      if (kcur.isBsplineCurve())
      {
        // The kind is tested on the base curve kcur, and curve2 is then cast to that same kind for
        // conversion.
        return FromEllano(curve2 as EllanoBsplineCurve);
      }

      if (kcur.isRationalBsplineCurve())
      {
        return FromEllano(curve2 as EllanoRationalBsplineCurve);
      }

      // Fails in debug builds; in release builds other curve kinds just yield null.
      Debug.Assert(false);
      return null;
    }

    public override GeometryType geometryType { get { return GeometryType.NurbsCurve2D; } }

    public override bool isNurbsCurve()     { return true; }
    public virtual bool isRational()		    { return m_weights != null; }

    /// <summary>
    /// Start and end are the first and last control points, not evaluated curve points, and setting
    /// them moves those control points.
    /// </summary>
    public override Ge2dPoint startPoint    { get => m_controlPoints[0]; set => m_controlPoints[0] = value; }
    public override Ge2dPoint endPoint      { get => m_controlPoints[m_controlPoints.Length - 1]; set => m_controlPoints[m_controlPoints.Length - 1] = value; }
    /// <summary>
    /// Evaluated at parameter 0.5 through coordinatesAt; the setter ignores the value.
    /// </summary>
    public override Ge2dPoint middlePoint   { get => coordinatesAt(0.5); set { } }
    /// <summary>
    /// Setting closed only changes the flag; knots and points are left as they are.
    /// </summary>
    public override bool      closed        { get => m_closed; set => m_closed = value; }


	  //-----------------------------------------------------------------
	  // Getters/Setters
	  //-----------------------------------------------------------------
    public Ge2dPoint get_controlPoint(int i)          {return m_controlPoints[i];}
    public void set_controlPoint(int i, Ge2dPoint v)  {m_controlPoints[i] = v;}
    //
    /// <summary>コントロール点群を取得／設定します。</summary>
    /// <remarks>配列そのものを返しているので、配列の要素に設定すると影響を及ぼすことになります。</remarks>
    public Ge2dPoint[] controlPoints    {get{return m_controlPoints;} set{m_controlPoints = value;}}
    //
    /// <summary>コントロール点の数を取得します。</summary>
    public int controlPointSize()                               {return m_controlPoints.Length;}
    //
    /// <summary>ノットベクトルを取得／設定します。</summary>
    /// <remarks>配列そのものは保持されます、配列の要素に設定すると影響を及ぼすことになります。</remarks>
    public double[] knots               {get{return m_knots;} set{m_knots = value;}}
    //
    /// <summary>次数を取得／設定します。</summary>
	  public int degree                   {get{return m_degree;} set{m_degree = value;}}
    //
    /// <summary>次数を設定します。コントロール点の数が増える可能性があります。形状が変わることがあります。</summary>
    /// <param name="v">新しい次数です。</param>
    public void setDegree(int v)
    {
      // Works on a fresh kernel copy from asEllanoCurve, so this curve is unchanged until the
      // fields are copied back.
      Ge2dNurbsCurve thatCurve;

      // 有理Bスプライン曲線
      if (isRational())
      {
        var kcurve	= asEllanoCurve() as EllanoRationalBsplineCurve;

        kcurve.degree	= v;
        thatCurve       = Ge2dNurbsCurve.FromEllano(kcurve);
      }
      // 非有理Bスプライン曲線
      else
      {
        var kcurve	= asEllanoCurve() as EllanoBsplineCurve;

        kcurve.degree	= v;
        thatCurve       = Ge2dNurbsCurve.FromEllano(kcurve);
      }

      // All five fields are replaced because a degree change can alter the number of control
      // points and the knots.
      m_controlPoints = thatCurve.m_controlPoints;
      m_weights       = thatCurve.m_weights;
      m_knots         = thatCurve.m_knots;
      m_degree        = thatCurve.m_degree;
      m_closed        = thatCurve.m_closed;
    }
    // this[]
    /// <summary>コントロール点に対応する重みを取得します。</summary>
    /// <param name="i">インデックスです。</param>
    [System.Runtime.CompilerServices.IndexerName("weight")]
    public double this[int i] {get{var ret	= m_weights == null ? 1.0 : m_weights[i]; return ret;}}
    //
    /// <summary>重みを取得／設定します。</summary>
    public double[] weights             {get{return m_weights;} set{m_weights = value;}}

	  //-----------------------------------------------------------------
	  // Type conversion
	  //-----------------------------------------------------------------

    public override Ge3dCurve as3dCurve()
    {
      // Each 2D point is converted through the cast to Ge3dPoint; knots and weights are cloned so
      // the 3D curve owns its own arrays.
      var points	= new Ge3dPoint[m_controlPoints.Length];

      for (var i = 0; i < m_controlPoints.Length; i++)
      {
        points[i] = m_controlPoints[i];	// キャスト処理
      }

      double[] knots	= null;

      {var knots2 = m_knots;

      if (knots2 != null)
      {
        knots = (double[])knots2.Clone();
      }}

      double[] weights	= null;

      {var weights2	= m_weights;

      if (weights2 != null)
      {
        weights	= (double[])weights2.Clone();
      }}

      // The degree is copied explicitly through the initializer, which runs after the constructor.
      var curve	= new Ge3dNurbsCurve(points, weights, knots, m_closed ){ degree = m_degree };

      return curve;
    }

    //-------------------------------------------------------------
    // 作業
    //-------------------------------------------------------------
    public override Ge2dNurbsCurve asNurbsCurve() {return this;}
    //
    /// <summary>Kjo形式で返します。</summary>
    public override EllanoCurve asEllanoCurve()
    {
      // Passes m_knots and m_weights to the kernel curve as references; only the point list is
      // newly built.
      int						i;
      int						n		    = m_controlPoints.Length;
      List<EllanoPoint>			controlPoints	= new List<EllanoPoint>(n);

      for (i = 0; i < n; ++i)
      {
        controlPoints.Add(m_controlPoints[i]);	// キャスト処理
      }

      if (isRational())
        return new Ellano2dRationalBsplineCurve(m_degree, m_closed, m_knots, controlPoints, m_weights);

      return new Ellano2dBsplineCurve(m_degree, m_closed, m_knots, controlPoints);
    }

    //-------------------------------------------------------------
    // 作業
    //-------------------------------------------------------------
    //
    /// <summary>ローカル座標からワールド座標に変換する行列を返します。</summary>
    /// <remarks>コントロール点からポリラインを作成して求めています。</remarks>
    public override Ge2dMatrix localToWorldMatrix()
    {
      // The frame comes from a polyline through the control points, not from the curve itself.
      var pline = new Ge2dPolyline(m_controlPoints);

      return pline.localToWorldMatrix();
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    public bool  insertKnot(Ge2dPoint point)
    {
      // Finds the parameter of point on the curve and inserts a knot there, returning false when
      // the parameter is NaN or the kernel returns no curve.
      Ge2dNurbsCurve thatCurve;

      // 有理Bスプライン曲線
      if (isRational())
      {
        var kcurve		= asEllanoCurve() as Ellano2dRationalBsplineCurve;
        double UValue	= kcurve.parameterAt(point);

        if (double.IsNaN(UValue))
          return false;

        var kcurveNew	= kcurve.insertKnot(UValue);

        if (kcurveNew == null)
          return false;

        thatCurve       = Ge2dNurbsCurve.FromEllano(kcurveNew);
      }
      // 非有理Bスプライン曲線
      else
      {
        var kcurve		= asEllanoCurve() as Ellano2dBsplineCurve;
        double UValue	= kcurve.parameterAt(point);

        if (double.IsNaN(UValue))
          return false;

        var kcurveNew	= kcurve.insertKnot(UValue);

        if (kcurveNew == null)
          return false;

        thatCurve       = Ge2dNurbsCurve.FromEllano(kcurveNew);
      }

      // Degree and closed are kept, since knot insertion adds a control point and a knot but keeps
      // the degree.
      m_controlPoints = thatCurve.m_controlPoints;
      m_weights       = thatCurve.m_weights;
      m_knots         = thatCurve.m_knots;

      return true;
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    /// <summary>オープン曲線にして返します。</summary>
    public Ge2dNurbsCurve opened()
    {
      // A closed curve yields a new open curve; an open curve returns this same instance, so
      // changes to the result affect this curve.
      if (m_closed)
      {
        if (isRational())
          return FromEllano((asEllanoCurve() as Ellano2dRationalBsplineCurve).opened());

        return FromEllano((asEllanoCurve() as Ellano2dBsplineCurve).opened());
      }

      return this;
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    //
    /// <summary>反転します。</summary>
    public override void reversed(bool withSkins)
    {
      // Reverses in place through the kernel; the closed flag is kept.
      Ge2dNurbsCurve thatCurve;

      // 有理Bスプライン曲線
      if (isRational())
      {
        thatCurve = FromEllano((asEllanoCurve() as EllanoRationalBsplineCurve).reverse());
      }
      // 非有理Bスプライン曲線
      else
      {
        thatCurve = FromEllano((asEllanoCurve() as EllanoBsplineCurve).reverse());
      }

      m_controlPoints = thatCurve.m_controlPoints;
      m_weights       = thatCurve.m_weights;
      m_knots         = thatCurve.m_knots;
      m_degree        = thatCurve.m_degree;

      if (withSkins)
      {
        // Skins are reversed from index 0, one per control point.
        reversedSkins(0);
      }
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    public override int reversedSkins(int offset)
    {
      // Reverses the entries of m_obj.skins from offset over as many entries as there are control
      // points, and returns that count, or 0 when there are no skins.
      int size;
      var obj	= m_obj;

      if (obj != null && obj.skins != null)
      {
        size		= m_controlPoints.Length;
        m_obj.skins.Reverse(offset, size);
        return size;
      }

      return 0;
    }

    // -------------------------------------------------------------
    // 作業
    // -------------------------------------------------------------
    public override Ge2dPoint[] getGripPoints()	{return m_controlPoints;}
    /// <summary>
    /// Replaces the array reference and ignores flags; getGripPoints returns the live array, so
    /// grip edits act directly on the curve.
    /// </summary>
    public override void setGripPoints(Ge2dPoint[] points, int[] flags) {m_controlPoints = points;}
    
    /// <summary>
    /// Stops at the first point that fails, so the points before it keep their changes when false
    /// is returned.
    /// </summary>
    public override bool parametric(GbParametricParam param)
    {
      int i;
      int n = m_controlPoints.Length;

      for (i = 0; i < n; ++i)
      {
        if (!param.parametricPoint(ref m_controlPoints[i]))
          return false;
      }

      return true;
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    public override void  transformBy(Ge3dMatrix m)
    {
      // Only the control points are transformed; weights and knots stay as they are.
      int i;
      int n = m_controlPoints.Length;

      for (i = 0; i < n; ++i)
      {
        m.applyToPoint(ref m_controlPoints[i]);
      }
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    //
    /// <summary>座標変換処理を行います。</summary>
    public override void  transformBy(Ge2dMatrix m)
    {
      // Same as the 3D overload, using the 2D matrix on each control point.
      int i;
      int n = m_controlPoints.Length;

      for (i = 0; i < n; ++i)
      {
        m.applyToPoint(ref m_controlPoints[i]);
      }
    }

    //-------------------------------------------------------------
    // 作業
    //-------------------------------------------------------------
    public override StObject postCopy()
    {
      // Replaces the arrays shared by the shallow copy with clones, so this copy can be edited
      // without touching the source.
      base.postCopy();
      m_controlPoints = (Ge2dPoint[])m_controlPoints.Clone();
      m_knots         = (double[])m_knots.Clone();

      var wgt	= m_weights;

      if (wgt != null)
      {
        m_weights = (double[])wgt.Clone();
      }

      return this;
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    /// <summary>StWriterから復元できるように内容を書き込みます。</summary>
    public override void  writeTo(BinaryWriter writer)
    {
      // ------------------------
      //  バージョン番号の記録
      // ------------------------

      WriteVersionNumber(writer, 0);

      // Layout after the version: point count and points, weight count and weights, knot count and
      // knots, degree, closed; readFrom reads it back in this order.
      int	i;
      int	n;

      // ------------------
      //  コントロール点
      // ------------------

      var ctrlPoints	= m_controlPoints;

      if (ctrlPoints == null)
      {
        // A null array is written as count 0, so null and empty cannot be told apart when read
        // back.
        Write7BitEncodedInt(writer, 0);
      }
      else
      {
        n	= ctrlPoints.Length;
        Write7BitEncodedInt(writer, n);

        for (i = 0; i < n; ++i)
          m_controlPoints[i].writeTo(writer);
      }

      // -------------
      //  重みの配列
      // -------------

      var weights	= m_weights;

      if (weights == null)
      {
        Write7BitEncodedInt(writer, 0);
      }
      else
      {
        n	= weights.Length;
        Write7BitEncodedInt(writer, n);

        for (i = 0; i < n; ++i)
          writer.Write(m_weights[i]);
      }
	
      // ------------------------
      //  ノットベクトルの配列
      // ------------------------

      var knots	= m_knots;

      if (knots == null)
      {
        Write7BitEncodedInt(writer, 0);
      }
      else
      {
        n	= knots.Length;
        Write7BitEncodedInt(writer, n);

        for (i = 0; i < n; ++i)
          writer.Write(m_knots[i]);
      }

      // ----------
      //  次数　等
      // ----------

      Write7BitEncodedInt(writer, m_degree);
      // The closed flag is written as a single boolean after the degree.
      writer.Write(m_closed);
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    //
    /// <summary>StReaderから復元できるように内容を外部から読み込みます。</summary>
    public override void  readFrom(BinaryReader reader)
    {
      // ------------------------
      //  バージョン番号の読み取り
      // ------------------------

      ReadVersionNumber(reader);

      // Must mirror writeTo field for field, or every later value is read from the wrong offset.
      int	i;
      int	n;

      // ------------------
      //  コントロール点
      // ------------------

      n	= Read7BitEncodedInt(reader);

      // A count of 0 leaves the existing field as it is: null on a new object, the old array on a
      // reused one.
      if (n > 0)
      {
      	m_controlPoints	= new Ge2dPoint[n];

        for (i = 0; i < n; ++i)
          m_controlPoints[i].readFrom(reader);
      }

      // -------------
      //  重みの配列
      // -------------

      n	= Read7BitEncodedInt(reader);

      if (n > 0)
      {
      	// A zero weight count keeps any earlier weights, so a reused rational curve stays
      	// rational.
      	m_weights	= new double[n];

        for (i = 0; i < n; ++i)
          m_weights[i]	= reader.ReadDouble();
      }
	
      // ------------------------
      //  ノットベクトルの配列
      // ------------------------

      n	= Read7BitEncodedInt(reader);

      if (n > 0)
      {
      	m_knots	= new double[n];

        for (i = 0; i < n; ++i)
          m_knots[i]	= reader.ReadDouble();
      }

      // ----------
      //  次数　等
      // ----------

      m_degree	= Read7BitEncodedInt(reader);
      // Read last, just as writeTo writes it last.
      m_closed	= reader.ReadBoolean();
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    public override void  writeToSpeed(BinaryWriter writer)
    {
      // Builds the record in memory with an initial capacity of 96 bytes that grows as needed;
      // unlike writeTo, no version number is written.
      using (var stdout = new MemoryStream(6 * 16))
      using (var writer2 = new BinaryWriter(stdout, StSystem.Encoding))
      {
        int	i;
        int	n;

        // ------------------
        //  コントロール点
        // ------------------

        var ctrlPoints	= m_controlPoints;

        if (ctrlPoints == null)
        {
          Write7BitEncodedInt(writer2, 0);
        }
        else
        {
          n	= ctrlPoints.Length;
          Write7BitEncodedInt(writer2, n);

          for (i = 0; i < n; ++i)
            m_controlPoints[i].writeToSpeed(writer2);
        }

        // -------------
        //  重みの配列
        // -------------

        var weights	= m_weights;

        if (weights == null)
        {
          Write7BitEncodedInt(writer2, 0);
        }
        else
        {
          n	= weights.Length;
          Write7BitEncodedInt(writer2, n);

          for (i = 0; i < n; ++i)
            writer2.Write(m_weights[i]);
        }

        // ------------------------
        //  ノットベクトルの配列
        // ------------------------

        var knots	= m_knots;

        if (knots == null)
        {
          Write7BitEncodedInt(writer2, 0);
        }
        else
        {
          n	= knots.Length;
          Write7BitEncodedInt(writer2, n);

          for (i = 0; i < n; ++i)
            writer2.Write(m_knots[i]);
        }

        // ----------
        //  次数　等
        // ----------

        Write7BitEncodedInt(writer2, m_degree);
        writer2.Write(m_closed);

        // readFromSpeed reads a 7-bit length and then that many bytes, so WriteToBlock must put
        // the buffer into writer in that form.
        WriteToBlock(writer2, writer);
      }
    }

    //-------------------------------------------------------------
    // 変更
    //-------------------------------------------------------------
    public override void readFromSpeed(BinaryReader reader, GbModel model)
    {
      // Reading the whole block into its own stream keeps a short or long record from shifting the
      // outer reader.
      using (var stdin = new MemoryStream(reader.ReadBytes(Read7BitEncodedInt(reader))))
      using (var reader2 = new BinaryReader(stdin, StSystem.Encoding))
      {
        int	i;
        int	n;

        // Running out of data ends the read quietly: fields read so far keep their new values and
        // the rest keep their old ones.
        try
        {
          // ------------------
          //  コントロール点
          // ------------------

          n	= Read7BitEncodedInt(reader2);

          if (n > 0)
          {
      	    m_controlPoints	= new Ge2dPoint[n];

            for (i = 0; i < n; ++i)
              m_controlPoints[i].readFromSpeed(reader2, model );
          }

          // -------------
          //  重みの配列
          // -------------

          n	= Read7BitEncodedInt(reader2);

          if (n > 0)
          {
      	    m_weights	= new double[n];

            for (i = 0; i < n; ++i)
              m_weights[i]	= reader2.ReadDouble();
          }
	
          // ------------------------
          //  ノットベクトルの配列
          // ------------------------

          n	= Read7BitEncodedInt(reader2);

          if (n > 0)
          {
      	    m_knots	= new double[n];

            for (i = 0; i < n; ++i)
              m_knots[i]	= reader2.ReadDouble();
          }

          // ----------
          //  次数　等
          // ----------

          m_degree	= Read7BitEncodedInt(reader2);
          m_closed	= reader2.ReadBoolean();
        }
        catch (EndOfStreamException)
        {
        }
      }
    }
  }
}
