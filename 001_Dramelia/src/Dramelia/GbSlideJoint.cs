/*
 * Models a joint that slides an object along the line from a start point to an end point.
 * getJointMatrix returns a translation by (end − start) × (slide − default) × factor. When the
 * joint is animated, the slide comes from m_alpha mapped between the lower and upper limits, and
 * each endpoint is first moved by its own skin matrix, wrapped as transpose(block) × skin × block.
 * getAnimateMatrix evaluates one pose by temporarily setting the alpha and play flag. The grip
 * methods expose the moved endpoints and map edited ones back. Every geometric transform is
 * applied to both endpoints after the base class, and two versioned formats persist the state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    [DefaultMember("Item")]
    public partial class GbSlideJoint : GbAbstractJoint
    {
        /// <summary>
        /// With m_endPoint, defines the direction and length of one unit of slide.
        /// </summary>
        protected Ge3dPoint m_startPoint;
        protected Ge3dPoint m_endPoint;
        /// <summary>
        /// Position used unless an animation is playing with a non-negative m_alpha.
        /// </summary>
        protected double m_slide;
        /// <summary>
        /// Animation parameter: 0 maps to the lower limit and 1 to the upper. A negative value
        /// falls back to m_slide.
        /// </summary>
        protected double m_alpha;
        protected double m_prevSlide;

        public new GbSlideJoint copy()
        {
            return (GbSlideJoint)Clone();
        }

        public new GbSlideJoint clone()
        {
            return (GbSlideJoint)MemberwiseClone();
        }

        /// <summary>
        /// The values of the ref arguments are copied into the fields. Limits start at −1 and 1 but
        /// disabled, and the joint starts at rest (slide equals default) and not animated.
        /// </summary>
        public GbSlideJoint(ref Ge3dPoint startPoint, ref Ge3dPoint endPoint)
        {
            try
            {
                m_startPoint = startPoint;
                m_endPoint = endPoint;
                m_slide = 0.0;
                m_defaultValue = 0.0;
                m_lowerLimit = -1.0;
                m_upperLimit = 1.0;
                m_enableLower = false;
                m_enableUpper = false;
                m_isAnimate = false;
            }
            catch
            {
                // On any exception the partly built object is disposed before the exception
                // propagates.
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Sets none of the fields the other constructor sets.
        /// </summary>
        public GbSlideJoint()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isSlideJoint()
        {
            return true;
        }

        public override ObjectType objectType
        {
            get
            {
                return ObjectType.SlideJoint;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool productJointMatrix(GbProjection projection, Ge3dMatrix m)
        {
            // m is both the frame passed to getJointMatrix and the matrix multiplied. The argument
            // is evaluated first, so the translation comes from m before it changes. Always
            // returns true.
            m.product(getJointMatrix(projection, m));
            return true;
        }

        public override Ge3dMatrix getJointMatrix(GbProjection projection, Ge3dMatrix m, double factor)
        {
            // Works on local copies so the stored slide stays as it is.
            double slide = m_slide;
            Ge3dPoint startPoint = m_startPoint;
            Ge3dPoint endPoint = m_endPoint;
            if (m_isAnimate)
            {
                if (isPlayAnimation)
                {
                    double alpha = m_alpha;
                    if (alpha >= 0.0)
                    {
                        double lowerLimit = m_lowerLimit;
                        // For lower −1, upper 1 and alpha 0.75: slide = 2 × 0.75 − 1 = 0.5.
                        slide = (m_upperLimit - lowerLimit) * alpha + lowerLimit;
                    }
                }
                // Each endpoint's skin is expressed in the block's frame by wrapping it in the
                // block matrix and its transpose.
                Ge3dMatrix blockMatrix = getBlockMatrix();
                Ge3dMatrix right = null;
                if (blockMatrix != null)
                {
                    right = blockMatrix.transposedCopy();
                }
                Ge3dMatrix skinMatrix = getSkinMatrix(0);
                if (skinMatrix != null)
                {
                    if (blockMatrix != null)
                    {
                        skinMatrix = (right * skinMatrix * blockMatrix);
                    }
                    // Skin 0 moves the start point and skin 1 the end point; getGripPoints uses
                    // the same pairing.
                    skinMatrix.applyToPoint(ref startPoint);
                }
                Ge3dMatrix skinMatrix2 = getSkinMatrix(1);
                if (skinMatrix2 != null)
                {
                    if (blockMatrix != null)
                    {
                        skinMatrix2 = (right * skinMatrix2 * blockMatrix);
                    }
                    skinMatrix2.applyToPoint(ref endPoint);
                }
            }
            // With a frame matrix, the direction is measured between the transformed endpoints.
            if (m != null)
            {
                m.applyToPoint(ref startPoint);
                m.applyToPoint(ref endPoint);
            }
            Ge3dPoint ge3dPoint = endPoint - startPoint;
            // At slide == m_defaultValue there is no movement. Start (0,0,0), end (10,0,0), slide
            // 0.5, default 0 and factor 1 give num 0.5 and a translation of (5,0,0).
            double num = (slide - m_defaultValue) * factor;
            var translation = new Ge3dPoint(ge3dPoint.x * num, ge3dPoint.y * num, ge3dPoint.z * num);
            return Ge3dMatrix.Translate(ref translation);
        }

        public override bool isAnimate
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_isAnimate;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isAnimate = value;
            }
        }

        public override Ge3dMatrix getAnimateMatrix(double parameter)
        {
            // A non-animated joint returns null.
            if (m_isAnimate)
            {
                double alpha = m_alpha;
                m_isPlayAnimation = true;
                // The parameter is clamped to [0, 1], so 1.4 becomes 1 and the slide equals the
                // upper limit.
                m_alpha = Math.Max(0.0, Math.Min(1.0, parameter));
                Ge3dMatrix jointMatrix = getJointMatrix(null, Ge3dMatrix.Unity);
                // Alpha is restored afterwards, but the play flag is set to false rather than to
                // its earlier value.
                m_alpha = alpha;
                m_isPlayAnimation = false;
                return jointMatrix;
            }
            return null;
        }

        public Ge3dPoint startPoint
        {
            get
            {
                return m_startPoint;
            }
            set
            {
                m_startPoint = value;
            }
        }

        public Ge3dPoint endPoint
        {
            get
            {
                return m_endPoint;
            }
            set
            {
                m_endPoint = value;
            }
        }

        public double slide
        {
            get
            {
                return m_slide;
            }
            set
            {
                m_slide = value;
            }
        }

        public override Ge3dPoint[] getGripPoints()
        {
            // Grips exist only for animated joints.
            if (!m_isAnimate)
            {
                return null;
            }
            var array = new Ge3dPoint[2];
            array[0] = m_startPoint;
            array[1] = m_endPoint;
            Ge3dMatrix blockMatrix = getBlockMatrix();
            Ge3dMatrix right = null;
            if (blockMatrix != null)
            {
                right = blockMatrix.transposedCopy();
            }
            for (int i = 0; i < array.Length; i++)
            {
                Ge3dMatrix skinMatrix = getSkinMatrix(i);
                if (skinMatrix != null)
                {
                    if (blockMatrix != null)
                    {
                        skinMatrix = (right * skinMatrix * blockMatrix);
                    }
                    // Each grip gets the skin with its own index, wrapped by the block matrix as
                    // in getJointMatrix.
                    skinMatrix.applyToPoint(ref array[i]);
                }
            }
            // The grips are then slid by the current joint translation, so they show the moved
            // positions.
            Ge3dMatrix jointMatrix = getJointMatrix(null);
            if (jointMatrix != null)
            {
                for (int j = 0; j < array.Length; j++)
                {
                    jointMatrix.applyToPoint(ref array[j]);
                }
            }
            return array;
        }

        /// <summary>
        /// Reverses what getGripPoints does, in the opposite order, using transposes in place of
        /// inverses. It changes the caller's points and expects at least two of them. Skin i is
        /// undone for point i.
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] indexes)
        {
            // Does nothing for a non-animated joint.
            if (m_isAnimate)
            {
                Ge3dMatrix jointMatrix = getJointMatrix(null);
                if (jointMatrix != null)
                {
                    // Transposes the returned matrix in place before applying it.
                    jointMatrix.transpose();
                    for (int i = 0; i < points.Length; i++)
                    {
                        jointMatrix.applyToPoint(ref points[i]);
                    }
                }
                Ge3dMatrix blockMatrix = getBlockMatrix();
                Ge3dMatrix right = null;
                if (blockMatrix != null)
                {
                    right = blockMatrix.transposedCopy();
                }
                // Point j carries skin j (as in getGripPoints), so skin j is undone for it.
                for (int j = 0; j < points.Length; j++)
                {
                    Ge3dMatrix skinMatrix = getSkinMatrix(j);
                    if (skinMatrix != null)
                    {
                        if (blockMatrix != null)
                        {
                            skinMatrix = (right * skinMatrix * blockMatrix);
                        }
                        skinMatrix.transpose();
                        skinMatrix.applyToPoint(ref points[j]);
                    }
                }
                // Only the first two points are stored as endpoints; any further points are
                // transformed but not kept.
                m_startPoint = points[0];
                m_endPoint = points[1];
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            GbGraphicsWork graphicsWork = view.model.graphicsWork;
            // Snapping targets the joint's line for the current projection.
            Ge3dLine ge3dLine = Module1.GetSlideJointLine(this, view.projection);
            GbProjection projection = view.projection;
            // Expands the line into the model's graphics work buffer at the projection's pixel
            // accuracy, so the snap test below runs against it.
            ge3dLine.expand(graphicsWork, 0, projection.m_pixelAccuracy);
            if (graphicsWork.oSnap(view, point, ref snapPoint))
            {
                // Records this joint as the snapped entity before reporting a hit.
                view.oSnapEntity = this;
                return true;
            }
            // Without a hit on the line, snapping falls back to the base class.
            return base.oSnap(view, point, ref snapPoint);
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            base.displayOn(gc, buffer);
            // The slide line is drawn only when the joint is selected or when the view is in
            // secondary frame-buffer mode.
            if (isSelected() || gc.View.getGraphicsMode() == FrameBufferMode.Secondary)
            {
                GraphicsPen gbPen = drawingPen(gc);
                ((GeCurve)Module1.GetSlideJointLine(this, gc.projection)).displayOn(gc, buffer, gbPen, null);
                // The pen is disposed after drawing when it implements IDisposable.
                IDisposable disposable = gbPen as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            base.renderEdge(rc, buffer, pen, enableBreak);
            GbProjection projection = rc.projection;
            ((GeCurve)Module1.GetSlideJointLine(this, projection)).renderEdge(rc, buffer, pen, enableBreak);
        }

        public override void transformBy(Ge3dMatrix m)
        {
            base.transformBy(m);
            // Every transform below changes both endpoints after the base call, so the slide
            // direction follows the object.
            m.applyToPoint(ref m_startPoint);
            m.applyToPoint(ref m_endPoint);
        }

        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            m.applyToPoint(ref m_startPoint);
            m.applyToPoint(ref m_endPoint);
        }

        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            m_startPoint.translateBy(ref v);
            m_endPoint.translateBy(ref v);
        }

        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            m_startPoint.translateBy(ref v);
            m_endPoint.translateBy(ref v);
        }

        public override void doTurn(Ge3dMatrix m)
        {
            base.doTurn(m);
            m.applyToPoint(ref m_startPoint);
            m.applyToPoint(ref m_endPoint);
        }

        public override void doTurn(Ge2dMatrix m)
        {
            base.doTurn(m);
            m.applyToPoint(ref m_startPoint);
            m.applyToPoint(ref m_endPoint);
        }

        public override void scaleBy(Ge3dMatrix m)
        {
            base.scaleBy(m);
            m.applyToPoint(ref m_startPoint);
            m.applyToPoint(ref m_endPoint);
        }

        public override void scaleBy(ref Ge3dPoint p)
        {
            base.scaleBy(ref p);
            // A scale matrix is built from p and applied to both endpoints.
            Ge3dMatrix ge3dMatrix = Ge3dMatrix.Scale(ref p);
            ge3dMatrix.applyToPoint(ref m_startPoint);
            ge3dMatrix.applyToPoint(ref m_endPoint);
        }

        public override void scaleBy(ref Ge2dPoint p)
        {
            base.scaleBy(ref p);
            Ge2dMatrix ge2dMatrix = Ge2dMatrix.Scale(ref p);
            ge2dMatrix.applyToPoint(ref m_startPoint);
            ge2dMatrix.applyToPoint(ref m_endPoint);
        }

        public override void mirrorBy(Ge3dMatrix m)
        {
            base.mirrorBy(m);
            m.applyToPoint(ref m_startPoint);
            m.applyToPoint(ref m_endPoint);
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Version 3. readObject uses it to decide which later fields exist.
            writer.write7BitEncodedInt(3);
            m_startPoint.writeTo(writer.writer);
            m_endPoint.writeTo(writer.writer);
            writer.writer.Write(m_slide);
            writer.writer.Write(m_lowerLimit);
            writer.writer.Write(m_upperLimit);
            writer.writer.Write(m_enableLower);
            writer.writer.Write(m_enableUpper);
            writer.writer.Write(m_defaultValue);
            writer.writer.Write(m_isAnimate);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // A lower version leaves the missing fields unchanged. With version 1, the points,
            // slide, limits and enable flags are read, while the default value and animate flag
            // keep their current values.
            int num = reader.read7BitEncodedInt();
            m_startPoint.readFrom(reader.reader);
            m_endPoint.readFrom(reader.reader);
            m_slide = reader.reader.ReadDouble();
            if (num > 0)
            {
                m_lowerLimit = reader.reader.ReadDouble();
                m_upperLimit = reader.reader.ReadDouble();
                m_enableLower = reader.reader.ReadBoolean();
                m_enableUpper = reader.reader.ReadBoolean();
            }
            if (num > 1)
            {
                m_defaultValue = reader.reader.ReadDouble();
            }
            if (num > 2)
            {
                m_isAnimate = reader.reader.ReadBoolean();
            }
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            // 96 is only the starting capacity of the block stream.
            using (MemoryStream memoryStream = new MemoryStream(96))
            {
                using (BinaryWriter binaryWriter2 = new BinaryWriter(memoryStream, StSystem.Encoding))
                {
                    m_startPoint.writeToSpeed(binaryWriter2);
                    m_endPoint.writeToSpeed(binaryWriter2);
                    // The speed format has no version number, so the field order must match
                    // readFromSpeed exactly.
                    binaryWriter2.Write(m_slide);
                    binaryWriter2.Write(m_lowerLimit);
                    binaryWriter2.Write(m_upperLimit);
                    binaryWriter2.Write(m_enableLower);
                    binaryWriter2.Write(m_enableUpper);
                    binaryWriter2.Write(m_defaultValue);
                    binaryWriter2.Write(m_isAnimate);
                    StObject.WriteToBlock(binaryWriter2, writer);
                }
            }
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            int num = StObject.Read7BitEncodedInt(reader);
            // The whole block is read before parsing, so trailing bytes are skipped.
            using (MemoryStream memoryStream = new MemoryStream(reader.ReadBytes(num)))
            {
                using (BinaryReader binaryReader2 = new BinaryReader(memoryStream, StSystem.Encoding))
                {
                    try
                    {
                        m_startPoint.readFromSpeed(binaryReader2, model);
                        m_endPoint.readFromSpeed(binaryReader2, model);
                        m_slide = binaryReader2.ReadDouble();
                        m_lowerLimit = binaryReader2.ReadDouble();
                        m_upperLimit = binaryReader2.ReadDouble();
                        m_enableLower = binaryReader2.ReadBoolean();
                        m_enableUpper = binaryReader2.ReadBoolean();
                        m_defaultValue = binaryReader2.ReadDouble();
                        m_isAnimate = binaryReader2.ReadBoolean();
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }
    }
}
