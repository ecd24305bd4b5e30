/*
 * Gb3dMesh wraps a Ge3dMesh held in the inherited m_geometry field and adapts it to the
 * drawing-object interface. It handles display (both picking and normal drawing), builds
 * scene-graph meshes and lines, explodes the mesh into separate objects, and transforms or
 * translates either the whole mesh or chosen faces and edges. The geometry-taking constructor
 * links both ways: the wrapper stores the mesh, and geom.obj points back to the wrapper. Every
 * partial transform follows the same order: call the base method, collect vertex indices with
 * Module1.CollectMeshVertices, then move the faces, then the edges, then those vertices.
 */
using System;

namespace Dramelia
{
    public class Gb3dMesh : GbGeometry
    {
        public Gb3dMesh CopyMesh()
        {
            return (Gb3dMesh)this.Clone();
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so the returned wrapper shares the same m_geometry
        /// object with this one.
        /// </summary>
        public Gb3dMesh clone()
        {
            return (Gb3dMesh)this.MemberwiseClone();
        }

        /// <summary>
        /// The flag becomes true only after both links are made. If either assignment throws, for
        /// example because geom is null, the finally block calls base.Dispose(true) before the
        /// exception propagates.
        /// </summary>
        public Gb3dMesh(Ge3dMesh geom)
        {
            bool dispose = false;
            try
            {
                this.m_geometry = geom;
                geom.obj = this;
                dispose = true;
            }
            finally
            {
                if (!dispose) base.Dispose(true);
            }
        }

        public Gb3dMesh()
        {
        }

        public override bool isMesh()
        {
            return true;
        }

        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Mesh;
            }
        }

        /// <summary>
        /// Only the setter is overridden here; reads still go through the base getter.
        /// </summary>
        public override GbMaterial material
        {
            set
            {
                base.material = value;
            }
        }

        /// <summary>
        /// The texture's tempLockCoords flag carries the mesh's lockTextureCoords value out on each
        /// read and back in on each write, so the setting round-trips through the texture object.
        /// </summary>
        public override GbTexture texture
        {
            get
            {
                GbTexture result = base.texture;
                if (result != null)
                {
                    result.tempLockCoords = m_geometry.lockTextureCoords;
                }
                return result;
            }
            set
            {
                base.texture = value;
                if (value != null)
                {
                    m_geometry.lockTextureCoords = value.tempLockCoords;
                }
            }
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            // In picking mode the whole object's number becomes the current picking id, but only
            // when that number is not negative.
            if (gc.isPicking)
            {
                int num = this.m_objectID.m_number;
                if (num >= 0)
                {
                    gc.setPickingId(num);
                }
            }
            if (gc.isPicking)
            {
                // When system variable 44 is set, each edge is drawn under its own id of (object
                // number, -1, edge index), so a pick can tell which edge was hit. Otherwise the
                // whole mesh is drawn under the object id alone.
                if (GbSystemVariable.GetBoolean(44))
                {
                    foreach (Ge3dMeshEdge current in ((Ge3dMesh)this.m_geometry).edges)
                    {
                        int objectID = this.m_objectID.m_number;
                        gc.setPickingId(objectID, -1, current.index);
                        current.displayOn(gc, buffer, null, null);
                        // The loop stops early once the context reports an interrupt; any edges
                        // not yet drawn are skipped.
                        if (gc.interrupt)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Picking draws with a null pen and brush, so only the ids matter here and
                    // drawing style is not applied.
                    this.m_geometry.displayOn(gc, buffer, null, null);
                }
            }
            else
            {
                // For normal drawing the pen comes from drawingPen and is disposed right after
                // drawing whenever it implements IDisposable.
                GraphicsPen gbPen = this.drawingPen(gc);
                GbBrush gbBrush = null;
                this.m_geometry.displayOn(gc, buffer, gbPen, gbBrush);
                IDisposable disposable = gbPen as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                if (gbBrush != null)
                {
                    IDisposable disposable2 = gbBrush as IDisposable;
                    if (disposable2 != null)
                    {
                        disposable2.Dispose();
                    }
                }
            }
        }

        public override unsafe void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
            SGMeshHelperWrap sGMeshHelperWrap = SGMeshHelperWrap.Create();
            // The helper is filled by setSGTriangles, and a scene-graph mesh is created only when
            // that call returns true.
            if (this.m_geometry.setSGTriangles(rc, buffer, material, sGMeshHelperWrap))
            {
                // The texCoords flag stays true only if no face carries uvs. For example, faces
                // with uvs null and null give true, but one face with non-null uvs gives false.
                bool texCoords = true;
                foreach (Ge3dMeshFace current in ((Ge3dMesh)this.m_geometry).faces)
                {
                    if (current.uvs != null)
                    {
                        texCoords = false;
                        break;
                    }
                }
                SgMesh* sgMesh = rc.sceneGraph.CreateSGMesh(pen, material, sGMeshHelperWrap, texCoords);
                if (sgMesh != null)
                {
                    rc.sceneGraph.AddMesh(this, sgMesh);
                }
            }
            // The helper is disposed whether or not a mesh was built.
            if (sGMeshHelperWrap != null)
            {
                ((IDisposable)sGMeshHelperWrap).Dispose();
            }
        }

