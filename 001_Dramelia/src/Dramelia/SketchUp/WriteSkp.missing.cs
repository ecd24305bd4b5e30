using System;
using System.Collections.Generic;

namespace Dramelia.SketchUp
{
	public unsafe partial class WriteSkp
	{
		/// <summary>
		/// Adds every face of an indexed face set to the geometry input: all points as vertices,
		/// each index list as the outer loop of one face, with the entity's material in front.
		/// </summary>
		public void writeIndexedFaceSet(hf geom_input, GbEntity entity)
		{
			Ge3dIndexedFaceSet faceSet = ((GbGeometry)entity).geometry as Ge3dIndexedFaceSet;
			if (faceSet == null || faceSet.points == null || faceSet.indexPoints == null)
			{
				return;
			}
			IntPtr material = getMaterialRef(entity.material);
			int first = global_vertex_count;
			foreach (Ge3dPoint point in faceSet.points)
			{
				SketchUpApi.SUGeometryInputAddVertex(geom_input, point);
				global_vertex_count++;
			}
			foreach (int[] face in faceSet.indexPoints)
			{
				int[] loop = new int[face.Length];
				for (int i = 0; i < face.Length; i++)
				{
					loop[i] = first + face[i];
				}
				addFace(geom_input, loop, null, material);
			}
		}

		/// <summary>
		/// Adds a closed polyline as one face: its points, arcs flattened (without a repeated closing
		/// point), as the outer loop, its holes as inner loops.
		/// </summary>
		public void writePolyline(hf geom_input, Ge3dPolyline polyline, GbMaterial material)
		{
			polyline = polyline.asPolylineSegments();
			int[] outer = addLoopVertices(geom_input, polyline.points);
			List<int[]> inner = new List<int[]>();
			if (polyline.hasHole())
			{
				foreach (Ge3dPolyline hole in polyline.holes)
				{
					inner.Add(addLoopVertices(geom_input, hole.points));
				}
			}
			addFace(geom_input, outer, inner, getMaterialRef(material));
		}

		private int[] addLoopVertices(hf geom_input, Ge3dPoint[] points)
		{
			int count = points.Length;
			if (count > 1 && points[count - 1].Equals(points[0]))
			{
				count--;
			}
			int[] loop = new int[count];
			for (int i = 0; i < count; i++)
			{
				SketchUpApi.SUGeometryInputAddVertex(geom_input, points[i]);
				loop[i] = global_vertex_count++;
			}
			return loop;
		}

		/// <summary>Faces with fewer than three corners are refused by the SDK and skipped.</summary>
		private void addFace(hf geom_input, int[] outer, List<int[]> inner, IntPtr material)
		{
			int faceIndex;
			if (SketchUpApi.SUGeometryInputAddFace(geom_input, outer, &faceIndex) != SketchUpApi.SU_ERROR_NONE)
			{
				return;
			}
			face_vertex_count += outer.Length;
			if (inner != null)
			{
				foreach (int[] loop in inner)
				{
					if (SketchUpApi.SUGeometryInputFaceAddInnerLoop(geom_input, faceIndex, loop) == SketchUpApi.SU_ERROR_NONE)
					{
						face_vertex_count += loop.Length;
					}
				}
			}
			if (material != IntPtr.Zero)
			{
				SketchUpApi.SUGeometryInputFaceSetFrontMaterial(geom_input, faceIndex, material);
			}
		}

		/// <summary>
		/// One SDK material per GbMaterial (diffuse colour and alpha; textures are not carried),
		/// named Material1, Material2, ... and added to the model when there is one.
		/// </summary>
		private IntPtr getMaterialRef(GbMaterial material)
		{
			if (material == null)
			{
				return IntPtr.Zero;
			}
			IntPtr materialRef;
			if (m_materialMap.TryGetValue(material, out materialRef))
			{
				return materialRef;
			}
			SketchUpApi.SUMaterialCreate(&materialRef);
			materialNumber++;
			SketchUpApi.SUMaterialSetName(materialRef, "Material" + materialNumber);
			int alpha = (int)Math.Round(Math.Max(0.0f, Math.Min(1.0f, material.alpha)) * 255.0f);
			SketchUpApi.SUMaterialSetColor(materialRef, System.Drawing.Color.FromArgb(alpha, material.diffuse));
			if (modelRef != null)
			{
				SketchUpApi.SUModelAddMaterial(*modelRef, materialRef);
			}
			m_materialMap[material] = materialRef;
			return materialRef;
		}
	}
}
