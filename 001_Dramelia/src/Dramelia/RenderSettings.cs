/*
 * Holds a full render configuration: image size, shadow, skylight and irradiance cache settings,
 * plus five nested parameter objects that the constructor creates. Unlike the nested classes, the
 * defaults are set directly in the constructor, and there is no init method to reset them. clone
 * copies shallowly, so its copy shares the five nested objects; postCopy replaces each one with
 * the result of its Clone() and returns this.
 */
#region Using directives

using System.Runtime.CompilerServices;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
	public class RenderSettings : StObject
	{
		#region Fields
		public string name;
		public bool isSystem;
		public int type;
		public int width;
		public int height;
		public float exposureShiftValue;
		public int shadowLevelValue;
		public int threadCount;
		public bool bNeedDepth;
		public int reflectDepth;
		public int refractDepth;
		public bool enableSolarSoftShadow;
		public double solarSoftShadowAngle;
		public int softShadowPrecision;
		public int skylightSubDivision;
		public double skylightEnergy;
		public int skylightColor;
		public int irradianceCacheSample;
		public double irradianceCacheAccuracy;
		public EGIParams GlobalIlluminationParams;
		public EIrradMapParams IrradianceMapParams;
		public ELightMapParams LightMapParams;
		public EImageSamplerParams ImageSamplerParams;
		public EDMCParams DistributionParams;
		#endregion

		/// <summary>
		/// Members take the default C# numbering, 0 to 3; type is a plain int and starts at 0, the
		/// value of TYPE_RAYTRACE.
		/// </summary>
		public enum RaytraceType : int
		{
			TYPE_RAYTRACE,
			TYPE_FINALGATHERING,
			TYPE_FINALGATHERING_SKYLIGHT,
			TYPE_GLOBALILLUMINATION
		}

		public RenderSettings Duplicate()
		{
			return (RenderSettings)this.Clone();
		}

		public RenderSettings clone()
		{
			return (RenderSettings)this.MemberwiseClone();
		}

		public RenderSettings()
		{
			this.name = "";
			this.isSystem = false;
			this.type = 0;
			this.width = 640;
			this.height = 480;
			this.exposureShiftValue = 0f;
			this.shadowLevelValue = 50;
			this.threadCount = 0;
			this.bNeedDepth = false;
			this.reflectDepth = 1;
			this.refractDepth = 5;
			this.enableSolarSoftShadow = false;
			this.solarSoftShadowAngle = 7.0;
			this.softShadowPrecision = 20;
			this.skylightSubDivision = 10;
			this.skylightEnergy = 1.0;
			this.skylightColor = 16777215;
			this.irradianceCacheSample = 256;
			this.irradianceCacheAccuracy = 0.9;
			this.GlobalIlluminationParams = new EGIParams();
			this.IrradianceMapParams = new EIrradMapParams();
			this.LightMapParams = new ELightMapParams();
			this.ImageSamplerParams = new EImageSamplerParams();
			this.DistributionParams = new EDMCParams();
		}

		public override StObject postCopy()
		{
			// All five nested fields are dereferenced, so none may be null; the constructor sets
			// them all. EGIParams and EImageSamplerParams have their own postCopy overrides for
			// their nested objects.
			EDMCParams dp = (EDMCParams)this.DistributionParams.Clone();
			this.DistributionParams = dp;
			EImageSamplerParams @is = (EImageSamplerParams)this.ImageSamplerParams.Clone();
			this.ImageSamplerParams = @is;
			ELightMapParams lm = (ELightMapParams)this.LightMapParams.Clone();
			this.LightMapParams = lm;
			EIrradMapParams im = (EIrradMapParams)this.IrradianceMapParams.Clone();
			this.IrradianceMapParams = im;
			EGIParams gi = (EGIParams)this.GlobalIlluminationParams.Clone();
			this.GlobalIlluminationParams = gi;
			return this;
		}
	}
}
