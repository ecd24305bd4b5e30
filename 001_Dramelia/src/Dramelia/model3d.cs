namespace Dramelia
{
    /// <summary>
    /// Implementation of class Ge3dOccSolid.
    /// </summary>
    public class Ge3dOccSolid
    {
        /// <summary>
        /// Ge3dOccSolid.Ge3dOccSolid
        /// </summary>
        public Ge3dOccSolid()
        {
        }
    }
    /// <summary>
    /// Represents a 3d line object.
    /// </summary>
    public class Gb3dLine : GbCurve
    {
        /// <summary>
        /// Gb3dLine.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dLine copy()
        {
            // copy goes through Clone, while clone is a shallow MemberwiseClone that shares
            // m_geometry with the source.
            return (Gb3dLine)Clone();
        }
        /// <summary>
        /// Gb3dLine.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dLine clone()
        {
            // This is a shallow copy; the clone shares the same geometry, and that geometry's obj
            // still points to the original.
            return (Gb3dLine)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dLine.Gb3dLine
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dLine(Ge3dLine geom)
        {
            // The back-reference from geometry to entity must be set, because geometry-level code
            // reaches the owning entity through obj. A geometry passed to a second entity is taken
            // over by it.
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dLine.Gb3dLine
        /// </summary>
        public Gb3dLine()
        {
        }
        /// <summary>
        /// Gb3dLine.isLine
        /// </summary>
        /// <returns></returns>
        public override bool isLine()
        {
            return true;
        }
        /// <summary>
        /// Gets the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Line3D;
            }
        }
    }

    /// <summary>
    /// Implementation of class Gb3dCircle.
    /// </summary>
    public class Gb3dCircle : GbCurve
    {
        /// <summary>
        /// Gb3dCircle.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dCircle copy()
        {
            return (Gb3dCircle)Clone();
        }
        /// <summary>
        /// Gb3dCircle.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dCircle clone()
        {
            return (Gb3dCircle)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dCircle.Gb3dCircle
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dCircle(Ge3dCircle geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dCircle.Gb3dCircle
        /// </summary>
        public Gb3dCircle()
        {
        }
        /// <summary>
        /// Gb3dCircle.isCircle
        /// </summary>
        /// <returns></returns>
        public override bool isCircle()
        {
            return true;
        }
        /// <summary>
        /// Gb3dCircle.isArc
        /// </summary>
        /// <returns></returns>
        public override bool isArc()
        {
            // A circle counts as an arc only when its geometry is not periodic, which means a full
            // circle is not an arc.
            return !((Ge3dCircle)m_geometry).isPeriodic();
        }
        /// <summary>
        /// Returns the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Circle3D;
            }
        }
        /// <summary>
        /// Provides object snap feature.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="point"></param>
        /// <param name="snapPoint"></param>
        /// <returns></returns>
        public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            // The view records the snapping entity when the geometry reports a hit, or when it only
            // left its snap line (for the intersection snap of the next curve); on a miss
            // snapPoint is left to the geometry call.
            Ge3dLine line = view.oSnapLine;
            if (((Ge3dCircle)m_geometry).oSnap(view, point, ref snapPoint))
            {
                view.oSnapEntity = this;
                return true;
            }
            if (view.oSnapLine != line) view.oSnapEntity = this;
            return false;
        }
    }

    /// <summary>
    /// Implementation of class Gb3dEllipse.
    /// </summary>
    public class Gb3dEllipse : GbCurve
    {
        /// <summary>
        /// Gb3dEllipse.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dEllipse copy()
        {
            return (Gb3dEllipse)Clone();
        }
        /// <summary>
        /// Gb3dEllipse.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dEllipse clone()
        {
            return (Gb3dEllipse)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dEllipse.Gb3dEllipse
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dEllipse(Ge3dEllipse geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dEllipse.Gb3dEllipse
        /// </summary>
        public Gb3dEllipse()
        {
        }
        /// <summary>
        /// Gb3dEllipse.isEllipse
        /// </summary>
        /// <returns></returns>
        public override bool isEllipse()
        {
            return true;
        }
        /// <summary>
        /// Gb3dEllipse.isArc
        /// </summary>
        /// <returns></returns>
        public override bool isArc()
        {
            // The same rule applies here: only a non-periodic ellipse counts as an arc.
            return !((Ge3dEllipse)m_geometry).isPeriodic();
        }
        /// <summary>
        /// Returns the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Ellipse3D;
            }
        }
        /// <summary>
        /// Provides object snap feature.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="point"></param>
        /// <param name="snapPoint"></param>
        /// <returns></returns>
        public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            Ge3dLine line = view.oSnapLine;
            if (((Ge3dEllipse)m_geometry).oSnap(view, point, ref snapPoint))
            {
                view.oSnapEntity = this;
                return true;
            }
            // Only its snap line left (for the intersection snap): the entity the next curve meets.
            if (view.oSnapLine != line) view.oSnapEntity = this;
            return false;
        }
    }

    /// <summary>
    /// Implementation of class Gb3dNurbsCurve.
    /// </summary>
    public class Gb3dNurbsCurve : GbCurve
    {
        /// <summary>
        /// Gb3dNurbsCurve.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dNurbsCurve copy()
        {
            return (Gb3dNurbsCurve)Clone();
        }
        /// <summary>
        /// Gb3dNurbsCurve.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dNurbsCurve clone()
        {
            return (Gb3dNurbsCurve)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dNurbsCurve.Gb3dNurbsCurve
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dNurbsCurve(Ge3dNurbsCurve geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dNurbsCurve.Gb3dNurbsCurve
        /// </summary>
        public Gb3dNurbsCurve()
        {
        }
        /// <summary>
        /// Gb3dNurbsCurve.isNurbsCurve
        /// </summary>
        /// <returns></returns>
        public override bool isNurbsCurve()
        {
            return true;
        }
        /// <summary>
        /// Gets the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.NurbsCurve3D;
            }
        }
    }

    /// <summary>
    /// Implementation of class Gb3dBezierCurve.
    /// </summary>
    public class Gb3dBezierCurve : GbCurve
    {
        /// <summary>
        /// Gb3dBezierCurve.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dBezierCurve copy()
        {
            return (Gb3dBezierCurve)Clone();
        }
        /// <summary>
        /// Gb3dBezierCurve.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dBezierCurve clone()
        {
            return (Gb3dBezierCurve)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dBezierCurve.Gb3dBezierCurve
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dBezierCurve(Ge3dBezierCurve geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dBezierCurve.Gb3dBezierCurve
        /// </summary>
        public Gb3dBezierCurve()
        {
        }
        /// <summary>
        /// Gb3dBezierCurve.isBezierCurve
        /// </summary>
        /// <returns></returns>
        public override bool isBezierCurve()
        {
            return true;
        }
        /// <summary>
        /// Gets the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.BezierCurve3D;
            }
        }
    }

    /// <summary>
    /// Implementation of class Gb3dExtrude.
    /// </summary>
    public class Gb3dExtrude : Gb3dSweep
    {
        /// <summary>
        /// Gb3dExtrude.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dExtrude copy()
        {
            return (Gb3dExtrude)Clone();
        }
        /// <summary>
        /// Gb3dExtrude.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dExtrude clone()
        {
            return (Gb3dExtrude)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dExtrude.Gb3dExtrude
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dExtrude(Ge3dExtrude geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dExtrude.Gb3dExtrude
        /// </summary>
        public Gb3dExtrude()
        {
        }
        /// <summary>
        /// Gb3dExtrude.isExtrude
        /// </summary>
        /// <returns></returns>
        public override bool isExtrude()
        {
            return true;
        }
        /// <summary>
        /// Gets the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Extrude;
            }
        }
    }

    /// <summary>
    /// Implementation of class Gb3dRevolve.
    /// </summary>
    public class Gb3dRevolve : Gb3dSweep
    {
        /// <summary>
        /// Gb3dRevolve.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dRevolve copy()
        {
            return (Gb3dRevolve)Clone();
        }
        /// <summary>
        /// Gb3dRevolve.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dRevolve clone()
        {
            return (Gb3dRevolve)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dRevolve.Gb3dRevolve
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dRevolve(Ge3dRevolve geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dRevolve.Gb3dRevolve
        /// </summary>
        public Gb3dRevolve()
        {
        }
        /// <summary>
        /// Gb3dRevolve.isRevolve
        /// </summary>
        /// <returns></returns>
        public override bool isRevolve()
        {
            return true;
        }
        /// <summary>
        /// Gets the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Revolve;
            }
        }
    }

    /// <summary>
    /// Implementation of class Gb3dSkinning.
    /// </summary>
    public class Gb3dSkinning : Gb3dSweep
    {
        /// <summary>
        /// Gb3dSkinning.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dSkinning copy()
        {
            return (Gb3dSkinning)Clone();
        }
        /// <summary>
        /// Gb3dSkinning.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dSkinning clone()
        {
            return (Gb3dSkinning)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dSkinning.Gb3dSkinning
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dSkinning(Ge3dSkinning geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dSkinning.Gb3dSkinning
        /// </summary>
        public Gb3dSkinning()
        {
        }
        /// <summary>
        /// Gb3dSkinning.isSkinning
        /// </summary>
        /// <returns></returns>
        public override bool isSkinning()
        {
            return true;
        }
        /// <summary>
        /// Gets the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Skinning;
            }
        }
    }

    /// <summary>
    /// Implementation of class Gb3dSurface.
    /// </summary>
    public abstract class Gb3dSurface : GbGeometry
    {
        /// <summary>
        /// Gb3dSurface.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dSurface copy()
        {
            return (Gb3dSurface)Clone();
        }
        /// <summary>
        /// Gb3dSurface.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dSurface clone()
        {
            return (Gb3dSurface)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dSurface.Gb3dSurface
        /// </summary>
        protected Gb3dSurface()
        {
        }
        /// <summary>
        /// Returns whether the entity is surface.
        /// </summary>
        /// <returns></returns>
        public override bool isSurface()
        {
            return true;
        }
    }

    /// <summary>
    /// Implementation of class Gb3dPlane.
    /// </summary>
    public class Gb3dPlane : Gb3dSurface
    {
        /// <summary>
        /// This is the extent of the plane. It is only set by the two-argument constructor and
        /// stays default otherwise.
        /// </summary>
        private Ge3dPoint m_size;
        /// <summary>
        /// Gb3dPlane.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dPlane copy()
        {
            return (Gb3dPlane)Clone();
        }
        /// <summary>
        /// Gb3dPlane.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dPlane clone()
        {
            return (Gb3dPlane)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dPlane.Gb3dPlane
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="size"></param>
        public Gb3dPlane(Ge3dPlane plane, Ge3dPoint size)
        {
            // As with the other entities, the plane geometry is linked back to this entity through
            // obj.
            m_geometry = plane;
            plane.obj = this;
            m_size = size;
        }
        /// <summary>
        /// Gb3dPlane.Gb3dPlane
        /// </summary>
        public Gb3dPlane()
        {
        }
        /// <summary>
        /// Returns whether the entity is plane.
        /// </summary>
        /// <returns></returns>
        public override bool isPlane()
        {
            return true;
        }
        /// <summary>
        /// Returns the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Plane;
            }
        }
    }

    /// <summary>
    /// Implementation of class Gb3dNurbsSurface.
    /// </summary>
    public class Gb3dNurbsSurface : Gb3dSurface
    {
        /// <summary>
        /// Gb3dNurbsSurface.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dNurbsSurface copy()
        {
            return (Gb3dNurbsSurface)Clone();
        }
        /// <summary>
        /// Gb3dNurbsSurface.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dNurbsSurface clone()
        {
            return (Gb3dNurbsSurface)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dNurbsSurface.Gb3dNurbsSurface
        /// </summary>
        /// <param name="nurbsSurface"></param>
        public Gb3dNurbsSurface(Ge3dNurbsSurface nurbsSurface)
        {
            m_geometry = nurbsSurface;
            nurbsSurface.obj = this;
        }
        /// <summary>
        /// Gb3dNurbsSurface.Gb3dNurbsSurface
        /// </summary>
        public Gb3dNurbsSurface()
        {
        }
        /// <summary>
        /// Returns whether the entity is nurbs surface.
        /// </summary>
        /// <returns></returns>
        public override bool isNurbsSurface()
        {
            return true;
        }
        /// <summary>
        /// Returns the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.NurbsSurface;
            }
        }
        /// <summary>
        /// Gb3dNurbsSurface.createSGMesh
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="buffer"></param>
        /// <param name="pen"></param>
        /// <param name="material"></param>
        public override unsafe void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
            SGMeshHelperWrap sgMeshHelperWrap = SGMeshHelperWrap.Create();
            // A mesh is only built when triangles were produced; otherwise nothing is added to the
            // scene graph for this entity.
            if (m_geometry.setSGTriangles(rc, buffer, material, sgMeshHelperWrap))
            {
                // false marks this as an untrimmed surface for mesh creation; the trimmed surface
                // passes true.
                SgMesh* sGMesh = rc.sceneGraph.CreateSGMesh(pen, material, sgMeshHelperWrap, false);
                if (sGMesh != null)
                {
                    rc.sceneGraph.AddMesh(this, sGMesh);
                }
            }
            // The helper is disposed whether or not a mesh was created, because it holds native
            // triangle data that is no longer needed once the mesh exists.
            if (sgMeshHelperWrap != null)
            {
                sgMeshHelperWrap.Dispose();
            }
        }
        /// <summary>
        /// Gb3dNurbsSurface.deleteRenderingCache
        /// </summary>
        public override void deleteRenderingCache()
        {
            ((Ge3dNurbsSurface)m_geometry).ClearSampleCache();
            base.deleteRenderingCache();
        }

        /// <summary>
        /// Gb3dNurbsSurface.explode
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.List<GbObject> explode()
        {
            // Tolerance read from system variable 8221 controls how densely the surface is sampled
            // into the grid; a smaller value gives more rows and columns and therefore more
            // polylines in the result.
            double eps = Dramelia.GbSystemVariable.GetDouble(8221);
            Ellano.Ellano3dPoint[,] grid = ((Ge3dNurbsSurface)m_geometry).grid(eps);
            int i, j, vertsCount, uvertCount;
            Ge3dPoint[] temp;
            GbTexture texture;
            double du, dv;
            Gb3dSkinning skinningRegen;
            int j2;
            double maxDv, maxDu;
            Ge3dSkinning skinning;
            System.Collections.Generic.List<GbObject> objectList;
            Ge3dBox boundingBox;
            Ge3dPoint center;
            Ge3dMatrix position;
            Ge3dPoint u, v;
            Ge3dPoint uAxis, vAxis;
            Ge3dPoint diff;
            // The first grid index runs along u and the second along v. Each v column becomes one
            // polyline through all of its u points, so a 4 by 3 grid yields three polylines of
            // four points each.
            uvertCount = grid.GetLength(0);
            vertsCount = grid.GetLength(1);
            System.Collections.Generic.List<Ge3dCurve> list = new System.Collections.Generic.List<Ge3dCurve>(vertsCount);
            for (j2 = 0; j2 < vertsCount; j2++)
            {
                temp = new Ge3dPoint[uvertCount];
                for (i = 0; i < uvertCount; i++)
                {
                    temp[i] = new Ge3dPoint(grid[i, j2]);
                }
                // The polylines are open, so a surface that closes on itself in u is represented
                // by an open section whose first and last points coincide.
                list.Add(new Ge3dPolyline(temp, false));
            }
            // Skinning through the sampled sections stands in for the rational surface; the
            // polylines are joined in the same v order as the grid.
            skinning = new Ge3dSkinning(list);
            skinning.smooth = true;
            skinningRegen = new Gb3dSkinning(skinning);
            // Properties are copied before the texture check, so the texture tested below is the
            // one inherited from this surface, not a fresh default.
            copyToProperty(skinningRegen);
            if (skinningRegen.texture != null)
            {
                // Texture size is set to the longest sampled edge length in each direction, so the
                // texture spans the largest extent of the surface rather than the bounding box.
                maxDv = 0.0;
                maxDu = 0.0;
                vAxis = default(Ge3dPoint);
                uAxis = default(Ge3dPoint);
                for (j2 = 0; j2 < vertsCount; j2++)
                {
                    du = 0.0;
                    for (i = 1; i < uvertCount; i++)
                    {
                        v = new Ge3dPoint(grid[i - 1, j2]);
                        u = new Ge3dPoint(grid[i, j2]);
                        // The u axis is taken from the first segment of the row, and each later
                        // row overwrites it, so the axis that is kept comes from the last v
                        // column. A zero-length first segment gives a degenerate unit vector.
                        if (i == 1)
                        {
                            diff = u - v;
                            uAxis = diff.unitVector();
                        }
                        // du is the length of the polyline along this row, for example segments of
                        // 1, 2 and 2 give 5.
                        du += v.distance(ref u);
                    }
                    if (du > maxDu)
                    {
                        maxDu = du;
                    }
                }
                // Same measurement in the other direction, where each u row is walked along v and
                // the longest path becomes the texture height.
                for (i = 0; i < uvertCount; i++)
                {
                    dv = 0.0;
                    for (j = 1; j < vertsCount; j++)
                    {
                        u = new Ge3dPoint(grid[i, j - 1]);
                        v = new Ge3dPoint(grid[i, j]);
                        // As with u, the v axis kept is the one from the last u row's first
                        // segment.
                        if (j == 1)
                        {
                            diff = v - u;
                            vAxis = diff.unitVector();
                        }
                        dv += u.distance(ref v);
                    }
                    if (dv > maxDv)
                    {
                        maxDv = dv;
                    }
                }
                // The texture frame is centred on the bounding box of the skinning surface, with
                // the sampled u and v directions as its axes.
                boundingBox = new Ge3dBox();
                skinning.boundingBox(boundingBox, null);
                center = boundingBox.center();
                position = Ge3dMatrix.FromVector(ref center, ref uAxis, ref vAxis);
                texture = skinningRegen.texture;
                texture.position = position;
                // Fitting is switched off so that the explicit width and height are used instead
                // of being fitted to the object.
                texture.isFitting = false;
                texture.width = maxDu;
                texture.height = maxDv;
            }
            // Exploding always yields a single skinning entity.
            objectList = new System.Collections.Generic.List<GbObject>(1);
            objectList.Add(skinningRegen);
            return objectList;
        }
    }

    /// <summary>
    /// Implementation of class Gb3dTrimmedSurface.
    /// </summary>
    public class Gb3dTrimmedSurface : Gb3dSurface
    {
        /// <summary>
        /// Gb3dTrimmedSurface.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dTrimmedSurface copy()
        {
            return (Gb3dTrimmedSurface)Clone();
        }
        /// <summary>
        /// Gb3dTrimmedSurface.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dTrimmedSurface clone()
        {
            return (Gb3dTrimmedSurface)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dTrimmedSurface.Gb3dTrimmedSurface
        /// </summary>
        /// <param name="trimmedSurface"></param>
        public Gb3dTrimmedSurface(Ge3dTrimmedSurface trimmedSurface)
        {
            m_geometry = trimmedSurface;
            trimmedSurface.obj = this;
        }
        /// <summary>
        /// Gb3dTrimmedSurface.Gb3dTrimmedSurface
        /// </summary>
        public Gb3dTrimmedSurface()
        {
        }
        /// <summary>
        /// Returns whether the entity is trimmed surface.
        /// </summary>
        /// <returns></returns>
        public override bool isTrimmedSurface()
        {
            return true;
        }
        /// <summary>
        /// Returns the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.TrimmedSurface;
            }
        }
        /// <summary>
        /// Gb3dTrimmedSurface.createSGMesh
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="buffer"></param>
        /// <param name="pen"></param>
        /// <param name="material"></param>
        public override unsafe void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
            SGMeshHelperWrap sgMeshHelperWrap = SGMeshHelperWrap.Create();
            if (m_geometry.setSGTriangles(rc, buffer, material, sgMeshHelperWrap))
            {
                // The trimmed flag is what distinguishes this mesh creation from that of the plain
                // NURBS surface and face set.
                SgMesh* sGMesh = rc.sceneGraph.CreateSGMesh(pen, material, sgMeshHelperWrap, isTrimmedSurface: true);
                if (sGMesh != null)
                {
                    rc.sceneGraph.AddMesh(this, sGMesh);
                }
            }
            if (sgMeshHelperWrap != null)
            {
                sgMeshHelperWrap.Dispose();
            }
        }
        /// <summary>
        /// Gb3dTrimmedSurface.deleteRenderingCache
        /// </summary>
        public override void deleteRenderingCache()
        {
            ((Ge3dTrimmedSurface)m_geometry).clearRenderingCache();
            base.deleteRenderingCache();
        }

        /// <summary>
        /// Provides an explode function.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.List<GbObject> explode()
        {
            // The work buffer receives the tessellation output; 100 is its initial capacity.
            GbGraphicsWork geometryData = new GbGraphicsWork(100);

            Ge3dIndexedFaceSet indexedFaceSet;

            // Both global locks are taken in this fixed order around the tessellation; taking them
            // in the opposite order elsewhere could deadlock.
            using (new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker))
            {
                using (new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker2))
                {
                    // The triangulation uses this entity's texture, so texture coordinates carry
                    // over to the resulting mesh.
                    indexedFaceSet =
               ((Ge3dTrimmedSurface)m_geometry).asIndexedFaceSet(
                   geometryData, null, this.texture, true, false);
                }
            }

            Gb3dIndexedFaceSet out_ = new Gb3dIndexedFaceSet(indexedFaceSet);

            // Layer, pen, material and the other shared properties are copied so that the mesh
            // replaces the trimmed surface without any visible change.
            copyToProperty(out_);

            System.Collections.Generic.List<GbObject> objectList = new System.Collections.Generic.List<GbObject>(1);

            objectList.Add((GbObject)out_);

            return objectList;
        }
    }

    /// <summary>
    /// Implementation of class Gb3dIndexedFaceSet.
    /// </summary>
    public class Gb3dIndexedFaceSet : GbGeometry
    {
        /// <summary>ID of the entity this face set was made from (null when it was not made from one).</summary>
        public GbObjectID m_makeFromID;
        public override GbObjectID makeFirstID() { return m_makeFromID ?? base.makeFirstID(); }
        /// <summary>
        /// Gb3dIndexedFaceSet.copy
        /// </summary>
        /// <returns></returns>
        public new Gb3dIndexedFaceSet copy()
        {
            return (Gb3dIndexedFaceSet)Clone();
        }
        /// <summary>
        /// Gb3dIndexedFaceSet.clone
        /// </summary>
        /// <returns></returns>
        public new Gb3dIndexedFaceSet clone()
        {
            return (Gb3dIndexedFaceSet)MemberwiseClone();
        }
        /// <summary>
        /// Gb3dIndexedFaceSet.Gb3dIndexedFaceSet
        /// </summary>
        /// <param name="geom"></param>
        public Gb3dIndexedFaceSet(Ge3dIndexedFaceSet geom)
        {
            m_geometry = geom;
            geom.obj = this;
        }
        /// <summary>
        /// Gb3dIndexedFaceSet.Gb3dIndexedFaceSet
        /// </summary>
        public Gb3dIndexedFaceSet()
        {
        }
        /// <summary>
        /// Gb3dIndexedFaceSet.FromSG
        /// </summary>
        /// <param name="model"></param>
        /// <param name="shapePtr"></param>
        /// <returns></returns>
        public static Gb3dIndexedFaceSet FromSG(GbModel model, nint shapePtr)
        {
            // A null geometry means the shape pointer held nothing convertible, and in that case
            // no material is read and no entity is created.
            Ge3dIndexedFaceSet geo = Dramelia.Ge3dIndexedFaceSet.FromSG(shapePtr);

            if (geo == null)
            {
                return null;
            }

            GbMaterial material = Dramelia.GbMaterial.FromSG(model, shapePtr);

            Gb3dIndexedFaceSet result = new Gb3dIndexedFaceSet(geo);

            result.material = material;

            return result;
        }
        /// <summary>
        /// Returns whether the entity is indexedFaceSet.
        /// </summary>
        /// <returns></returns>
        public override bool isIndexedFaceSet()
        {
            return true;
        }
        /// <summary>
        /// Returns the object type.
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.IndexedFaceSet;
            }
        }

        /// <summary>
        /// Returns texture data.
        /// </summary>
        public override GbTexture texture
        {
            get
            {
                // The getter pushes the geometry's coordinate lock flag onto the texture, so
                // callers always see the current state of that flag.
                GbTexture t = base.texture;
                if (t != null)
                {
                    // The texture is shared with the base class and is not copied, so this write
                    // changes the stored texture object.
                    t.tempLockCoords = m_geometry.lockTextureCoords;
                }
                return t;
            }

            set
            {
                base.texture = value;
                // Setting null clears the texture but leaves the geometry's lock flag as it was.
                if (value != null)
                {
                    // The setter does the reverse of the getter, taking the lock flag from the
                    // incoming texture onto the geometry.
                    m_geometry.lockTextureCoords = value.tempLockCoords;
                }
            }
        }
        /// <summary>
        /// Gb3dIndexedFaceSet.createSGMesh
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="buffer"></param>
        /// <param name="pen"></param>
        /// <param name="material"></param>
        public override unsafe void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
            SGMeshHelperWrap sgMeshHelperWrap = SGMeshHelperWrap.Create();
            if (m_geometry.setSGTriangles(rc, buffer, material, sgMeshHelperWrap))
            {
                SgMesh* sGMesh = rc.sceneGraph.CreateSGMesh(pen, material, sgMeshHelperWrap, isTrimmedSurface: false);
                if (sGMesh != null)
                {
                    rc.sceneGraph.AddMesh(this, sGMesh);
                }
            }
            if (sgMeshHelperWrap != null)
            {
                sgMeshHelperWrap.Dispose();
            }
        }
        /// <summary>
        /// Gb3dIndexedFaceSet.explode
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.List<GbObject> explode()
        {
            System.Collections.Generic.List<Ge3dCurve> tempArray = ((Ge3dIndexedFaceSet)m_geometry).explode();

            // Null from the geometry is passed straight on, and callers must treat it differently
            // from an empty list.
            if (tempArray == null)
            {
                return null;
            }

            System.Collections.Generic.List<GbObject> objectList =
               new System.Collections.Generic.List<GbObject>(tempArray.Count);

            System.Collections.Generic.List<Ge3dCurve>.Enumerator ie;
            ie = tempArray.GetEnumerator();

            if (ie.MoveNext())
            {
                do
                {
                    // Each curve piece becomes its own entity and receives a copy of this mesh's
                    // properties.
                    GbGeometry geom = FromGeometry(ie.Current);

                    copyToProperty(geom);

                    objectList.Add(geom);
                } while (ie.MoveNext());
            }

            return objectList;
        }
    }
}