        public override unsafe void createSGLines(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen)
        {
            // This static call sets the scene graph's line buffer size to zero before every
            // setSGLines call, and a line object is added only when setSGLines succeeds.
            SGSceneGraph.SetLineBufferSize(0uL);
            if (this.m_geometry.setSGLines(rc, buffer))
            {
                SgMesh* sgLines = rc.sceneGraph.CreateSGLines(pen);
                if (sgLines != null)
                {
                    rc.sceneGraph.AddLine(this, sgLines);
                }
            }
        }

				public override System.Collections.Generic.List<GbObject> explode()
				{
						// A null result from the geometry's explode is passed straight through. An
						// empty result gives an empty list.
						var result = ((Ge3dMesh)m_geometry).explode();
						if (result == null)
						{
								return null;
						}

						var list = new System.Collections.Generic.List<GbObject>(result.Count);
						// Each piece is wrapped with FromGeometry and receives this object's
						// properties via copyToProperty, and the list keeps the pieces' order.
						foreach (var geom in result)
						{
								var item = GbGeometry.FromGeometry(geom);
								copyToProperty((GbObject)item);
								list.Add(item);
						}
						return list;
				}

        /// <summary>
        /// With both index sets null, the whole geometry is transformed. If either set is given,
        /// only those faces and edges are transformed, plus the vertex indices returned for them.
        /// </summary>
        public virtual void transformBy(Ge3dMatrix m, System.Collections.Generic.HashSet<int> faceNumbers, System.Collections.Generic.HashSet<int> edgeNumbers)
        {
            base.transformBy(m);
            if (faceNumbers == null && edgeNumbers == null)
            {
                this.m_geometry.transformBy(m);
            }
            else
            {
                Ge3dMesh ge3dMesh = this.m_geometry as Ge3dMesh;
                // The vertex set is gathered before any face or edge moves. Because it is a
                // HashSet, each listed vertex is transformed exactly once even if several chosen
                // faces or edges share it.
                System.Collections.Generic.HashSet<int> tailPoints = Module1.CollectMeshVertices(ge3dMesh, faceNumbers, edgeNumbers);
                if (faceNumbers != null)
                {
                    foreach (int current in faceNumbers)
                    {
                        // Face indices index ge3dMesh.faces directly. For example, faceNumbers {2}
                        // with edgeNumbers null transforms face 2 and then the vertices collected
                        // for it.
                        ge3dMesh.faces[current].transformBy(m);
                    }
                }
                if (edgeNumbers != null)
                {
                    foreach (int current2 in edgeNumbers)
                    {
                        ge3dMesh.edges[current2].transformBy(m);
                    }
                }
                foreach (int current3 in tailPoints)
                {
                    ge3dMesh.vertices[current3].transformBy(m);
                }
            }
        }

