using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dramelia.StPL;
using System.Reflection;
using System.IO;

namespace Dramelia
{
	/// <summary>
	/// Path replicator of Dramelia
	/// </summary>
	/// <remarks>include a path object as an automatic object</remarks>
	[DefaultMember("Item")]
	public class GbPathReplicator : GbLinkedComposite
	{
		/// <summary>
		/// mode
		/// </summary>
		protected int m_mode;

		/// <summary>
		/// number of replication
		/// </summary>
		protected int m_count;

		/// <summary>
		/// rounding type of the step
		/// </summary>
		protected int m_step_rounding_type;

		/// <summary>
		/// skip head
		/// </summary>
		protected bool m_skip_head;

		/// <summary>
		/// skip tail
		/// </summary>
		protected bool m_skip_tail;

		/// <summary>
		/// size of the step
		/// </summary>
		protected double m_step;

		/// <summary>
		/// factor of replication
		/// </summary>
		protected double m_replication;

		/// <summary>
		/// default value
		/// </summary>
		protected double m_defaultValue;

		/// <summary>
		/// lower limit
		/// </summary>
		protected double m_lowerLimit;

		/// <summary>
		/// upper limit
		/// </summary>
		protected double m_upperLimit;

		/// <summary>
		/// eable lower
		/// </summary>
		protected bool m_enableLower;

		/// <summary>
		/// enable upper
		/// </summary>
		protected bool m_enableUpper;

		/// <summary>
		/// copy the object
		/// </summary>
		/// <returns>the object</returns>
		public GbPathReplicator copy()
		{
			return (GbPathReplicator)this.Clone();
		}

		/// <summary>
		/// clone the object
		/// </summary>
		/// <returns>the object</returns>
		public GbPathReplicator clone()
		{
			return (GbPathReplicator)this.MemberwiseClone();
		}

		/// <summary>
		/// constructor
		/// </summary>
		public GbPathReplicator()
		{
#pragma warning disable 0219
			bool ok = false;
#pragma warning restore 0219
			try {
				m_mode = 0;
				m_count = 5;
				m_step_rounding_type = 0;
				m_skip_head = false;
				m_skip_tail = false;
				m_step = 500.0;
				m_replication = 1.0;
				m_defaultValue = 1.0;
				m_lowerLimit = 0.0;
				m_upperLimit = 2.0;
				m_enableLower = false;
				m_enableUpper = false;
				ok = true;
			}
			finally {
				if (!ok) {
					Dispose(true);
				}
			}
		}

		/// <summary>
		/// test whether the object is a parametric object
		/// </summary>
		/// <returns>whether the object is a parametric object</returns>
		public override bool isParametric()
		{
			return true;
		}

		/// <summary>
		/// test whether the object is a path replicator
		/// </summary>
		/// <returns>whether the object is a path replicator</returns>
		public override bool isPathReplicator()
		{
			return true;
		}

		/// <summary>
		/// object type
		/// </summary>
		public override ObjectType objectType {
			get {
				return ObjectType.PathReplicator;
			}
		}

		/// <summary>
		/// after process for copy
		/// </summary>
		/// <returns></returns>
		public override StObject postCopy()
		{
			base.postCopy();
			return this;
		}

		/// <summary>
		/// mode
		/// </summary>
		public int mode {
			get {
				return m_mode;
			}
			set {
				m_mode = value;
			}
		}

		/// <summary>
		/// number
		/// </summary>
		public int count {
			get {
				return m_count;
			}
			set {
				m_count = value;
			}
		}

		/// <summary>
		/// rounding type of the step
		/// </summary>
		public int step_rounding_type {
			get {
				return m_step_rounding_type;
			}
			set {
				m_step_rounding_type = value;
			}
		}

		/// <summary>
		/// skip the head 
		/// </summary>
		public bool skip_head {
			get {
				return m_skip_head;
			}
			set {
				m_skip_head = value;
			}
		}

