/*
 * Groups image sampler settings with two nested sampler objects, dmc and adaptive, both created in
 * init. clone leaves the copy sharing those two objects with the source, while postCopy replaces
 * each with its own Clone() result and returns this.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class EImageSamplerParams : StObject
	{
		#region Fields
		public int filterOn;
		public int type;
		public EAdaptiveDMCSampler dmc;
		public EAdaptiveSampler adaptive;
		#endregion
		public EImageSamplerParams Duplicate()
		{
			return (EImageSamplerParams)this.Clone();
		}

		public EImageSamplerParams clone()
		{
			return (EImageSamplerParams)this.MemberwiseClone();
		}

		public EImageSamplerParams()
		{
			this.init();
		}

		public void init()
		{
			this.filterOn = 0;
			this.type = 1;
			this.dmc = new EAdaptiveDMCSampler();
			this.adaptive = new EAdaptiveSampler();
		}

		public override StObject postCopy()
		{
			// Both nested fields must be non-null here; init guarantees that.
			EAdaptiveDMCSampler dmc = (EAdaptiveDMCSampler)this.dmc.Clone();
			this.dmc = dmc;
			EAdaptiveSampler adaptive = (EAdaptiveSampler)this.adaptive.Clone();
			this.adaptive = adaptive;
			return this;
		}
	}
}
