/*
 * Builds and updates an aligned dimension, one whose dimension line runs parallel to the segment
 * between its first two control points. The third control point sets where that line sits, and the
 * code works in two steps on a shared work object. upDateDimWork derives the X and Y axes: X runs
 * along the measured segment, and Y runs toward the third point. upDateDimPoints then projects
 * both measured points onto the offset line and stores the line's two ends and its midpoint for
 * the text. Both steps fall back to a degenerate form when the first two points coincide within
 * 1e-6.
 */
namespace Dramelia
{
    using Dramelia.StPL;
    using System;
    using System.Windows.Forms;

    /// <summary>
    ///     平行標注類。
    /// </summary>
    public class GbDimAligned : GbDimLinear
    {
        /// <summary>
        ///     複製并生成新的尺寸項。可用于快速生成一模一樣的尺寸。
        /// </summary>
        public GbDimAligned copy()
        {
            return (GbDimAligned)Clone();
        }

        /// <summary>
        ///		複製新的平行標注對象。
        /// </summary>
        public GbDimAligned clone()
        {
            // MemberwiseClone makes a shallow copy, so any fields holding references, such as
            // arrays, end up shared between the original and the copy.
            return (GbDimAligned)MemberwiseClone();
        }

        /// <summary>
        ///     生成新的平行標注類的實例。
        /// </summary>
        public GbDimAligned()
        {
        }

        /// <summary>
        ///     根據指定引數生成新的「平行標注」實例。
        /// </summary>
        public static GbDimAligned New( Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2, Ge3dPoint vectorX, Ge3dPoint vectorY)
        {
            // The first two points are the measured points. The third is a point that the
            // dimension line passes through, as upDateDimPoints uses it.
            Ge3dPoint[] control = new Ge3dPoint[3];
            control[0] = pt0;
            control[1] = pt1;
            control[2] = pt2;

            // The object coordinate system is computed from the third control point and the two
            // supplied axis vectors.
            Ge3dMatrix mat = GbDimension.ComputeMatrix(pt2, vectorX, vectorY);

            GbDimAligned dim = new GbDimAligned();
            dim.ocs = mat;
            dim.control = control;
            return dim;
        }

        /// <summary>
        ///     生成新的「平行標注」實例。
        /// </summary>
        public static GbDimAligned New()
        {
            return new GbDimAligned();
        }