		/// <summary>
		/// skip the tail
		/// </summary>
		public bool skip_tail {
			get {
				return m_skip_tail;
			}
			set {
				m_skip_tail = value;
			}
		}

		/// <summary>
		/// step
		/// </summary>
		public double step {
			get {
				return m_step;
			}
			set {
				m_step = value;
			}
		}

		/// <summary>
		/// replication
		/// </summary>
		public double replication {
			get {
				return m_replication;
			}
			set {
				m_replication = value;
			}
		}

		/// <summary>
		/// default value
		/// </summary>
		public double defaultValue {
			get {
				return m_defaultValue;
			}
			set {
				m_defaultValue = value;
			}
		}

		/// <summary>
		/// lower limit
		/// </summary>
		public double lowerLimit {
			get {
				return m_lowerLimit;
			}
			set {
				m_lowerLimit = value;
			}
		}

		/// <summary>
		/// upper limit
		/// </summary>
		public double upperLimit {
			get {
				return m_upperLimit;
			}
			set {
				m_upperLimit = value;
			}
		}

		/// <summary>
		/// enable lower
		/// </summary>
		public bool enableLower {
			get {
				return m_enableLower;
			}
			set {
				m_enableLower = value;
			}
		}

		/// <summary>
		/// enable upper
		/// </summary>
		public bool enableUpper {
			get {
				return m_enableUpper;
			}
			set {
				m_enableUpper = value;
			}
		}

		/// <summary>
		/// replicate
		/// </summary>
		/// <returns>replicated object</returns>
		public GbPathReplicated doReplicate()
		{
			GbPathReplicated r = null;
			GbGroup g = null;
			// Old copies are removed first so makeGroup below copies only the source children and
			// not earlier output.
			deleteReplicated();
			// The path is the sibling just before this object, not a child of it.
			GbObject obj = prev();
 
			if (obj != null && obj.isCurve()) {
				// Replication runs only on an open curve directly before this object in its list,
				// and only when the replication factor is not close to zero; otherwise r stays
				// null and callers fall back to drawing the children themselves.
				if (!((GbGeometry)obj).curve3D.closed && Math.Abs(m_replication) > 0.000001) {
					// The template group is built before createReplicated adds the new holder, so
					// the holder is never copied into its own template.
					g = makeGroup();
					double offset = 0.0;
					r = createReplicated();
					double totalLength = 0.0;
					// The curve is measured as a polyline; totalLength is the sum of its segment
					// lengths, and offsets are measured along the same segments.
					Ge3dPoint[] pts = ((GbGeometry)obj).curve3D.asLineSegments();
					int num = pts.Length;
					for (int ix = 0; ix < num - 1; ++ix) {
						totalLength += pts[ix].distance(ref pts[ix + 1]);
					}

					double delta = computeDelta(totalLength);

					// listCount counts all descendants, r included; r has no copies yet. equals_path
					// takes r's copies off the same count later, so the two sides match.
					r.SourceCount = listCount - r.listCount;
					r.Mode = m_mode;
					r.Count = m_count;
					r.StepRoundingType = m_step_rounding_type;
					r.SkipHead = m_skip_head;
					r.SkipTail = m_skip_tail;
					r.Step = m_step;
					r.Replication = m_replication;
					r.ControlPoints = (Ge3dPoint[])pts.Clone(); // a copy: rounding type 3 lengthens pts below

					if (m_mode == 0) {
						// Count mode places (int)(count * replication) copies spaced evenly from
						// the start to the end, e.g. count 5, replication 1.0 and length 1000 give
						// delta 250 and copies at 0, 250, 500, 750 and 1000.
						int num2 = (int)(m_count * m_replication);
						for (int ix = 0; ix < num2; ++ix) {
							// A skipped end still advances the offset, so the remaining copies
							// keep their positions instead of closing the gap.
							if (m_skip_head && ix == 0) {
								offset += delta;
								continue;
							}

							if (m_skip_tail && ix == num2 - 1) {
								offset += delta;
								continue;
							}

							GbGroup g2 = (GbGroup)g.Clone();
							Ge3dPoint gp = computePointOffsetBy(pts, offset);
							// computePointOffsetBy returns a displacement from the first path
							// point, so the source shapes are expected to sit at the start of the
							// path.
							g2.translateBy(ref gp);
							addObjectOfGroup(r, g2);
							offset += delta;
						}
					} else {
						// Rounding type 3 extends the last segment so the length becomes a whole
						// number of steps, e.g. length 1100 with step 500 adds 400 and gives
						// length 1500. Only pts changes; ControlPoints keeps the path as it is.
						if (m_step_rounding_type == 3) {
							double step = m_step * m_replication;
							double mod = totalLength % step;
							if (mod > 0.000001) {
								double offset2 = step - mod;
								Ge3dLine line = new Ge3dLine(ref pts[num - 2], ref pts[num - 1]);
								line.setLength(line.length() + offset2);
								Ge3dPoint ep = line.endPoint;
								pts[num - 1] = ep;
								totalLength += offset2;
							}
						}

						// The tolerance lets a copy fall exactly on the end point even with
						// floating-point error. The loop ends only because computeDelta never
						// returns zero in step mode.
						while (totalLength - offset > -0.000001) {
							if (m_skip_head && offset < 0.000001) {
								offset += delta;
								continue;
							}

							// The tail is the copy after which no full delta is left before the
							// end of the path.
							if (m_skip_tail && totalLength - offset - delta <= -0.000001) {
								offset += delta;
								continue;
							}

							GbGroup g2 = (GbGroup)g.Clone();
							Ge3dPoint gp = computePointOffsetBy(pts, offset);
							g2.translateBy(ref gp);
							addObjectOfGroup(r, g2);
							offset += delta;
						}
					}
				}
			}

			// The template group is used only as a source for clones and is disposed here,
			// including when no copy was made.
			if (g != null) {
				g.Dispose();
			}

			// The rebuild flag is cleared after each replication, so makeReplicated reuses this
			// result until the flag is set again.
			rebuild = false;
			return r;
		}

