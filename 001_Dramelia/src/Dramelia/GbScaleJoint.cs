using System;
using System.Drawing;
using System.IO;

using Dramelia.StPL;
using Dramelia;

namespace Dramelia
{
    /// <summary>
    /// Represents a scale joint.
    /// </summary>
    public partial class GbScaleJoint : GbAbstractJoint
    {
        /// <summary>
        /// Position of the scaling axis; transformed as a point.
        /// </summary>
        protected Ge3dPoint m_pivot; //point
        /// <summary>
        /// Scaling direction; transformed as a vector. getJointMatrix normalizes a copy.
        /// </summary>
        protected Ge3dPoint m_direction; //vector
        /// <summary>
        /// Current ratio along the axis. 1.0 means unchanged.
        /// </summary>
        protected double m_scale; //scaling ratio

        /// <summary>
        /// Copy made through the base Clone.
        /// </summary>
        public GbScaleJoint copy() { return Clone() as GbScaleJoint; }
        /// <summary>
        /// Shallow memberwise copy: reference-typed fields end up shared with the source.
        /// </summary>
        public GbScaleJoint clone() { return MemberwiseClone() as GbScaleJoint; }


        /// <summary>
        /// Initializes a new instance of the GbScaleJoint class.
        /// </summary>
        /// <param name="pivot">pivot of the scaling.</param>
        /// <param name="direction">direction of the axis of scaling.</param>
        public GbScaleJoint(ref Ge3dPoint pivot, ref Ge3dPoint direction)
        {
            // If setup throws, the partly built object is disposed before the exception is
            // rethrown.
            try
            {
                m_pivot = pivot;
                m_direction = direction;
                // Starts at identity scale. The range 0..2 has both limits disabled. This
                // constructor does not set the animation flag.
                m_scale = 1.0;
                m_defaultValue = 1.0;
                m_lowerLimit = 0.0;
                m_upperLimit = 2.0;
                m_enableLower = false;
                m_enableUpper = false;
            }
            catch (System.Exception)
            {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the GbScaleJoint class.
        /// </summary>
        public GbScaleJoint() { }

        /// <summary>
        /// Returns whether or not the object is a scale joint.
        /// </summary>
        /// <returns>True if the object is a scale joint.</returns>
        public override bool isScaleJoint()
        {
            // Lets callers branch on joint kind without a type test.
            return true;
        }

        public override ObjectType objectType { get { return ObjectType.ScaleJoint; } }

        /// <summary>
        /// Produces scaling joint's matrix.
        /// </summary>
        /// <param name="projection">projection of the scaling joint.</param>
        /// <param name="m">matrix to be multiplied by scaling joint's matrix.</param>
        /// <returns>Always true.</returns>
        public override bool productJointMatrix(GbProjection projection, Ge3dMatrix m)
        {
            // Multiplies the joint matrix into m in place. The result is always true.
            m.product(this.getJointMatrix(projection, m));
            return true;
        }

        /// <summary>
        /// Gets the matrix.
        /// </summary>
        /// <param name="projection">GbProjection class instance.</param>
        /// <param name="m">Matrix applied to the pivot and direction.</param>
        /// <param name="factor">Rate.</param>
        /// <returns>Matrix.</returns>
        public override Ge3dMatrix getJointMatrix(GbProjection projection, Ge3dMatrix m, double factor)
        {
            // Local copies are used, so the stored pivot and direction are not changed.
            Ge3dPoint pivot = this.m_pivot;
            Ge3dPoint dirc = this.m_direction;

            // The caller's matrix is applied before the frame is built.
            if (m != null)
            {
                m.applyToPoint(ref pivot);
                m.applyToVector(ref dirc);
            }

            // Normalized after mapping, so the y and z components below are direction cosines.
            dirc.normalize();

            //------Rotate to align direction with x axis.------
            Ge3dPoint negPivot = pivot;
            negPivot.negate();
            Ge3dMatrix mat = Ge3dMatrix.Translate(ref negPivot);
            Ge3dMatrix matInvert, mat2;
            matInvert = new Ge3dMatrix();

            //Direction components substituted for local variables.
            double y, z;
            y = dirc.y;
            z = dirc.z;


            double theta;

            // Takes the absolute value of the y component.
            if(y < 0)
                theta = -y;
            else
                theta = y;

            // A y component under 1E-06 needs no turn about z. This also avoids an angle against a
            // near-zero vector.
            if ( theta > 1E-06 )
            {
                Ge3dPoint tempY = new Ge3dPoint(dirc.x, dirc.y, 0.0);

                // The turn about z comes from the angle between x and the axis projected onto the
                // xy plane. Its sign follows the sign of y.
                double nv2 = Ge3dPoint.UnitX.innerAngle(ref tempY);
                if (dirc.y > 0.0)
                    matInvert.product(Ge3dMatrix.RotateZ(-nv2));
                else
                    matInvert.product(Ge3dMatrix.RotateZ(nv2));
            }

            // Takes the absolute value of the z component.
            if(z < 0)
                theta = -z;
            else
                theta = z;

            // A z component under 1E-06 needs no turn about y.
            if (theta > 1E-06)
            {
                Ge3dPoint tempY = new Ge3dPoint(Math.Abs(dirc.y) > 1E-06 ? Math.Sqrt(dirc.x * dirc.x + dirc.y * dirc.y) : dirc.x, 0.0, dirc.z);

                // The turn about y comes from the angle between x and the axis projected onto the
                // xz plane. Its sign follows the sign of z.
                double nv2 = Ge3dPoint.UnitX.innerAngle(ref tempY);
                if (dirc.z > 0.0)
                    matInvert.product(Ge3dMatrix.RotateY(nv2));
                else
                    matInvert.product(Ge3dMatrix.RotateY(-nv2));
            }

            //invert
            mat.product(matInvert);

            //perform scaling in this coordinate
            double scale = this.m_defaultValue;
            // Only x is scaled, which is the axis after alignment. The ratio moves from the
            // default by factor. Example: default 1, scale 2, factor 0.5 gives 1.5.
            Ge3dPoint o = new Ge3dPoint(((this.m_scale - scale) * factor)+ scale, 1.0, 1.0);
            mat.product(Ge3dMatrix.Scale(ref o));

            //restore rotation
            mat2 = matInvert.transposedCopy();
            mat.product(mat2);
            // Returns the origin to the pivot.
            mat.product(Ge3dMatrix.Translate(ref pivot));
            return mat;

        }

        /// <summary>
        /// Gets or set pivot information as a point.
        /// </summary>
        public Ge3dPoint pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }
        /// <summary>
        /// Gets or set direction information as a point.
        /// </summary>
        public Ge3dPoint direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }
        /// <summary>
        /// Gets or set scale information.
        /// </summary>
        public double scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        /// <summary>
        /// Snaps to object.
        /// </summary>
        /// <param name="view">GbView class instance of view to snap.</param>
        /// <param name="point">mouse position to snap.</param>
        /// <param name="snapPoint">snapped point.</param>
        /// <returns>Returns whehter or not it could snap.</returns>
        public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            // Snapping uses the guide line drawn into the shared work buffer at pixel accuracy.
            GbGraphicsWork work = view.model.graphicsWork;

