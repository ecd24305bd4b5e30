/*
 * Holds light map settings, with subdivs as the only unsigned field. The constructor calls init to
 * assign all twenty-two fields. clone gives a shallow copy that shares nothing mutable, since the
 * other fields are numbers or strings.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;

#endregion

namespace Dramelia
{
	public class ELightMapParams : StObject
	{
		#region Fields
		/// <summary>
		/// Unsigned, so it cannot hold a negative value; assigning a negative int needs an explicit
		/// cast and wraps around in unchecked code.
		/// </summary>
		public uint subdivs;
		public float sampleSize;
		public int filter_type;
		public float filter_size;
		public int depth;
		public int showCalcPhase;
		public int storeDirectLight;
		public int scale;
		public int mode;
		public string loadFileName;
		public int dontDelete;
		public int autoSave;
		public string autoSaveFileName;
		public int filter_interpSamples;
		public int prefilter;
		public int prefilter_samples;
		public int doGlossiness;
		public int numPasses;
		public int adaptive;
		public int adaptive_dirOnly;
		public int minPathsPerSample;
		public int multipleViews;
		#endregion
		public ELightMapParams Duplicate()
		{
			return (ELightMapParams)this.Clone();
		}

		public ELightMapParams clone()
		{
			return (ELightMapParams)this.MemberwiseClone();
		}

		public ELightMapParams()
		{
			this.init();
		}

		public void init()
		{
			// The u suffix makes the literal a uint to match the type of subdivs.
			this.subdivs = 1000u;
			this.sampleSize = 0.02f;
			this.filter_type = 1;
			this.filter_size = 0.06f;
			this.depth = 20;
			this.showCalcPhase = 1;
			this.storeDirectLight = 1;
			this.scale = 0;
			this.mode = 0;
			this.loadFileName = "";
			this.dontDelete = 0;
			this.autoSave = 0;
			this.autoSaveFileName = "";
			this.filter_interpSamples = 5;
			this.prefilter = 1;
			this.prefilter_samples = 10;
			this.doGlossiness = 0;
			this.numPasses = 8;
			this.adaptive = 0;
			this.adaptive_dirOnly = 0;
			this.minPathsPerSample = 16;
			this.multipleViews = 0;
		}
	}
}