		/// <summary>
		/// find the replicated object
		/// </summary>
		/// <returns>the replicated object or nil</returns>
		public GbPathReplicated findReplicated()
		{
			foreach (GbObject obj in this) {
				if (obj.isPathReplicated()) {
					return (GbPathReplicated)obj;
				}
			}

			return null;
		}

		/// <summary>
		/// make the replicated object
		/// </summary>
		/// <returns>the replicated object or nil</returns>
		/// <remarks>reuse the replicated object</remarks>
		public GbPathReplicated makeReplicated()
		{
			GbPathReplicated r;
			// Without a rebuild request, the stored copies are reused as long as equals_path
			// reports that they still match this object's settings.
			if (!rebuild) {
				GbPathReplicated r2 = findReplicated();
				if (r2 == null || !r2.equals_path(this)) {
					r2 = doReplicate();
				}
				r = r2;
			} else {
				r = doReplicate();
			}

			if (r != null) {
				// Visibility and state changes on the source children are applied to every copy
				// each time the copies are fetched, including reused ones.
				assignStateFrom(r);
			}

			return r;
		}

		/// <summary>
		/// delete the replicated object
		/// </summary>
		public void deleteReplicated()
		{
			// The list is walked backwards with the previous link saved first, so removing the
			// current object does not break the walk. Nested replicators are cleared recursively.
			GbObject obj = last();
			
			while (obj != null) {
				GbObject obj2 = obj.prev();
				if (obj.isPathReplicator()) {
					((GbPathReplicator)obj).deleteReplicated();
				} else if (obj.isPathReplicated()) {
					obj.remove();
				}
			
				obj = obj2;
			}
		}

