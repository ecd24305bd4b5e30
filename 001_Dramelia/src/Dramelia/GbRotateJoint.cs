using System;
using System.Drawing;
using System.IO;

using Dramelia.StPL;
using Dramelia;

namespace Dramelia
{
    /// <summary>
    /// Represents a rotational joint.
    /// </summary>
    public partial class GbRotateJoint : GbAbstractJoint
    {
        /// <summary>
        /// Position of the rotation axis; transformed as a point, so it follows translations.
        /// </summary>
        protected Ge3dPoint m_pivot; //point
        /// <summary>
        /// Axis direction; transformed as a vector, so translations leave it unchanged. It need not
        /// be unit length, because getJointMatrix normalizes a copy.
        /// </summary>
        protected Ge3dPoint m_direction; //vector
        /// <summary>
        /// Current joint angle in radians, used when no animation parameter overrides it.
        /// </summary>
        protected double m_angle; //angle
        /// <summary>
        /// Animation parameter in [0, 1] between the lower and upper limit; a negative value makes
        /// getJointMatrix keep m_angle.
        /// </summary>
        protected double m_alpha; //rate of animation
        protected double m_prevAngle;

        /// <summary>
        /// Copy made through the base Clone.
        /// </summary>
        public GbRotateJoint copy() { return Clone() as GbRotateJoint; }
        /// <summary>
        /// Shallow memberwise copy: reference-typed fields end up shared with the source.
        /// </summary>
        public GbRotateJoint clone() { return MemberwiseClone() as GbRotateJoint; }


