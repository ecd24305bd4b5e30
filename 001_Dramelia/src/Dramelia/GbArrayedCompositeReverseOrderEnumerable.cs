/*
 * Wraps a GbArrayedComposite as an IEnumerable of GbObject. Each GetEnumerator call builds a fresh
 * GbArrayedCompositeReverseOrderEnumerator over the same stored composite, and the non-generic
 * path goes through the generic one.
 */
using System.Collections;
using System.Collections.Generic;
using Dramelia.SG;
namespace Dramelia
{
	/// <summary>
	/// アレイドコンポジット逆順列挙子
	/// </summary>
	public partial class GbArrayedCompositeReverseOrderEnumerable : IEnumerable<GbObject>
	{
		protected GbArrayedComposite m_arrayed;

		public GbArrayedCompositeReverseOrderEnumerable(GbArrayedComposite o)
		{
			m_arrayed = o;
		}

		public virtual IEnumerator<GbObject> GetEnumerator()
		{
			return new GbArrayedCompositeReverseOrderEnumerator(m_arrayed);
		}

        public virtual IEnumerator IEnumerable_GetEnumerator()
        {
            return GetEnumerator();
        }


        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.IEnumerable_GetEnumerator();
        }
	}
}
