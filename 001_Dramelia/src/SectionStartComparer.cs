/*
 * Sorts parameter sections by ascending start; sections with equal starts compare as 0, and
 * List.Sort gives them no set order.
 */
using Dramelia.Ellano;
using System.Collections.Generic;

internal class SectionStartComparer : IComparer<EllanoParameterSection>
{
	public virtual int Compare(EllanoParameterSection arg1, EllanoParameterSection arg2)
	{
		if (arg1.start > arg2.start)
		{
			return 1;
		}
		if (arg1.start < arg2.start)
		{
			return -1;
		}
		return 0;
	}
}
