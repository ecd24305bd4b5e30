/*
 * Stores a triangle entity as a point array and a flag array that localToWorldMatrix reads at the
 * same indices, using flag codes 4, 5 and 6 to find the first group it can build a frame from. The
 * parametric methods either map every point through the parameter object or map one reference
 * point and translate the whole entity by the resulting offset. writeTo and readFrom write a
 * version number, then a 7-bit-encoded count with its items, first for points and then for flags.
 * The Speed variants omit the version and send both sections as one block. Drawing, edge
 * rendering, expansion and reversal do nothing.
 */
using Dramelia;
using System.IO;
using System.Runtime.InteropServices;

namespace Dramelia
{
    public partial class Ge3dTriangles : GeEntity
	{
		/// <summary>
		/// 点列配列
		/// </summary>
		protected Ge3dPoint[] m_points;
		/// <summary>
		/// フラグ配列
		/// </summary>
		protected int[] m_flags;

        /// <summary>
        /// コピー
        /// </summary>
        /// <returns>[Ge3dTriangles]</returns>
        public Ge3dTriangles copy()
        {
            return (Ge3dTriangles)(Clone());
        }
        /// <summary>
        /// クローン
        /// </summary>
        /// <returns>[Ge3dTriangles]</returns>
        public Ge3dTriangles clone()
        {
            return (Ge3dTriangles)(MemberwiseClone());
        }

        public Ge3dTriangles(Ge3dPoint[] points, int[] flags)
        {
            m_points = points;
            m_flags = flags;
        }

        /// <summary>
        /// 仕様外解析用
        /// </summary>
        protected Ge3dTriangles()
        { ;}

