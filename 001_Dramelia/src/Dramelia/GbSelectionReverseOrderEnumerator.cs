/*
 * Walks the same GbObjectID list from GbSelection.SelectList as GbSelectionEnumerator, but it
 * starts at Last and follows Previous links, yielding each entry's Target from back to front. A
 * null node marks the walk as not yet started.
 */
using System;
using System.Collections.Generic;
namespace Dramelia
{
	public class GbSelectionReverseOrderEnumerator : IEnumerator<GbObject>
	{
		GbSelection selection;
		LinkedListNode<GbObjectID> node;

		public GbSelectionReverseOrderEnumerator(GbSelection o)
		{
			selection = o;
			node = null;
		}

		public virtual GbObject Current
		{
			get 
			{
				if (node.Value==null)
				{
					return null;
				}
				return node.Value.Target;
			}
		}
		public virtual bool MoveNext()
		{
			if (node==null)
			{
				if (selection.SelectList()==null)
				{
					return false;
				}
				node = selection.SelectList().Last;
			}
			else
			{
				// Previous is null at the first node, which makes MoveNext return false and ends
				// the walk.
				node = node.Previous;
			}
			return node!=null;
		}

		public virtual void Reset()
		{
			// Clearing the node makes the next MoveNext start again from Last.
			node = null;
		}

		object System.Collections.IEnumerator.Current
		{
			get 
			{
				return Current;
			}
		}
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	}
}
