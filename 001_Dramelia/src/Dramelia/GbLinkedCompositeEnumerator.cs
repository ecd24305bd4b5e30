/*
 * Walks a GbLinkedComposite's children front to back by following LinkedListNode links in the
 * composite's live list. m_node is null before the first MoveNext, which fetches list().First.
 * Later calls follow Next, and a null node ends the walk. Current is meaningful only after
 * MoveNext has returned true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia;

public class GbLinkedCompositeEnumerator : IEnumerator<GbObject>, IDisposable, IEnumerator
{
	private GbLinkedComposite m_composite;

	private LinkedListNode<GbObject> m_node;

	public virtual GbObject Current => m_node.Value;

	public GbLinkedCompositeEnumerator(GbLinkedComposite o)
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
			// A composite whose list has been dropped yields no items.
			if (m_composite.list() == null)
			{
				return false;
			}
			m_node = m_composite.list().First;
		}
		else
		{
			m_node = linkedListNode.Next;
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
