/*
 * Adds an optional hatching to curve geometry and keeps the two in step. Every move or transform
 * applied to the base geometry is repeated on the hatching, and a grip edit resets it instead.
 * postCopy, copyToProperty and explode each give the resulting curve its own cloned, reset
 * hatching rather than a shared one. displayOn and renderEdge choose between the outline, a
 * gradation fill and expanded hatch lines, all drawn through the shared GbGraphicsWork buffer. The
 * hatching is serialized after the base data and read back only when the model's reading version
 * is above 2.
 */
namespace Dramelia
{
	public abstract class GbCurve: Dramelia.GbGeometry
	{
		/// <summary>
		/// Optional hatching owned by this curve; null means the curve is drawn as a plain outline.
		/// </summary>
		protected Dramelia.GbHatching m_hatching;

		public GbCurve copy()
		{
			return (GbCurve)Clone();
		}
		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the returned curve refers to the same
		/// m_hatching object as this one.
		/// </summary>
		public GbCurve clone()
		{
			return (GbCurve)MemberwiseClone();
		}
		protected GbCurve()

		{
		}
		public override bool isCurve()
		{
			return true;
		}
		public override void copyToProperty(Dramelia.GbObject o)
		{
			base.copyToProperty(o);
			if (o.isCurve())
			{
				Dramelia.GbCurve curve = (GbCurve)o;
				Dramelia.GbHatching h = null;
				// Cleared first so that a target which already had hatching ends up with none when
				// this curve has none; non-curve targets receive only the base properties.
				curve.m_hatching = null;
				if (this.m_hatching != null)
				{
					// The target gets its own clone, reset after cloning, so later changes to
					// either curve's hatching do not reach the other.
					h = (GbHatching)this.m_hatching.Clone();
					curve.m_hatching = h;
					h.reset();
				}
			}
		}
		public bool closed
		{
			get { return ((GeCurve)m_geometry).closed; }
		}
		public Dramelia.GbHatching hatching
		{
			get
			{
				return m_hatching;
			}
			set
			{
				m_hatching = value;
			}
		}