            //calculate a line using parallel projection.
            Ge3dLine l = Module1.GetScaleJointLine(this, view.projection);

            GbProjection global = view.projection;

            l.expand(work, 0, global.m_pixelAccuracy);

            if (work.oSnap(view, point, ref snapPoint))
            {
                // Records this joint as the snap source.
                view.oSnapEntity = this;
                return true;
            }

            // If the line gives no hit, snapping falls back to the base geometry.
            return base.oSnap(view, point, ref snapPoint);
        }

        /// <summary>
        /// Displays GbEntity class instance.
        /// </summary>
        /// <param name="gc">rendering context.</param>
        /// <param name="buffer">Bitmap object that has graphics buffer.</param>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            base.displayOn(gc, buffer);

            // The guide line is drawn only when the joint is selected or the view is in secondary
            // buffer mode.
            if (isSelected() || (gc.View.getGraphicsMode() == FrameBufferMode.Secondary))
            {
                GraphicsPen pen = (GraphicsPen)this.drawingPen(gc);

                ((GeCurve)Module1.GetScaleJointLine(this, gc.projection)).displayOn(gc, buffer, pen, null);

                // The pen is created per call, so it is disposed here when it is disposable.
                if (pen is IDisposable)
                    ((IDisposable)pen).Dispose();

            }
        }

        /// <summary>
        /// Renders edge.
        /// </summary>
        /// <param name="rc">Rendering context.</param>
        /// <param name="buffer">Bitmap object that has graphics buffer.</param>
        /// <param name="pen">Pen object.</param>
        /// <param name="enableBreak">Set true to break GbLineType operation.</param>
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
        {
            base.renderEdge(rc, buffer, pen, enableBreak);
            ((GeCurve)Module1.GetScaleJointLine(this, rc.projection)).renderEdge(rc, buffer, pen, enableBreak);
        }

        /// <summary>
        /// Moves position and rotates based on operating matrix.
        /// </summary>
        /// <param name="m">Operating matrix.</param>
        public override void transformBy(Ge3dMatrix m)
        {
            // The base geometry is transformed first, then the pivot as a point and the direction
            // as a vector.
            base.transformBy(m);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }
        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }

        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            // Only the pivot moves, because a direction is unaffected by translation.
            m_pivot.translateBy(ref v);
        }
        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            m_pivot.translateBy(ref v);
        }

        /// <summary>
        /// Rotates based on operating matrix.
        /// </summary>
        /// <param name="m">Operating matrix.</param>
        public override void doTurn(Ge3dMatrix m)
        {
            base.doTurn(m);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }
        public override void doTurn(Ge2dMatrix m)
        {
            base.doTurn(m);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }

        public override void scaleBy(Ge3dMatrix m)
        {
            base.scaleBy(m);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }
        public override void scaleBy(ref Ge3dPoint p)
        {
            base.scaleBy(ref p);
            // Builds the matching scale matrix so that the axis and pivot follow the base
            // geometry.
            Ge3dMatrix m = Ge3dMatrix.Scale(ref p);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }
        public override void scaleBy(ref Ge2dPoint p)
        {
            base.scaleBy(ref p);
            Ge2dMatrix m = Ge2dMatrix.Scale(ref p);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }

        public override void mirrorBy(Ge3dMatrix m)
        {
            base.mirrorBy(m);
            m.applyToPoint(ref m_pivot);
            m.applyToVector(ref m_direction);
        }

        /// <summary>
        /// Writes serialize to stream.
        /// </summary>
        /// <param name="writer">ObjectWriter class instance to write serialize.</param>
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);

            // Record version 2. Version 1 and above adds the limits, and version 2 adds the
            // default ratio. New fields must be appended, with this number raised.
            writer.write7BitEncodedInt(2);

            m_pivot.writeTo(writer.writer);
            m_direction.writeTo(writer.writer);
            writer.writer.Write(m_scale);
            writer.writer.Write(this.m_lowerLimit);
            writer.writer.Write(this.m_upperLimit);
            writer.writer.Write(this.m_enableLower);
            writer.writer.Write(this.m_enableUpper);
            writer.writer.Write(this.m_defaultValue);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            // A lower version leaves the missing fields at their current values.
            int count = reader.read7BitEncodedInt();

            m_pivot.readFrom(reader.reader);
            m_direction.readFrom(reader.reader);
            m_scale = reader.reader.ReadDouble();

            if (count > 0)
            {
                this.m_lowerLimit = reader.reader.ReadDouble();
                this.m_upperLimit = reader.reader.ReadDouble();
                this.m_enableLower = reader.reader.ReadBoolean();
                this.m_enableUpper = reader.reader.ReadBoolean();
            }
            if(count > 1)
            {
                this.m_defaultValue = reader.reader.ReadDouble();
            }
        }

        /// <summary>
        /// Writes serialize to stream at high speed.
        /// </summary>
        /// <param name="writer">stream.</param>
        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);

            // Fields are buffered and emitted as one length-prefixed block. 96 is only the
            // starting capacity.
            using (MemoryStream ms = new MemoryStream(96))
            using (BinaryWriter tWriter = new BinaryWriter(ms, StSystem.Encoding))
            {
                m_pivot.writeToSpeed(tWriter);
                m_direction.writeToSpeed(tWriter);
                tWriter.Write(m_scale);
                tWriter.Write(this.m_lowerLimit);
                tWriter.Write(this.m_upperLimit);
                tWriter.Write(this.m_enableLower);
                tWriter.Write(this.m_enableUpper);
                tWriter.Write(this.m_defaultValue);
                // The field order here must match readFromSpeed.
                StObject.WriteToBlock(tWriter, writer);
            }
        }
        /// <summary>
        /// Reads serialize object from stream at high speed.
        /// </summary>
        /// <param name="reader">stream.</param>
        /// <param name="model">model.</param>
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);

            // Exactly the block length is consumed, keeping the outer stream aligned.
            int len = StObject.Read7BitEncodedInt(reader);

            using (MemoryStream ms = new MemoryStream(reader.ReadBytes(len)))
            using (BinaryReader tReader = new BinaryReader(ms, StSystem.Encoding))
            {
                // A shorter block ends reading early. The fields not yet read keep their current
                // values.
                try
                {
                    m_pivot.readFromSpeed(tReader, model);
                    m_direction.readFromSpeed(tReader, model);
                    m_scale = tReader.ReadDouble();
                    this.m_lowerLimit = tReader.ReadDouble();
                    this.m_upperLimit = tReader.ReadDouble();
                    this.m_enableLower = tReader.ReadBoolean();
                    this.m_enableUpper = tReader.ReadBoolean();
                    this.m_defaultValue = tReader.ReadDouble();
                }
                catch (System.IO.EndOfStreamException)
                {
                }
            }
        }
    }
}
