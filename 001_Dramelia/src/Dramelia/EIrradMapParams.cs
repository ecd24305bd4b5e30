/*
 * Holds irradiance map settings as thirty-one plain fields: integers, floats and two file-name
 * strings. The constructor calls init, which assigns every field, so init also resets an instance
 * to its defaults. No field refers to another mutable object, so the shallow copy from clone does
 * not tie the copy to its source.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class EIrradMapParams : StObject
	{
		#region Fields
		public int minRate;
		public int maxRate;
		public int subdivs;
		public int interpSamples;
		public int calcInterpSamples;
		public float intensityThreshold;
		public float normalThreshold;
		public float distThreshold;
		public int showAdaptive;
		public int interpType;
		public int mode;
		public int dontDelete;
		public int randomize;
		public int showCalc;
		public int showCalcDirect;
		public int mixedResolution;
		public int autoSave;
		public string autoSaveFile;
		public int sampleLookup;
		public int checkSampleVisibility;
		public int limitSearchRange;
		public string loadFileName;
		public int enhanceDetail;
		public float detailRadius;
		public float detailSubdivsMult;
		public int detailScale;
		public int previsMode;
		public int interpFrames;
		public int multipleViews;
		public float minSpacing;
		public float maxSpacing;
		#endregion
		public EIrradMapParams Duplicate()
		{
			return (EIrradMapParams)this.Clone();
		}

		public EIrradMapParams clone()
		{
			return (EIrradMapParams)this.MemberwiseClone();
		}

		public EIrradMapParams()
		{
			this.init();
		}

		public void init()
		{
			// Both default rates are negative, and minRate (-3) starts below maxRate (-1).
			this.minRate = -3;
			this.maxRate = -1;
			this.subdivs = 64;
			this.interpSamples = 20;
			this.calcInterpSamples = 15;
			this.intensityThreshold = 0.3f;
			this.normalThreshold = 0.1f;
			this.distThreshold = 0.1f;
			this.showAdaptive = 0;
			this.interpType = 1;
			this.mode = 0;
			this.dontDelete = 0;
			this.randomize = 1;
			this.showCalc = 0;
			this.showCalcDirect = 0;
			this.mixedResolution = 1;
			this.autoSave = 0;
			// File names default to empty strings rather than null, so code reading them always
			// gets a string object.
			this.autoSaveFile = "";
			this.sampleLookup = 0;
			this.checkSampleVisibility = 0;
			this.limitSearchRange = 0;
			this.loadFileName = "";
			this.enhanceDetail = 0;
			this.detailRadius = 60f;
			this.detailSubdivsMult = 1f;
			this.detailScale = 0;
			this.previsMode = 0;
			this.interpFrames = 0;
			this.multipleViews = 0;
			this.minSpacing = 1f;
			this.maxSpacing = 20f;
		}
	}
}
