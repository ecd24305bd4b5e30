using System;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// A sweep of one section curve (Ge3dExtrude, Ge3dRevolve): the section's ownership, grips,
    /// reversal and archiving are kept here; each kind adds the path the section follows.
    /// </summary>
    public abstract class Ge3dSectionSweep : Ge3dSweep
    {
        protected Ge3dCurve m_curve;

        public override bool closed { get { return m_curve != null && m_curve.closed; } }

        public Ge3dCurve curve
        {
            get { return m_curve; }
            set { m_curve = value; if (value != null) value.obj = obj; }
        }
        public override GbObject obj
        {
            set { m_obj = value; if (m_curve != null) m_curve.obj = value; }
        }

        public override StObject postCopy()
        {
            base.postCopy();
            if (m_curve != null) { m_curve = (Ge3dCurve)m_curve.Clone(); m_curve.obj = obj; }
            return this;
        }

        /// <summary>
        /// Gives the section the first of points, as many as it has grips; returns that count.
        /// </summary>
        protected int setSectionGrips(Ge3dPoint[] points, int[] flags)
        {
            int n = m_curve.getGripPoints().Length;
            Ge3dPoint[] own = new Ge3dPoint[n];
            Array.Copy(points, own, Math.Min(n, points.Length));
            m_curve.setGripPoints(own, flags);
            return n;
        }
        public override Ge3dPoint getSamplePoint() { return m_curve.getSamplePoint(); }
        public override Ge3dMatrix localToWorldMatrix() { return m_curve.localToWorldMatrix(); }

        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            m_curve.reversed(false);
            if (withSkins) m_curve.reversedSkins(0);
        }
        public override void reversed() { reversed(true); }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            writer.write7BitEncodedInt(0);
            writer.write((IArchivable)m_curve);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
            curve = (Ge3dCurve)reader.read();
        }

        /// <summary>The section in a speed block: its geometry type, then its own record.</summary>
        protected void writeSection(BinaryWriter w)
        {
            StObject.Write7BitEncodedInt(w, (int)m_curve.geometryType);
            m_curve.writeToSpeed(w);
        }
        protected void readSection(BinaryReader r, GbModel model)
        {
            Ge3dCurve c = (Ge3dCurve)GeEntity.CreateInstance((GeometryType)StObject.Read7BitEncodedInt(r));
            c.readFromSpeed(r, model);
            curve = c;
        }
    }
}
