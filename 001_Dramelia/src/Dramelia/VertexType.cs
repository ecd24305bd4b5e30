namespace Dramelia
{
    using Dramelia.StPL;
	using Dramelia.Quadarel;

    /// <summary>
    /// 頂点の値を表す値の領域型を指定するクラスです。
    /// </summary>
    public enum VertexType : byte
    {
        /// <summary>通常線</summary>
        Normal = 0,
        /// <summary>閉線</summary>
        Close = 1,
        /// <summary>線絶</summary>
        Break = 2,
        /// <summary>基本ベジェ曲線</summary>
        Bezier = 3,
        /// <summary>角Ｒ（フィレット）</summary>
        Fillet = 4,
        /// <summary>展開円弧</summary>
        ExpandArc = 6,
        /// <summary>展開ベジェ曲線</summary>
        ExpandBezier = 7,
        /// <summary>展開Ｂスプライン曲線</summary>
        ExpandBspline = 8,
        /// <summary>交点</summary>
        Intersect = 9,
        /// <summary>領域削除</summary>
        Delete = 10,
        /// <summary>Buffer vertex that starts a new strip (pen up before it).</summary>
        Move = 11,
        // Names the callers use for the values above (buffer: Normal draws on to the next vertex,
        // Break lifts the pen after this vertex, Close closes the strip).
        Closed = Close, Decompose = Close, ArcStart = Close,
        ThreePoint = Fillet, Base = Fillet, SVisible = Bezier,
        Invisible = Normal, VTStart = Normal, Default = Normal, Line = Normal, kVertexLineTo = Normal,
        Curve = Normal, SegmentEnd = Normal,
        SInvisible = Break, kVertexMoveTo = Break,
        CurveXAxis = Move, BezierStart = Move,
    }
}
