/*
 * Holds the settings shared by 3D sweep figures (circle division count, smoothing flag and
 * smoothing angle) and turns the figure into geometry by calling expand, which fills a
 * GbGraphicsWork grid of uSize by vSize vertices. Exploding, edge rendering, bounding boxes and
 * scene-graph line output all expand first and then read that grid, each holding GlobalLocker and
 * then GlobalLocker2 for the whole step. Two serialization pairs store the three settings: a
 * versioned object stream and a length-prefixed binary block. A private helper maps the grid to
 * texture coordinates by cumulative edge length.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// 3次元スイープフィギャー
    /// </summary>
    public abstract partial class Ge3dSweep : GeEntity, IGe3dEntity
    {
        #region フィールド

        // 円の分割数
        protected int          m_circleDiv;
        // スムージングを行うかどうか
        protected bool         m_smooth;
        // スムージングの自動判定の角度
        protected double       m_smoothAngle;

        #endregion

        #region 生成系

        //-------------------------------------------------

        /// コンストラクタ
        protected Ge3dSweep()
        {
            // The division count starts from the CIRCLEDIV system variable; smoothing starts off,
            // with a zero angle.
            m_circleDiv = GbSystemVariable.GetInt32(GbSystemVariable.Vs.CIRCLEDIV);
            m_smooth = false;
            m_smoothAngle = 0.0;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 円の分割数を取得または設定します。
        /// </summary>
        public int circleDiv
        {
            get { return m_circleDiv; }
            set { m_circleDiv = value; }
        }

        /// <summary>
        /// スムージングを行うかどうかを取得または設定します。
        /// </summary>
        public bool smooth
        {
            // MarshalAs U1 makes the bool cross to native code as a single byte, as on the other
            // bool members here.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_smooth; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_smooth = value; }
        }
        /// <summary>
        /// スムージングの自動判定の角度を取得または設定します。
        /// </summary>
        public double smoothAngle
        {
            get { return m_smoothAngle; }
            set { m_smoothAngle = value; }
        }

        #endregion


        #region メソッド

        //--------------------------------------------------
        /// オブジェクトを複製します。
        public Ge3dSweep Duplicate()
        {
            // Duplicate goes through Clone, while clone below calls MemberwiseClone directly, a
            // shallow copy in which reference-typed fields are shared with the source.
            return (Ge3dSweep)Clone();
        }

        //--------------------------------------------------
        /// オブジェクトを複製します。
        public Ge3dSweep clone()
        {
            return (Ge3dSweep)MemberwiseClone();
        }

        //-------------------------------------------------
        /// ３次元のオブジェクトか調べます
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool is3d()
        {
            return true;
        }

        //-------------------------------------------------
        /// `GeEntity` がスイープオブジェクトかどうかを調べます。
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isSweep()
        {
            return true;
        }

        /// `Ge3dSweep` が押し出しオブジェクトかどうかを調べます。
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isExtrude()
        {
            // Type tests default to false for subclasses to override; explode casts this to
            // Ge3dRevolve whenever isRevolve is true, so a true answer from another type makes
            // that cast throw.
            return false;
        }
        /// `Ge3dSweep` が回転オブジェクトかどうかを調べます。
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isRevolve()
        {
            return false;
        }
        /// `Ge3dSweep` がスキニングオブジェクトかどうかを調べます。
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isSkinning()
        {
            return false;
        }

        //--------------------------------------------------
        /// 閉じているかどうかを調べます。
        public virtual bool closed
        {
            // Open by default; only when a subclass reports closed does explode add end caps.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
        }

        //-------------------------------------------------
        /// `Ge3dCurve` に分解します。
        public List<Ge3dCurve> explode(GbGraphicsWork buffer, double tol)
        {
            // Both locks are held, outer first, for the whole expand and read so the shared buffer
            // is not refilled midway.
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    // expand fills the buffer at the caller's tolerance; list then holds the side
                    // faces as polygons.
                    expand(buffer, 0, tol);
                    var list = buffer.asPolygonMesh();
                    if (closed != false)
                    {
                        if (isRevolve())
                        {
                            double angle;
                            double val;

                            // A revolve swept through a full turn needs no caps: for an angle of
                            // 2π minus 1e-12, the gap is below ATol and the sides are returned
                            // alone.
                            angle = 6.2831853071795862 - ((Ge3dRevolve)this).angle;
                            if (angle < 0.0)
                            {
                                val = -angle;
                            }
                            else val = angle;
                            if (val <= Tolerance2.ATol)
                                return list;
                        }
                        // The first and last rows of the vertex grid become the two end caps.
                        var p1 = buffer.as3dPolygon(0);
                        var p2 = buffer.as3dPolygon(buffer.vSize - 1);
                        var m = p1.localToWorldMatrix();
                        var vs = buffer.vertices;
                        var p = vs[0];
                        // The first guess at the sweep direction runs from vertex 0 to row 1,
                        // column 1 of the grid.
                        var delta = (vs[buffer.uSize + 1] - p).unitVector();
                        // A corner on a revolve axis does not move; the first corner that does
                        // gives the way instead.
                        for (int k = 0; System.Math.Abs(delta.dotProduct(ref m.w)) < Tolerance2.CTol && k < buffer.uSize; k++)
                        {
                            // Since k starts at 0, the first retry is column 0 straight across
                            // rows 0 and 1; after uSize tries the last delta is kept even if still
                            // perpendicular.
                            delta = (vs[buffer.uSize + k] - vs[k]).unitVector();
                        }
                        var dot = delta.dotProduct(ref m.w);
                        // A dot below CTol means the rows advance against p1's w axis, so the last
                        // cap and all sides are flipped; otherwise only the first cap is, so the
                        // two caps always face opposite ways.
                        if (dot < Tolerance2.CTol)
                        {
                            p2.reversed();
                            // The section turns against the sweep, so the sides face inward too.
                            foreach (var side in list) side.reversed();
                        }
                        else
                            p1.reversed();
                        // Caps go after the sides, first row then last.
                        list.Add(p1);
                        list.Add(p2);
                    }
                    return list;
                }
            }
        }

        public virtual List<Ge3dCurve> explode()
        {
            // A fresh work buffer is used with the default tolerance, so the caller's buffers are
            // untouched.
            var board = new GbGraphicsWork(100);
            return explode(board, Tolerance2.Tol);
        }

        /// この実体の輪郭線を描画バッファに展開します。
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    // Pixel accuracy is the expand tolerance, so the edge detail follows the
                    // screen resolution.
                    double value = rc.projection.m_pixelAccuracy;
                    expand(buffer, 0, value);
                    // The joint matrix is applied after expand; a null result leaves the vertices
                    // as expanded.
                    var m = getJointMatrix(rc.projection);
                    if (m != null)
                    {
                        buffer.transformBy(m);
                    }
                    // Polylines are drawn first, then the mesh edges, from the same transformed
                    // buffer.
                    buffer.renderPolyline(rc, pen, enableBreak);
                    buffer.renderMeshEdge(rc, pen);
                }
            }
        }

        /// コピーした直後に呼び出されます。
        public override StObject postCopy()
        {
            // No state of its own needs fixing after a copy, so only the base step runs.
            base.postCopy();
            return this;
        }
        //-------------------------------------------------
        // 境界ボックスを取得する 
        // box: 処理結果を返すBOX projection：投影情報
        public virtual void boundingBox(Ge3dBox box, GbProjection projection)
        {
            GbGraphicsWork buffer = new GbGraphicsWork(100);
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    // Without a projection the default tolerance is used, but getJointMatrix is
                    // still called with the null projection.
                    if (projection != null)
                    {
                        double value = projection.m_pixelAccuracy;
                        expand(buffer, 0, value);
                    }
                    else
                    {
                        expand(buffer, 0, Tolerance2.Tol);
                    }
                    var m = getJointMatrix(projection);
                    if (m != null)
                    {
                        buffer.transformBy(m);
                    }
                    buffer.boundingBox(box, projection, 0);
                }
            }
        }

        //-------------------------------------------------
        // 境界ボックスを取得する 
        public virtual void boundingBox(Ge2dBox box)
        {
            GbGraphicsWork buffer = new GbGraphicsWork(100);
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    // The 2D box applies no joint matrix, unlike the 3D overload.
                    expand(buffer, 0, Tolerance2.Tol);
                    buffer.boundingBox(box, 0);
                }
            }
        }


        //-------------------------------------------------
        // 諸元の読み書き

        /// このオブジェクトを保存します。
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Version 1 adds smoothAngle; readObject reads it only when the version is above 0, so
            // version 0 data keeps the current angle (0.0 on a freshly constructed object).
            writer.write7BitEncodedInt(1);
            writer.write7BitEncodedInt(m_circleDiv);
            writer.write(m_smooth);
            writer.write(m_smoothAngle);
        }
        /// このオブジェクトを読み込みます。
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            int ver = reader.read7BitEncodedInt();
            m_circleDiv = reader.read7BitEncodedInt();
            m_smooth = reader.readBoolean();
            if (ver > 0)
            {
                m_smoothAngle = reader.readDouble();
            }
        }

        //-------------------------------------------------
        // 書き出し

        //-------------------------------------------------
        // 2進書式ファイルへ書き出す
        public override void writeToSpeed(BinaryWriter writer)
        {
            // Fields go into a separate memory stream that WriteToBlock copies out; readFromSpeed
            // reads a 7-bit length and then exactly that many bytes, so the block delimits itself.
            using (var ms = new MemoryStream(64))
            {
                using (var w = new BinaryWriter(ms, StSystem.Encoding))
                {

                    StObject.Write7BitEncodedInt(w, m_circleDiv);
                    w.Write(m_smooth);
                    w.Write(m_smoothAngle);
                    StObject.WriteToBlock(w, writer);
                }
            }
        }
        // 2進書式ファイルから読み込む
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            using (var ms = new MemoryStream(reader.ReadBytes(StObject.Read7BitEncodedInt(reader))))
            {
                using (var r = new BinaryReader(ms, StSystem.Encoding))
                {
                    // A block that ends early raises EndOfStreamException, which is swallowed, so
                    // fields not reached keep their previous values.
                    try
                    {
                        m_circleDiv = StObject.Read7BitEncodedInt(r);
                        m_smooth = r.ReadBoolean();
                        m_smoothAngle = r.ReadDouble();
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }

        //-------------------------------------------------
        // SG用
        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    expand(buffer, 0, rc.projection.m_pixelAccuracy);
                    // バッファのサイズを求める
                    ulong lineBufferSize = SGSceneGraph.GetLineBufferSize();
                    ulong lineBufferCapacity = SGSceneGraph.GetLineBufferCapacity();
                    // Needed capacity is twice the buffer count, plus two per grid vertex, plus
                    // lines already queued: count 10, a 4 by 3 grid and 50 queued give 20 + 24 +
                    // 50 = 94.
                    ulong lineVertexCount = (ulong)(buffer.uSize * buffer.vSize * 2);
                    ulong count = (ulong)(buffer.count * 2) + lineVertexCount + lineBufferSize;
                    if (lineBufferCapacity < count)
                    {
                        SGSceneGraph.SetLineBufferCapacity(count);
                    }
                    // 編集可能にする
                    buffer.writeLines();
                    // 線を AddLine する
                    buffer.writeMeshLines();
                }
            }
            // The result is true on every path that returns.
            return true;
        }


        /// <summary>
        /// Returns a new three-point array of the points at the given indices; an index outside _p
        /// throws.
        /// </summary>
        private static Ge2dPoint[] GetTriangle(Ge2dPoint[] _p, int _i, int _j, int _k)
        {
            var p = new Ge2dPoint[3];

            p[0] = _p[_i];
            p[1] = _p[_j];
            p[2] = _p[_k];

            return p;
        }

        private static Ge2dPoint[] CreateTextureCoordinates(GbGraphicsWork _buffer, GbTexture _tex)
        {
            // Without a texture there are no coordinates.
            if (_tex == null)
            {
                return null;
            }
            Ge2dPoint p;
            Ge2dMatrix m;
            double n = 0.0f;
            var buffer = _buffer;
            var tex = _tex;
            int i, j;
            int uCount = buffer.uSize;
            int vCount = buffer.vSize;
            // uSum[i, j] is the path length along row j from column 0 to column i+1, and vSum[i,
            // j] the length down column i from row 0 to row j+1; a grid size of 0 makes a negative
            // dimension and throws.
            var uSum = new double[uCount - 1, vCount];
            var vSum = new double[uCount, vCount - 1];
            var vs1 = buffer.vertices;
            Ge3dPoint v, v2, v0;

            // 各頂点間の距離の積算値を求める。
            {
                // Vertices are row-major: column i of row j is at index i + uCount * j.
                for (i = 0; i < uCount; i++)
                {
                    double vSum_i_j = 0.0f;
                    double uSum_i_j = 0.0f;
                    double uSum_im1_j;
                    v2 = vs1[i];
                    v = default(Ge3dPoint);
                    bool has_ip1 = (i < uCount - 1);
                    if (has_ip1)
                    {
                        v = vs1[i + 1];
                    }
                    for (j = 1; j < vCount; j++)
                    {
                        v0 = vs1[i + uCount * j];
                        double vSum_im1_j;
                        // For j above 1 the running total comes from the previous entry of the
                        // same column; for j equal to 1 it starts from zero.
                        if (j != 1) vSum_im1_j = vSum[i, j - 2]; else vSum_im1_j = vSum_i_j;
                        vSum[i, j - 1] = v2.distance(ref v0) + vSum_im1_j;
                        if (has_ip1)
                        {
                            // Row totals build on the same row's entry in the previous column, so
                            // columns are processed left to right.
                            if (i != 0) uSum_im1_j = uSum[i - 1, j - 1]; else uSum_im1_j = uSum_i_j;
                            uSum[i, j - 1] = v2.distance(ref v) + uSum_im1_j;
                            v = vs1[i + uCount * j + 1];
                            // The loop reaches the last row only as v0, so its row length is added
                            // here separately.
                            if (j == vCount - 1)
                            {
                                if (i != 0) uSum_im1_j = uSum[i - 1, j]; else uSum_im1_j = 0.0f;
                                uSum_i_j = v0.distance(ref v) + uSum_im1_j;
                                uSum[i, j] = uSum_i_j;
                            }
                        }
                        v2 = v0;
                    }
                }
            }

            var uv = new List<Ge2dPoint>(uCount * vCount);
            var pivot = new Ge2dPoint(0.5, 0.5);
            m = Ge2dMatrix.Rotate(ref pivot, tex.rotateRad);

            // Output order is row by row, matching the vertex index, so uv[k] belongs to vertex k.
            for (j = 0; j < vCount; j++)
            {
                for (i = 0; i < uCount; i++)
                {
                    // 積算値をUやVの値に変換して返す。
                    p = new Ge2dPoint();
                    if (i != 0)
                    {
                        // Each coordinate is its distance along the row divided by the row's full
                        // length: edges of 1 and 3 give x of 0, 0.25 and 1; a zero-length row
                        // gives 0.
                        n = uSum[uCount - 2, j];
                        if (n > 0.0)
                            p.x = uSum[i - 1, j] / n;
                        else
                            p.x = 0.0f;
                    }
                    if (j != 0)
                    {
                        n = vSum[i, vCount - 2];
                        if (n > 0.0)
                            p.y = vSum[i, j - 1] / n;
                        else
                            p.y = 0.0f;
                    }
                    // Rotation is about the centre (0.5, 0.5) and happens before the optional
                    // flips of S and T.
                    p.transformBy(m);
                    if (tex.inverseS)
                        p.x = 1.0 - p.x;
                    if (tex.inverseT)
                        p.y = 1.0 - p.y;
                    uv.Add(p);
                }
            }
            return uv.ToArray();
        }
        #endregion

        /// <summary>
        /// Subclasses supply the placement matrix, grip points and a sample point for their own
        /// sweep shape.
        /// </summary>
        public abstract Ge3dMatrix localToWorldMatrix();
        public abstract Ge3dPoint[] getGripPoints();
        public abstract void setGripPoints(Ge3dPoint[] points, int[] flags);
        public abstract Ge3dPoint getSamplePoint();
    }
}
