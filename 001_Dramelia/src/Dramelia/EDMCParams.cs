/*
 * Holds distribution sampling parameters as plain fields; init, called from the constructor, sets
 * all seven, and Duplicate or clone produce copies.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class EDMCParams : StObject
	{
		#region Fields
		public int timeDependent;
		public float importance_amount;
		public float adaptive_amount;
		public float adaptive_threshold;
		public int adaptive_minSamples;
		public float subdivsMult;
		public string pathSamplerType;
		#endregion
		public EDMCParams Duplicate()
		{
			return (EDMCParams)this.Clone();
		}

		public EDMCParams clone()
		{
			// A memberwise copy shares the pathSamplerType string, which does no harm because .NET
			// strings cannot be changed in place.
			return (EDMCParams)this.MemberwiseClone();
		}

		public EDMCParams()
		{
			this.init();
		}

		public void init()
		{
			this.timeDependent = 0;
			this.importance_amount = 0f;
			this.adaptive_amount = 0.85f;
			this.adaptive_threshold = 0.01f;
			this.adaptive_minSamples = 8;
			this.subdivsMult = 1f;
			this.pathSamplerType = "RQMC";
		}
	}
}
