using System;
using System.Collections.Generic;
using System.Drawing;

namespace Dramelia.SketchUp
{
	/// <summary>
	/// Reads the faces of a .skp model file through the SketchUp SDK into a composite.
	/// </summary>
	public unsafe class ReadSkp
	{
		public ReadSkp()
		{
		}

		/// <summary>
		/// Each face becomes a closed Gb3dPolyline (outer loop, inner loops as holes) with its front
		/// material; faces sharing a material name share one GbMaterial. A file the SDK cannot open
		/// adds nothing and gives false.
		/// </summary>
		public bool read(string file, GbComposite into)
		{
			hb model;
			if (SketchUpApi.SUModelCreateFromFile(&model, file) != SketchUpApi.SU_ERROR_NONE)
			{
				return false;
			}
			try
			{
				int count = 0;
				SketchUpApi.SUModelGetNumFaces(model, &count);
				Dictionary<string, GbMaterial> materials = new Dictionary<string, GbMaterial>();
				for (int i = 0; i < count; i++)
				{
					List<Ge3dPoint[]> loops = new List<Ge3dPoint[]>();
					SketchUpApi.SUModelGetFaceLoops(model, i, loops);
					if (loops.Count == 0 || loops[0].Length < 3)
					{
						continue;
					}
					Ge3dPolyline outline = new Ge3dPolyline(loops[0], true);
					for (int k = 1; k < loops.Count; k++)
					{
						outline.addHole(new Ge3dPolyline(loops[k], true));
					}
					Gb3dPolyline entity = new Gb3dPolyline(outline);
					IntPtr materialRef;
					if (SketchUpApi.SUModelGetFaceMaterial(model, i, &materialRef) == SketchUpApi.SU_ERROR_NONE && materialRef != IntPtr.Zero)
					{
						string name;
						Color color;
						SketchUpApi.SUMaterialGetName(materialRef, out name);
						SketchUpApi.SUMaterialGetColor(materialRef, out color);
						SketchUpApi.SUMaterialRelease(&materialRef);
						GbMaterial material;
						if (!materials.TryGetValue(name, out material))
						{
							material = new GbMaterial(color);
							materials[name] = material;
						}
						entity.material = material;
					}
					into.add(entity);
				}
			}
			finally
			{
				SketchUpApi.SUModelRelease(&model);
			}
			return true;
		}
	}
}