		/// <summary>
		/// explode to list of general objects
		/// </summary>
		/// <returns>list of objects or nil</returns>
		public override List<GbObject> explode()
		{
			List<GbObject> list = new List<GbObject>();
			foreach (GbObject obj in this) {
				if (obj.isComposite()) {
					List<GbObject> list2 = obj.explode();
					if (list2 == null) {
						continue;
					}

					foreach (GbObject obj2 in list2) {
						list.Add(obj2);
					}
				} else {
					list.Add(obj.copy());
				}
			}

			List<GbObject> _list;
			// An empty result is returned as null, not as an empty list.
			if (list.Count == 0) {
				_list = null;
			} else {
				_list = list;
			}

			return _list;
		}

		/// <summary>
		/// This function determines the distance spanned by the supplied curve and stores that information in the supplied box.
		/// </summary>
		/// <param name="box">The Ge3dBox structure to store the results in.</param>
		/// <param name="projection">The projection onto which you want to fit the curve. If this parameter is null, then no projection is performed and the curve remains in whatever coordinate system it was in when it was initially created.</param>
		/// <remarks>
		/// The supplied box is not cleared, and new coordinates are included with the existing bounds.
		/// </remarks>
		public override void boundingBox(Ge3dBox box, GbProjection projection)
		{
			GbPathReplicated obj = makeReplicated();
			if (obj != null) {
				GbModel model = m_model;
				// While this object is the group being edited, the copies are hidden and the
				// source children are shown instead. The same pattern is used by every drawing
				// method below.
				if (model != null && model.currentGroup == this) {
					obj.isVisible = false;
					base.boundingBox(box, projection);
					obj.isVisible = true;
				} else {
					obj.boundingBox(box, projection);
				}
			} else {
				base.boundingBox(box, projection);
			}
		}

		/// <summary>
		/// mirror about a line
		/// </summary>
		/// <param name="m">tranformation matrix</param>
		public override void mirrorBy(Ge3dMatrix m)
		{
			base.mirrorBy(m);
			GbObject obj = prev();
			if (obj != null && obj.isCurve()) {
				((GbGeometry)obj).reversed();
			}
		}

		/// <summary>
		/// display all objects
		/// </summary>
		/// <param name="gc">graphics context</param>
		/// <param name="buffer">buffer for display</param>
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
		{
			GbPathReplicated obj = makeReplicated();
			if (obj != null) {
				GbModel model = m_model;
				if (model != null && model.currentGroup == this) {
					obj.isVisible = false;
					base.displayOn(gc, buffer);
					obj.isVisible = true;
				} else {
					obj.displayOn(gc, buffer);
				}
			} else {
				base.displayOn(gc, buffer);
			}
		}

		/// <summary>
		/// display all texts
		/// </summary>
		/// <param name="gc">graphics context</param>
		/// <param name="buffer">buffer for display</param>
		public override void displayText(GbGraphicsContext gc, GbGraphicsWork buffer)
		{
			GbPathReplicated obj = makeReplicated();
			if (obj != null) {
				GbModel model = m_model;
				if (model != null && model.currentGroup == this) {
					obj.isVisible = false;
					base.displayText(gc, buffer);
					obj.isVisible = true;
				} else {
					obj.displayText(gc, buffer);
				}
			} else {
				base.displayText(gc, buffer);
			}
		}

		/// <summary>
		/// render all vertices
		/// </summary>
		/// <param name="rc">rendering context</param>
		/// <param name="buffer">buffer</param>
		public override void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
		{
			GbPathReplicated obj = makeReplicated();
			if (obj != null) {
				GbModel model = m_model;
				if (model != null && model.currentGroup == this) {
					obj.isVisible = false;
					base.renderOn(rc, buffer);
					obj.isVisible = true;
				} else {
					obj.renderOn(rc, buffer);
				}
			} else {
				base.renderOn(rc, buffer);
			}
		}

		/// <summary>
		/// render all texts
		/// </summary>
		/// <param name="rc">rendering context</param>
		/// <param name="buffer">render buffer</param>
		public override void renderText(GlRenderingContext rc, GbGraphicsWork buffer)
		{
			GbPathReplicated obj = makeReplicated();
			if (obj != null) {
				GbModel model = m_model;
				if (model != null && model.currentGroup == this) {
					obj.isVisible = false;
					base.renderText(rc, buffer);
					obj.isVisible = true;
				} else {
					obj.renderText(rc, buffer);
				}
			} else {
				base.renderText(rc, buffer);
			}
		}