        /// <summary>
        ///     繪製物件的類型。
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.DimAligned;
            }
        }

        /// <summary>
        ///     輸出檔案。
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // One extra 7-bit integer, always 0, follows the base data. readObject reads and
            // discards exactly one such value, so the two methods must stay in step.
            writer.write7BitEncodedInt(0);
        }

        /// <summary>
        ///     讀入檔案。
        /// </summary>
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
        }

        protected override void movementPoint(Ge3dPoint pt)
        {
            m_text.textLocation = pt;

            // In LineWithText mode, moving the text also moves the third control point, so the
            // dimension line follows the text.
            if (movementMeans == DimMove.LineWithText)
            {
                control[2] = pt;
            }

            // The reset call comes after the point changes so that it sees the new text location
            // and control point.
            reset();
        }

        protected override void upDateDimWork(GbDimension.GbDimWork work)
        {
            Ge3dPoint[] control = work.m_control;

            Ge3dPoint pt0 = control[0];
            Ge3dPoint pt1 = control[1];
            Ge3dPoint vpt1 = pt1 - pt0;

            // The difference is made absolute in place, so each component can be compared against
            // 1e-6 without a sign check.
            vpt1.abs();
            if (vpt1.x < 1e-6 && vpt1.y < 1e-6 && vpt1.z < 1e-6)
            {
                //  短続面の始點と終點が一致する場合、多角度尺寸のＸＹ方向をもちいる。
                Ge3dPoint vx = Ge3dPoint.UnitX;
                Ge3dPoint vy = Ge3dPoint.UnitY;
                work.m_vectorX = vx;
                work.m_vectorY = vy;
            }
            else
            {
                Ge3dPoint pt2 = control[2];

                Ge3dLine linePt01 = new Ge3dLine(ref pt0, ref pt1);
                Ge3dPoint step1Pt = default(Ge3dPoint);
                // Here step1Pt is the foot of the perpendicular from the third point onto the
                // measured line. For example, with pt0=(0,0,0), pt1=(10,0,0) and pt2=(5,3,0), the
                // foot is (5,0,0), so Y becomes (0,1,0) and X becomes (1,0,0).
                linePt01.nearestPoint(ref pt2, ref step1Pt);

                Ge3dLine linePt1Pt2 = new Ge3dLine(ref step1Pt, ref pt2);

                double dx = linePt1Pt2.DirectionX,
                       dy = linePt1Pt2.DirectionY,
                       dz = linePt1Pt2.DirectionZ;
                // A near-zero direction means the third point lies on the measured line, so there
                // is no offset from which to take Y.
                if (Math.Abs(dx) < 1e-6 && Math.Abs(dy) < 1e-6 && Math.Abs(dz) < 1e-6)
                {
                    var mat = Ge3dMatrix.FromVector(ref Ge3dPoint.Zero, ref Ge3dPoint.UnitX, ref Ge3dPoint.UnitY);

                    var matTransposed = mat.transposedCopy();

                    Ge3dPoint vDim = new Ge3dPoint(linePt01.DirectionX, linePt01.DirectionY, linePt01.DirectionZ);

                    Ge3dPoint vecX = vDim;
                    vecX.transformBy(matTransposed);


                    linePt1Pt2.set(ref Ge3dPoint.Zero, ref vecX);
                    // Instead, Y is made by rotating the X direction a quarter turn in the
                    // transformed frame. Components below 1e-6 are then cleared, so rounding noise
                    // does not tilt the axis.
                    linePt1Pt2.rotateBy(Math.PI / 2);

                    Ge3dPoint vecY = new Ge3dPoint(linePt1Pt2.DirectionX, linePt1Pt2.DirectionY, linePt1Pt2.DirectionZ);

                    dx = linePt1Pt2.DirectionX;
                    if (Math.Abs(dx) < 1e-6)
                    {
                        vecY.x = 0;
                    }
                    dy = linePt1Pt2.DirectionY;
                    if (Math.Abs(dy) < 1e-6)
                    {
                        vecY.y = 0;
                    }
                    dz = linePt1Pt2.DirectionZ;
                    if (Math.Abs(dz) < 1e-6)
                    {
                        vecY.z = 0;
                    }

                    vecX.transformBy(mat);
                    vecY.transformBy(mat);
                    Ge3dPoint vx = vecX.unitVector();
                    work.m_vectorX = vx;
                    Ge3dPoint vy = vecY.unitVector();
                    work.m_vectorY = vy;
                }
                else
                {
                    Ge3dPoint ox = new Ge3dPoint(linePt01.DirectionX, linePt01.DirectionY, linePt01.DirectionZ);
                    Ge3dPoint oy = new Ge3dPoint(linePt1Pt2.DirectionX, linePt1Pt2.DirectionY, linePt1Pt2.DirectionZ);

                    Ge3dPoint vx = ox.unitVector();
                    work.m_vectorX = vx;
                    Ge3dPoint vy = oy.unitVector();
                    work.m_vectorY = vy;
                }
            }
        }

        protected override void upDateDimPoints(GbDimension.GbDimWork work)
        {
            Ge3dPoint[] control = work.m_control;

            Ge3dPoint pt0 = control[0];
            Ge3dPoint pt1 = control[1];
            Ge3dPoint pt2 = control[2];


            Ge3dPoint vpt1 = pt1 - pt0;
            vpt1.abs();
            if (vpt1.x < 1e-6 && vpt1.y < 1e-6 && vpt1.z < 1e-6)
            {
                Ge3dPoint pt3 = work.m_control[0];

                if (work.m_points.Length != 2)
                {
                    // The array is resized to two entries only when its length differs, so an
                    // array that is already the right size is reused.
                    Array.Resize(ref work.m_points, 2);
                }

                // With coinciding measured points, both ends and the center collapse onto the
                // first control point.
                work.m_points[0] = pt3;
                work.m_points[1] = pt3;
                work.m_center = work.m_control[0];

                setDimTextVector(work, work.m_center);
                return;
            }

            Ge3dPoint vdirect = control[1] - control[0];
            vdirect = vdirect.unitVector();

            Ge3dPoint dimPt2 = control[2];
            // Adding the unit direction to the third point gives a second point, so the dimension
            // line runs through the third point parallel to the measured segment.
            dimPt2.x += vdirect.x;
            dimPt2.y += vdirect.y;
            dimPt2.z += vdirect.z;

            Ge3dLine dimLine = new Ge3dLine(ref control[2], ref dimPt2);
            Ge3dPoint pt20 = default(Ge3dPoint), pt21 = default(Ge3dPoint);
            dimLine.nearestPoint(ref control[0], ref pt20);
            // With pt0=(0,0,0), pt1=(10,0,0) and pt2=(5,3,0), the projections are (0,3,0) and
            // (10,3,0).
            dimLine.nearestPoint(ref control[1], ref pt21);

            if (work.m_points.Length != 2)
            {
                Array.Resize(ref work.m_points, 2);
            }

            work.m_points[0] = pt20;
            work.m_points[1] = pt21;

            // The same line object is reset to the two projected ends so that its midpoint can
            // serve as the text center, (5,3,0) in the example above.
            dimLine.set(ref work.m_points[0], ref work.m_points[1]);
            Ge3dPoint midPt = dimLine.middlePoint;
            work.m_center = midPt;

            setDimTextVector(work, work.m_center);
        }
    }
}