        /// <summary>
        /// ジオメトリタイプ種類
        /// </summary>
        public override GeometryType geometryType
        {
            get
            {
                return GeometryType.Triangles;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns>[bool]</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool is3d()
        {
            return (true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns>[bool]</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isTriangles()
        {
            return (true);
        }

        /// <summary>
        /// 点列配列取得、設定
        /// </summary>
        public Ge3dPoint[] points
        {
            get
            {
                return (m_points);
            }
            set
            {
                m_points = value;
            }
        }

        /// <summary>
        /// フラグ配列取得、設定
        /// </summary>
        public int[] flags
        {
            get
            {
                return (m_flags);
            }
            set
            {
                m_flags = value;
            }
        }

        /// <summary>
        /// ローカル->ワールド変換行列生成
        /// </summary>
        /// <returns>[Ge3dMatrix]</returns>
        virtual public Ge3dMatrix localToWorldMatrix()
        {
            // m_flags is indexed with the same i as m_points, so it must reach at least as far as
            // the walk goes, and i moves forward only inside the case arms below.
            Ge3dPoint[] ply = m_points;
            int tn, i;
            tn = ply.Length;

            // An empty point array gives no frame, and null is also returned when no group passes
            // its flag test.
            if (tn == 0) return (null);

            for (i = 0; i < tn; )
            {
                switch (m_flags[i])
                {
                    // Code 4 checks the next flag. If it is nonzero, both entries are skipped; if
                    // it is zero, the frame comes from the point there and the two after it.
                    // Example: flags {4,1,4,0,…} skips indices 0 and 1, then at i=2 moves to 3 and
                    // uses points 3, 4 and 5.
                    case 4:
                        ++i;
                        if (m_flags[i] != 0)
                        {
                            ++i;
                            break;
                        }

                        return (Ge3dMatrix.FromPoints(ref ply[i], ref ply[i + 1], ref ply[i + 2]));

                    // Code 5 checks the flag two past the next index. If it is nonzero, i advances
                    // by four in all; if it is zero, the three points after the code are used.
                    // Example: at i=0 with flags[3]=0, points 1, 2 and 3 build the frame.
                    case 5:
                        ++i;
                        if (m_flags[i + 2] != 0)
                        {
                            i += 3;
                            break;
                        }

                        return (Ge3dMatrix.FromPoints(ref ply[i], ref ply[i + 1], ref ply[i + 2]));

                    // Code 6 follows exactly the same rule as code 5.
                    case 6:
                        ++i;
                        if (m_flags[i + 2] != 0)
                        {
                            i += 3;
                            break;
                        }

                        return (Ge3dMatrix.FromPoints(ref ply[i], ref ply[i + 1], ref ply[i + 2]));
                }
            }

            return (null);
        }

		/// <summary>
		/// 描画
		/// </summary>
		/// <param name="gc">コンテキスト</param>
		/// <param name="buffer">ワーク</param>
		/// <param name="pen">ペン</param>
		/// <param name="brush">塗潰</param>
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
		{
		}

		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
		{
        }

		public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
		{
		}

        /// <summary>
        /// 逆順変換
        /// </summary>
        public override void reversed()
        {
        }

		/// <summary>
		/// パラメトリック
		/// </summary>
		/// <param name="param">パラメータ</param>
		/// <returns>[bool]</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
		{
			// Each point is mapped in place. The first failure returns false at once, leaving
			// earlier points already changed and later ones as they were.
			int i, n = m_points.Length;

			for (i = 0; i < n; ++i)
			{
				if (param.parametricPoint(ref m_points[i]) == false)
				{
					return (false);
				}
			}

			return (true);
		}

		/// <summary>
		/// 比例パラメトリック
		/// </summary>
		/// <param name="param">パラメータ</param>
		/// <returns>[bool]</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricProportional(GbParametricParam param)
		{
            // Needs at least one point. Only the first point goes through the parameter; the whole
            // entity is then moved by the offset between the mapped copy and the original, so its
            // shape is kept.
            Ge3dPoint p = m_points[0];
            Ge3dPoint p1 = p;

			if (param.parametricPoint(ref p1) == false)
			{
				return (false);
			}

            // After sub with the original point, p1 holds the offset that translateBy applies to
            // the entity.
            p1.sub(ref p);
			translateBy(ref p1);
			return (true);
		}

		/// <summary>
		/// 非パラメトリック
		/// </summary>
		/// <param name="param">パラメータ</param>
        /// <returns>[bool]</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricNoParametric(GbParametricParam param)
        {
            // Acts only when the parameter reports these points as moving. A failed mapping of the
            // first point is ignored, and the method returns true in every case.
            if (param.isMovementPoints(m_points))
            {
                Ge3dPoint p = m_points[0];
                Ge3dPoint p1 = p;
                if (param.parametricPoint(ref p1))
                {
                    p1.sub(ref p);
                    translateBy(ref p1);
                }
            }
            return (true);
        }

        public override void writeTo(BinaryWriter writer)
        {
            int i, n;

            // Version 0 leads the record; readFrom reads the number but does not branch on it.
            Dramelia.StPL.StObject.WriteVersionNumber(writer, 0);

            //-1-
            if (m_points == null)
            {
                // A null array is written as count zero, the same as an empty one, so readFrom
                // cannot tell them apart.
                Dramelia.StPL.StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                n = m_points.Length;
                Dramelia.StPL.StObject.Write7BitEncodedInt(writer, n);
                for (i = 0; i < n; ++i)
                {
                    m_points[i].writeTo(writer);
                }
            }

            //-1-
            if (m_flags == null)
            {
                Dramelia.StPL.StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                n = m_flags.Length;
                Dramelia.StPL.StObject.Write7BitEncodedInt(writer, n);
                for (i = 0; i < n; ++i)
                {
                    Dramelia.StPL.StObject.Write7BitEncodedInt(writer, m_flags[i]);
                }
            }
        }

        public override void readFrom(BinaryReader reader)
        {
            int i, n;

            Dramelia.StPL.StObject.ReadVersionNumber(reader);

            //-1-
            if ((n = Dramelia.StPL.StObject.Read7BitEncodedInt(reader)) > 0)
            {
                // With a count of zero this array is not created and the field keeps whatever it
                // held before, so reading into a reused object retains its old points.
                m_points = new Ge3dPoint[n];
                for (i = 0; i < n; ++i)
                {
                    // Each element is read in place inside the newly allocated array.
                    m_points[i].readFrom(reader);
                }
            }

            //-1-
            if ((n = Dramelia.StPL.StObject.Read7BitEncodedInt(reader)) > 0)
            {
                m_flags = new int[n];
                for (i = 0; i < n; ++i)
                {
                    m_flags[i] = Dramelia.StPL.StObject.Read7BitEncodedInt(reader);
                }
            }
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            int i, n;
            // Both sections are written to a memory buffer without a version number, and
            // WriteToBlock passes the result to the outer writer. readFromSpeed expects a
            // 7-bit-encoded byte count followed by that many bytes.
            using (MemoryStream ms = new MemoryStream(96))
            using (BinaryWriter w = new BinaryWriter(ms, Dramelia.StPL.StSystem.Encoding))
            {
                //-1-
                if (m_points == null)
                {
                    Dramelia.StPL.StObject.Write7BitEncodedInt(w, 0);
                }
                else
                {
                    n = m_points.Length;
                    Dramelia.StPL.StObject.Write7BitEncodedInt(w, n);
                    for (i = 0; i < n; ++i)
                    {
                        m_points[i].writeToSpeed(w);
                    }
                }

                //-1-
                if (m_flags == null)
                {
                    Dramelia.StPL.StObject.Write7BitEncodedInt(w, 0);
                }
                else
                {
                    n = m_flags.Length;
                    Dramelia.StPL.StObject.Write7BitEncodedInt(w, n);
                    for (i = 0; i < n; ++i)
                    {
                        Dramelia.StPL.StObject.Write7BitEncodedInt(w, m_flags[i]);
                    }
                }

                //-1-
                //アウトプットをコピー
                Dramelia.StPL.StObject.WriteToBlock(w, writer);
            }
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            int i, n;

            // The whole block is taken from the outer reader first, so the outer stream ends up
            // after this entity even if parsing inside the block stops early.
            using (MemoryStream ms = new MemoryStream(reader.ReadBytes(Dramelia.StPL.StObject.Read7BitEncodedInt(reader))))
            using (BinaryReader r = new BinaryReader(ms, Dramelia.StPL.StSystem.Encoding))
            {
                // A block that ends early stops reading without an error. What was read so far
                // stays, and a missing flag section leaves m_flags as it was.
                try
                {
                    //-1-
                    if ((n = Dramelia.StPL.StObject.Read7BitEncodedInt(r)) > 0)
                    {
                        m_points = new Ge3dPoint[n];
                        for (i = 0; i < n; ++i)
                        {
                            m_points[i].readFromSpeed(r, model);
                        }
                    }

                    //-1-
                    if ((n = Dramelia.StPL.StObject.Read7BitEncodedInt(r)) > 0)
                    {
                        m_flags = new int[n];
                        for (i = 0; i < n; ++i)
                        {
                            m_flags[i] = Dramelia.StPL.StObject.Read7BitEncodedInt(r);
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                    //Don't care
                }
            }
        }
    }
}
