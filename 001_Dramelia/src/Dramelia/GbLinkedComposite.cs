/*
 * Keeps a composite's children in a LinkedList<GbObject> and ties each child back to it through
 * m_listNode and m_parent. add and the insert overloads set both fields, and remove and insert(o,
 * p) use the stored node directly. Every add, insert, remove, removeAll, postCopy and swapObject
 * runs under a Lock on StObject.GlobalLocker, which is released by Dispose on both normal and
 * exception paths. Drawing and rendering walk the children in list order and skip those whose
 * testShowing is Invisible; picking in displayOn walks them in reverse. writeObject stores a
 * version, the count, the children and m_isExpanded, and readObject rebuilds the list through add.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia;

/// <summary>
/// Group node that keeps its children in a LinkedList. Each child stores its own list node in m_listNode
/// and its parent in m_parent, so remove and insert-before use that node directly instead of
/// searching.
/// </summary>
public class GbLinkedComposite : GbComposite
{
	/// <summary>
	/// List order is both index order and drawing order. The field is null after DisposeChildren,
	/// and members that check for null (childCount, first, last, the model setter, cache and
	/// appearance calls) then act as if there were no children.
	/// </summary>
	protected LinkedList<GbObject> m_list;

	public GbLinkedComposite CreateCopy()
	{
		return (GbLinkedComposite)Clone();
	}

	public GbLinkedComposite clone()
	{
		return (GbLinkedComposite)MemberwiseClone();
	}

	public GbLinkedComposite(string strName)
	{
		// flag becomes true only after the list and name are set. If either step throws, the
		// finally block disposes the base before the exception leaves the constructor.
		bool flag = default(bool);
		try
		{
			m_list = new LinkedList<GbObject>();
			m_name = strName;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	public GbLinkedComposite()
	{
		bool flag = default(bool);
		try
		{
			m_list = new LinkedList<GbObject>();
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Disposes and empties the children through removeAll, then drops the list so that later
	/// null-checking members treat this composite as empty.
	/// </summary>
	private void DisposeChildren()
	{
		removeAll();
		LinkedList<GbObject> linkedList = m_list;
		IDisposable disposable = linkedList as IDisposable;
		if (disposable != null)
		{
			disposable.Dispose();
		}
		m_list = null;
		GC.SuppressFinalize(this);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool isLinkedComposite()
	{
		return true;
	}

	public override ObjectType objectType => ObjectType.LinkedComposite;

	public override GbModel model
	{
		set
		{
			// Each child's own model setter is called, so nested linked composites pass the model
			// on to their children in turn.
			base.model = value;
			LinkedList<GbObject> linkedList = m_list;
			if (linkedList == null)
			{
				return;
			}
			using LinkedList<GbObject>.Enumerator enumerator = linkedList.GetEnumerator();
			if (!enumerator.MoveNext())
			{
				return;
			}
			do
			{
				enumerator.Current.model = value;
			}
			while (enumerator.MoveNext());
		}
	}

	public override int childCount
	{
		get
		{
			LinkedList<GbObject> linkedList = m_list;
			if (linkedList == null)
			{
				return 0;
			}
			return linkedList.Count;
		}
	}

	public override int listCount
	{
		get
		{
			// Counts every descendant, not just the direct children: each child adds one, and a
			// composite child also adds its own listCount. Example: a leaf followed by a composite
			// whose listCount is 3 gives 1, then 1 + 1 + 3 = 5.
			int num = 0;
			using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
			{
				if (!enumerator.MoveNext())
				{
					return num;
				}
				do
				{
					GbObject current = enumerator.Current;
					num = checked(num + 1);
					if (current.isComposite())
					{
						num += ((GbComposite)current).listCount;
					}
				}
				while (enumerator.MoveNext());
			}
			return num;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool hasChild()
	{
		return (byte)(m_list.Count > 0 ? 1 : 0) != 0;
	}

	public override int indexOf(GbObject o)
	{
		// Compares by reference and returns the zero-based position, or -1 when o is not a direct
		// child. The search is linear.
		int num = 0;
		using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if ((object)enumerator.Current == (object)o)
				{
					return num;
				}
				num = checked(num + 1);
			}
		}
		return -1;
	}

	public override void add(GbObject o)
	{
		Lock @lock = null;
		// The global lock is held for the whole update and is released by Dispose whether or not
		// the body throws.
		Lock lock2 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			@lock = lock2;
			// An object that already has a parent has unlink() called on it and a trace message
			// written before it is appended.
			if (o.m_parent != null)
			{
				o.unlink();
				Trace.WriteLine("■■■リンクがあるオブジェクトが登録された。■■■");
			}
			LinkedListNode<GbObject> linkedListNode = m_list.AddLast(o);
			// The child takes this composite's model when it joins.
			o.model = model;
			// m_listNode must hold the node just created, because remove and insert(o, p) rely on it.
			o.m_listNode = linkedListNode;
			o.m_parent = this;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)@lock).Dispose();
			}
		}
		((IDisposable)(object)@lock).Dispose();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal override bool remove(GbObject o)
	{
		Lock @lock = null;
		// While removeAll is disposing children, remove returns false and leaves the list alone,
		// so removals that arrive during that loop do not change the list being walked.
		if (m_isRemoveList)
		{
			return false;
		}
		Lock lock2 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			@lock = lock2;
			LinkedListNode<GbObject> node = o.m_listNode;
			// m_listNode must be a node of this list. LinkedList.Remove throws for a null node or one
			// owned by another list.
			m_list.Remove(node);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)@lock).Dispose();
			}
		}
		((IDisposable)(object)@lock).Dispose();
		return true;
	}

	public override void insert(int index, GbObject p)
	{
		Lock @lock = null;
		Lock lock2 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			@lock = lock2;
			// this[index] walks the list. A null result (index negative, or at or past the end)
			// turns the call into an append. Example: with three children, index 3 appends through
			// add, while index 0 places p before the first child.
			GbObject gbObject = this[index];
			if (gbObject == null)
			{
				add(p);
			}
			else
			{
				if (p.m_parent != null)
				{
					p.unlink();
					Trace.WriteLine("■■■リンクがあるオブジェクトが登録された。■■■");
				}
				// p goes directly before the child now at index, with that child's stored node as
				// the anchor.
				LinkedListNode<GbObject> node = gbObject.m_listNode;
				LinkedListNode<GbObject> newNode = m_list.AddBefore(node, p);
				p.model = model;
				p.m_listNode = newNode;
				p.m_parent = this;
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)@lock).Dispose();
			}
		}
		((IDisposable)(object)@lock).Dispose();
	}

	public override void insert(GbObject o, GbObject p)
	{
		Lock @lock = null;
		Lock lock2 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			@lock = lock2;
			if (p.m_parent != null)
			{
				p.unlink();
				Trace.WriteLine("■■■リンクがあるオブジェクトが登録された。■■■");
			}
			// o must be a child of this list. Its stored node is the anchor, and p is placed
			// immediately before it.
			LinkedListNode<GbObject> node = o.m_listNode;
			LinkedListNode<GbObject> newNode = m_list.AddBefore(node, p);
			p.model = model;
			p.m_listNode = newNode;
			p.m_parent = this;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)@lock).Dispose();
			}
		}
		((IDisposable)(object)@lock).Dispose();
	}

	public override void insert(GbObject p)
	{
		Lock @lock = null;
		Lock lock2 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			@lock = lock2;
			if (p.m_parent != null)
			{
				p.unlink();
				Trace.WriteLine("■■■リンクがあるオブジェクトが登録された。■■■");
			}
			// Unlike add, this overload places p at the front, so it becomes index 0 and is drawn
			// first.
			LinkedListNode<GbObject> node = m_list.AddFirst(p);
			p.model = model;
			p.m_listNode = node;
			p.m_parent = this;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)@lock).Dispose();
			}
		}
		((IDisposable)(object)@lock).Dispose();
	}

	public override void removeAll()
	{
		Lock lock2 = null;
		Lock lock3 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			lock2 = lock3;
			// Children are disposed from last to first by following Previous. Only after the flag
			// is reset does Clear empty the list.
			m_isRemoveList = true;
			LinkedListNode<GbObject> linkedListNode = m_list.Last;
			if (linkedListNode != null)
			{
				while (true)
				{
					IDisposable disposable = linkedListNode.Value;
					IDisposable disposable2 = disposable;
					if (disposable2 != null)
					{
						disposable2.Dispose();
					}
					linkedListNode = linkedListNode.Previous;
					if (linkedListNode == null)
					{
						break;
					}
				}
			}
			m_isRemoveList = false;
			m_list.Clear();
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)lock2).Dispose();
			}
		}
		((IDisposable)(object)lock2).Dispose();
	}

	public override StObject postCopy()
	{
		Lock @lock = null;
		base.postCopy();
		Lock lock2 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			@lock = lock2;
			if (m_list != null)
			{
				// ToArray snapshots the current children before m_list is replaced with a new
				// empty list. Each child is then cloned and added, so every clone gets this as
				// m_parent and a node in the new list.
				List<GbObject> list = ToArray();
				m_list = new LinkedList<GbObject>();
				int num = 0;
				while (num < list.Count)
				{
					GbObject o = (GbObject)list[num].Clone();
					add(o);
					num = checked(num + 1);
				}
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)@lock).Dispose();
			}
		}
		((IDisposable)(object)@lock).Dispose();
		return this;
	}

	public override GbObject first()
	{
		// Returns null both when the list has been dropped and when it is empty.
		LinkedList<GbObject> linkedList = m_list;
		if (linkedList == null)
		{
			return null;
		}
		if (linkedList.First == null)
		{
			return null;
		}
		return m_list.First.Value;
	}

	public override GbObject last()
	{
		LinkedList<GbObject> linkedList = m_list;
		if (linkedList == null)
		{
			return null;
		}
		if (linkedList.Last == null)
		{
			return null;
		}
		return m_list.Last.Value;
	}

	public override GbObject this[int index]
	{
		get
		{
			// Walks linearly from the head. An index that is negative or not less than the count
			// returns null instead of throwing.
			int num = 0;
			using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GbObject current = enumerator.Current;
					if (num == index)
					{
						return current;
					}
					num = checked(num + 1);
				}
			}
			return null;
		}
	}

	public override void swapObject(GbObject obj)
	{
		Lock @lock = null;
		Lock lock2 = new Lock(StObject.GlobalLocker);
		bool flag = false;
		try
		{
			@lock = lock2;
			// For two linked composites, both lists are walked in step until the shorter one ends,
			// and the children past that point in either list are moved to the other composite
			// with add. Example: this with 5 children and obj with 3 leaves the first 3 of each in
			// place and appends the 4th and 5th of this to obj, so this ends with 3 and obj with
			// 5.
			if (obj.isLinkedComposite())
			{
				base.swapObject(obj);
				LinkedListNode<GbObject> linkedListNode = m_list.First;
				LinkedListNode<GbObject> linkedListNode2 = ((GbLinkedComposite)obj).m_list.First;
				// If this list is empty the walk is skipped, which leaves linkedListNode2 at obj's
				// first child, so all of obj's children move here.
				if (linkedListNode != null)
				{
					while (linkedListNode2 != null)
					{
						linkedListNode = linkedListNode.Next;
						linkedListNode2 = linkedListNode2.Next;
						if (linkedListNode == null)
						{
							break;
						}
					}
				}
				while (linkedListNode != null)
				{
					// The next node is saved before the child is moved, so the walk does not
					// depend on the moved child's node afterwards.
					LinkedListNode<GbObject> next = linkedListNode.Next;
					linkedListNode.Value.unlink();
					((GbLinkedComposite)obj).add(linkedListNode.Value);
					linkedListNode = next;
					if (next == null)
					{
						break;
					}
				}
				if (linkedListNode2 != null)
				{
					while (true)
					{
						LinkedListNode<GbObject> next2 = linkedListNode2.Next;
						linkedListNode2.Value.unlink();
						add(linkedListNode2.Value);
						linkedListNode2 = next2;
						if (next2 == null)
						{
							break;
						}
					}
				}
			}
			else
			{
				// Other object kinds get only the base swap, and no children move.
				base.swapObject(obj);
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((IDisposable)(object)@lock).Dispose();
			}
		}
		((IDisposable)(object)@lock).Dispose();
	}

	public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
	{
		// Picking walks the children in the reverse of drawing order.
		if (gc.isPicking)
		{
			using (IEnumerator<GbObject> enumerator = GetReverseOrder().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GbObject current = enumerator.Current;
					if (gc.interrupt)
					{
						break;
					}
					// Visible children are drawn. Lock children are drawn only when gc.lockFlag is
					// positive and bit 5 of m_state is set, on the child's layer when lockFlag is
					// 1 and on its _class for any other positive value. All other statuses are
					// skipped while picking.
					DrawStatus status = current.testShowing(gc.projection);
					if (status == DrawStatus.Visible)
					{
						current.displayOn(gc, buffer);
					}
					else if (status == DrawStatus.Lock && gc.lockFlag > 0)
					{
						bool pickable;
						if (gc.lockFlag == 1)
						{
							pickable = current.layer() != null && ((current.layer().m_state >> 5) & 1) != 0;
						}
						else
						{
							pickable = current._class != null && ((current._class.m_state >> 5) & 1) != 0;
						}
						if (pickable)
						{
							current.displayOn(gc, buffer);
						}
					}
				}
			}
		}
		else
		{
			using (LinkedList<GbObject>.Enumerator enumerator2 = m_list.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					GbObject current2 = enumerator2.Current;
					if (gc.interrupt)
					{
						break;
					}
					DrawStatus drawStatus = current2.testShowing(gc.projection);
					if (drawStatus != DrawStatus.Invisible)
					{
						// Any status above Visible is drawn in gray mode, and the mode is set
						// again for each child.
						byte grayMode = (byte)((drawStatus > DrawStatus.Visible) ? 1 : 0);
						gc.grayMode = grayMode != 0;
						current2.displayOn(gc, buffer);
					}
					// gc.doEvents is called after every child, drawn or skipped, but only outside
					// picking.
					gc.doEvents();
				}
			}
		}
		// Gray mode is reset after both branches so that it does not carry over to the caller's
		// next draw.
		gc.grayMode = false;
	}

	public override void displayText(GbGraphicsContext gc, GbGraphicsWork buffer)
	{
		using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GbObject current = enumerator.Current;
				if (gc.interrupt)
				{
					break;
				}
				DrawStatus drawStatus = current.testShowing(gc.projection);
				// Unlike displayOn, text is walked in list order even when picking. The same
				// Visible and Lock rules apply, and gray mode is not set.
				if (gc.isPicking)
				{
					if (drawStatus == DrawStatus.Visible)
					{
						current.displayText(gc, buffer);
					}
					else if (drawStatus == DrawStatus.Lock && gc.lockFlag > 0)
					{
						bool pickable;
						if (gc.lockFlag == 1)
						{
							pickable = current.layer() != null && ((current.layer().m_state >> 5) & 1) != 0;
						}
						else
						{
							pickable = current._class != null && ((current._class.m_state >> 5) & 1) != 0;
						}
						if (pickable)
						{
							current.displayText(gc, buffer);
						}
					}
				}
				else if (drawStatus != DrawStatus.Invisible)
				{
					byte grayMode = ((drawStatus > DrawStatus.Visible) ? ((byte)1) : ((byte)0));
					gc.grayMode = grayMode != 0;
					current.displayText(gc, buffer);
				}
			}
		}
		gc.grayMode = false;
	}

	public override void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
	{
		// The scene-graph group opened here is closed by EndGroup on every non-throwing path,
		// including when the whole composite is invisible.
		rc.sceneGraph.BeginGroup2(this);
		DrawStatus drawStatus = testShowing(rc.projection);
		if (drawStatus != DrawStatus.Invisible)
		{
			// A joint takes its transform from getJointMatrix before its children are rendered.
			if (isJoint())
			{
				sgTransform3D = ((GbAbstractJoint)this).getJointMatrix(rc.projection, null);
			}
			using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GbObject current = enumerator.Current;
					if (rc.interrupt)
					{
						break;
					}
					DrawStatus drawStatus2 = current.testShowing(rc.projection);
					// Gray mode is set from each child's status before the visibility check, so it
					// changes even for invisible children.
					byte grayMode = ((drawStatus2 > DrawStatus.Visible) ? ((byte)1) : ((byte)0));
					rc.grayMode = grayMode != 0;
					if (drawStatus2 != DrawStatus.Invisible)
					{
						current.renderOn(rc, buffer);
						// After rendering, only non-composite children get their mesh visibility
						// set here. Invisible children of any kind are set Invisible in the else
						// branch.
						if (!current.isComposite())
						{
							current.setVisibleSGMesh(rc, drawStatus2);
						}
					}
					else
					{
						current.setVisibleSGMesh(rc, DrawStatus.Invisible);
					}
				}
			}
		}
		else
		{
			((GbComposite)this).setVisibleSGMesh(rc, DrawStatus.Invisible);
		}
		rc.sceneGraph.EndGroup();
	}

	public override void renderText(GlRenderingContext rc, GbGraphicsWork buffer)
	{
		using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GbObject current = enumerator.Current;
				if (rc.interrupt)
				{
					break;
				}
				// Invisible children are skipped, and children with a status above Visible render
				// in gray.
				DrawStatus drawStatus = current.testShowing(rc.projection);
				if (drawStatus != DrawStatus.Invisible)
				{
					byte grayMode = ((drawStatus > DrawStatus.Visible) ? ((byte)1) : ((byte)0));
					rc.grayMode = grayMode != 0;
					current.renderText(rc, buffer);
				}
			}
		}
		rc.grayMode = false;
	}

	public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
	{
		using LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator();
		// The loop stops at the first interrupt or when the children run out. Each visible child
		// renders its edges with the given pen, in gray for statuses above Visible.
		if (!enumerator.MoveNext())
		{
			return;
		}
		while (true)
		{
			GbObject current = enumerator.Current;
			if (!rc.interrupt)
			{
				DrawStatus drawStatus = current.testShowing(rc.projection);
				if (drawStatus != DrawStatus.Invisible)
				{
					byte grayMode = ((drawStatus > DrawStatus.Visible) ? ((byte)1) : ((byte)0));
					rc.grayMode = grayMode != 0;
					current.renderEdge(rc, buffer, pen, enableBreak);
				}
				if (enumerator.MoveNext())
				{
					continue;
				}
			}
			break;
		}
	}

	public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
	{
		using LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator();
		// Follows the same walk as the overload that takes a pen, but passes no pen on.
		if (!enumerator.MoveNext())
		{
			return;
		}
		while (true)
		{
			GbObject current = enumerator.Current;
			if (!rc.interrupt)
			{
				DrawStatus drawStatus = current.testShowing(rc.projection);
				if (drawStatus != DrawStatus.Invisible)
				{
					byte grayMode = ((drawStatus > DrawStatus.Visible) ? ((byte)1) : ((byte)0));
					rc.grayMode = grayMode != 0;
					current.renderEdge(rc, buffer, enableBreak);
				}
				if (enumerator.MoveNext())
				{
					continue;
				}
			}
			break;
		}
	}

	public unsafe override void deleteRenderingCache()
	{
		if (m_list != null)
		{
			// Both branches clear every child's cache. The system-variable check only adds the
			// pointer work on a before the children, and base.deleteRenderingCache runs last in
			// every case.
			if (GbSystemVariable.GetBoolean(14))
			{
				ap* ptr = a;
				if (ptr != null)
				{
					bk* ptr2 = Module1.b(ptr);
					if (ptr2 != null && Module1.c(ptr2))
					{
						Module1.d(ptr2);
					}
				}
				using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.deleteRenderingCache();
					}
				}
			}
			else
			{
				using (LinkedList<GbObject>.Enumerator enumerator2 = m_list.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						enumerator2.Current.deleteRenderingCache();
					}
				}
			}
		}
		base.deleteRenderingCache();
	}

	public override void clearRenderingCache()
	{
		LinkedList<GbObject> linkedList = m_list;
		if (linkedList != null)
		{
			using (LinkedList<GbObject>.Enumerator enumerator = linkedList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.clearRenderingCache();
				}
			}
		}
		// Children are cleared before this composite's own cache is cleared through the base call.
		base.clearRenderingCache();
	}

	public override void updateAppearance()
	{
		// The base call runs first for this node, then each child is updated. A null or empty list
		// stops after the base call.
		base.updateAppearance();
		LinkedList<GbObject> linkedList = m_list;
		if (linkedList != null)
		{
			using LinkedList<GbObject>.Enumerator enumerator = linkedList.GetEnumerator();
			if (!enumerator.MoveNext())
			{
				return;
			}
			do
			{
				enumerator.Current.updateAppearance();
			}
			while (enumerator.MoveNext());
		}
	}

	public override void setAppearance(GbMaterial material)
	{
		// The same material is applied to this node first and then to every direct child.
		base.setAppearance(material);
		LinkedList<GbObject> linkedList = m_list;
		if (linkedList != null)
		{
			using LinkedList<GbObject>.Enumerator enumerator = linkedList.GetEnumerator();
			if (!enumerator.MoveNext())
			{
				return;
			}
			do
			{
				enumerator.Current.setAppearance(material);
			}
			while (enumerator.MoveNext());
		}
	}

	public override void boundingBox(Ge3dBox box, GbProjection projection)
	{
		bool flag = false;
		// A ShiftPerspective projection is switched to Perspective while the children add to the
		// box, then switched back. Children not showing in the projection are left out.
		if (projection != null)
		{
			flag = (byte)((projection.m_projectionType == ProjectionType.ShiftPerspective) ? 1 : 0) != 0;
			if (flag)
			{
				projection.projectionType = ProjectionType.Perspective;
			}
		}
		using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GbObject current = enumerator.Current;
				if (current.isShowing(projection))
				{
					current.boundingBox(box, projection);
				}
			}
		}
		if (flag)
		{
			projection.projectionType = ProjectionType.ShiftPerspective;
		}
	}

	public override void writeObject(ObjectWriter writer)
	{
		base.writeObject(writer);
		// Writes format version 1. readObject reads m_isExpanded only when the version is above 0,
		// so the order (version, count, children, flag) must stay in step with it.
		writer.write7BitEncodedInt(1);
		int num = childCount;
		writer.write7BitEncodedInt(num);
		using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GbObject current = enumerator.Current;
				writer.write((IArchivable)current);
			}
		}
		writer.write(m_isExpanded);
	}

	public override void readObject(ObjectReader reader)
	{
		base.readObject(reader);
		int num = reader.read7BitEncodedInt();
		int num2 = reader.read7BitEncodedInt();
		reader.parent = this;
		// A count of zero or less reads no children. Otherwise exactly num2 objects are read and
		// appended in stream order.
		if (0 < num2)
		{
			int num3 = num2;
			do
			{
				add(reader.read());
				num3 = checked(num3 - 1);
			}
			while (num3 > 0);
		}
		// Streams with version 0 carry no expanded flag, so m_isExpanded keeps its current value.
		if (num > 0)
		{
			m_isExpanded = reader.readBoolean();
		}
	}

	public override IEnumerator<GbObject> GetEnumerator()
	{
		// Enumerates the live list front to back without taking the global lock.
		return new GbLinkedCompositeEnumerator(this);
	}

	public override IEnumerable<GbObject> GetReverseOrder()
	{
		return new GbLinkedCompositeReverseOrderEnumerable(this);
	}

	/// <summary>
	/// Returns the live list, not a copy. Changes made through it bypass the global lock and the
	/// children's m_listNode and m_parent.
	/// </summary>
	public LinkedList<GbObject> list()
	{
		return m_list;
	}

	/// <summary>
	/// The children's m_listNode and m_parent are not updated here.
	/// </summary>
	public void setList(LinkedList<GbObject> o)
	{
		m_list = o;
	}

	public override List<GbObject> ToArray()
	{
		// Copies the direct children in list order into a new List. Later changes to the
		// composite's list do not affect it, but the child objects themselves are shared.
		List<GbObject> list = new List<GbObject>(childCount);
		using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GbObject current = enumerator.Current;
				list.Add(current);
			}
		}
		return list;
	}

	public override GbObject findType(Type type)
	{
		// Searches depth first: a match from the base check on this node wins, then each child's
		// subtree is searched in list order, and the first non-null result is returned.
		GbObject gbObject = base.findType(type);
		if (gbObject != null)
		{
			return gbObject;
		}
		using (LinkedList<GbObject>.Enumerator enumerator = m_list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GbObject gbObject2 = enumerator.Current.findType(type);
				if (gbObject2 != null)
				{
					return gbObject2;
				}
			}
		}
		return null;
	}

	internal override void swapObjectID(GbObject o)
	{
		base.swapObjectID(o);
		if (o.isLinkedComposite())
		{
			// IDs are swapped pairwise by position, stopping at the end of the shorter list. Extra
			// children on either side are not visited.
			LinkedListNode<GbObject> first = m_list.First;
			LinkedListNode<GbObject> linkedListNode = ((GbLinkedComposite)o).m_list.First;
			while (first != null && linkedListNode != null)
			{
				first.Value.swapObjectID(linkedListNode.Value);
				first = first.Next;
				linkedListNode = linkedListNode.Next;
			}
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Children are disposed and the list is dropped before the base dispose, and the finally
		// block makes sure the base still runs if a child's disposal throws.
		if (disposing)
		{
			try
			{
				DisposeChildren();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
