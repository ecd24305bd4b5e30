/*
 * Wraps a solid geometry so it can be drawn and broken apart as a scene object. The constructor
 * links geometry and wrapper both ways. createSGMesh has the geometry fill a mesh helper, turns
 * that into a scene-graph mesh registered under this object, then disposes the helper. explode
 * turns the solid's curves into wrapped objects carrying this object's properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia
{
	public class Gb3dSolid : GbGeometry
	{
        public Gb3dSolid CreateCopy()
        {
            return (Gb3dSolid)Clone();
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same m_geometry instance as the
        /// original.
        /// </summary>
        public Gb3dSolid clone()
        {
            return (Gb3dSolid)this.MemberwiseClone();
        }

        public Gb3dSolid(Ge3dSolid geom)
        {
            bool flag = false;
            try
            {
                m_geometry = geom;
                // Back-link from the geometry to its wrapper.
                geom.obj = this;
                flag = true;
            }
            finally
            {
                // flag is still false only if an assignment above threw, in which case the base is
                // disposed before the exception leaves.
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        public Gb3dSolid()
		{
		}

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isTopology()
        {
            return true;
        }

        public unsafe override void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
            SGMeshHelperWrap sGMeshHelperWrap = SGMeshHelperWrap.Create();
            if (this.m_geometry.setSGTriangles(rc, buffer, material, sGMeshHelperWrap))
            {
                SgMesh* ptr = rc.sceneGraph.CreateSGMesh(pen, material, sGMeshHelperWrap, true);
                if (ptr != null)
                {
                    rc.sceneGraph.AddMesh(this, ptr);
                }
            }
            // Reached whether or not triangles were produced, so the helper is always released.
            if (sGMeshHelperWrap != null)
            {
                ((IDisposable)sGMeshHelperWrap).Dispose();
            }
        }

        public override List<GbObject> explode()
        {
            List<Ge3dCurve> list = ((Ge3dSolid)this.m_geometry).explode();
            // A null from the geometry is passed on; an empty list yields an empty result.
            if (list == null)
            {
                return null;
            }
            List<GbObject> list2 = new List<GbObject>(list.Count);
            using (List<Ge3dCurve>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Ge3dCurve current = enumerator.Current;
                    GbGeometry gbGeometry = GbGeometry.FromGeometry(current);
                    // Each piece inherits this object's properties.
                    base.copyToProperty(gbGeometry);
                    list2.Add(gbGeometry);
                }
            }
            return list2;
        }

		public override ObjectType objectType
		{
			get
			{
				return ObjectType.GhlSolid;
			}
		}
	}
}
