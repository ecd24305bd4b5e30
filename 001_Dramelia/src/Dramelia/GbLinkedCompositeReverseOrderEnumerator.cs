/*
 * Walks a GbLinkedComposite's children back to front. The first MoveNext starts at list().Last,
 * each later call moves to Previous, and a null node ends the walk. It reads the live list, so the
 * composite's list must exist when enumeration starts, and Current is valid only after MoveNext
 * has returned true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia;

public class GbLinkedCompositeReverseOrderEnumerator : IEnumerator<GbObject>, IDisposable, IEnumerator
{
	private GbLinkedComposite m_composite;

	private LinkedListNode<GbObject> m_node;

	public virtual GbObject Current => m_node.Value;

	public GbLinkedCompositeReverseOrderEnumerator(GbLinkedComposite o)
	{
		m_composite = o;
		m_node = null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool MoveNext()
	{
		LinkedListNode<GbObject> linkedListNode = m_node;
		if (linkedListNode == null)
		{
			m_node = m_composite.list().Last;
		}
		else
		{
			m_node = linkedListNode.Previous;
		}
		int result;
		if (m_node == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return (byte)result != 0;
	}

	public virtual void Reset()
	{
		m_node = null;
	}

	object IEnumerator.Current => Current;

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
