/*
 * Compares lines by length, longest first, and treats lengths within 1E-06 of each other as equal.
 */
using Dramelia;
using System.Collections.Generic;

internal class LineLengthComparer : IComparer<Ge2dLine>
{
	public virtual int Compare(Ge2dLine line0, Ge2dLine line1)
	{
		double length0 = line0.length();
		double length1 = line1.length();
		double difference = length0 - length1;
		double absDifference;
		if (difference < 0.0)
		{
			double negated = -difference;
			absDifference = negated;
		}
		else
		{
			absDifference = difference;
		}
		if (absDifference < 1E-06)
		{
			return 0;
		}
		// Lengths 5 and 3 give -1, so the longer line sorts first.
		if (length0 > length1)
		{
			return -1;
		}
		return 1;
	}
}