		/// <summary>
		/// render frame
		/// </summary>
		/// <param name="rc">rendering context</param>
		/// <param name="buffer">render buffer</param>
		/// <param name="pen">pen</param>
		/// <param name="enableBreak">whether enable break point</param>
		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
		{
			GbPathReplicated obj = makeReplicated();
			if (obj != null) {
				GbModel model = m_model;
				if (model != null && model.currentGroup == this) {
					obj.isVisible = false;
					base.renderEdge(rc, buffer, pen, enableBreak);
					obj.isVisible = true;
				} else {
					obj.renderEdge(rc, buffer, pen, enableBreak);
				}
			} else {
				base.renderEdge(rc, buffer, pen, enableBreak);
			}
		}

		/// <summary>
		/// render frame
		/// </summary>
		/// <param name="rc">rendering context</param>
		/// <param name="buffer">render buffer</param>
		/// <param name="enableBreak">whether enable break point</param>
		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, bool enableBreak)
		{
			GbPathReplicated obj = makeReplicated();
			if (obj != null) {
				GbModel model = m_model;
				if (model != null && model.currentGroup == this) {
					obj.isVisible = false;
					base.renderEdge(rc, buffer, enableBreak);
					obj.isVisible = true;
				} else {
					obj.renderEdge(rc, buffer, enableBreak);
				}
			} else {
				base.renderEdge(rc, buffer, enableBreak);
			}
		}

		/// <summary>
		/// write to the writer
		/// </summary>
		/// <param name="writer">object writer</param>
		public override void writeObject(ObjectWriter writer)
		{
			// The generated copies are detached before the base writes the children, so they are
			// not saved. They are added back afterwards.
			GbPathReplicated obj = findReplicated();
			if (obj != null) {
				obj.unlink();
			}

			base.writeObject(writer);
			if (obj != null) {
				base.add(obj);
			}

			// This format number controls the reader below. Version 1 added the limits and enable
			// flags, and version 2 added the default value, so new fields must come at the end
			// with a higher number.
			writer.write7BitEncodedInt(2);
			writer.write7BitEncodedInt(m_mode);
			writer.write7BitEncodedInt(m_count);
			writer.write7BitEncodedInt(m_step_rounding_type);
			writer.writer.Write(m_skip_head);
			writer.writer.Write(m_skip_tail);
			writer.writer.Write(m_step);
			writer.writer.Write(m_replication);
			writer.writer.Write(m_lowerLimit);
			writer.writer.Write(m_upperLimit);
			writer.writer.Write(m_enableLower);
			writer.writer.Write(m_enableUpper);
			writer.writer.Write(m_defaultValue);
		}

