/*
 * A revolution built from a section curve, an axis line and a signed angle. expand turns the
 * section's sampled points about the axis in equal steps and writes one mesh row per step. It then
 * sets buffer.uSize to the points per row and buffer.vSize to the number of rows. Grips list the
 * section's grips followed by the axis start and end, and setGripPoints splits its input the same
 * way. Both archive formats write the base data first and then the axis and angle, and each reader
 * mirrors that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Revolution: a section curve turned about an axis line by an angle (radians; 2π a full turn).
    /// </summary>
    public class Ge3dRevolve : Ge3dSectionSweep
    {
        protected Ge3dLine m_axis;
        protected double m_angle;

        public new Ge3dRevolve Duplicate() { return (Ge3dRevolve)Clone(); }
        /// <summary>
        /// MemberwiseClone is shallow: the copy shares m_axis and m_curve with this until postCopy
        /// gives it its own.
        /// </summary>
        public new Ge3dRevolve clone() { return (Ge3dRevolve)MemberwiseClone(); }

        /// <summary>
        /// The default axis runs through the origin along z with a full turn, and no curve is set,
        /// so expand adds nothing until a curve is given.
        /// </summary>
        public Ge3dRevolve() { m_axis = new Ge3dLine(0, 0, 0, 0, 0, 1); m_angle = 2 * Math.PI; }
        public Ge3dRevolve(Ge3dCurve curve, Ge3dLine axis, double angle)
        {
            // Going through the curve property also sets the section's obj to this sweep's obj.
            this.curve = curve;
            m_axis = axis;
            m_angle = angle;
        }

        public override GeometryType geometryType { get { return GeometryType.Revolve; } }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isRevolve() { return true; }

        public Ge3dLine axis { get { return m_axis; } set { m_axis = value; } }
        public double angle { get { return m_angle; } set { m_angle = value; } }

        public override StObject postCopy()
        {
            base.postCopy();
            // With its own axis, transforming the copy leaves the original's axis where it was.
            if (m_axis != null) m_axis = (Ge3dLine)m_axis.Clone();
            return this;
        }

        /// <summary>
        /// Mesh rows: the section turned in equal steps from 0 to the angle, as many steps as the
        /// angle's share of circleDiv (at least 2).
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                if (startIndex == 0) buffer.initialize();
                if (m_curve == null || m_axis == null) return;
                List<Ge3dPoint> row = SectionPoints(m_curve, tol);
                if (row.Count == 0) return;
                // The step count is the angle's share of m_circleDiv. For example, 36 at π/2 gives
                // 9 steps and 10 rows, while π/36 gives 0.5, which truncates to 0 and is raised to
                // 2. Math.Abs serves only the count; the signed angle still sets the direction of
                // the turn.
                int div = (int)(m_circleDiv * Math.Abs(m_angle) / (2 * Math.PI));
                if (div < 2) div = 2;
                Ge3dPoint o = m_axis.startPoint, dir = m_axis.unitVector();
                // turned only supplies a list of the right size; every rotation starts again from
                // the unrotated row, so errors don't accumulate.
                List<Ge3dPoint> turned = new List<Ge3dPoint>(row);
                for (int j = 0; j <= div; j++)
                {
                    // Step j turns by angle·j/div: j = 0 keeps the section as it is, and j = div
                    // reaches the full angle, so a full turn's last row lies on the first.
                    Ge3dMatrix r = Ge3dMatrix.Rotate(ref o, ref dir, m_angle * j / div);
                    for (int i = 0; i < row.Count; i++)
                    {
                        Ge3dPoint p = row[i];
                        r.applyToPoint(ref p);
                        turned[i] = p;
                    }
                    AddRow(buffer, turned);
                }
                // uSize is the number of points per row and vSize the number of rows, div + 1.
                buffer.uSize = row.Count;
                buffer.vSize = div + 1;
            }
        }

        /// <summary>
        /// The section's grips, then the axis start and end.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            // Both the curve and the axis must be set, or this fails.
            List<Ge3dPoint> list = new List<Ge3dPoint>(m_curve.getGripPoints());
            list.Add(m_axis.startPoint);
            list.Add(m_axis.endPoint);
            return list.ToArray();
        }
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            int n = setSectionGrips(points, flags);
            // With fewer than n + 2 points, the axis keeps its ends.
            if (points.Length >= n + 2) m_axis.set(ref points[n], ref points[n + 1]);
        }

        public override void transformBy(Ge3dMatrix m)
        {
            // The section and the axis move by the same matrix; the angle is unchanged.
            m_curve.transformBy(m);
            m_axis.transformBy(m);
        }
        public override void transformBy(Ge2dMatrix m)
        {
            m_curve.transformBy(m);
            m_axis.transformBy(m);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            // The work is done on copies and applied only after all three steps succeed, so a
            // false return leaves the curve and axis untouched.
            Ge3dCurve c = (Ge3dCurve)m_curve.Clone();
            Ge3dPoint s = m_axis.startPoint, e = m_axis.endPoint;
            if (!c.parametric(param) || !param.parametricPoint(ref s) || !param.parametricPoint(ref e)) return false;
            curve = c;
            m_axis.set(ref s, ref e);
            return true;
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // This order must match readObject: the axis follows the base data and the angle comes
            // last.
            m_axis.writeTo(writer.writer);
            writer.write(m_angle);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // A fresh line is created for readFrom to fill.
            m_axis = new Ge3dLine();
            m_axis.readFrom(reader.reader);
            m_angle = reader.readDouble();
        }
        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            // The block holds the section, then the axis, then the angle, in the same order
            // readFromSpeed reads them.
            StObject.WriteBlock(writer, w =>
            {
                writeSection(w);
                m_axis.writeToSpeed(w);
                w.Write(m_angle);
            });
        }
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            StObject.ReadBlock(reader, r =>
            {
                readSection(r, model);
                m_axis = new Ge3dLine();
                m_axis.readFromSpeed(r, model);
                m_angle = r.ReadDouble();
            });
        }
    }
}
