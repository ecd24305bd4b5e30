/*
 * Models a uniform-scale joint: a pivot point, a display size and a current scale, with a default
 * value and optional lower and upper limits inherited from the joint base. getJointMatrix turns
 * the scale into a scaling matrix about the pivot, and productJointMatrix multiplies that into an
 * existing matrix. Drawing, edge rendering and object snapping all go through the helper lines
 * from Module1.GetUniScaleJointLines. Each geometric transform calls the base first and then moves
 * the pivot the same way, so the pivot stays with the joint. Two serialization paths exist: a
 * versioned one (writeObject/readObject) and a length-prefixed block one
 * (writeToSpeed/readFromSpeed).
 */
using System;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    [System.Reflection.DefaultMember("Item")]
    public class GbUniScaleJoint : GbAbstractJoint
	{
		protected Ge3dPoint m_pivot;
		protected double m_size;
		protected double m_scale;

		public GbUniScaleJoint copy() 
		{
			return (GbUniScaleJoint) Clone();
		}

		public GbUniScaleJoint clone() 
		{
			return (GbUniScaleJoint) MemberwiseClone();
		}

		/// <summary>
		/// The default value of 1.0 means no scaling. The limits of 0 and 2 are stored but start
		/// disabled.
		/// </summary>
		public GbUniScaleJoint(ref Ge3dPoint pivot, double size) 
		{
			m_pivot = pivot;
			m_size = size;
			m_scale = 1.0;

			m_defaultValue = 1.0;
			m_lowerLimit = 0.0;
			m_upperLimit = 2.0;
			m_enableLower = false;
			m_enableUpper = false;
		}

		public GbUniScaleJoint()
		{
		}

		public override bool isUniScaleJoint() 
		{
			return true;
		}

		public override ObjectType objectType 
		{
			get 
			{
				return ObjectType.UniScaleJoint;
			}
		}

		/// <summary>
		/// Always reports success after multiplying m by the matrix from the two-argument
		/// getJointMatrix overload.
		/// </summary>
		public override bool productJointMatrix(GbProjection projection, Ge3dMatrix m)
		{
			m.product(this.getJointMatrix(projection, m));
			return true;
		}

		/// <summary>
		/// The pivot is moved by m first, when m is given. The scale is then blended toward the
		/// default: with scale 1.5, default 1.0 and factor 0.5, k is (1.5-1)*0.5+1 = 1.25; factor 0
		/// gives the default and factor 1 the full scale.
		/// </summary>
		public override Ge3dMatrix getJointMatrix(GbProjection projection, Ge3dMatrix m, double factor)
		{
			var a = m_pivot;
			if (m != null) m.applyToPoint(ref a);

			var v = m_defaultValue;
			var k = new Ge3dPoint((m_scale - v) * factor + v);
			return Ge3dMatrix.Scale(ref a, ref k);
		}

		public Ge3dPoint pivot 
		{
			set {m_pivot = value;}
			get {return m_pivot;}
		}

		public double size 
		{
			set {m_size = value;}
			get {return m_size;}
		}

		public double scale 
		{
			set {m_scale = value;}
			get {return m_scale;}
		}

		/// <summary>
		/// Each helper line is expanded into the model's graphics work at the projection's pixel
		/// accuracy and tested in turn. The first hit records this joint as the snap entity. If no
		/// line hits, the base snap decides.
		/// </summary>
		public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint) 
		{
			var gw = view.model.graphicsWork;
			var lines = Module1.GetUniScaleJointLines(this, view.projection);
			for (var i = 0; i < lines.Length; i++) 
			{
				var line = lines[i];
				var p = view.projection;
				line.expand(gw, 0, p.m_pixelAccuracy);
				if (gw.oSnap(view, point, ref snapPoint)) 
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

			// Helper lines are drawn only while the joint is selected or the view is in secondary
			// frame buffer mode.
			if (this.isSelected() || gc.View.getGraphicsMode() == FrameBufferMode.Secondary) 
			{
				var pen = this.drawingPen(gc);

				var lines = Module1.GetUniScaleJointLines(this, gc.projection);
				for (var i = 0; i < lines.Length; i++) 
				{
					var line = lines[i];
					line.displayOn(gc, buffer, pen, null);
				}
				if (pen is IDisposable d) d.Dispose();
			}
		}

		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen,
			bool enableBreak)
		{
			base.renderEdge(rc, buffer, pen, enableBreak);
			var lines = Module1.GetUniScaleJointLines(this, rc.projection);
			for (var i = 0; i < lines.Length; i++) 
			{
				var line = lines[i];
				line.renderEdge(rc, buffer, pen, enableBreak);
			}
		}

		public override void transformBy(Ge3dMatrix m)
		{
			base.transformBy(m);
			m.applyToPoint(ref m_pivot);
		}

		public override void transformBy(Ge2dMatrix m)
		{
			base.transformBy(m);
			m.applyToPoint(ref m_pivot);
		}

		public override void translateBy(ref Ge3dPoint v)
		{
			base.translateBy(ref v);
			m_pivot.translateBy(ref v);
		}

		public override void translateBy(ref Ge2dPoint v)
		{
			base.translateBy(ref v);
			m_pivot.translateBy(ref v);
		}

		public override void doTurn(Ge3dMatrix m)
		{
			base.doTurn(m);
			m.applyToPoint(ref m_pivot);
		}

		public override void doTurn(Ge2dMatrix m)
		{
			base.doTurn(m);
			m.applyToPoint(ref m_pivot);
		}

		public override void scaleBy(Ge3dMatrix m)
		{
			base.scaleBy(m);
			m.applyToPoint(ref m_pivot);
		}

		/// <summary>
		/// The per-axis scale factors in p are turned into a scale matrix so the pivot is scaled
		/// the same way the base scaled the joint.
		/// </summary>
		public override void scaleBy(ref Ge3dPoint p)
		{
			base.scaleBy(ref p);
			Ge3dMatrix.Scale(ref p).applyToPoint(ref m_pivot);
		}

		public override void scaleBy(ref Ge2dPoint p)
		{
			base.scaleBy(ref p);
			Ge2dMatrix.Scale(ref p).applyToPoint(ref m_pivot);
		}

		public override void mirrorBy(Ge3dMatrix m)
		{
			base.mirrorBy(m);
			m.applyToPoint(ref m_pivot);
		}

		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);

			// Version 4 stores the size directly, and readObject keys its branches on this number.
			writer.write7BitEncodedInt(4);
			m_pivot.writeTo(writer.writer);
			writer.writer.Write(m_size);
			writer.writer.Write(m_scale);

			writer.writer.Write(m_lowerLimit);
			writer.writer.Write(m_upperLimit);
			writer.writer.Write(m_enableLower);
			writer.writer.Write(m_enableUpper);
			writer.writer.Write(m_defaultValue);
		}

		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);

			// Versions 1 to 3 stored a second point, and the size is rebuilt as its distance from
			// the pivot. For example, n = 2 derives the size, reads the limits, and leaves the
			// default value unchanged because it was not yet written.
			var n = reader.read7BitEncodedInt();
			m_pivot.readFrom(reader.reader);
			if (n == 1 || n == 2 || n == 3) 
			{
				var p = new Ge3dPoint();
				p.readFrom(reader.reader);
				m_size = m_pivot.distance(ref p);
			} 
			else 
			{
				m_size = reader.reader.ReadDouble();
			}
			m_scale = reader.reader.ReadDouble();

			if (n > 1) 
			{
				m_lowerLimit = reader.reader.ReadDouble();
				m_upperLimit = reader.reader.ReadDouble();
				m_enableLower = reader.reader.ReadBoolean();
				m_enableUpper = reader.reader.ReadBoolean();
			}
			if (n > 2) 
			{
				m_defaultValue = reader.reader.ReadDouble();
			}
		}

		public override void writeToSpeed(BinaryWriter writer)
		{
			base.writeToSpeed(writer);

			// Fields are first written to a memory buffer, then passed to StObject.WriteToBlock so
			// they land in the outer stream as one block. The order here must match readFromSpeed.
			using (var ms1 = new MemoryStream(96))
				using (var writer2 = new BinaryWriter(ms1, StSystem.Encoding))
			{
				m_pivot.writeToSpeed(writer2);
				writer2.Write(m_size);
				writer2.Write(m_scale);

				// Ver. 1
				writer2.Write(m_lowerLimit);
				writer2.Write(m_upperLimit);
				writer2.Write(m_enableLower);
				writer2.Write(m_enableUpper);

				// Ver. 2
				writer2.Write(m_defaultValue);

				StObject.WriteToBlock(writer2, writer);
			}
		}

		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			base.readFromSpeed(reader, model);

			// The whole block is read up front, so the outer reader ends after this joint even if
			// the inner read stops early.
			var num = StObject.Read7BitEncodedInt(reader);
			using (var ms1 = new MemoryStream(reader.ReadBytes(num)))
				using (var reader2 = new BinaryReader(ms1, StSystem.Encoding))
				{
					try
					{
						m_pivot.readFromSpeed(reader2, model);
						m_size = reader2.ReadDouble();
						m_scale = reader2.ReadDouble();

						// Ver. 1
						m_lowerLimit = reader2.ReadDouble();
						m_upperLimit = reader2.ReadDouble();
						m_enableLower = reader2.ReadBoolean();
						m_enableUpper = reader2.ReadBoolean();

						// Ver. 2
						m_defaultValue = reader2.ReadDouble();
					}
					catch (EndOfStreamException)
					{
					}
				}
		}

	}
}