        /// <summary>
        /// Initializes a new instance of the GbRotateJoint class.
        /// </summary>
        /// <param name="pivot">pivot of the rotation.</param>
        /// <param name="direction">direction of the axis of rotation.</param>
        public GbRotateJoint(ref Ge3dPoint pivot, ref Ge3dPoint direction)
        {
            // If setup throws, the partly built object is disposed before the exception is
            // rethrown.
            try
            {
                m_pivot = pivot;
                m_direction = direction;
                m_angle = 0.0;
                m_defaultValue = 0.0;
                // Default range is one full turn, -π to π, with both limits disabled.
                m_lowerLimit = -System.Math.PI;
                m_upperLimit = System.Math.PI;
                m_enableLower = false;
                m_enableUpper = false;
                m_isAnimate = false;
            }
            catch (System.Exception)
            {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the GbRotateJoint class.
        /// </summary>
        public GbRotateJoint() { }

        /// <summary>
        /// Returns whether or not the object is a rotational joint.
        /// </summary>
        /// <returns>True if the object is a rotational joint.</returns>
        public override bool isRotateJoint()
        {
            // Lets callers branch on joint kind without a type test.
            return true;
        }

        /// <summary>
        /// Produces rotational joint's matrix.
        /// </summary>
        /// <param name="projection">projection of the rotational joint.</param>
        /// <param name="m">matrix to be multiplied by rotational joint's matrix.</param>
        /// <returns>Always true.</returns>
        public override bool productJointMatrix(GbProjection projection, Ge3dMatrix m)
        {
            // Multiplies the joint matrix into m in place, so the caller's matrix is changed. The
            // result is always true.
            m.product(this.getJointMatrix(projection, m));
            return true;
        }

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        public override ObjectType objectType { get { return ObjectType.RotateJoint; } }


        /// <summary>
        /// Gets the matrix.
        /// </summary>
        /// <param name="projection">GbProjection class instance.</param>
        /// <param name="m">Matrix applied to the pivot and direction.</param>
        /// <param name="factor">Rate.</param>
        /// <returns>Matrix.</returns>
        public override Ge3dMatrix getJointMatrix(GbProjection projection, Ge3dMatrix m, double factor)
        {
            //------Point and vector.------
            Ge3dPoint pivot = this.m_pivot;
            // Local copies are used, so transforming them below never changes the stored pivot or
            // axis.
            Ge3dPoint dirc = this.m_direction;
            //angle.
            double angle = this.m_angle;

            //------Animate inspecting.------
            if (this.m_isAnimate)
            {
                //block processing
                Ge3dMatrix blockMatrix = this.getBlockMatrix();
                // The transpose serves as the inverse of the block matrix. This holds only while
                // the block matrix is a pure rotation.
                Ge3dMatrix blockMatrix2 = (blockMatrix == null) ? (Ge3dMatrix)null : blockMatrix.transposedCopy();

                //0:skin-1:governing1-2:governing2
                Ge3dMatrix skinMatrix = this.getSkinMatrix(0);

                // Index 0 selects the skin matrix, per the note above.
                if (skinMatrix != null)
                {
                    if(blockMatrix != null)
                    {
                        // Re-expresses the skin matrix in the block's frame before it moves the
                        // axis.
                        skinMatrix = blockMatrix2 * skinMatrix * blockMatrix;
                    }

                    skinMatrix.applyToPoint(ref pivot);
                    skinMatrix.applyToVector(ref dirc);
                }

                //------Animation setting.------
                //isPlayAnimation :Play animation
                if (this.isPlayAnimation)
                {
                    //actual angle = lower limit angle*(1.0-rate) + upper limit angle*rate
                    double alpha = this.m_alpha;

                    // Example: limits -π..π and alpha 0.25 give -π + 2π·0.25 = -π/2.
                    if (alpha >= 0.0)
                    {
                        double lowerLimit = this.m_lowerLimit;
                        angle = (this.m_upperLimit - lowerLimit) * alpha + lowerLimit;
                    }

                    if (blockMatrix != null)
                    {
                        // For a right-handed block, u × v points along w.
                        Ge3dPoint i = Ge3dPoint.CrossProduct(ref blockMatrix.u, ref blockMatrix.v);

                        // If w is not aligned with u × v, the block is mirrored. The axis is
                        // flipped so the rotation keeps its visible sense.
                        if (blockMatrix.w.innerAngle(ref i) > Tolerance2.ATol)
                        {
                            dirc.negate();
                        }
                    }
                }
            }

            // The caller's matrix is applied after the skin and block adjustment.
            if (m != null)
            {
                m.applyToPoint(ref pivot);
                m.applyToVector(ref dirc);
            }

            // Normalized after all mappings, because a scaling m or skin matrix can change the
            // axis length.
            dirc.normalize();
            // The angle is measured from the default value and scaled by factor. Example: angle
            // π/2, default 0, factor 0.5 gives a turn of π/4.
            return Ge3dMatrix.Rotate(ref pivot, ref dirc, (angle - this.m_defaultValue) * factor);
        }

        /// <summary>
        /// Gets or set a value wether the object is animated.
        /// </summary>
        public override bool isAnimate { get { return m_isAnimate; } set { m_isAnimate = value; } }

        /// <summary>
        /// Gets matrix that repserents the animation.
        /// </summary>
        /// <param name="parameter">Processed percentage.</param>
        /// <returns>Matrix that repserents the animation. If the joint is not animated, return null.</returns>
        public override Ge3dMatrix getAnimateMatrix(double parameter)
        {
            // A joint that is not animated has no animation matrix and returns null.
            if (m_isAnimate)
            {
                // alpha and the play flag are changed only for this call and restored afterwards.
                // The play flag is always left false, whatever it was before.
                double prevAlpha = m_alpha;

                m_isPlayAnimation = true;
                // The parameter is clamped to [0, 1]. Example: 1.3 becomes 1.0 and gives the upper
                // limit angle.
                m_alpha = Math.Max(0.0, Math.Min(1.0, parameter));

                // With the unit matrix and no projection, the pivot and axis stay in model
                // coordinates.
                Ge3dMatrix matrix = getJointMatrix(null, Ge3dMatrix.Unity);

                m_alpha = prevAlpha;
                m_isPlayAnimation = false;

                return matrix;
            }

            return null;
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
        /// Gets or set angle information,in radian.
        /// </summary>
        public double angle
        {
            get { return m_angle; }
            set { m_angle = value; }
        }

        
        /// <summary>
        /// Gets operational point.
        /// </summary>
        /// <returns>Operational point.</returns>
        public override Ge3dPoint[] getGripPoints()
        {
            // Grips are offered only for animated joints. Otherwise null is returned, not an empty
            // array.
            if (!m_isAnimate)
                return null;

            // The single grip is the pivot.
            Ge3dPoint[] points = new Ge3dPoint[1] { m_pivot };

            Ge3dMatrix block = getBlockMatrix();
            Ge3dMatrix blockReverse=null;
            if(block != null)
                blockReverse=block.transposedCopy();

            // The skin transform is applied first and the joint matrix second. setGripPoints
            // undoes them in the reverse order.
            Ge3dMatrix mat = getSkinMatrix(0);
            if (mat != null)
            {
                if(block != null)
                {
                    mat = blockReverse * mat * block;
                }

                for (int i = 0; i < points.Length; i++)
                    mat.applyToPoint(ref points[i]);
            }

            // Grips are shown where the joint currently puts them.
            mat = getJointMatrix(null);
            if (mat != null)
            {
                for (int i = 0; i < points.Length; i++)
                    mat.applyToPoint(ref points[i]);
            }

            return points;
        }

        /// <summary>
        /// Sets operational point.
        /// </summary>
        /// <param name="points">Operating points.It must be one.</param>
        /// <param name="indexes">Point number to move.Array length and operational point length will be same.</param>
        public override void setGripPoints(Ge3dPoint[] points, int[] indexes)
        {
            if (m_isAnimate)
            {
                // The steps run in reverse order from getGripPoints: the joint matrix is undone
                // first, then the skin matrix. Each is inverted by transposing it.
                Ge3dMatrix mat = getJointMatrix(null);
                if (mat != null)
                {
                    mat.transpose();
                    for (int i = 0; i < points.Length; i++)
                        mat.applyToPoint(ref points[i]);
                }

                Ge3dMatrix block = getBlockMatrix();
                Ge3dMatrix blockReverse = null;
                if (block != null)
                    blockReverse = block.transposedCopy();

                mat = getSkinMatrix(0);
                if (mat != null)
                {
                    if(block != null)
                    {
                        mat = blockReverse * mat * block;
                    }
                    
                    mat.transpose();
                    for (int i = 0; i < points.Length; i++)
                        mat.applyToPoint(ref points[i]);
                }

                // Only the first point is used, and only when the joint is animated. A
                // non-animated joint ignores the call.
                this.m_pivot = points[0];
            }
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
            GbGraphicsWork work = view.model.graphicsWork;

            //calculate a circle using parallel projection.
            Ge3dCircle c =  Module1.GetRotateJointCircle(this, view.projection);

            GbProjection global = view.projection;

            // Draws the guide circle into the shared work buffer at pixel accuracy so that the
            // work object can snap against it.
            c.expand(work, 0, global.m_pixelAccuracy);

            if (work.oSnap(view, point, ref snapPoint))
            {
                // Records this joint as the snap source so the view knows what was hit.
                view.oSnapEntity = this;
                return true;
            }

            // If the circle gives no hit, snapping falls back to the base geometry.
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

            // The guide circle is drawn only when the joint is selected or the view is in
            // secondary buffer mode.
            if (isSelected() || (gc.View.getGraphicsMode() == FrameBufferMode.Secondary))
            {
                GraphicsPen pen = (GraphicsPen)this.drawingPen(gc);

                Module1.GetRotateJointCircle(this, gc.projection).displayOn(gc, buffer, pen, null);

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
            ((GeCurve)Module1.GetRotateJointCircle(this, rc.projection)).renderEdge(rc, buffer, pen, enableBreak);
        }

        /// <summary>
        /// Moves position and rotates based on operating matrix.
        /// </summary>
        /// <param name="m">Operating matrix.</param>
        public override void transformBy(Ge3dMatrix m)
        {
            // The base geometry is transformed first, then the pivot as a point and the axis as a
            // vector.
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

            // Record version 3. readObject reads a field group only when the version exceeds its
            // threshold. New fields must be appended after the last ones, with this number raised.
            writer.write7BitEncodedInt(3);

            m_pivot.writeTo(writer.writer);
            m_direction.writeTo(writer.writer);
            writer.writer.Write(m_angle);
            writer.writer.Write(this.m_lowerLimit);
            writer.writer.Write(this.m_upperLimit);
            writer.writer.Write(this.m_enableLower);
            writer.writer.Write(this.m_enableUpper);
            writer.writer.Write(this.m_defaultValue);
            writer.writer.Write(this.m_isAnimate);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            // A lower version leaves the missing fields at their current values.
            int count = reader.read7BitEncodedInt();

            m_pivot.readFrom(reader.reader);
            m_direction.readFrom(reader.reader);
            m_angle = reader.reader.ReadDouble();

            // Version 1 and above: limits and their enable flags.
            if (count > 0)
            {
                this.m_lowerLimit = reader.reader.ReadDouble();
                this.m_upperLimit = reader.reader.ReadDouble();
                this.m_enableLower = reader.reader.ReadBoolean();
                this.m_enableUpper = reader.reader.ReadBoolean();
            }

            // Version 2 and above: default angle.
            if(count > 1)
            {
                this.m_defaultValue = reader.reader.ReadDouble();
            }

            // Version 3: animation flag.
            if(count > 2)
            {
                this.m_isAnimate = reader.reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Writes serialize to stream at high speed.
        /// </summary>
        /// <param name="writer">stream.</param>
        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);

            // Fields are written into a buffer and then emitted as one block, so a reader can take
            // exactly its length. 96 is only the starting capacity.
            using (MemoryStream ms = new MemoryStream(96))
            using (BinaryWriter tWriter = new BinaryWriter(ms, StSystem.Encoding))
            {
                m_pivot.writeToSpeed(tWriter);
                m_direction.writeToSpeed(tWriter);
                tWriter.Write(this.m_angle);
                tWriter.Write(this.m_lowerLimit);
                tWriter.Write(this.m_upperLimit);
                tWriter.Write(this.m_enableLower);
                tWriter.Write(this.m_enableUpper);
                tWriter.Write(this.m_defaultValue);
                tWriter.Write(this.m_isAnimate);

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

            // The block length comes first. Exactly that many bytes are consumed, so the outer
            // stream stays aligned even if not every field is read.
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
                    m_angle = tReader.ReadDouble();
                    this.m_lowerLimit = tReader.ReadDouble();
                    this.m_upperLimit = tReader.ReadDouble();
                    this.m_enableLower = tReader.ReadBoolean();
                    this.m_enableUpper = tReader.ReadBoolean();
                    this.m_defaultValue = tReader.ReadDouble();
                    this.m_isAnimate = tReader.ReadBoolean();
                }
                catch (System.IO.EndOfStreamException)
                {
                }
            }
        }
    }
}
