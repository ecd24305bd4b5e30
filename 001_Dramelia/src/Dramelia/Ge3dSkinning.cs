/*
 * Represents a skinned surface as an ordered list of section curves and hands most geometric work
 * to those curves. Whenever the list or the owner object is set (the list constructors, the curves
 * setter, the obj setter, postCopy and both readers), each curve's obj is set to match the
 * skinning's, so the curves follow the same owner. Transforms, reversal, grip editing and
 * parametric updates go curve by curve in list order. The closed flag, sample point and
 * local-to-world matrix come from the first curve alone. Two serialization paths are kept
 * symmetric: an archive stream through writeObject and readObject, and a block of bytes through
 * writeToSpeed and readFromSpeed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dSkinning : Ge3dSweep
    {
        /// <summary>
        /// Section curves in skinning order. The list may be null when it is built from or assigned
        /// a null list; most members index it directly and need it non-null, and several need at
        /// least one curve.
        /// </summary>
        private List<Ge3dCurve> m_curves;

        /// <summary>
        /// Typed wrapper over Clone; the cast assumes Clone yields a Ge3dSkinning.
        /// </summary>
        public Ge3dSkinning Duplicate()
        {
            return (Ge3dSkinning) this.Clone();
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares this instance's m_curves list and curve
        /// objects; postCopy is what replaces that list with cloned curves.
        /// </summary>
        public Ge3dSkinning clone()
        {
            return (Ge3dSkinning) this.MemberwiseClone();
        }

        /// <summary>
        /// Wraps exactly two curves and binds each to whatever obj the skinning has at construction
        /// time.
        /// </summary>
        public Ge3dSkinning(Ge3dCurve curve1, Ge3dCurve curve2)
        {
            this.m_curves = new List<Ge3dCurve>(2);
            this.m_curves.Add(curve1);
            this.m_curves.Add(curve2);
            foreach (Ge3dCurve curve in this.m_curves)
            {
                curve.obj = this.obj;
            }
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes to that list show up
        /// here; null is accepted and stored as null.
        /// </summary>
        public Ge3dSkinning(List<Ge3dCurve> curves)
        {
            this.m_curves = curves;
            if (curves != null)
            {
                foreach (Ge3dCurve curve in curves)
                {
                    curve.obj = this.obj;
                }
            }
        }

        public Ge3dSkinning()
        {
            this.m_curves = new List<Ge3dCurve>(2);
        }

        public override GeometryType geometryType =>
            GeometryType.Skinning;

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isSkinning() =>
            true;

        /// <summary>
        /// Read from the first curve only, so an empty list throws here.
        /// </summary>
        public override bool closed =>
            this.m_curves[0].closed;

        /// <summary>
        /// Creates the list on first use if it is null, then appends; duplicates are allowed.
        /// </summary>
        public void addBase(Ge3dCurve curve)
        {
            if (this.m_curves == null)
            {
                this.m_curves = new List<Ge3dCurve>(2);
            }
            this.m_curves.Add(curve);
        }

        public List<Ge3dCurve> curves
        {
            get =>
                this.m_curves;
            set
            {
                this.m_curves = value;
                if (value != null)
                {
                    foreach (Ge3dCurve curve in value)
                    {
                        curve.obj = this.obj;
                    }
                }
            }
        }

        /// <summary>
        /// Setting the owner also pushes it down to every current curve, so curves already in the
        /// list follow owner changes.
        /// </summary>
        public override GbObject obj
        {
            set
            {
                this.m_obj = value;
                List<Ge3dCurve> curves = this.m_curves;
                if (curves != null)
                {
                    foreach (Ge3dCurve curve in curves)
                    {
                        curve.obj = value;
                    }
                }
            }
        }

        /// <summary>
        /// Transforms each curve in place; the skinning holds no geometry of its own to update.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            int num = this.m_curves.Count;
            for (int i = 0; i < num; i++)
            {
                this.m_curves[i].transformBy(m);
            }
        }

        public override void transformBy(Ge2dMatrix m)
        {
            int num = this.m_curves.Count;
            for (int i = 0; i < num; i++)
            {
                this.m_curves[i].transformBy(m);
            }
        }

        /// <summary>
        /// Turns a shallow copy into an independent one: the shared list is replaced by a new list
        /// of cloned curves, which are then bound to this copy's obj before this is returned.
        /// </summary>
        public override Dramelia.StPL.StObject postCopy()
        {
            base.postCopy();
            List<Ge3dCurve> m_curves = this.m_curves;
            if (m_curves != null)
            {
                List<Ge3dCurve> curves = new List<Ge3dCurve>(m_curves.Count);
                int num = 0;
                int num2 = this.m_curves.Count;
                while (num < num2)
                {
                    Ge3dCurve item = (Ge3dCurve) this.m_curves[num].Clone();
                    curves.Add(item);
                    num++;
                }
                this.m_curves = curves;
                foreach (Ge3dCurve curve in curves)
                {
                    curve.obj = this.obj;
                }
            }
            return this;
        }

        /// <summary>
        /// Concatenates each curve's grips in list order, with a capacity that assumes about four
        /// grips per curve; setGripPoints consumes points in this same order.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            List<Ge3dPoint> anArray = new List<Ge3dPoint>(this.m_curves.Count * 4);
            int num = 0;
            int count = this.m_curves.Count;
            while (num < count)
            {
                this.getGripPoints_(anArray, this.m_curves[num]);
                num++;
            }
            return anArray.ToArray();
        }

        /// <summary>
        /// The index cursor is shared across curves. With curves having 3 and 5 grips, the first
        /// curve receives points[0..2] and the second points[3..7], so points needs at least as
        /// many entries as getGripPoints returns.
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            int index = 0;
            int num2 = 0;
            int count = this.m_curves.Count;
            while (num2 < count)
            {
                this.setGripPoints_(this.m_curves[num2], points, flags, ref index);
                num2++;
            }
        }

        /// <summary>
        /// Like closed and localToWorldMatrix, this is taken from the first curve only.
        /// </summary>
        public override Ge3dPoint getSamplePoint() =>
            this.m_curves[0].getSamplePoint();

        /// <summary>
        /// Both global locks are held, outer then inner, while expand fills buffer and its vertices
        /// are copied, so the grid comes from a single expansion.
        /// </summary>
        public Ge3dPoint[,] meshPoints(GbGraphicsWork buffer, int startIndex, double tol)
        {
            Ge3dPoint[,] pointArray2;
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    this.expand(buffer, startIndex, tol);
                    Ge3dPoint[,] pointArray = new Ge3dPoint[buffer.uSize, buffer.vSize];
                    for (int i = 0; i < buffer.uSize; i++)
                    {
                        for (int j = 0; j < buffer.vSize; j++)
                        {
                            // Vertices are laid out with u varying fastest: with uSize 3, point
                            // [2,1] comes from vertices[3*1+2], which is vertices[5].
                            int index = (buffer.uSize * j) + i;
                            pointArray[i, j] = buffer.vertices[index];
                        }
                    }
                    pointArray2 = pointArray;
                }
            }
            return pointArray2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            // The parameter is applied to clones, so a failure on any curve returns false and
            // leaves m_curves untouched; the new list is swapped in only when every curve
            // succeeds.
            List<Ge3dCurve> curves = new List<Ge3dCurve>(this.m_curves.Count);
            int num = 0;
            int count = this.m_curves.Count;
            while (num < count)
            {
                Ge3dCurve curve = (Ge3dCurve) this.m_curves[num].Clone();
                if (!curve.parametric(param))
                {
                    return false;
                }
                curves.Add(curve);
                num++;
            }
            this.m_curves = curves;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricProportional(GbParametricParam param)
        {
            // Moves the whole skinning by the displacement of its first grip point: if param maps
            // (1,0,0) to (4,2,0), the skinning is translated by (3,2,0). At least one grip point
            // is needed.
            Ge3dPoint point = this.getGripPoints()[0];
            Ge3dPoint p = point;
            if (!param.parametricPoint(ref p))
            {
                return false;
            }
            p.sub(ref point);
            this.translateBy(ref p);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricNoParametric(GbParametricParam param)
        {
            // Translates in the same way as parametricProportional, but only when param reports
            // the grips as a movement; the result is true even when nothing moves or
            // parametricPoint fails.
            Ge3dPoint[] gripPoints = this.getGripPoints();
            if (param.isMovementPoints(gripPoints))
            {
                Ge3dPoint point = gripPoints[0];
                Ge3dPoint p = point;
                if (param.parametricPoint(ref p))
                {
                    p.sub(ref point);
                    this.translateBy(ref p);
                }
            }
            return true;
        }

        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            // Each curve is reversed with false, and index adds up the values its reversedSkins
            // returns, so each curve starts at an offset that follows those of the curves before
            // it.
            int index = 0;
            int num3 = 0;
            int count = this.m_curves.Count;
            while (num3 < count)
            {
                this.m_curves[num3].reversed(false);
                index += this.m_curves[num3].reversedSkins(index);
                num3++;
            }
        }

        public override void reversed()
        {
            this.reversed(true);
        }

        public override Ge3dMatrix localToWorldMatrix() =>
            this.m_curves[0].localToWorldMatrix();

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // A leading 0 that readObject reads and discards; both methods must keep it in the
            // same position.
            writer.write7BitEncodedInt(0);
            int count = this.m_curves.Count;
            writer.write7BitEncodedInt(count);
            int num2 = 0;
            int num3 = count;
            while (num2 < num3)
            {
                writer.write((IArchivable) this.m_curves[num2]);
                num2++;
            }
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
            int num = reader.read7BitEncodedInt();
            this.m_curves = new List<Ge3dCurve>();
            // A count of zero or less leaves the list empty; otherwise the do-while reads exactly
            // num curves.
            if (num > 0)
            {
                int num2 = num;
                do
                {
                    this.m_curves.Add((Ge3dCurve) reader.read());
                }
                while (--num2 > 0);
            }
            // Binds the deserialized curves to this object's obj.
            foreach (Ge3dCurve curve in this.m_curves)
            {
                curve.obj = this.obj;
            }
        }

        public override void writeToSpeed(System.IO.BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            // Curves are written into a separate memory buffer with 96 bytes of initial capacity
            // and then emitted as one block through WriteToBlock. readFromSpeed reads that block
            // back as a length followed by that many bytes.
            using (System.IO.BinaryWriter writer2 = new System.IO.BinaryWriter(new System.IO.MemoryStream(0x60), StSystem.Encoding))
            {
                int count = this.m_curves.Count;
                StObject.Write7BitEncodedInt(writer2, count);
                for (int i = 0; i < count; i++)
                {
                    // Each curve is prefixed by its geometry type, so the reader can create the
                    // right curve class before reading its data.
                    StObject.Write7BitEncodedInt(writer2, (int) this.m_curves[i].geometryType);
                    this.m_curves[i].writeToSpeed(writer2);
                }
                StObject.WriteToBlock(writer2, writer);
            }
        }

        public override void readFromSpeed(System.IO.BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            int count = StObject.Read7BitEncodedInt(reader);
            // The whole block is read up front, so the outer reader ends up after it even if
            // parsing inside stops early.
            using (System.IO.BinaryReader reader2 = new System.IO.BinaryReader(new System.IO.MemoryStream(reader.ReadBytes(count)), StSystem.Encoding))
            {
                // An EndOfStreamException from a short block is swallowed, and the curves read so
                // far are kept.
                try
                {
                    // This value is the number of curves, not a list capacity.
                    int capacity = StObject.Read7BitEncodedInt(reader2);
                    this.m_curves = new List<Ge3dCurve>();
                    int num3 = 0;
                    while (num3 < capacity)
                    {
                        Ge3dCurve item = (Ge3dCurve)GeEntity.CreateInstance((GeometryType) StObject.Read7BitEncodedInt(reader2));
                        item.readFromSpeed(reader2, model);
                        this.m_curves.Add(item);
                        num3++;
                    }
                }
                catch (System.IO.EndOfStreamException)
                {
                }
                foreach (Ge3dCurve curve in this.m_curves)
                {
                    curve.obj = this.obj;
                }
            }
        }

        protected void getGripPoints_(List<Ge3dPoint> anArray, Ge3dCurve curve)
        {
            // Appends the curve's grip points to anArray in their own order.
            Ge3dPoint[] gripPoints = curve.getGripPoints();
            int index = 0;
            int length = gripPoints.Length;
            while (index < length)
            {
                anArray.Add(gripPoints[index]);
                index++;
            }
        }

        protected void setGripPoints_(Ge3dCurve curve, Ge3dPoint[] aPoints, int[] flags, ref int index)
        {
            // Overwrites a copy of the curve's current grips with the next entries of aPoints
            // starting at index, then moves index past them. The curve's current grip count
            // decides how many points it takes.
            Ge3dPoint[] gripPoints = curve.getGripPoints();
            int length = gripPoints.Length;
            int num2 = 0;
            while (num2 < length)
            {
                gripPoints[num2] = aPoints[index];
                num2++;
                index++;
            }
            // The full flags array is passed on, not a slice for this curve.
            curve.setGripPoints(gripPoints, flags);
        }
    }
}
