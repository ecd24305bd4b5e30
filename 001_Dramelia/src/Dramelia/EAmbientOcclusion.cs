/*
 * Holds ambient occlusion settings; the constructor calls init, which sets all six fields, so a
 * new or re-initialised instance always starts from the same defaults.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class EAmbientOcclusion : StObject
	{
		#region Fields
		public int Enabled;
		public float radius;
		public int subdivs;
		public float amount;
		public int rayDistanceOn;
		public float rayDistance;
		#endregion

		public EAmbientOcclusion Duplicate()
		{
			return (EAmbientOcclusion)this.Clone();
		}

		public EAmbientOcclusion clone()
		{
			// Shallow copy; every field is a value type.
			return (EAmbientOcclusion)this.MemberwiseClone();
		}

		public EAmbientOcclusion()
		{
			this.init();
		}

		public void init()
		{
			this.Enabled = 0;
			this.radius = 1f;
			this.subdivs = 8;
			this.amount = 0.8f;
			this.rayDistanceOn = 0;
			this.rayDistance = 1E+07f;
		}
	}
}
