/*
 * Holds global illumination settings plus a nested EAmbientOcclusion object that init creates, so
 * OcclusionParams is non-null after construction. clone makes a shallow MemberwiseClone, so its
 * copy still points at the same OcclusionParams object. postCopy swaps that reference for the
 * result of OcclusionParams.Clone().
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class EGIParams : StObject
	{
		#region Fields
		public int indirectOn;
		public int refractCaustics;
		public int reflectCaustics;
		public float saturation;
		public float contrast;
		public float contrastBase;
		public int primaryEngine;
		public float primaryMultiplier;
		public int secondaryEngine;
		public float secondaryMultiplier;
		public int dmc_subdivs;
		public int dmc_depth;
		public int saveMapsPerFrame;
		public EAmbientOcclusion OcclusionParams;
		#endregion
		public EGIParams Duplicate()
		{
			return (EGIParams)this.Clone();
		}

		public EGIParams clone()
		{
			return (EGIParams)this.MemberwiseClone();
		}

		public EGIParams()
		{
			this.init();
		}

		public void init()
		{
			this.indirectOn = 0;
			this.refractCaustics = 0;
			this.reflectCaustics = 0;
			this.saturation = 1f;
			this.contrast = 1f;
			this.contrastBase = 0.5f;
			this.primaryEngine = 0;
			this.primaryMultiplier = 1f;
			this.secondaryEngine = 3;
			this.secondaryMultiplier = 1f;
			this.dmc_subdivs = 8;
			this.dmc_depth = 3;
			this.saveMapsPerFrame = 0;
			this.OcclusionParams = new EAmbientOcclusion();
		}

		/// <summary>
		/// Dereferences OcclusionParams without a null check, so it relies on the field that init
		/// sets; it rebinds the field on this instance and returns this, not a new object.
		/// </summary>
		public override StObject postCopy()
		{
			EAmbientOcclusion ao = (EAmbientOcclusion)this.OcclusionParams.Clone();
			this.OcclusionParams = ao;
			return this;
		}
	}
}
