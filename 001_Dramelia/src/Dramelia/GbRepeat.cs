/*
 * Generates evenly spaced copies of a set of drawing objects along a straight path and keeps them
 * in a GbRepeated child of this composite. doRepeat deletes any earlier GbRepeated children,
 * copies the remaining children into a temporary group, then moves translated clones of that group
 * into a new GbRepeated. The offsets are either a fixed pitch (Dist) or the path length divided by
 * the count (Num). Translations and transforms move the children and m_path together, so a later
 * doRepeat uses the moved path. writeObject writes the base contents without the generated child
 * and then appends the repeat settings in the order readObject reads them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    [DefaultMember("Item")]
    public class GbRepeat : GbLinkedComposite
    {
        /// <summary>配列型</summary>
        protected RepeatMode m_mode;

        /// <summary>配列制御フラグ</summary>
        protected RepeatFlag m_flag;

        /// <summary>配列数</summary>
        protected int m_count;

        /// <summary>配列ピッチ</summary>
        protected Double m_pitch;

        /// <summary>配列パス</summary>
        protected Ge3dLine m_path;

        public GbRepeat copy()
        {
            return (GbRepeat)Clone();
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the result shares the same m_path instance; postCopy is
        /// what gives a copy its own path.
        /// </summary>
        public GbRepeat clone()
        {
            return (GbRepeat)MemberwiseClone();
        }

        public RepeatMode mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public RepeatFlag flag
        {
            get { return m_flag; }
            set { m_flag = value; }
        }

        public int count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        public double pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public Ge3dLine path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        public GbRepeat()
        {
            // ok stays false only if the body throws; the finally then disposes the partly built
            // object before the exception propagates.
            bool ok = false;
            try
            {
                m_mode = RepeatMode.Dist;
                m_flag = RepeatFlag.Null;
                m_count = 0;
                m_pitch = 0.0;
                m_path = null;
                ok = true;
            }
            finally
            {
                if (ok == false) Dispose(true);
            }
        }

        /// <summary>繰り返し図形か?</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isRepeat()
        {
            return true;
        }

        public override ObjectType objectType { get { return ObjectType.Repeat; } }

        public override StObject postCopy()
        {
            base.postCopy();

            // A null path is left null; otherwise the copy gets its own cloned line so moving it
            // cannot move the source's path.
            if (m_path != null)
            {
                Ge3dLine newPath = (Ge3dLine)m_path.Clone();
                m_path = newPath;
            }

            return this;
        }

        public override List<GbObject> explode()
        {
            return Explode(this);
        }

        // Nested composites explode in place, leaves are copied (also GbGroup.explode).
        internal static List<GbObject> Explode(GbLinkedComposite composite)
        {
            // Returns null rather than an empty list when nothing is produced, and a composite
            // child whose explode returns null contributes nothing.
            List<GbObject> resultList = new List<GbObject>();
            foreach (GbObject obj in composite)
            {
                if (obj.isComposite())
                {
                    List<GbObject> tmp = obj.explode();
                    if (tmp != null)
                    {
                        foreach (GbObject dobj in tmp)
                            resultList.Add(dobj);
                    }
                }
                else
                {
                    resultList.Add(obj.copy());
                }
            }
            return (resultList.Count == 0) ? null : resultList;
        }

        /// <summary>平行移動</summary>
        /// <param name="v"></param>
        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            // m_path must be set, because a null path throws here after the children have already
            // moved.
            m_path.translateBy(ref v);
        }

        /// <summary>平行移動</summary>
        /// <param name="v"></param>
        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            m_path.translateBy(ref v);
        }

        /// <summary>変形する</summary>
        /// <param name="m"></param>
        public override void transformBy(Ge3dMatrix m)
        {
            base.transformBy(m);
            m_path.transformBy(m);
        }

        /// <summary>変形する</summary>
        /// <param name="m"></param>
        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            m_path.transformBy(m);
        }

        /// <summary>変換する</summary>
        /// <param name="m"></param>
        public override void doTurn(Ge3dMatrix m)
        {
            // When bit value 4 of parametricFlag is set, neither the children nor the path are
            // turned.
            if ((parametricFlag & 4) == 0)
            {
                base.doTurn(m);
                m_path.transformBy(m);
            }
        }

        /// <summary>変換する</summary>
        /// <param name="m"></param>
        public override void doTurn(Ge2dMatrix m)
        {
            if ((parametricFlag & 4) == 0)
            {
                base.doTurn(m);
                m_path.transformBy(m);
            }
        }

        /// <summary>繰り返し作成</summary>
        public void doRepeat()
        {
            Double tmp;

            Double len = m_path.length();
            // A path shorter than 1E-6 returns before deleteRepeated, so copies from an earlier
            // run stay in place.
            if (len < 1E-6) return;

            this.deleteRepeated();

            // The group is built after the old copies are deleted and before the new GbRepeated is
            // added, so neither of them gets copied into the source group.
            GbGroup org = this.makeGroup();
            GbRepeated repeated = makeRepeated();
            Double pitch = m_pitch;

            Double slen = pitch;
            switch (m_mode)
            {
                #region EnumRepeatMode
                case RepeatMode.Dist:
                    // Flag bit 1 replaces the pitch with one that divides the length evenly (see
                    // adjustPitch).
                    if (((int)m_flag & 1) != 0)
                    {
                        tmp = pitch;
                        slen = adjustPitch(len, tmp);
                    }
                    // Offsets are pitch, 2·pitch, … and stay strictly below the length, so no copy
                    // lands on the original (offset 0). For example, length 10 and pitch 3 give
                    // copies at 3, 6 and 9. A pitch within 1E-6 of zero makes no copies.
                    for (tmp = slen; Math.Abs(slen) > 1E-6 && Math.Abs(tmp) < Math.Abs(len); tmp += slen)
                    {
                        double f = Math.Abs(len) - Math.Abs(tmp);
                        // This stops the loop when accumulated rounding leaves the offset a hair
                        // under the length. For example, an adjusted pitch of 10/3 reaches about
                        // 9.999999… on the third step and breaks there instead of placing a copy
                        // at the path end.
                        if (f <= 1E-6) break;
                        // The copy is shifted along the path's unit direction by the current
                        // offset; a negative pitch shifts it backwards.
                        Ge3dPoint p = m_path.vector();
                        Ge3dPoint q = p.unitVector();
                        q.mul(tmp);
                        GbGroup copy_org = (GbGroup)org.Clone();
                        copy_org.translateBy(ref q);
                        moveToRepeated(repeated, copy_org);
                        // moveToRepeated has already moved the children out of the clone, so only
                        // the emptied group is disposed.
                        if (copy_org != null) copy_org.Dispose();
                    }
                    break;
                #endregion
                #region EnumRepeatMode
                case RepeatMode.Num:
                    // Unlike Dist, the copies run up to the path end. For example, length 10 and
                    // count 4 give pitch 2.5 and offsets 2.5, 5, 7.5 and 10. A count of 0 makes no
                    // copies. The computed pitch is stored back into m_pitch.
                    pitch = len / m_count;
                    m_pitch = pitch;
                    for (int i = 0; i < m_count; i++)
                    {   
                        Ge3dPoint p = m_path.vector();
                        Ge3dPoint q = p.unitVector();
                        q.mul(pitch);
                        GbGroup copy_org = (GbGroup)org.Clone();
                        copy_org.translateBy(ref q);
                        moveToRepeated(repeated, copy_org);
                        pitch = m_pitch + pitch;
                        if (copy_org != null) copy_org.Dispose();
                    }
                    break;
                #endregion
                default:
                    break;
            }
            if (org != null)
                org.Dispose();
        }

        /// <summary>繰り返し図形を削除する</summary>
        public void deleteRepeated()
        {
            GbObject obj;
            GbObject prevObj;
            // The walk runs backwards, and prev is read before Dispose, so the next step never
            // goes through a disposed object. Nested GbRepeat children have their own generated
            // copies removed recursively.
            for (obj = this.last(); obj != null; obj = prevObj)
            {
                prevObj = obj.prev();
                if (obj.isRepeat())
                {
                    ((GbRepeat)obj).deleteRepeated();
                }
                else if (obj.isRepeated())
                {
                    if (obj != null) obj.Dispose();
                }
            }
        }

        /// <summary>繰り返し作成図形を探す</summary>
        public GbRepeated findRepeated()
        {
            // Only the first GbRepeated child is returned.
            foreach (GbObject obj in this)
            {
                if (obj.isRepeated())
                {
                    return (GbRepeated)obj;
                }
            }
            return null;
        }

        /// <summary>パラメトリック図形か?</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            if (!base.parametric(param))
            {
                return false;
            }
            // Both path endpoints go through the same parametric mapping as the base. If either
            // mapping fails, the method returns false and m_path is unchanged.
            Ge3dPoint p0 = m_path.startPoint;
            Ge3dPoint p1 = m_path.endPoint;

            if (!param.parametricPoint(ref p0))
            {
                return false;
            }
            if (!param.parametricPoint(ref p1))
            {
                return false;
            }
            m_path = new Ge3dLine(ref p0, ref p1);
            return true;
        }

        #region UNION

        /// <summary>StoreBss出力</summary>
        /// <param name="writer"></param>
        public override void writeObject(ObjectWriter writer)
        {
            // The generated child is unlinked so the base writer skips it, and it is re-added
            // afterwards. The generated copies are therefore not stored and have to be
            // regenerated.
            GbRepeated repeated = findRepeated();
            if (repeated != null)
            {
                repeated.unlink();
            }

            base.writeObject(writer);

            if (repeated != null)
            {
                this.add(repeated);
            }

            // The leading 0 is the version number that readObject reads first. The field order
            // here must stay identical to readObject, and mode and flag each take one byte.
            writer.write7BitEncodedInt(0);
            writer.write((byte)m_mode);
            writer.write((byte)m_flag);
            writer.write(m_count);
            writer.write(m_pitch);
            m_path.writeTo(writer.writer);
        }

        /// <summary>StoreBss入力</summary>
        /// <param name="reader"></param>
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            Int32 version = reader.read7BitEncodedInt();
            m_mode = (RepeatMode)reader.readByte();
            m_flag = (RepeatFlag)reader.readByte();
            m_count = reader.readInt32();
            m_pitch = reader.readDouble();

            // A fresh line is created before readFrom, so a shared or null path from before is
            // replaced.
            m_path = new Ge3dLine();
            m_path.readFrom(reader.reader);
        }
        #endregion

        private GbGroup makeGroup()
        {
            // Every direct child is copied, including nested composites.
            GbGroup result = new GbGroup();
            foreach (GbObject obj in this)
            {
                result.add(obj.copy());
            }
            return result;
        }

        /// <summary>
        /// Picks whichever of length/count or length/(count+1) is closer to the requested pitch,
        /// with ties going to length/count. For example, length 10 and pitch 4 give count 2,
        /// candidates 5 and 3.333, and differences 1 and 0.667, so it returns 3.333. A pitch longer
        /// than the length makes count 0, and the whole length is returned.
        /// </summary>
        private static Double adjustPitch(Double d1, Double d2)
        {
            Double d3, d4;
            Int32 count = (Int32)(d1 / d2);
            if (count == 0) return d1;
            Double d6, d8;
            d6 = d1 / count;
            d8 = d1 / (count + 1);
            d4 = d6 - d2;
            d3 = d8 - d2;
            if (Math.Abs(d4) > Math.Abs(d3))
            {
                return d8;
            }
            return d6;
        }

        private void moveToRepeated(GbRepeated d1, GbGroup d2)
        {
            GbObject vv1;
            // Each child is unlinked before it is added to the repeated container. The walk is
            // backwards, with prev read before unlinking.
            for (GbObject vv2 = d2.last(); vv2 != null; vv2 = vv1)
            {
                vv1 = vv2.prev();
                vv2.unlink();
                d1.add(vv2);
                // Each moved child must be a GbEntity. This repeat's parametric bits are ORed into
                // its own.
                Byte vv3 = (Byte)(((GbEntity)vv2).parametricFlag | parametricFlag);
                if (vv3 != 0)
                {
                    ((GbEntity)vv2).parametricFlag = vv3;
                }
                // Bit 0 of m_state hides the copies in 2D and bit 1 hides them in 3D. For example,
                // m_state 1 gives isVisible2D false and isVisible3D true.
                Int32 vv4 = ~m_state & 1;
                vv2.isVisible2D = (Byte)vv4 != 0;
                Int32 vv5 = ~(m_state >> 1) & 1;
                vv2.isVisible3D = (Byte)vv5 != 0;
            }
        }

        private GbRepeated makeRepeated()
        {
            GbRepeated d2 = new GbRepeated();
            // The container is added to this composite before it receives copies, and it also
            // takes this object's properties.
            this.add(d2);
            this.copyToProperty(d2);
            return d2;
        }
    }
}
