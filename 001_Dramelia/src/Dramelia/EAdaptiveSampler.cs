/*
 * Holds eleven integer and float settings for an adaptive sampler; the constructor calls init to
 * set every field, and calling init again resets them to the same defaults.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class EAdaptiveSampler : StObject
	{
		#region Fields
		public int minRate;
		public int maxRate;
		public float threshold;
		public int jitter;
		public int show_samples;
		public int edge;
		public int mtlID;
		public int normal;
		public float normalThreshold;
		public int zvalue;
		public float zthreshold;
		#endregion
		public EAdaptiveSampler Duplicate()
		{
			return (EAdaptiveSampler)this.Clone();
		}

		public EAdaptiveSampler clone()
		{
			// MemberwiseClone is enough here because every field is a value type, so the copy
			// shares no state with the source.
			return (EAdaptiveSampler)this.MemberwiseClone();
		}

		public EAdaptiveSampler()
		{
			this.init();
		}

		public void init()
		{
			this.minRate = -1;
			this.maxRate = 2;
			this.threshold = 0.1f;
			this.jitter = 0;
			this.show_samples = 0;
			this.edge = 0;
			this.mtlID = 0;
			this.normal = 0;
			this.normalThreshold = 0.1f;
			this.zvalue = 0;
			this.zthreshold = 0f;
		}
	}
}
