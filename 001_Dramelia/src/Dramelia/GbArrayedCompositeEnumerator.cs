/*
 * Enumerates a GbArrayedComposite's children by index, forward in one class and backward in the
 * other. Each enumerator keeps only the owner and an integer cursor, and Current reads the owner's
 * indexer at that cursor. MoveNext must be called before Current, as the cursor starts outside the
 * valid index range. Dispose releases nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dramelia
{
    public class GbArrayedCompositeEnumerator : IEnumerator<GbObject>
    {
        GbArrayedComposite _owner;
        /// <summary>
        /// Cursor into the owner's indexer; -1 means before the first child.
        /// </summary>
        int i;

        public GbArrayedCompositeEnumerator(GbArrayedComposite o)
        {
            _owner = o;
            i = -1;
        }

        public virtual GbObject Current
        {
            get
            {
                return _owner[i];
            }
        }

        public virtual bool MoveNext()
        {
            // childCount is read on every call. With 3 children, i steps -1, 0, 1, 2, and then 2 <
            // 2 fails, so MoveNext returns false.
            int num = _owner.childCount;
            if (i < num - 1)
            {
                i = i + 1;
                return true;
            }
            return false;
        }

        public virtual void Reset()
        {
            i = -1;
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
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

    public class GbArrayedCompositeReverseOrderEnumerator : IEnumerator<GbObject>
    {
        GbArrayedComposite _owner;
        int i;

        public GbArrayedCompositeReverseOrderEnumerator(GbArrayedComposite o)
        {
            _owner = o;
            // Starts one past the last index, so the first MoveNext lands on childCount - 1.
            i = o.childCount;
        }

        public virtual GbObject Current
        {
            get
            {
                return _owner[i];
            }
        }

        public virtual bool MoveNext()
        {
            int k = i;
            // With 3 children, i steps 3, 2, 1, 0, and then k = 0 ends the walk. The count is read
            // only here at construction and in Reset.
            if (k > 0)
            {
                i = k - 1;
                return true;
            }
            return false;
        }

        public virtual void Reset()
        {
            i = _owner.childCount;
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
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
