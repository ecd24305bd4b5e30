/*
 * An extrusion: a section curve carried along a chain of vectors, each vector starting where the
 * previous one ended. The vectors are stored as displacements. Grips and parametric edits instead
 * work on absolute path points that _path builds from the section's sample point, and they turn
 * these back into vectors by subtracting consecutive points. Expansion emits one mesh row per path
 * stop. Both serialization forms write the vector count before the vectors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Extrusion: a section curve moved along one or more vectors, each vector taking the section
    /// on from where the previous one left it.
    /// </summary>
    public class Ge3dExtrude : Ge3dSectionSweep
    {
        /// <summary>
        /// Displacements applied one after another. The constructors and the setter turn null into
        /// an empty array, so loops over it need no null check.
        /// </summary>
        protected Ge3dPoint[] m_vector;

        public new Ge3dExtrude Duplicate() { return (Ge3dExtrude)Clone(); }
        public new Ge3dExtrude clone() { return (Ge3dExtrude)MemberwiseClone(); }

        public Ge3dExtrude() { m_vector = new Ge3dPoint[0]; }
        public Ge3dExtrude(Ge3dCurve curve, Ge3dPoint vector) : this(curve, new Ge3dPoint[] { vector }) { }
        public Ge3dExtrude(Ge3dCurve curve, Ge3dPoint[] vectors)
        {
            this.curve = curve;
            m_vector = vectors ?? new Ge3dPoint[0];
        }

        public override GeometryType geometryType { get { return GeometryType.Extrude; } }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isExtrude() { return true; }

        public Ge3dPoint[] vector
        {
            get { return m_vector; }
            set { m_vector = value ?? new Ge3dPoint[0]; }
        }

        public override StObject postCopy()
        {
            base.postCopy();
            // MemberwiseClone shares the array, so it is cloned to keep a copy's vector edits away
            // from the original.
            if (m_vector != null) m_vector = (Ge3dPoint[])m_vector.Clone();
            return this;
        }

        /// <summary>
        /// Mesh rows: the section, then the section after each vector (uSize points a row).
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                if (startIndex == 0) buffer.initialize();
                if (m_curve == null) return;
                List<Ge3dPoint> row = SectionPoints(m_curve, tol);
                // An empty section gives no rows, and uSize and vSize are left as they were.
                if (row.Count == 0) return;
                AddRow(buffer, row);
                foreach (Ge3dPoint d in m_vector)
                {
                    // Rows move cumulatively. For example, vectors (0, 0, 1) and (1, 0, 0) give
                    // rows offset by 0, then (0, 0, 1), then (1, 0, 1).
                    for (int i = 0; i < row.Count; i++) row[i] = row[i] + d;
                    AddRow(buffer, row);
                }
                // uSize is the number of points per row and vSize the number of rows, one more
                // than the number of vectors.
                buffer.uSize = row.Count;
                buffer.vSize = m_vector.Length + 1;
            }
        }

        // Section start, then the point each vector moves it to.
        private Ge3dPoint[] _path()
        {
            Ge3dPoint[] p = new Ge3dPoint[m_vector.Length + 1];
            p[0] = m_curve.getSamplePoint();
            for (int i = 0; i < m_vector.Length; i++) p[i + 1] = p[i] + m_vector[i];
            return p;
        }

        /// <summary>
        /// The section's grips, then the path points (section start moved by each vector).
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            List<Ge3dPoint> list = new List<Ge3dPoint>(m_curve.getGripPoints());
            Ge3dPoint[] path = _path();
            // path[0] is the section's own sample point, so only the moved points become grips.
            for (int i = 1; i < path.Length; i++) list.Add(path[i]);
            return list.ToArray();
        }
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            // n is the number of leading points the section takes; the ones after it are path
            // points.
            int n = setSectionGrips(points, flags);
            Ge3dPoint prev = m_curve.getSamplePoint();
            for (int i = 0; i < m_vector.Length && n + i < points.Length; i++)
            {
                // Each vector is rebuilt as the difference from the previous path point, starting
                // at the section's new sample point. Vectors with no matching point keep their old
                // values.
                m_vector[i] = points[n + i] - prev;
                prev = points[n + i];
            }
        }

        public override void transformBy(Ge3dMatrix m)
        {
            m_curve.transformBy(m);
            // Vectors go through applyToVector, so a translation moves only the section.
            for (int i = 0; i < m_vector.Length; i++) m.applyToVector(ref m_vector[i]);
        }
        public override void transformBy(Ge2dMatrix m)
        {
            m_curve.transformBy(m);
            for (int i = 0; i < m_vector.Length; i++) m.applyToVector(ref m_vector[i]);
        }

        /// <summary>
        /// The section and the path points go through param; nothing changes unless all succeed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            Ge3dPoint[] path = _path();
            // The section is edited on a clone, so a failure here or on any path point leaves this
            // extrusion unchanged.
            Ge3dCurve c = (Ge3dCurve)m_curve.Clone();
            if (!c.parametric(param)) return false;
            for (int i = 1; i < path.Length; i++) if (!param.parametricPoint(ref path[i])) return false;
            // The vectors are rebuilt from the mapped section's sample point, so the path follows
            // the section's move.
            Ge3dPoint prev = c.getSamplePoint();
            for (int i = 0; i < m_vector.Length; i++)
            {
                m_vector[i] = path[i + 1] - prev;
                prev = path[i + 1];
            }
            curve = c;
            return true;
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // The count comes first so that readObject can size the array before reading the
            // vectors.
            writer.write7BitEncodedInt(m_vector.Length);
            foreach (Ge3dPoint v in m_vector) v.writeTo(writer.writer);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            m_vector = new Ge3dPoint[reader.read7BitEncodedInt()];
            for (int i = 0; i < m_vector.Length; i++) m_vector[i].readFrom(reader.reader);
        }
        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            StObject.WriteBlock(writer, w =>
            {
                writeSection(w);
                // Section, count and vectors go in one block; readFromSpeed reads them in the same
                // order.
                StObject.Write7BitEncodedInt(w, m_vector.Length);
                foreach (Ge3dPoint v in m_vector) v.writeToSpeed(w);
            });
        }
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            StObject.ReadBlock(reader, r =>
            {
                readSection(r, model);
                m_vector = new Ge3dPoint[StObject.Read7BitEncodedInt(r)];
                for (int i = 0; i < m_vector.Length; i++) m_vector[i].readFromSpeed(r, model);
            });
        }
    }
}
