using System;
using System.Collections.Generic;

namespace Dramelia
{
    public class GbDimOrdinate : GbDimension
    {
        private byte niChkV; // 寸法値軸 
        private double nDblArrowSize;

        public GbDimOrdinate CreateCopy()
        {
            return (GbDimOrdinate)Clone();
        }

        public new GbDimOrdinate clone()
        {
            return (GbDimOrdinate)this.MemberwiseClone();
        }

        public GbDimOrdinate()
        {
            try
            {
                niChkV = 0;
                nDblArrowSize = 0.18;	// 矢印サイズ
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        public static new GbDimOrdinate New(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint vectorX, Ge3dPoint vectorY)
        {
            Ge3dPoint[] control = new Ge3dPoint[2];
            control[0] = pt0;
            control[1] = pt1;
            Ge3dMatrix ocs = GbDimension.ComputeMatrix(pt1, vectorX, vectorY);

            GbDimOrdinate data = new GbDimOrdinate();
            data.ocs = ocs;
            data.control = control;
            return data;
        }

        public static new GbDimOrdinate New()
        {
            return new GbDimOrdinate();
        }

        public override ObjectType objectType { get { return ObjectType.DimOrdinate; } }
        public override DimType dimType { get { return DimType.Ordinate; } }

        protected override void setDimText(double value)
        {
            m_text.measure = value;
            m_text.update();
        }

        public byte Axis
        {
            set => niChkV = value;
            get => niChkV;
        }

        public short getDispPosition(Ge3dPoint vector)
        {
            switch (getAnglePosition(vector))
            {
                case 0: return 1; // '右'
                case 2: return 0; // '下'
                case 1: return 1; // '右'
                case 3: return 1; // '右'
                case 4: return 1; // '右'
                case 5: return 1; // '右'
                case 6: return 0; // '下'
                case 7: return 1; // '右'
                case 8: return 1; // '右'
                case 9: return 1; // '右'
                case 10: return 0; // '下'
                case 11: return 0; // '下'
                case 12: return 1; // '右'
                case 13: return 1; // '右'
                case 14: return 0; // '下'
                case 15: return 0; // '下'
                case 16: return 1; // '右'
                default:
#if DEBUG
                    System.Diagnostics.Debug.Assert(false);
#endif
                    break;
            }
            return -1;
        }

        public double arrowSize
        {
            set => nDblArrowSize = value;
            get => nDblArrowSize;
        }

        public override GbDimProperty dimProperty
        {
            set
            {
                base.dimProperty = value;
                nDblArrowSize = value.arrowSize;
                niChkV = value.axis;
            }
            get
            {
                GbDimProperty res = base.dimProperty;
                res.arrowSize = nDblArrowSize;
                res.axis = niChkV;
                return res;
            }
        }

        public override List<GbDimArrow> arrowList()
        {
            return new List<GbDimArrow>();
        }

        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            base.boundingBox(box, projection);
        }

        public override void writeObject(Dramelia.StPL.ObjectWriter writer)
        {
            base.writeObject(writer);
            writer.write7BitEncodedInt(0);     // バージョン情報
            writer.write(nDblArrowSize);
            writer.write(niChkV);
        }

        public override void readObject(Dramelia.StPL.ObjectReader reader)
        {
            base.readObject(reader);
            if (reader.read7BitEncodedInt() == 0)
            {
                nDblArrowSize = reader.readDouble();
                niChkV = reader.readByte();
            }
            reset();
        }
        #region 描画
        protected override void upDateDimWork(GbDimension.GbDimWork work)
        {
            Ge3dPoint[] control = work.m_control;
            Ge3dPoint start = control[0];
            Ge3dPoint end = control[1];
            Ge3dLine line = new Ge3dLine(ref start, ref end);
            Ge3dPoint vectorX = line.vector().unitVector();

            line.rotateBy(Math.PI / 2);
            Ge3dPoint vectorY = line.vector().unitVector();
            if (Math.Abs(line.DirectionX) < 1.0E-06) vectorY.x = 0.0;
            if (Math.Abs(line.DirectionY) < 1.0E-06) vectorY.y = 0.0;
            if (Math.Abs(line.DirectionZ) < 1.0E-06) vectorY.z = 0.0;
            vectorY.setLength(1.0);

            work.m_vectorX = vectorX;
            work.m_vectorY = vectorY;
        }

        protected override void makeDimline(GbDimension.GbDimWork work)
        {
            TextAlign textAlign = (alignV == DimAlignV.VertCentered) ? TextAlign.Middle : TextAlign.Bottom;

            double dimension;
            switch (niChkV)
            {
                case 0: dimension = work.m_points[0].x; break;
                case 1: dimension = work.m_points[0].y; break;
                case 2: dimension = work.m_points[0].z; break;
                default: dimension = 0.0; break;
            }

            short position = getAnglePosition(work.m_vectorX);

            // マーカー端末
            Ge3dPoint outVx = default(Ge3dPoint);
            Ge3dPoint outVy = default(Ge3dPoint);
            double angle = ordinateSuppressExAngle(position, ref textAlign, ref outVx, ref outVy);

            // テキスト長さ
            if ((style & DimStyle.Text_Edit) == 0)
            {
                setDimText(dimension);
            }

            // 引き出し点
            Ge3dPoint pt = work.m_points[1];

            // マーカー位置
            double a = Math.Abs(m_text.fontSize) * 0.25;
            double len = nDblArrowSize + a;

            poler(ref pt, GeAngle.FromRad(angle), len);

            poler(ref pt, GeAngle.FromRad(angle), Math.Abs(m_text.gap));

            // m_text.gap = 0.0 の場合も強制した場合、寸法値の文字がマーカーに重なるのを回避する
            Ge3dPoint ptOrg = pt;
            if (m_text.gap < 1.0E-06)
            {
                poler(ref ptOrg, GeAngle.FromRad(angle + Math.PI), Math.Abs(m_text.gap));
            }

            // マーカー線分
            if (work.m_points.Length != 3) Array.Resize(ref work.m_points, 3);
            work.m_points[2] = pt;

            // 寸法画面角度 0:下 1:右
            if ((textAlign & TextAlign.Right) != 0)
            {
                Ge3dPoint[] extent = m_text.extentPoints();
                if (extent != null && extent.Length > 3)
                {
                    double size = extent[0].distance(ref extent[3]);
                    poler(ref pt, GeAngle.FromRad(angle), size);
                }
                if (work.m_points.Length != 4) Array.Resize(ref work.m_points, 4);
                work.m_points[3] = pt;
            }

            if (!isTextMove())
            {
                m_text.align = textAlign;
                m_text.position = Ge3dMatrix.FromVector(ref ptOrg, ref outVx, ref outVy);
            }
            else
            {
                m_text.transformBy(work.m_icsMatrix);
            }

            Ge3dPolyline l = new Ge3dPolyline(work.m_points, false);
            insertObject(l);
        }

        protected override void movementPoint(Ge3dPoint pt)
        {
            m_text.textLocation = pt;
            reset();
        }

        protected TextAlign getAlignHeight(TextAlign align)
        {
            return ((align & (TextAlign.Top | TextAlign.Middle | TextAlign.Bottom)) & align);
        }

        protected double ordinateSuppressExAngle(short position, ref TextAlign align, ref Ge3dPoint vx, ref Ge3dPoint vy)
        {
            double angle = 0.0;

            switch (position)
            {
                case 0: // 下
                case 1: // 右
                case 7:
                case 8:
                case 9:
                case 16:
                    angle = 0.0;
                    align = getAlignHeight(align);
                    vx = Ge3dPoint.UnitX;
                    vy = Ge3dPoint.UnitY;
                    break;

                case 2: // 下
                case 10:
                case 11:
                    angle = Math.PI / 2;
                    align = getAlignHeight(align);
                    vx = Ge3dPoint.UnitY;
                    vy = Ge3dPoint.UnitX;
                    vy *= new Ge3dPoint(-1, -1, -1);
                    break;

                case 3: // 上
                case 4:
                case 5:
                case 12:
                case 13:
                    angle = Math.PI;
                    align = getAlignHeight(align) | TextAlign.Right;
                    vx = Ge3dPoint.UnitX;
                    vy = Ge3dPoint.UnitY;
                    break;

                case 6: // 上
                case 14:
                case 15:
                    angle = Math.PI * 1.5;
                    align = getAlignHeight(align) | TextAlign.Right;
                    vx = Ge3dPoint.UnitY;
                    vy = Ge3dPoint.UnitX;
                    vy *= new Ge3dPoint(-1, -1, -1);
                    break;

                default:
#if DEBUG
                    System.Diagnostics.Debug.Assert(false);
#endif
                    break;
            }

            return angle;
        }

        protected override Int16 arrowFlagCount() { return (Int16)(0); }
        #endregion
    }
}
