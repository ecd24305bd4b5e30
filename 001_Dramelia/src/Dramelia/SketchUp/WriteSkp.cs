/*
 * Writes one entity's geometry through geom_input, choosing a path by kind. Indexed face sets go
 * straight to writeIndexedFaceSet. Under a textured material, the entity is first turned into a
 * face set with its skin baked in and its joint matrix applied. Other curves and geometry are cut
 * down to closed polylines, each written with the material.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.SketchUp
{
	public unsafe partial class WriteSkp
	{
		public int materialNumber = 0;

		public int face_vertex_count = 0;

		public int global_vertex_count = 0;

		public Dictionary<GbMaterial, IntPtr> m_materialMap = new Dictionary<GbMaterial, IntPtr>();

        public hb* modelRef;

        public void writeEntity(hf geom_input, GbModel model, GbProjection projection, GbEntity entity, GbMaterial material)
		{
			if (entity.isIndexedFaceSet())
			{
				writeIndexedFaceSet(geom_input, entity);
				return;
			}

			// A textured material sends every non-face-set entity, curves included, down the face
			// set path.
			if (material.texture != null)
			{
				Gb3dIndexedFaceSet indexedFaceSet = ((GbGeometry)entity).asIndexedFaceSet(model.graphicsWork, projection, true);
				if (indexedFaceSet != null)
				{
                    indexedFaceSet.m_makeFromID = entity.makeFirstID();
                    // The skin is baked into the geometry and the skins are then cleared.
                    indexedFaceSet.geometry = indexedFaceSet.geometry.applySkin();
                    indexedFaceSet.skins = null;
                    Ge3dMatrix jointMatrix = entity.getJointMatrix(null);
					if (jointMatrix != null)
					{
						((GbGeometry)indexedFaceSet).transformBy(jointMatrix);
					}
					writeIndexedFaceSet(geom_input, indexedFaceSet);
				}
				// This also returns when conversion gives null, so that entity writes nothing.
				return;
			}

			Ge3dMatrix inverseMatrix = entity.getJointMatrix(null);
			if (entity.isCurve())
			{
				GeEntity geEntity = ((GbGeometry)entity).geometry.applySkin();
				if (inverseMatrix != null)
				{
					geEntity.transformBy(inverseMatrix);
				}

                Ge3dPolyline polyline = ((Ge3dCurve)geEntity).asPolyline();
				// Open polylines and failed conversions are dropped; only closed outlines get
				// written.
				if (polyline != null && polyline.closed)
				{
					writePolyline(geom_input, polyline, material);
				}
			}
			else
			{
				// Non-curve geometry is exploded into curves, and each is transformed and checked
				// on its own.
				List<Ge3dCurve> list = ((GbGeometry)entity).geometry3D.explode();
				foreach (Ge3dCurve current in list)
				{
					if (inverseMatrix != null)
					{
						current.transformBy(inverseMatrix);
					}
					Ge3dPolyline polyline = current.asPolyline();
					if (polyline != null && polyline.closed)
					{
						writePolyline(geom_input, polyline, material);
					}
				}
			}
		}
	}
}
