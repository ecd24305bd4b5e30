/*
 * Holds three sampling settings, which init sets to defaults when the constructor runs; Duplicate
 * copies through StObject.Clone and clone through a shallow MemberwiseClone.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class EAdaptiveDMCSampler : StObject
	{
		#region Fields
		public int baseSamples;
		public int fineSamples;
		public float threshold;
		#endregion
		public EAdaptiveDMCSampler Duplicate()
		{
			return (EAdaptiveDMCSampler)this.Clone();
		}

		public EAdaptiveDMCSampler clone()
		{
			return (EAdaptiveDMCSampler)this.MemberwiseClone();
		}

		public EAdaptiveDMCSampler()
		{
			this.init();
		}

		public void init()
		{
			this.baseSamples = 1;
			this.fineSamples = 4;
			this.threshold = 0.01f;
		}
	}
}