		public override Dramelia.StPL.StObject postCopy()
		{
			base.postCopy();
			GbHatching h = null;
			if (this.m_hatching != null)
			{
				h = (GbHatching)this.m_hatching.Clone();
				this.m_hatching = h;
				h.reset();
			}
			return this;
		}
		public override void displayOn(Dramelia.GbGraphicsContext gc, Dramelia.GbGraphicsWork buffer)
		{ 
			int objectID;
			Dramelia.GbBrush brush = null;
			// During picking the id is set only when it is non-negative, and the geometry is then
			// drawn with no pen.
			if (gc.isPicking)
			{
				objectID = base.m_objectID.m_number;
				if (objectID >= 0)
				{
					gc.setPickingId(objectID);
				}
			}
			if (gc.grayMode == false)
			{
				// A brush is made only outside gray mode and only under a Parallel2D projection;
				// in every other case brush stays null.
				if (gc.projection.m_projectionType == ProjectionType.Parallel2D)
				{
					brush = base.drawingBrush(gc);
				}
			}
			if (gc.isPicking)
			{
				m_geometry.displayOn(gc, buffer, null, brush);
			}
			else
			{
				Dramelia.GraphicsPen drawingPen = base.drawingPen(gc);
				// Without hatching, or in highlight mode, only the outline is drawn, with both pen
				// and brush.
				if (m_hatching == null)
				{
					m_geometry.displayOn(gc, buffer, drawingPen, brush);
				}
				else if (gc.highlightMode)
				{
					m_geometry.displayOn(gc, buffer, drawingPen, brush);
				}
				else if (m_hatching.type() == 5)
				{
					// For hatching type 5 under Parallel2D, the geometry is expanded into the
					// buffer at the projection's pixel accuracy, moved by the joint matrix when
					// there is one, and filled by displayGradation; under other projections no
					// fill is drawn.
					if (gc.projection.m_projectionType == ProjectionType.Parallel2D)
					{
						Dramelia.GbProjection projection = gc.projection;
						m_geometry.expand(buffer, 0, projection.m_pixelAccuracy);
						Dramelia.Ge3dMatrix jointMatrix = getJointMatrix(gc.projection);
						if (jointMatrix != null)
						{
							buffer.transformBy(jointMatrix);
						}
						buffer.displayGradation(gc, m_hatching);
					}
					// An area hatching suppresses the outline; otherwise the outline is drawn with
					// the pen but no brush.
					if (m_hatching.isArea == false)
					{
						m_geometry.displayOn(gc, buffer, drawingPen, null);
					}
				}
				else
				{
					// For other hatching types the outline is drawn first unless isArea is set,
					// then the hatch lines are expanded from the 2D or 3D curve into the buffer
					// from index 0 and drawn as a polyline with the same pen.
					if (m_hatching.isArea == false)
					{
						m_geometry.displayOn(gc, buffer, drawingPen, brush);
					}
					if (m_geometry.is2d())
					{
						m_hatching.expand(this.curve2D, buffer, 0);
					}
					else
					{
						m_hatching.expand(this.curve3D, buffer, 0);
					}
					buffer.displayPolyline(gc, drawingPen);
				}
				// The pen is disposed inside the non-picking branch, the only branch that creates
				// one; the brush is disposed after both branches.
				System.IDisposable object2 = drawingPen as System.IDisposable;
				if (object2 != null)
				{
					object2.Dispose();
				}
			}
			if (brush != null)
			{
				System.IDisposable object4 = brush as System.IDisposable;
				if (object4 != null)
				{
					object4.Dispose();
				}
			}
		}
		public override void renderEdge(Dramelia.GlRenderingContext rc, Dramelia.GbGraphicsWork buffer, Dramelia.GraphicsPen pen, bool enableBreak)
		{
			Dramelia.GbHatching hatching = m_hatching;
			// The outline is rendered when there is no hatching, when the hatching is not an area,
			// or in highlight mode; an area hatching outside highlight mode renders only its hatch
			// lines.
			if (hatching == null)
			{
				m_geometry.renderEdge(rc, buffer, pen, enableBreak);
			}
			else if ((hatching.isArea == false) || rc.highlightMode)
			{
				m_geometry.renderEdge(rc, buffer, pen, enableBreak);
			}
			if (m_hatching != null)
			{
				if (m_geometry.is2d())
				{
					m_hatching.expand(this.curve2D, buffer, 0);
				}
				else
				{
					m_hatching.expand(this.curve3D, buffer, 0);
				}
				buffer.renderPolyline(rc, pen, enableBreak);
			}
		}
		public override void renderEdge(Dramelia.GlRenderingContext rc, Dramelia.GbGraphicsWork buffer, bool enableBreak)
		{
			// Under SolidRendering, edges of closed curves are skipped; open curves and every
			// other presentation use the base edge rendering.
			if ((rc.presentation != PresentationType.SolidRendering) || (!((GeCurve)m_geometry).closed))
			{
				base.renderEdge(rc, buffer, enableBreak);
			}
		}
		public override bool parametric(Dramelia.GbParametricParam param)
		{
			// If the base parameters fail, the hatching is left untouched. Otherwise the
			// hatching's position origin is passed by reference so that parametricPoint can move
			// it.
			if (base.parametric(param) == false)
			{
				return false;
			}
			Dramelia.GbHatching h = m_hatching;
			if (h != null)
			{
				return param.parametricPoint(ref h.position.t);
			}
			return true;
		}
		public override void transformBy(Ge3dMatrix m)
		{
			base.transformBy(m);
			// The hatching receives the same matrix after the base geometry, so the two stay
			// aligned; the other transformBy and translateBy overloads follow the same pattern.
			Dramelia.GbHatching schedule = m_hatching;
			if (schedule != null)
			{
				schedule.transformBy(m);
			}
		}
		public override void transformBy(Ge2dMatrix m)
		{
			base.transformBy(m);
			Dramelia.GbHatching schedule = m_hatching;
			if (schedule != null)
			{
				schedule.transformBy(m);
			}
		}
		public override void translateBy(ref Ge3dPoint v)
		{
			base.translateBy(ref v);
			Dramelia.GbHatching da = m_hatching;
			if (da != null)
			{
				da.translateBy(ref v);
			}
		}
		public override void translateBy(ref Ge2dPoint v)
		{
			base.translateBy(ref v);
			Dramelia.GbHatching da = m_hatching;
			if (da != null)
			{
				da.translateBy(ref v);
			}
		}
		public override void setGripPoints(Dramelia.Ge3dPoint[] points, int[] flags)
		{
			base.setGripPoints(points, flags);
			Dramelia.GbHatching da = m_hatching;
			if (da != null)
			{
				// After grips reshape the curve, the hatching is reset rather than transformed.
				da.reset();
			}
		}
		public override System.Collections.Generic.List<GbObject> explode()
		{
			Dramelia.GbGeometry geometry;
			System.Collections.Generic.List<GbObject> _return;
			// The split follows the geometry's dimension, using curve2D for 2D and curve3D
			// otherwise. A null list from the geometry makes this method return null, and an empty
			// list gives an empty result.
			if (m_geometry.is2d())
			{
				System.Collections.Generic.List<Dramelia.Ge2dCurve> list = this.curve2D.explode();
				if (list == null)
				{
					return null;
				}
				_return = new System.Collections.Generic.List<Dramelia.GbObject>(list.Count);
				System.Collections.Generic.List<Dramelia.Ge2dCurve>.Enumerator enumerator = list.GetEnumerator();
				if (enumerator.MoveNext())
				{
					do
					{
						geometry = Dramelia.GbGeometry.FromGeometry(enumerator.Current);
						// Each piece is wrapped as a new geometry object and given this curve's
						// properties, including its own reset clone of the hatching.
						this.copyToProperty(geometry);
						_return.Add(geometry);
					}
					while (enumerator.MoveNext());
				}
			}
			else
			{
				System.Collections.Generic.List<Dramelia.Ge3dCurve> __list_1 = this.curve3D.explode();
				if (__list_1 == null)
				{
					return null;
				}
				_return = new System.Collections.Generic.List<Dramelia.GbObject>(__list_1.Count);
				System.Collections.Generic.List<Dramelia.Ge3dCurve>.Enumerator __enumerator_1 = __list_1.GetEnumerator();
				if (__enumerator_1.MoveNext())
				{
					do
					{
						geometry = Dramelia.GbGeometry.FromGeometry(__enumerator_1.Current);
						this.copyToProperty(geometry);
						_return.Add(geometry);
					}
					while (__enumerator_1.MoveNext());
				}
			}
			return _return;
		}
		public override void writeObject(Dramelia.StPL.ObjectWriter writer)
		{
			base.writeObject(writer);
			// The layout is a 7-bit encoded 0, a presence flag, then the hatching when present;
			// readObject reads the same fields in the same order.
			writer.write7BitEncodedInt(0);
			if (this.m_hatching != null)
			{
				writer.write(true);
				writer.write(this.m_hatching, true);
			}
			else
			{
				writer.write(false);
			}
		}
		public override void readObject(Dramelia.StPL.ObjectReader reader)
		{
			base.readObject(reader);
			// Models with reading version 2 or lower carry no hatching data, so nothing is read
			// and m_hatching keeps its current value. Otherwise the leading integer is read and
			// discarded.
			if (((GbModel)reader.model).readingVersion > 2)
			{
				reader.read7BitEncodedInt();
				if (reader.readBoolean())
				{
					this.m_hatching = (GbHatching)reader.read();
				}
			}
		}
	}

}
