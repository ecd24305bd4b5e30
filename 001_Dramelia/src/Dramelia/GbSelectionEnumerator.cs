/*
 * Walks the linked list of GbObjectID entries that a GbSelection returns from SelectList, first to
 * last, and yields each entry's Target. The list is asked for only on the first MoveNext, because
 * a null node means the walk has not started.
 */
using System;
using System.Collections.Generic;
namespace Dramelia
{
	public class GbSelectionEnumerator : IEnumerator<GbObject>
	{
		GbSelection selection;
		LinkedListNode<GbObjectID> node;

		public GbSelectionEnumerator(GbSelection o)
		{
			selection = o;
			node = null;
		}

		public virtual GbObject Current
		{
			get 
			{
				// A null ID entry yields a null object, so callers must expect nulls.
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
				node = selection.SelectList().First;
			}
			else
			{
				node = node.Next;
			}
			// The walk ends once Next steps past the last node; an empty list ends at once.
			return node!=null;
		}

		public virtual void Reset()
		{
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
