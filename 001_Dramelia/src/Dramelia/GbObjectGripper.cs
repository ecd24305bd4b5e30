/*
 * Collects the editable grip points of a set of drawing objects, lets the user pick some of them
 * with a screen rectangle, moves the picked ones and writes them back to their objects. initialize
 * fills m_points, one entry per object, and keeps an untouched copy in m_copyPoints; pickPoints
 * then records in m_indexes which points of each entry fall inside the rectangle. translateBy
 * moves only those points, always starting again from the copy, and flash pushes them into the
 * objects. While m_indexes is null, both do nothing. displayOn draws the handles and, for NURBS
 * geometry, a dotted control net.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
namespace Dramelia
{
	public class GbObjectGripper : Dramelia.StPL.StObject
	{
		/// <summary>
		/// Current grip points, one entry per object; the position of an entry matches the same
		/// position in m_copyPoints and m_indexes.
		/// </summary>
		protected List<KeyValuePair<GbObjectID, Ge3dPoint[]>> m_points;

		/// <summary>
		/// Grip points as they were at initialize, used by translateBy to restore positions before
		/// each move.
		/// </summary>
		protected List<KeyValuePair<GbObjectID, Ge3dPoint[]>> m_copyPoints;

		/// <summary>
		/// For each entry of m_points, the indexes of its picked points (possibly an empty array);
		/// null when nothing is picked.
		/// </summary>
		protected List<int[]> m_indexes;

		public GbObjectGripper Duplicate()
		{
			return (GbObjectGripper)Clone();
		}

		public GbObjectGripper clone()
		{
			return (GbObjectGripper)MemberwiseClone();
		}
		public GbObjectGripper()
		{
			m_points = null;
			m_copyPoints = null;
			m_indexes = null;
		}
		/// <summary>
		/// Composites such as layers and groups are flattened by AddGripPoints, so the list may
		/// hold more or fewer entries than the input.
		/// </summary>
		public virtual void initialize(List<GbObject> list)
		{
			var kvs = new List<KeyValuePair<GbObjectID, Ge3dPoint[]>>(list.Count);
			List<KeyValuePair<GbObjectID, Ge3dPoint[]>> gpoints;
			foreach (GbObject obj in list)
			{
				AddGripPoints(kvs, obj);
			}
			m_points = kvs;
			m_copyPoints = null;
			gpoints = m_points;
			if (gpoints != null)
			{
				var kvs2 = new List<KeyValuePair<GbObjectID, Ge3dPoint[]>>(gpoints.Count);
				m_copyPoints = kvs2;
				CopyPoints(kvs2, m_points);
			}
		}
		public virtual void initialize(GbSelection selection)
		{
			// The selection may return null, in which case m_copyPoints also stays null.
			List<KeyValuePair<GbObjectID, Ge3dPoint[]>> kvs = selection.getGripPoints();
			m_points = kvs;
			m_copyPoints = null;
			if (kvs != null)
			{
				var kvs2 = new List<KeyValuePair<GbObjectID, Ge3dPoint[]>>(kvs.Count);
				m_copyPoints = kvs2;
				CopyPoints(kvs2, m_points);
			}
		}
		public void release()
		{
			m_points = null;
			m_copyPoints = null;
			m_indexes = null;
		}
		public void translateBy(ref Ge3dPoint aPoint)
		{
			System.Diagnostics.Debug.Assert(m_points != null);
			// The points are reset from the copy first, so the offset is absolute rather than
			// cumulative: calls with (10,0,0) and then (20,0,0) leave the picked points 20 from
			// their start, not 30.
			if (m_indexes != null)
			{
				CopyPoints(m_points, m_copyPoints);
                Ge3dMatrix m = Ge3dMatrix.Translate(ref aPoint);
                int m2 = m_points.Count;
				for (int i = 0; i < m2; i++)
				{
					int[] array = m_indexes[i];
					for (int j = 0; j < array.Length; j++)
					{
						int num = array[j];
						m.applyToPoint(ref m_points[i].Value[num]);
					}
				}
			}
		}
		/// <summary>
		/// Writes the moved points of each picked entry into its object, then replaces the entry
		/// with a clone of what the object reports back. Entries whose target object is gone or
		/// that have no picked points are left unchanged.
		/// </summary>
		public void flash()
		{
			System.Diagnostics.Debug.Assert(m_points != null);
			if (m_indexes != null)
			{
				int count = m_points.Count;
				for (int i = 0; i < count; i++)
				{
					KeyValuePair<GbObjectID, Ge3dPoint[]> keyValuePair = m_points[i];
					GbObject obj = keyValuePair.Key.Target;
					Ge3dPoint[] param = keyValuePair.Value;
					int[] array = m_indexes[i];
					if (obj != null && array.Length > 0)
					{
						obj.setGripPoints(param, array);
						Ge3dPoint[] gripPoints = obj.getGripPoints();
						GbObjectID objectID = obj.m_objectID;
						var value = new KeyValuePair<GbObjectID, Ge3dPoint[]>(objectID, (Ge3dPoint[])gripPoints.Clone());
						m_points[i] = value;
					}
				}
			}
		}

		/// <summary>
		/// Marks every grip point that falls inside the screen rectangle from point1 to point2.
		/// Points go through the view transform unless the projection is Parallel2D, and the
		/// clipping rectangle is released before returning.
		/// </summary>
		public bool pickPoints(GbProjection projection, Point point1, Point point2)
		{
			System.Diagnostics.Debug.Assert(m_points != null);
			bool result = false;
			int count = m_points.Count;
			m_indexes = new List<int[]>(count);
			projection.setClippingRect(point1, point2);
			for (int i = 0; i < count; i++)
			{
				KeyValuePair<GbObjectID, Ge3dPoint[]> keyValuePair = m_points[i];
				Ge3dPoint[] value = keyValuePair.Value;
				int num = value.Length;
				var list = new List<int>(num);
				for (int j = 0; j < num; j++)
				{
					Ge3dPoint point3 = value[j];
					if (projection.m_projectionType != ProjectionType.Parallel2D)
					{
						projection.m_vcs.applyToPoint(ref point3);
					}
					if (projection.clipPoint(ref point3))
					{
						list.Add(j);
						result = true;
					}
				}
				m_indexes.Add(list.ToArray());
			}
			projection.releaseClippingRect();
			// A null m_indexes, rather than a list of empty arrays, is what turns translateBy and
			// flash into no-ops.
			if (!result)
			{
				m_indexes = null;
			}
			return result;
		}

		/// <summary>
		/// Takes the rectangle in model coordinates and maps both corners to the viewport (view
		/// transform and perspective only for non-Parallel2D projections). It then rebuilds them as
		/// the origin and corner of a box before truncating x and y to whole pixels.
		/// </summary>
		public bool pickPoints(GbProjection projection, Ge3dPoint point1, Ge3dPoint point2)
		{
			if (projection.m_projectionType != ProjectionType.Parallel2D)
			{
				projection.m_vcs.applyToPoint(ref point1);
				projection.m_vcs.applyToPoint(ref point2);
				if (projection.isPerspective())
				{
					projection.perspectiveTransform(ref point1);
					projection.perspectiveTransform(ref point2);
				}
			}
			projection.viewportTransform(ref point1);
			projection.viewportTransform(ref point2);
			var ge3dBox = new Ge3dBox(ref point1, ref point2);
			Ge3dPoint point3 = ge3dBox.origin();
			Ge3dPoint ge3dPoint = ge3dBox.corner();
			var cornerPoint = new Point((int)ge3dPoint.x, (int)ge3dPoint.y);
			var originPoint = new Point((int)point3.x, (int)point3.y);
			return pickPoints(projection, originPoint, cornerPoint);
		}

		/// <summary>
		/// Finds the first grip point, in list order, that lies in the clipping area set up around
		/// one pixel. It reports that point as an end-point snap on the view, with the point in
		/// view coordinates when the view transform applies.
		/// </summary>
		public bool snap(GbView view, Point point, ref Ge3dPoint ptSnap)
		{
			GbProjection projection = view.projection;
			projection.setClippingRect(point);
			int i = 0;
			int count = m_points.Count;
			while (i < count)
			{
				GbObject obj = m_points[i].Key.Target;
				KeyValuePair<GbObjectID, Ge3dPoint[]> keyValuePair = m_points[i];
				Ge3dPoint[] value = keyValuePair.Value;
				int num = value.Length;
				int j = 0;
				while (j < num)
				{
					Ge3dPoint ge3dPoint = value[j];
					if (projection.m_projectionType != ProjectionType.Parallel2D)
					{
						projection.m_vcs.applyToPoint(ref ge3dPoint);
					}
					// Kept before clipPoint so that the snap result is the value clipPoint
					// received through its ref parameter, not one it may have changed.
					Ge3dPoint param = ge3dPoint;
					if (projection.clipPoint(ref ge3dPoint))
					{
						ptSnap = param;
						view.oSnapEntity = obj;
						view.oSnapCode = OSnap.EndPoint;
						projection.releaseClippingRect();
						return true;
					}
					j++;
				}
				i++;
			}
			projection.releaseClippingRect();
			return false;
		}
		/// <summary>
		/// Each handle is drawn at the view-transformed point with a white brush and a pen whose
		/// colour comes from a system variable. The control net is drawn from the stored points.
		/// </summary>
		public virtual void displayOn(GbGraphicsContext gc, int size, int flag)
		{
			GbBrush bS_HOLLOW;
			var gbPen = new GraphicsPen(Color.FromArgb(GbSystemVariable.GetInt32(8199)), 1); using (gbPen as IDisposable)
			{
				System.Diagnostics.Debug.Assert(m_points != null);
				int count = m_points.Count;
				GbProjection projection = gc.projection;
				bS_HOLLOW = GbBrush.White;
				for (int i = 0; i < count; i++)
				{
					KeyValuePair<GbObjectID, Ge3dPoint[]> keyValuePair = m_points[i];
					Ge3dPoint[] value = keyValuePair.Value;
					int num = value.Length;
					for (int j = 0; j < num; j++)
					{
						Ge3dPoint pos = value[j];
						if (projection.m_projectionType != ProjectionType.Parallel2D)
						{
							projection.m_vcs.applyToPoint(ref pos);
						}
						gc.displayHandle(gbPen, bS_HOLLOW, pos, size, flag);
					}
					keyValuePair = m_points[i];
					DrawControlNet(gc, keyValuePair);
				}
			}
			object brushObject = bS_HOLLOW;
			IDisposable disposableBrush = brushObject as IDisposable;
			if (disposableBrush != null)
			{
				disposableBrush.Dispose();
			}
		}

		public virtual void displayOn(GbModel model, int size, int flag)
		{
			foreach (GbView gbView in model.viewList)
			{
				// Views are skipped unless both the view and its graphics context have a device
				// context.
				if (!(gbView.hDC == IntPtr.Zero) && !(gbView.graphicsContext.hDC == IntPtr.Zero))
				{
					displayOn(gbView.graphicsContext, size, flag);
				}
			}
		}

		/// <summary>
		/// Layers, groups, joints, path replicators, switch effectors and billboard joints
		/// contribute no points of their own; their children are added recursively instead. Other
		/// objects are added only when getGripPoints returns non-null.
		/// </summary>
		public static void AddGripPoints(List<KeyValuePair<GbObjectID, Ge3dPoint[]>> gpoints, GbObject obj)
		{
			if (!obj.isLayer() && !obj.isGroup() && !obj.isJoint() && !obj.isPathReplicator() && !obj.isSwitchEffector() && !obj.isBillboardJoint())
			{
				Ge3dPoint[] gripPoints = obj.getGripPoints();
				if (gripPoints != null)
				{
					var item = new KeyValuePair<GbObjectID, Ge3dPoint[]>(obj.m_objectID, gripPoints);
					gpoints.Add(item);
					return;
				}
			}
			else
			{
				foreach (GbObject obj2 in (GbComposite)obj)
				{
					AddGripPoints(gpoints, obj2);
				}
			}
		}

		/// <summary>
		/// Replaces the contents of the target list with entries holding cloned arrays, so later
		/// changes to one list's arrays leave the other's alone. Entries whose array is null are
		/// dropped.
		/// </summary>
		public static void CopyPoints(List<KeyValuePair<GbObjectID, Ge3dPoint[]>> @to, List<KeyValuePair<GbObjectID, Ge3dPoint[]>> from)
		{
			@to.Clear();
			foreach (KeyValuePair<GbObjectID, Ge3dPoint[]> current in from)
			{
				GbObjectID key = current.Key;
				Ge3dPoint[] value = current.Value;
				if (value != null)
				{
					var item = new KeyValuePair<GbObjectID, Ge3dPoint[]>(key, (Ge3dPoint[])value.Clone());
					@to.Add(item);
				}
			}
		}

		/// <summary>
		/// For a NURBS curve, draws dotted lines between consecutive control points, plus a closing
		/// segment if the curve is closed. For NURBS or trimmed surfaces, the points are walked as
		/// index u*vSize+v. For example, with uSize 3 and vSize 2, the first pass joins 0-2, 2-4
		/// and 1-3, 3-5 along u, and the second joins 0-1, 2-3, 4-5 along v.
		/// </summary>
		private void DrawControlNet(GbGraphicsContext gc, KeyValuePair<GbObjectID, Ge3dPoint[]> entry)
		{
			var value = entry.Value;
			int num = value.Length;
			GbObject obj = entry.Key.Target;
			if (obj == null)
			{
				return;
			}
			if (obj.isNurbsCurve())
			{
				var gbPen = new GraphicsPen(Color.FromArgb(GbSystemVariable.GetInt32(8199)), 1); using (gbPen as IDisposable)
				{
					gbPen.dashStyle = PenStyle.Dot;
					for (int i = 0; i < num - 1; i++)
					{
						Ge3dPoint param = value[i];
						Ge3dPoint param2 = value[i + 1];
						gc.displayLine(gbPen, param, param2, false);
					}
					if (((GbGeometry)obj).curve.closed)
					{
						Ge3dPoint param3 = value[num - 1];
						Ge3dPoint param4 = value[0];
						gc.displayLine(gbPen, param3, param4, false);
					}
					return;
				}
			}
			Ge3dNurbsSurface ge3dNurbsSurface = null;
			if (obj.isNurbsSurface())
			{
				ge3dNurbsSurface = (Ge3dNurbsSurface)((GbGeometry)obj).geometry;
			}
			else
			{
				if (obj.isTrimmedSurface())
				{
					ge3dNurbsSurface = ((Ge3dTrimmedSurface)((GbGeometry)obj).geometry).basisSurface;
				}
			}
			if (ge3dNurbsSurface != null)
			{
				var gbPen2 = new GraphicsPen(Color.FromArgb(GbSystemVariable.GetInt32(8199)), 1); using (gbPen2 as IDisposable)
				{
					gbPen2.dashStyle = PenStyle.Dot;
					int uSize = ge3dNurbsSurface.uSize;
					int vSize = ge3dNurbsSurface.vSize;
					int num2 = 0;
					int i = 0;
					while (i < vSize)
					{
						for (int j = 0; j < uSize - 1; j++)
						{
							// Advancing by vSize steps to the next u at the same v; the loop stops
							// early if that index would pass the end of the array.
							int num3 = num2 + vSize;
							if (num3 >= num)
							{
								break;
							}
							Ge3dPoint param5 = value[num2];
							Ge3dPoint param6 = value[num3];
							gc.displayLine(gbPen2, param5, param6, false);
							num2 += vSize;
						}
						// num2 has reached the last u of this v row, and value[i] is its first, so
						// this closes the row.
						if (ge3dNurbsSurface.uClosed)
						{
							Ge3dPoint param7 = value[num2];
							Ge3dPoint param8 = value[i];
							gc.displayLine(gbPen2, param7, param8, false);
						}
						i++;
						num2 = i;
					}
					int k = 0;
					int num4 = uSize;
					while (num4 > 0)
					{
						int j;
						for (j = 0; j < vSize - 1; j++)
						{
							int num5 = k + 1;
							if (num5 >= num)
							{
								break;
							}
							Ge3dPoint param9 = value[k];
							Ge3dPoint param10 = value[num5];
							gc.displayLine(gbPen2, param9, param10, false);
							k++;
						}
						if (ge3dNurbsSurface.vClosed)
						{
							Ge3dPoint param11 = value[k];
							// After the inner loop, k is the last index of this u column and j is
							// how many steps were taken, so k - j is the column's first point.
							Ge3dPoint param12 = value[k - j];
							gc.displayLine(gbPen2, param11, param12, false);
						}
						k++;
						num4--;
					}
				}
			}
		}
	}
}
