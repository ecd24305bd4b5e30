using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia
{
	/// <summary>
	/// Selection class.
	/// </summary>
	public class GbSelection : ITransformable, IEnumerable<GbObject>
	{
		/// <summary>
		/// Owning model, set only by the public constructor. The protected constructor leaves this
		/// and every container null, so a subclass using it must set them itself.
		/// </summary>
		protected GbModel m_model;

		/// <summary>
		/// linked list of object ID.
		/// </summary>
		protected LinkedList<GbObjectID> m_selectList;

		/// <summary>
		/// HashSet of object ID.
		/// </summary>
		protected HashSet<GbObjectID> m_selectMap;

		/// <summary>
		/// meshInfo container of object ID.
		/// 0.4.21 added.
		/// </summary>
		protected Dictionary<GbObjectID, SelectMeshInfo> m_meshInfoMap;


		public GbSelection(GbModel model)
		{
			m_model = model;
			m_selectList = new LinkedList<GbObjectID>();
			m_selectMap = new HashSet<GbObjectID>();
			m_meshInfoMap = new Dictionary<GbObjectID, SelectMeshInfo>(100);
		}

		protected GbSelection()
		{
		}


		/// <summary>
		/// Selected object count.
		/// </summary>
		public int count()
		{
			return m_selectMap.Count;
		}

		/// <summary>
		/// Check the Object is selected.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool contains(GbObject o)
		{
			GbObjectID id = o.m_objectID;
			return m_selectMap.Contains(id);
		}

		/// <summary>
		/// Add selection.
		/// </summary>
		public virtual void add(List<GbObject> o)
		{
			foreach (GbObject i in o)
			{
				add(i);
			}
		}

		/// <summary>
		/// Add selection.
		/// </summary>
		public virtual void add(GbObject o)
		{
			// A repeated add is ignored, so an object appears in the list at most once.
			if (contains(o))
			{
				return;
			}

			// Objects that are not entities are silently skipped and never selected.
			if (!o.isEntity())
			{
				return;
			}

			// リストに登録
			LinkedListNode<GbObjectID> item = new LinkedListNode<GbObjectID>(o.m_objectID);
			m_selectList.AddLast(item);

			// マップに登録
			m_selectMap.Add(o.m_objectID);
		}

		/// <summary>
		/// Toggles membership. Removing goes through clear(o), which also drops the object's face
		/// and edge picks.
		/// </summary>
		public virtual void xor(GbObject o)
		{
			if (contains(o))
			{
				// remove
				clear(o);
			}
			else
			{
				// add
				add(o);
			}
		}

		/// <summary>
		/// 0.3.9. update model's objects appearance.
		/// </summary>
		public virtual void clear()
		{
			// Leaves objects alone on an empty selection, so no appearance updates are triggered.
			if (count() >= 1)
			{
				// clear map
				m_selectMap.Clear();

				// clear list and update appearance
				foreach (GbObjectID item in m_selectList)
				{
					// The set is already empty here, so contains() is false for each object while
					// its appearance is updated.
					item.obj.updateAppearance();
				}
				m_selectList.Clear();

				m_meshInfoMap.Clear();
			}
		}

		public virtual void clear(GbObject o)
		{
			// Removes the ID from the list, the set and the mesh info alike, keeping the three in
			// step. Removing an object that was never selected does nothing.
			GbObjectID objectID = o.m_objectID;
			m_selectList.Remove(objectID);
			m_selectMap.Remove(objectID);
			m_meshInfoMap.Remove(objectID);
		}

		/// <summary>
		/// 0.3.9. remove from model's objects.
		/// </summary>
		public virtual void deleteAll()
		{
			// Every object is removed from the model first. clear() then still walks the same list
			// to update appearance before emptying it, so the two steps must stay in this order.
			if (count() >= 1)
			{
				// delete all objects.
				foreach (GbObjectID item in m_selectList)
				{
					item.obj.remove();
				}

				// and clear.
				clear();
			}
		}

		/// <summary>
		/// Check the Object or one of its owners is selected.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isSelected(GbObject o)
		{
			// Walks up the owner chain. The result is true if the object itself or any of its
			// owners is picked, so a child counts as selected through its group.
			bool isSelect = contains(o);
			if (!isSelect)
			{
				// check parent selected. find topmost owner
				GbComposite p;
				while ((p = o.m_parent) != null)
				{
					o = p;
					isSelect = contains(o);
					if (isSelect)
					{
						break;
					}
				}
			}

			return isSelect;
		}

		/// <summary>
		/// Check the selected objects is architectural.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isSelectedArchitectual()
		{
			foreach (GbObjectID objectID in m_selectList)
			{
				if (objectID.obj.isArchitectural())
				{
					return true;
				}
			}

			// not found ;
			return false;
		}

		/// <summary>
		/// Check the selected objects is used from the objectID object.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isUsed(GbObjectID objectID)
		{
			foreach (GbObjectID o in m_selectList)
			{
				if (o.obj.isUsed(objectID))
				{
					return true;
				}
			}

			// not found ;
			return false;
		}

		/// <summary>
		/// Set the visible status of the selected objects.
		/// </summary>
		public bool isVisible
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				foreach (GbObjectID item in m_selectList)
				{
					item.obj.isVisible = value;
				}
			}
		}

		/// <summary>
		/// meshInfo container of object ID.
		/// </summary>
		public Dictionary<GbObjectID, SelectMeshInfo> meshInfoMap
		{
			get
			{
				return m_meshInfoMap;
			}
		}


		/// <summary>
		/// Access operator.
		/// don't use !!
		/// </summary>
		public GbObject this[int index]
		{
			// Walks the list from the start each time, so it costs time in proportion to the
			// index. Any index out of range, including a negative one, returns null.
			get
			{
				int i = 0;
				foreach (GbObjectID item in m_selectList)
				{
					if (i == index)
					{
						return item.obj;
					}
					i++;
				}

				return null;
			}
		}

		/// <summary>
		/// Get first element.
		/// </summary>
		public GbObject first()
		{
			// Returns null on an empty selection instead of throwing.
			if (count() < 1)
			{
				return null;
			}
			return m_selectList.First.Value.obj;
		}

		/// <summary>
		/// Get last element.
		/// </summary>
		public GbObject last()
		{
			if (count() < 1)
			{
				return null;
			}
			return m_selectList.Last.Value.obj;
		}

		/// <summary>
		/// Visits objects in pick order and stops at the first non-null result, which is returned.
		/// Null means no object produced a result.
		/// </summary>
		public object do_(DelegateClosure block)
		{
			object ret;
			foreach (GbObjectID item in m_selectList)
			{
				ret = item.obj.do_(block);
				if (ret != null)
				{
					return ret;
				}
			}
			return null;
		}

		/// <summary>
		/// Apply closure for all data.
		/// </summary>
		/// <param name="block"></param>
		public object do_(Dramelia.StPL.IBlockClosure block)
		{
			object ret;
			foreach (GbObjectID item in m_selectList)
			{
				ret = item.obj.do_(block);
				if (ret != null)
				{
					return ret;
				}
			}
			return null;
		}

		/// <summary>
		/// Same as do_, but visits from the most recently picked object back to the first.
		/// </summary>
		public object reverseDo_(DelegateClosure block)
		{
			LinkedListNode<GbObjectID> item = m_selectList.Last;
			if (item != null)
			{
				object ret;
				do
				{
					ret = item.Value.obj.reverseDo_(block);
					if (ret != null)
					{
						return ret;
					}
					item = item.Previous;
				} while (item != null);
			}
			return null;
		}

		public object reverseDo_(Dramelia.StPL.IBlockClosure block)
		{
			LinkedListNode<GbObjectID> item = m_selectList.Last;
			if (item != null)
			{
				object ret;
				do
				{
					ret = item.Value.obj.reverseDo_(block);
					if (ret != null)
					{
						return ret;
					}
					item = item.Previous;
				} while (item != null);
			}
			return null;
		}

		/// <summary>
		/// Adds only objects shown in this projection to the box the caller passes in. The box is
		/// not reset here, so it must already be initialised.
		/// </summary>
		public virtual void boundingBox(Ge3dBox box, GbProjection projection)
		{
			foreach (GbObjectID item in m_selectList)
			{
				if (item.obj.isShowing(projection))
				{
					item.obj.boundingBox(box, projection);
				}
			}
		}

		/// <summary>
		/// Get the selection objects as array.
		/// </summary>
		public List<GbObject> ToArray()
		{
			List<GbObject> arr = new List<GbObject>(m_selectList.Count);
			foreach (GbObjectID item in m_selectList)
			{
				arr.Add(item.obj);
			}

			return arr;
		}

		/// <summary>
		/// Visible status.
		/// </summary>
		public void setVisible([MarshalAs(UnmanagedType.U1)] bool isVisible)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.isVisible = isVisible;
			}
		}

		/// <summary>
		/// Set rebuild flag for plan if selected objects is ArchitecturalObject.
		/// </summary>
		public void setRebuildIfNeed()
		{
			// Only runs when the selection is not empty, so first() is non-null here. Only the
			// first object's plan is flagged.
			if (isSelectedArchitectual())
			{
				first().plan().rebuild = true;
			}
		}

		/// <summary>
		/// Get Grip points.
		/// 0.1.10
		/// </summary>
		public List<KeyValuePair<GbObjectID, Ge3dPoint[]>> getGripPoints()
		{
			// Sized for one entry per object. An object may still add any number of entries.
			List<KeyValuePair<GbObjectID, Ge3dPoint[]>> gripPoints = new List<KeyValuePair<GbObjectID, Ge3dPoint[]>>(count());
			foreach (GbObjectID item in m_selectList)
			{
				GbObjectGripper.AddGripPoints(gripPoints, item.obj);
			}
			return gripPoints;
		}


		/// <summary>
		/// Clear meshInfoMap.
		/// </summary>
		public void clearMeshInfo()
		{
			m_meshInfoMap.Clear();
		}

		/// <summary>
		/// Add the mesh parameter object.
		/// </summary>
		public void addMeshFaceNo(GbObject o, int faceNo)
		{
			// Creates the object's mesh info on first use. This happens even when the object
			// itself is not selected.
			addMeshInfo(o).addFaceNo(faceNo);
		}

		/// <summary>
		/// Add the mesh parameter object.
		/// </summary>
		public void addMeshEdgeNo(GbObject o, int edgeNo)
		{
			addMeshInfo(o).addEdgeNo(edgeNo);
		}

		/// <summary>
		/// Remove the mesh parameter object.
		/// </summary>
		public void removeMeshFaceNo(GbObject o, int faceNo)
		{
			// Does nothing when the object has no mesh info. An emptied entry stays in the map.
			SelectMeshInfo meshInfo = null;
			GbObjectID o_id = o.m_objectID;
			if (m_meshInfoMap.TryGetValue(o_id, out meshInfo))
			{
				meshInfo.removeFaceNo(faceNo);
			}
		}

		/// <summary>
		/// Remove the mesh parameter object.
		/// </summary>
		public void removeMeshEdgeNo(GbObject o, int edgeNo)
		{
			SelectMeshInfo meshInfo = null;
			GbObjectID o_id = o.m_objectID;
			if (m_meshInfoMap.TryGetValue(o_id, out meshInfo))
			{
				meshInfo.removeEdgeNo(edgeNo);
			}
		}

		/// <summary>
		/// Check the number of Mesh is selected.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool containsMeshFaceNo(GbObject o, int faceNo)
		{
			SelectMeshInfo meshInfo = null;
			GbObjectID o_id = o.m_objectID;
			if (m_meshInfoMap.TryGetValue(o_id, out meshInfo))
			{
				return meshInfo.containsFaceNo(faceNo);
			}

			return false;
		}

		/// <summary>
		/// Check the number of Mesh is selected.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool containsMeshEdgeNo(GbObject o, int edgeNo)
		{
			SelectMeshInfo meshInfo = null;
			GbObjectID o_id = o.m_objectID;
			if (m_meshInfoMap.TryGetValue(o_id, out meshInfo))
			{
				return meshInfo.containsEdgeNo(edgeNo);
			}

			return false;
		}

		/// <summary>
		/// Xor the mesh parameter object.
		/// </summary>
		public void xorMeshFaceNo(GbObject o, int faceNo)
		{
			addMeshInfo(o).xorFaceNo(faceNo);
		}

		/// <summary>
		/// Xor the mesh parameter object.
		/// </summary>
		public void xorMeshEdgeNo(GbObject o, int edgeNo)
		{
			addMeshInfo(o).xorEdgeNo(edgeNo);
		}

		/// <summary>
		/// Get the mesh info object.
		/// </summary>
		public SelectMeshInfo getMeshInfo(GbObject o)
		{
			// Returns null when no face or edge of the object was ever picked.
			SelectMeshInfo meshInfo = null;
			m_meshInfoMap.TryGetValue(o.m_objectID, out meshInfo);
			return meshInfo;
		}

		/// <summary>
		/// Add the mesh info object.
		/// </summary>
		public SelectMeshInfo addMeshInfo(GbObject o)
		{
			SelectMeshInfo meshInfo = null;
			GbObjectID o_id = o.m_objectID;
			if (!m_meshInfoMap.TryGetValue(o_id, out meshInfo))
			{
				meshInfo = new SelectMeshInfo();
				m_meshInfoMap[o.m_objectID] = meshInfo;
			}
			return meshInfo;
		}

		/// <summary>
		/// Remove the mesh info object.
		/// </summary>
		public void removeMeshInfo(GbObject o)
		{
			m_meshInfoMap.Remove(o.m_objectID);
		}


		/// <summary>
		/// Draw all visible selection to display.
		/// </summary>
		public void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
		{
			// Draws from the most recent pick back to the first, so the earliest pick is drawn
			// last.
			LinkedListNode<GbObjectID> item = m_selectList.Last;
			if (item != null)
			{
				do
				{
					// most later object is precious.
					// inverse order.
					if (item.Value.obj.isShowing(gc.projection))
					{
						item.Value.obj.displayOn(gc, buffer);
					}
					item = item.Previous;
				} while (item != null);
			}

			// Face and edge highlights are drawn only when this system setting is on, and only
			// after all whole objects.
			if (GbSystemVariable.GetBoolean(44) == true)
			{
				SelectMeshInfo meshInfo;
				Ge3dMesh mesh;
				Gb3dMesh o;
				int faceNo, edgeNo;
				GraphicsPen solidPen = GraphicsPen.Selection3;
				GraphicsPen wirePen = GraphicsPen.Selection4;

				item = m_selectList.Last;
				if (item != null)
				{
					do
					{
						// most later object is precious.
						// inverse order.
						if (item.Value.obj.isShowing(gc.projection))
						{
							meshInfo = getMeshInfo(item.Value.obj);
							if (meshInfo != null)
							{
								if (meshInfo.faceNumbers.Count > 0 || meshInfo.edgeNumbers.Count > 0)
								{
									// Only mesh objects are cast. Stored numbers on other objects
									// are ignored.
									if (item.Value.obj.isMesh())
									{
										o = (Gb3dMesh)item.Value.obj;
										mesh = (Ge3dMesh)o.geometry;

										o.drawingPen(gc);

										// face
										foreach (int item2 in meshInfo.faceNumbers)
										{
											faceNo = item2;
											// Face numbers are used directly as indices into
											// mesh.faces, so each stored number must be valid for
											// the current geometry.
											mesh.faces[faceNo].displayOn(gc, buffer, solidPen, null);
										}

										// wire
										foreach (int item2 in meshInfo.edgeNumbers)
										{
											edgeNo = item2;
											// Edge numbers must likewise be valid indices into
											// mesh.edges.
											mesh.edges[edgeNo].displayOn(gc, buffer, wirePen, null);
										}
									}
								}
							}
						}
						item = item.Previous;
					} while (item != null);
				}
			}
		}

		/// <summary>
		/// Draw all selection to display for icon.
		/// </summary>
		public void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
		{
			foreach (GbObjectID item in m_selectList)
			{
				if (item.obj.isShowing(rc.projection))
				{
					item.obj.renderOn(rc, buffer);
				}
			}
		}

		/// <summary>
		/// Draw all selection edge to display.
		/// </summary>
		public void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
		{
			// select color is top most.
			LinkedListNode<GbObjectID> item;
			item = m_selectList.Last;
			GbObject lastObject = last();
			if (item != null)
			{
				do
				{
					// most later object is precious.
					if (item.Value.obj.isShowing(rc.projection))
					{
						// The last pick, or any object whose top owner is the last pick, gets
						// GraphicsPen.Selection. Every other object gets Selection2. Example: with
						// A then B picked, B is drawn with Selection and A with Selection2.
						if ((lastObject != null)
							&& (lastObject != item.Value.obj)
							&& (lastObject != item.Value.obj.top())
							)
						{
							item.Value.obj.renderEdge(rc, buffer, GraphicsPen.Selection2, enableBreak);
						}
						else
						{
							item.Value.obj.renderEdge(rc, buffer, GraphicsPen.Selection, enableBreak);
						}
					}
					item = item.Previous;
				} while (item != null);
			}

			if (GbSystemVariable.GetBoolean(44) == true)
			{
				GraphicsPen solidPen = GraphicsPen.Selection3;
				GraphicsPen wirePen = GraphicsPen.Selection4;

				item = m_selectList.Last;
				if (item != null)
				{
					SelectMeshInfo meshInfo;
					Ge3dMesh mesh;
					int faceNo, edgeNo;
					do
					{
						// most later object is precious.
						if (item.Value.obj.isShowing(rc.projection))
						{
							// Sets the pen for every shown object, including objects with no face
							// or edge picks.
							item.Value.obj.drawingPen(rc);

							meshInfo = getMeshInfo(item.Value.obj);
							if (meshInfo != null)
							{
								if (meshInfo.faceNumbers.Count > 0 || meshInfo.edgeNumbers.Count > 0)
								{
									if (item.Value.obj.isMesh())
									{
										mesh = (Ge3dMesh)((Gb3dMesh)item.Value.obj).geometry;

										// face
										foreach (int item2 in meshInfo.faceNumbers)
										{
											faceNo = item2;
											mesh.faces[faceNo].renderEdge(rc, buffer, solidPen, enableBreak);
										}

										// wire
										foreach (int item2 in meshInfo.edgeNumbers)
										{
											edgeNo = item2;
											mesh.edges[edgeNo].renderEdge(rc, buffer, wirePen, enableBreak);
										}
									}
								}
							}
						}
						item = item.Previous;
					} while (item != null);
				}
			}
		}

		/// <summary>
		///  Move object.
		/// </summary>
		public virtual void transformBy(Ge3dMatrix m)
		{
			// no check, all object must be able to transform.
			foreach (GbObjectID item in m_selectList)
			{
				// Each object is transformed on its own with the same matrix; nothing is checked
				// or undone if one fails.
				item.obj.transformBy(m);
			}
		}

		/// <summary>
		/// The selection objects are changed by 2d transform.
		/// </summary>
		/// <param name="m"></param>
		public virtual void transformBy(Ge2dMatrix m)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.transformBy(m);
			}
		}

		public virtual void rotateBy(double angle)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.rotateBy(angle);
			}
		}

		public virtual void scaleBy(Ge3dMatrix m)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.scaleBy(m);
			}
		}

		public virtual void scaleBy(ref Ge3dPoint p)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.scaleBy(ref p);
			}
		}

		public virtual void scaleBy(ref Ge2dPoint p)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.scaleBy(ref p);
			}
		}

		public virtual void translateBy(ref Ge3dPoint p)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.translateBy(ref p);
			}
		}

		public virtual void translateBy(ref Ge2dPoint p)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.translateBy(ref p);
			}
		}

		public virtual void mirrorBy(Ge3dMatrix m)
		{
			foreach (GbObjectID item in m_selectList)
			{
				item.obj.mirrorBy(m);
			}
		}


		/// <summary>
		/// Expose enumerator for foreach.
		/// </summary>
		public virtual IEnumerator<GbObject> GetEnumerator()
		{
			return new GbSelectionEnumerator(this);
		}

		/// <summary>
		/// enumerator for Reverse order.
		/// </summary>
		public virtual IEnumerable<GbObject> GetReverseOrder()
		{
			return new GbSelectionReverseOrderEnumerable(this);
		}


		/// <summary>
		/// Returns the live list, not a copy. Changing it bypasses m_selectMap and breaks the
		/// list/set pairing.
		/// </summary>
		internal LinkedList<GbObjectID> SelectList()
		{
			return m_selectList;
		}

		/// <summary>
		/// Expose enumerator for foreach.
		/// </summary>
		internal virtual IEnumerator IEnumerable_GetEnumerator()
		{
			return GetEnumerator();
		}
		#region Explicit Interface Methods

		IEnumerator IEnumerable.GetEnumerator()
		{
			return IEnumerable_GetEnumerator();
		}
		#endregion
	}


	/// <summary>
	/// Reverse Order enumerator of Selection.
	/// </summary>
	public class GbSelectionReverseOrderEnumerable : IEnumerable<GbObject>
	{
		private GbSelection selection;

		public GbSelectionReverseOrderEnumerable(GbSelection o)
		{
			// Keeps a reference to the selection, so enumeration reflects changes made after this
			// object is created.
			this.selection = o;
		}


		/// <summary>
		/// Expose enumerator for foreach.
		/// </summary>
		public virtual IEnumerator<GbObject> GetEnumerator()
		{
			return new GbSelectionReverseOrderEnumerator(selection);
		}

		/// <summary>
		/// Expose enumerator for foreach.
		/// </summary>
		public virtual IEnumerator IEnumerable_GetEnumerator()
		{
			return GetEnumerator();
		}
		#region Explicit Interface Methods

		IEnumerator IEnumerable.GetEnumerator()
		{
			return IEnumerable_GetEnumerator();
		}
		#endregion
	}
}