        /// <summary>
        /// These are the same steps as the 3D matrix overload, applied with a Ge2dMatrix.
        /// </summary>
        public virtual void transformBy(Ge2dMatrix m, System.Collections.Generic.HashSet<int> faceNumbers, System.Collections.Generic.HashSet<int> edgeNumbers)
        {
            base.transformBy(m);
            if (faceNumbers == null && edgeNumbers == null)
            {
                this.m_geometry.transformBy(m);
            }
            else
            {
                Ge3dMesh ge3dMesh = this.m_geometry as Ge3dMesh;
                System.Collections.Generic.HashSet<int> tailPoints = Module1.CollectMeshVertices(ge3dMesh, faceNumbers, edgeNumbers);
                if (faceNumbers != null)
                {
                    foreach (int current in faceNumbers)
                    {
                        ge3dMesh.faces[current].transformBy(m);
                    }
                }
                if (edgeNumbers != null)
                {
                    foreach (int current2 in edgeNumbers)
                    {
                        ge3dMesh.edges[current2].transformBy(m);
                    }
                }
                foreach (int current3 in tailPoints)
                {
                    ge3dMesh.vertices[current3].transformBy(m);
                }
            }
        }

        /// <summary>
        /// This translates rather than transforms, following the same whole-mesh versus
        /// selected-parts rule. The vector is passed by ref to every translateBy call.
        /// </summary>
        public virtual void translateBy(ref Ge3dPoint v, System.Collections.Generic.HashSet<int> faceNumbers, System.Collections.Generic.HashSet<int> edgeNumbers)
        {
            base.translateBy(ref v);
            if (faceNumbers == null && edgeNumbers == null)
            {
                this.m_geometry.translateBy(ref v);
            }
            else
            {
                Ge3dMesh ge3dMesh = this.m_geometry as Ge3dMesh;
                // The vertices are collected before the faces and edges move, just as in the
                // transform overloads.
                System.Collections.Generic.HashSet<int> tailPoints = Module1.CollectMeshVertices(ge3dMesh, faceNumbers, edgeNumbers);
                if (faceNumbers != null)
                {
                    foreach (int current in faceNumbers)
                    {
                        ge3dMesh.faces[current].translateBy(ref v);
                    }
                }
                if (edgeNumbers != null)
                {
                    foreach (int current2 in edgeNumbers)
                    {
                        ge3dMesh.edges[current2].translateBy(ref v);
                    }
                }
                foreach (int current3 in tailPoints)
                {
                    ge3dMesh.vertices[current3].translateBy(ref v);
                }
            }
        }

        /// <summary>
        /// These are the same steps as the Ge3dPoint overload, applied with a Ge2dPoint.
        /// </summary>
        public virtual void translateBy(ref Ge2dPoint v, System.Collections.Generic.HashSet<int> faceNumbers, System.Collections.Generic.HashSet<int> edgeNumbers)
        {
            base.translateBy(ref v);
            if (faceNumbers == null && edgeNumbers == null)
            {
                this.m_geometry.translateBy(ref v);
            }
            else
            {
                Ge3dMesh ge3dMesh = this.m_geometry as Ge3dMesh;
                System.Collections.Generic.HashSet<int> tailPoints = Module1.CollectMeshVertices(ge3dMesh, faceNumbers, edgeNumbers);
                if (faceNumbers != null)
                {
                    foreach (int current in faceNumbers)
                    {
                        ge3dMesh.faces[current].translateBy(ref v);
                    }
                }
                if (edgeNumbers != null)
                {
                    foreach (int current2 in edgeNumbers)
                    {
                        ge3dMesh.edges[current2].translateBy(ref v);
                    }
                }
                // The collected vertices are moved last, after the faces and edges, each index
                // once.
                foreach (int current3 in tailPoints)
                {
                    ge3dMesh.vertices[current3].translateBy(ref v);
                }
            }
        }
    }
}