		/// <summary>
		/// read from the reader
		/// </summary>
		/// <param name="reader">object reader</param>
		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);
			int version = reader.read7BitEncodedInt();
			m_mode = reader.read7BitEncodedInt();
			m_count = reader.read7BitEncodedInt();
			m_step_rounding_type = reader.read7BitEncodedInt();
			m_skip_head = reader.reader.ReadBoolean();
			m_skip_tail = reader.reader.ReadBoolean();
			m_step = reader.reader.ReadDouble();
			m_replication = reader.reader.ReadDouble();
			// Older data without these fields keeps the values set by the constructor.
			if (version > 0) {
				m_lowerLimit = reader.reader.ReadDouble();
				m_upperLimit = reader.reader.ReadDouble();
				m_enableLower = reader.reader.ReadBoolean();
				m_enableUpper = reader.reader.ReadBoolean();
			}

			if (version > 1) {
				m_defaultValue = reader.reader.ReadDouble();
			}
		}

		/// <summary>
		/// write the block to the speed file
		/// </summary>
		/// <param name="writer">BinaryWriter</param>
		/// <returns>whether successful</returns>
		public override bool writeSpeedBlock(BinaryWriter writer)
		{
			// As in writeObject the copies are detached first, so the base (which writes this
			// object and then its children) saves the source children once and no copies.
			GbPathReplicated obj = findReplicated();
			if (obj != null) {
				obj.unlink();
			}

			base.writeSpeedBlock(writer);

			if (obj != null) {
				base.add(obj);
			}

			return true;
		}

		/// <summary>
		/// write to the speed file
		/// </summary>
		/// <param name="writer">speed writer</param>
		public override void writeToSpeed(BinaryWriter writer)
		{
#pragma warning disable 0219
			BinaryWriter writer2 = null;
#pragma warning restore 0219
			MemoryStream stream = null;
			base.writeToSpeed(writer);
			try {
				stream = new MemoryStream(96);
				BinaryWriter writer3 = new BinaryWriter(stream, StSystem.Encoding);
				try {
					writer2 = writer3;
					StObject.Write7BitEncodedInt(writer2, m_mode);
					StObject.Write7BitEncodedInt(writer2, m_count);
					StObject.Write7BitEncodedInt(writer2, m_step_rounding_type);
					writer2.Write(m_skip_head);
					writer2.Write(m_skip_tail);
					writer2.Write(m_step);
					writer2.Write(m_replication);
					writer2.Write(m_lowerLimit);
					writer2.Write(m_upperLimit);
					writer2.Write(m_enableLower);
					writer2.Write(m_enableUpper);
					writer2.Write(m_defaultValue);
					// The fields are written into a separate block, so a reader can skip this
					// block or read only part of it.
					StObject.WriteToBlock(writer2, writer);
				}
				finally {
					((IDisposable)writer2).Dispose();
				}
			}
			finally {
				((IDisposable)stream).Dispose();
			}
		}

		/// <summary>
		/// read from the speed file
		/// </summary>
		/// <param name="reader">speed reader</param>
		/// <param name="model">model</param>
		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
#pragma warning disable 0219
			BinaryReader reader2 = null;
