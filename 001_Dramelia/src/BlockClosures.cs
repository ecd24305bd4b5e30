/*
 * Walks through block contents one object at a time, using two closures that are handed each
 * object. BlockTypeCounter counts objects whose type is in a given set, and BlockRefCollector
 * appends every block reference it sees to a caller-owned list.
 */
using System;
using System.Collections.Generic;
using Dramelia;
using Dramelia.StPL;

class BlockTypeCounter : IBlockClosure
{
	public HashSet<ObjectType> objectTypes;
	public int matchCount;

	public BlockTypeCounter(HashSet<ObjectType> hashSet)
	{
		objectTypes = hashSet;
		matchCount = 0;
	}

	/// <summary>
	/// Illuminants of a listed type count only if they have a point or spot light. A counted block
	/// reference and an uncounted composite return false; everything else returns null.
	/// </summary>
	public virtual object value(object o)
	{
		if (objectTypes.Contains(((GbObject)o).objectType))
		{
			if (((GbObject)o).isIlluminant())
			{
				var light = ((GbIlluminant)o).light;
				if (light == null || (!light.isPointLight() && !light.isSpotLight()))
				{
					return null;
				}
			}
			matchCount++;
			if (((GbObject)o).isBlockRef())
			{
				return false;
			}
			return null;
		}
		if (((GbObject)o).isComposite())
		{
			return false;
		}
		return null;
	}
}

class BlockRefCollector : IBlockClosure
{
	public List<GbBlockRef> collected;

	public BlockRefCollector(List<GbBlockRef> list)
	{
		collected = list;
	}

	public virtual object value(object o)
	{
		if (((GbObject)o).isBlockRef())
		{
			// The list is the one passed to the constructor, so the caller reads the results from
			// its own reference.
			collected.Add((GbBlockRef)o);
		}
		return null;
	}
}
