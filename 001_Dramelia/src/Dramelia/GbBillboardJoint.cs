/*
 * Implements a joint whose transform is a billboard orientation built from a stored placement
 * matrix and a size. getJointMatrix combines the placement with the incoming matrix and hands it
 * to ComputeBillboardMatrix for any projection other than Parallel2D. The border lines from
 * GetBillboardJointLines are used for snapping, for selection display and for edge rendering. Each
 * geometric edit runs the base implementation and then applies the same transform to m_position,
 * so the placement follows the object. postCopy gives each copy its own matrix, and both
 * persistence formats add position and size after the base data.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Dramelia.StPL;
using static Module1;

namespace Dramelia
{
    [DefaultMember("Item")]
    public class GbBillboardJoint : GbAbstractJoint
    {
        /// <summary>
        /// This is the placement of the billboard, which the edit methods below update. Copies get
        /// their own instance of it in postCopy.
        /// </summary>
        protected Ge3dMatrix m_position;
        /// <summary>
        /// Since stream version 1 this is written directly; readObject derives it for older data.
        /// </summary>
        protected double m_size;  // 广告牌大小

        public new GbBillboardJoint copy()
        {
            return (GbBillboardJoint)Clone();
        }

        public new GbBillboardJoint clone()
        {
            return (GbBillboardJoint)MemberwiseClone();
        }

        public GbBillboardJoint(Ge3dMatrix position, double size)
        {
            try
            {
                // The joint keeps the caller's matrix object itself, not a copy of it.
                m_position = position;
                m_size = size;
                m_defaultValue = 0.0;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// This constructor leaves m_position null and m_size at 0 until readObject or
        /// readFromSpeed fill them in.
        /// </summary>
        public GbBillboardJoint()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isBillboardJoint()
        {
            return true;
        }

        public override ObjectType objectType => ObjectType.BillboardJoint;

        public override StObject postCopy()
        {
            base.postCopy();
            // After a memberwise copy, m_position still refers to the source's matrix. Cloning it
            // here means the copy no longer shares that matrix object.
            if (m_position != (Ge3dMatrix)null)
            {
                Ge3dMatrix ge3dMatrix = (Ge3dMatrix)m_position.Clone();
                m_position = ge3dMatrix;
            }

            return this;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool productJointMatrix(GbProjection projection, Ge3dMatrix m)
        {
            // Multiplies the caller's matrix by the billboard transform and always reports that a
            // joint matrix was applied.
            m.product(getJointMatrix(projection, m));
            return true;
        }

        public override Ge3dMatrix getJointMatrix(GbProjection projection, Ge3dMatrix m, double factor)
        {
            // A null projection or a Parallel2D one gets a freshly constructed matrix instead of a
            // billboard orientation. factor is ignored in both cases.
            if (projection != null && projection.m_projectionType != ProjectionType.Parallel2D)
            {
                // The work is done on a clone, so combining it with m leaves the stored placement
                // unchanged.
                Ge3dMatrix ge3dMatrix = (Ge3dMatrix)m_position.Clone();
                if (m != (Ge3dMatrix)null)
                {
                    ge3dMatrix.product(m);
                }

                return ComputeBillboardMatrix(this, ge3dMatrix, projection);
            }

            return new Ge3dMatrix();
        }

        public Ge3dMatrix position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }

        public double size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            GbGraphicsWork graphicsWork = view.model.graphicsWork;
            // Each border line is expanded into the model's shared graphics work at the
            // projection's pixel accuracy and tested straight away. The first line that snaps
            // makes this joint the view's snapped entity, and the base test runs only if no line
            // snaps.
            Ge3dLine[] billboardBorder = GetBillboardJointLines(this, view.projection);
            for (int num = 0; num < billboardBorder.Length; num++)
            {
                Ge3dLine ge3dLine = billboardBorder[num];
                GbProjection projection = view.projection;
                ge3dLine.expand(graphicsWork, 0, projection.m_pixelAccuracy);
                if (graphicsWork.oSnap(view, point, ref snapPoint))
                {
                    view.oSnapEntity = this;
                    return true;
                }
            }

            return base.oSnap(view, point, ref snapPoint);
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            base.displayOn(gc, buffer);
            // Borders are drawn only for a selected joint or in Secondary frame-buffer mode. The
            // pen created for them is disposed after the loop.
            if (isSelected() || gc.View.getGraphicsMode() == FrameBufferMode.Secondary)
            {
                int num = 0;
                Ge3dLine[] billboardBorder = GetBillboardJointLines(this, gc.projection);
                GraphicsPen pen = drawingPen(gc);
                if (0 < billboardBorder.Length)
                {
                    do
                    {
                        ((GeCurve)billboardBorder[num]).displayOn(gc, buffer, pen, (GbBrush)null);
                        num++;
                    }
                    while (num < billboardBorder.Length);
                }
                (pen as IDisposable)?.Dispose();
            }
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            base.renderEdge(rc, buffer, pen, enableBreak);
            // Unlike displayOn, edge rendering always draws the border lines after the base edges,
            // whatever the selection state.
            int num = 0;
            Ge3dLine[] billboardBorder = GetBillboardJointLines(this, rc.projection);
            if (0 < billboardBorder.Length)
            {
                do
                {
                    ((GeCurve)billboardBorder[num]).renderEdge(rc, buffer, pen, enableBreak);
                    num++;
                }
                while (num < billboardBorder.Length);
            }
        }

        public override void transformBy(Ge3dMatrix m)
        {
            // Each edit method below first lets the base class change its own geometry and then
            // multiplies the same transform into m_position. This keeps the billboard in place
            // relative to the object.
            base.transformBy(m);
            m_position.product(m);
        }

        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            m_position.product(m);
        }

        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            // A translation changes only the matrix's translation part t and leaves orientation
            // and scale as they were.
            m_position.t.translateBy(ref v);
        }

        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            m_position.t.translateBy(ref v);
        }

        public override void doTurn(Ge3dMatrix m)
        {
            base.doTurn(m);
            m_position.product(m);
        }

        public override void doTurn(Ge2dMatrix m)
        {
            base.doTurn(m);
            m_position.product(m);
        }

        public override void scaleBy(Ge3dMatrix m)
        {
            base.scaleBy(m);
            m_position.product(m);
        }

        public override void scaleBy(ref Ge3dPoint p)
        {
            base.scaleBy(ref p);
            // A scale given as a point is turned into a scale matrix, so it reaches m_position the
            // same way as a matrix scale.
            Ge3dMatrix m = Ge3dMatrix.Scale(ref p);
            m_position.product(m);
        }

        public override void scaleBy(ref Ge2dPoint p)
        {
            base.scaleBy(ref p);
            Ge2dMatrix m = Ge2dMatrix.Scale(ref p);
            m_position.product(m);
        }

        public override void mirrorBy(Ge3dMatrix m)
        {
            base.mirrorBy(m);
            m_position.product(m);
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Version 1 marks the format that stores the size directly after the matrix.
            // readObject still accepts version 0.
            writer.write7BitEncodedInt(1);
            m_position.writeTo(writer.writer);
            writer.writer.Write(m_size);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            int num = reader.read7BitEncodedInt();
            m_position = new Ge3dMatrix();
            m_position.readFrom(reader.reader);
            // Version 0 stored a point instead of a size, so the size becomes that point's
            // distance from the placement's translation. Example: translation (1,2,0) and point
            // (4,6,0) give 5.
            if (num == 0)
            {
                Ge3dPoint ge3dPoint = default(Ge3dPoint);
                ge3dPoint.readFrom(reader.reader);
                m_size = m_position.t.distance(ref ge3dPoint);
            }
            else
            {
                m_size = reader.reader.ReadDouble();
            }
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            // The speed format writes no version number. The base data comes first, then one block
            // with the matrix and the size, and readFromSpeed must read them in the same order.
            base.writeToSpeed(writer);
            using (MemoryStream memoryStream = new MemoryStream(96))
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream, StSystem.Encoding))
            {
                m_position.writeToSpeed(binaryWriter);
                binaryWriter.Write(m_size);
                StObject.WriteToBlock(binaryWriter, writer);
            }
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            // The block's byte count is read first and the whole block is taken from the outer
            // reader, so an inner read that stops short leaves the outer stream aligned.
            int count = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream memoryStream = new MemoryStream(reader.ReadBytes(count)))
            using (BinaryReader binaryReader = new BinaryReader(memoryStream, StSystem.Encoding))
            {
                // If the block ends early, m_position has already been replaced by a new matrix
                // and m_size keeps its previous value.
                try
                {
                    m_position = new Ge3dMatrix();
                    m_position.readFromSpeed(binaryReader, model);
                    m_size = binaryReader.ReadDouble();
                }
                catch (EndOfStreamException)
                {
                }
            }
        }
    }
}
