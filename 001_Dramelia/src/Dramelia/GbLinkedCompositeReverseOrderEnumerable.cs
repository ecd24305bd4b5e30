/*
 * Lets GbLinkedComposite.GetReverseOrder be used with foreach. Each GetEnumerator call creates a
 * new back-to-front enumerator over the same composite, so separate walks keep separate positions.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dramelia;

public class GbLinkedCompositeReverseOrderEnumerable : IEnumerable<GbObject>, IEnumerable
{
	private GbLinkedComposite m_composite;

	public GbLinkedCompositeReverseOrderEnumerable(GbLinkedComposite o)
	{
		m_composite = o;
	}

	public virtual IEnumerator<GbObject> GetEnumerator()
	{
		return new GbLinkedCompositeReverseOrderEnumerator(m_composite);
	}

	public virtual IEnumerator IEnumerable_GetEnumerator()
	{
		return GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return IEnumerable_GetEnumerator();
	}
}