#pragma warning restore 0219
			MemoryStream stream = null;
			base.readFromSpeed(reader, model);
			int count = StObject.Read7BitEncodedInt(reader);
			// The whole block is read before it is parsed, so a shorter older block cannot cause
			// reads past its end in the outer stream.
			byte[] buffer = reader.ReadBytes(count);
			try {
				stream = new MemoryStream(buffer);
				BinaryReader reader3 = new BinaryReader(stream, StSystem.Encoding);
				try {
					reader2 = reader3;
					try {
						m_mode = StObject.Read7BitEncodedInt(reader2);
						m_count = StObject.Read7BitEncodedInt(reader2);
						m_step_rounding_type = StObject.Read7BitEncodedInt(reader2);
						m_skip_head = reader2.ReadBoolean();
						m_skip_tail = reader2.ReadBoolean();
						m_step = reader2.ReadDouble();
						m_replication = reader2.ReadDouble();
						m_lowerLimit = reader2.ReadDouble();
						m_upperLimit = reader2.ReadDouble();
						m_enableLower = reader2.ReadBoolean();
						m_enableUpper = reader2.ReadBoolean();
						m_defaultValue = reader2.ReadDouble();
					}
					catch (EndOfStreamException) {
					}
				}
				finally {
					((IDisposable)reader2).Dispose();
				}
			}
			finally {
				((IDisposable)stream).Dispose();
			}
		}

		/// <summary>
		/// compute the delta
		/// </summary>
		/// <param name="dv">dv</param>
		/// <returns></returns>
		double computeDelta(double dv)
		{
			double dv2;
			if (m_mode == 0) {
				// The divisor is one less than the copy count, so copies land on both ends. With
				// one copy the divisor becomes 1, and delta equals the whole length.
				int num = (int)(m_count * m_replication) - 1;
				if (Math.Abs(num) < 0.000001) {
					num = 1;
				}

				dv2 = dv / num;
			} else {
				dv2 = m_step * m_replication;
				// A step near zero is replaced by 1.0 so the step-mode loop always moves forward.
				if (Math.Abs(dv2) < 0.000001) {
					dv2 = 1.0;
				}

				if (dv > dv2) {
					int num2 = (int)(dv / dv2);
					// Rounding type 1 stretches the step to fit a whole number of steps, e.g.
					// length 1100 with step 500 gives 550. Type 2 shrinks it to use one more step,
					// giving 366.67. Other types keep the step as it is.
					if (dv % dv2 > 0.000001 && num2 != 0) {
						switch (m_step_rounding_type) {
							case 1:
								dv2 = dv / num2;
								break;
							case 2:
								dv2 = dv / (num2 + 1);
								break;
							default:
								break;
						}
					}
				} else {
					// If the path has length but is not longer than one step, rounding type 2 uses
					// the path length as the step, so copies fall on both ends.
					if (m_step_rounding_type == 2 && dv > 0.000001) {
						dv2 = dv;
					}
				}
			}

			return dv2;
		}

		/// <summary>
		/// copute the point offset by offset
		/// </summary>
		/// <param name="pts">base points</param>
		/// <param name="offset">offset</param>
		/// <returns>point</returns>
		Ge3dPoint computePointOffsetBy(Ge3dPoint[] pts, double offset)
		{
			double fm = 0.0;
			int num = pts.Length;
			int ix;
			int jx;
			for (ix = 0, jx = num - 1; ix < jx; ++ix) {
				Ge3dPoint p1 = pts[ix];
				int jx2 = ix + 1;
				double fd = p1.distance(ref pts[jx2]);
				double fm2 = fd + fm;
				// A segment of zero length at the offset would divide by zero here.
				if (!(offset > fm2)) {
					Ge3dLine line = new Ge3dLine(ref pts[ix], ref pts[ix + 1]);
					double t = (offset - fm) / fd;
					Ge3dPoint p2 = line.coordinatesAt(t);
					return p2 - pts[0];
				}

				fm = fm2;
			}

			// return the last point
			return pts[jx] - pts[0];
		}

		/// <summary>
		/// make group
		/// </summary>
		/// <returns></returns>
		GbGroup makeGroup()
		{
			GbGroup group = new GbGroup();
			foreach (GbObject obj in this) {
				GbObject obj2 = obj.copy();
				group.add(obj2);
			}

			return group;
		}

		/// <summary>
		/// make path replicated object
		/// </summary>
		/// <remarks>not assign path</remarks>
		/// <returns></returns>
		GbPathReplicated createReplicated()
		{
			GbPathReplicated replicated = new GbPathReplicated();
			add(replicated);
			((GbEntity)this).copyToProperty(replicated);
			return replicated;
		}

		/// <summary>
		/// add object of group as repiicated object
		/// </summary>
		/// <param name="replicated">replicated object</param>
		/// <param name="other">other object</param>
		void addObjectOfGroup(GbPathReplicated replicated, GbGroup other)
		{
			replicated.add(other);
			// Bit 0 of m_state hides copies in 2D views, and bit 1 hides them in 3D views.
			other.isVisible2D = (m_state & 1) == 0;
			other.isVisible3D = ((m_state >> 1) & 1) == 0;
		}

		/// <summary>
		/// assign the state
		/// </summary>
		/// <param name="replicated">replicated objects</param>
		void assignStateFrom(GbPathReplicated replicated)
		{
			foreach (GbObject obj in replicated) {
				GbComposite group = (GbComposite)obj;
				GbObject obj2 = this.first();
				GbObject obj3 = group.first();
				// Children are paired by position, so each copy must keep the same child order as
				// this object.
				while (obj2 != null && obj3 != null) {
					obj3.state = obj2.state;
					obj2 = obj2.next();
					obj3 = obj3.next();
				}
			}
		}
	}

}
