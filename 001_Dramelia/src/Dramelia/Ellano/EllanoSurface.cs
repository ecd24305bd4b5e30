using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;



namespace Dramelia.Ellano
{
    ///<summary>Surface</summary> 
    public abstract partial class EllanoSurface : EllanoGeometry
    {


        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new EllanoSurface Duplicate()
        {
            // Duplicate goes through Clone; clone below makes only a shallow field copy.
            return (EllanoSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new EllanoSurface clone()
        {
            // Shallow copy, so the cached UV domain object is shared with the source.
            return (EllanoSurface)this.MemberwiseClone();
        }
        
        protected EllanoSurface()
        {
            
        }

        /// <summary>
        /// Return 3dDimension
        /// </summary>
        /// <returns></returns>
        public new static int Dimension()
        {
            return 3;
        }

        /// <summary>
        /// Return 3dDimension
        /// </summary>
        /// <returns></returns>
        public override int dimension()
        {
            return 3;
        }

        /// <summary>
        /// Lazily filled cache shared by both the u and v domain getters; the first read of either
        /// one fills it.
        /// </summary>
        EllanoUVParameterDomain m_surfaceUVParameterDomain;


        /// <summary>
        /// Return Surface uParameter Domain
        /// </summary>
        public EllanoParameterDomain uParameterDomain
        {
            get
            {
                if (m_surfaceUVParameterDomain == null)
                {
                    // Computed once and reused from then on; later changes to the surface do not
                    // refresh this cache.
                    m_surfaceUVParameterDomain = this.getParameterDomain();

                }

                return m_surfaceUVParameterDomain.uDomain;
            }
        }

        /// <summary>
        /// Return Surface vParameter Domain
        /// </summary>
        public EllanoParameterDomain vParameterDomain
        {
            get
            {
                if (m_surfaceUVParameterDomain == null)
                {
                    m_surfaceUVParameterDomain = this.getParameterDomain();

                }

                return m_surfaceUVParameterDomain.vDomain;
            }
        }

        /// <summary>
        /// Return Surface uParameter Section
        /// </summary>
        public EllanoParameterSection uParameterSection
        {
            // Reading the section also fills the domain cache if it is still empty.
            get { return uParameterDomain.section; }
        }

        /// <summary>
        /// Return Surface vParameter Section
        /// </summary>
        public EllanoParameterSection vParameterSection
        {
            get { return vParameterDomain.section; }
        }

        /// <summary>
        /// Return 3D coordinates for 2D parameter
        /// </summary>
        /// <param name="point">2D uv-point</param>
        /// <returns></returns>
        public Ellano3dPoint coordinatesAt(Ellano2dPoint point)
        {
            return coordinatesAt(point.x, point.y);
        }

        /// <summary>
        /// Return uParameter tangent vector, vParameter tangent vector 
        /// </summary>
        /// <param name="point">2D uv-point</param>
        /// <returns></returns>
        public List<Ellano3dPoint> tangentVectorsAt(Ellano2dPoint point)
        {
            return tangentVectorsAt(point.x, point.y);
        }

        /// <summary>
        /// Return uParameter tangent vector 
        /// </summary>
        /// <param name="uParameter">uParameter</param>
        /// <param name="vParameter">vParameter</param>
        /// <returns></returns>
        public Ellano3dPoint uTangentVectorAt(double uParameter, double vParameter)
        {
            // Index 0 of the pair returned by tangentVectorsAt is the u tangent.
            return tangentVectorsAt(uParameter, vParameter)[0];
        }

        /// <summary>
        /// Return uParameter tangent vector 
        /// </summary>
        /// <param name="point">2D uv-point</param>
        /// <returns></returns>
        public Ellano3dPoint uTangentVectorAt(Ellano2dPoint point)
        {
            return uTangentVectorAt(point.x, point.y);
        }

        /// <summary>
        /// Return vParameter tangent vector 
        /// </summary>
        /// <param name="uParameter">uParameter</param>
        /// <param name="vParameter">vParameter</param>
        /// <returns></returns>
        public Ellano3dPoint vTangentVectorAt(double uParameter, double vParameter)
        {
            // Index 1 of the pair returned by tangentVectorsAt is the v tangent.
            return tangentVectorsAt(uParameter, vParameter)[1];
        }

        /// <summary>
        /// Return vParameter tangent vector 
        /// </summary>
        /// <param name="point">2D uv-point</param>
        /// <returns></returns>
        public Ellano3dPoint vTangentVectorAt(Ellano2dPoint point)
        {
            return vTangentVectorAt(point.x, point.y);
        }

        /// <summary>
        /// Return closest 2D parameter
        /// </summary>
        /// <param name="point">3D point</param>
        /// <returns></returns>
        public Ellano2dPoint parameterAt(Ellano3dPoint point)
        {
            // Projects the point onto the surface and keeps the candidate nearest to it. The
            // result is null when there is no projection list.
            List<Ellano3dPointOnSurface> projection = projectionsWith(point, true);
            Ellano3dPointOnSurface projPoint;
            double distance;
            double d;
            int i;
            int l;

            if(projection == null)
            {
                return null;
            }
            else
            {
                // Assumes the list holds at least one item when it is not null.
                projPoint = projection[0];
                distance = point.distanceFrom(projPoint);
                l = projection.Count;
                for (i = 1; i < l ; i++)
                {
                    d = point.distanceFrom(projection[i]);
                    // Strict less-than, so on equal distances the first candidate found is kept.
                    if (d < distance)
                    {
                        projPoint = projection[i];
                        distance = d;
                    }
                }
                return new Ellano2dPoint(projPoint.uParameter, projPoint.vParameter);
            }
        }

        /// <summary>
        /// Convert to Ellano3dRationalBsplineSurface
        /// </summary>
        /// <returns></returns>
        public virtual Ellano3dRationalBsplineSurface asEllanoRationalBspline()
        {
            Ellano3dRationalBsplineSurface s;
            EllanoParameterSection uSection;
            EllanoParameterSection vSection;
            // Conversion needs a bounded domain in both directions; any infinite direction gives
            // null.
            if (isUFinite() && isVFinite())
            {
                vSection = vParameterSection;
                uSection = uParameterSection;

                s = asEllanoRationalBspline(uSection, vSection);
                return s;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Convert as Ellano3dCurveBoundedSurface
        /// </summary>
        /// <returns></returns>
        public Ellano3dCurveBoundedSurface asEllano3dPolylineBoundedSurface(double tol)
        {
            if (isUFinite() && isVFinite())
            {
                // A surface periodic in both u and v is refused and gives null.
                if (isUPeriodic() && isVPeriodic())
                {
                    return null;
                }

                unsafe
                {
                    PolylineBoundedHandle* t;
                    NativeEntity* s;
                    IntPtr p;

                    p = this.ghlEntity();
                    s = (NativeEntity*)p.ToPointer();
                    // The source entity is closed right after the call, before the result is
                    // checked.
                    t = EngineNative.e807_g3_surface_get_patch_polyline_by_tolerance(s, tol);

                    EngineNative.e707_close_basic_geometry(s);

                    if (t != null)
                    {
                        IntPtr pIntr = new IntPtr(t);
                        // The managed wrapper is built before the native result handle t is
                        // closed.
                        Ellano3dCurveBoundedSurface bs = new Ellano3dCurveBoundedSurface(pIntr);
                        EngineNative.e707_close_basic_geometry(t);

                        return bs;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>    
        /// Convert as Ellano3dBsplineSurface
        /// </summary>        
        public Ellano3dBsplineSurface asEllanoBspline(double tol)
        {
            // Both directions must be finite; otherwise the result is null.
            if (isUFinite() && isVFinite())
            {
                EllanoParameterSection uSection;
                EllanoParameterSection vSection;

                vSection = vParameterSection;
                uSection = uParameterSection;

                return asEllanoBspline(tol, uSection, vSection);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// PCURVES_Surface, Boolean isSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isSurface()
        {
            return true;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isPlane()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isPlane()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isBoundedSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isBoundedSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Entity, Boolean isRectangularTrimmedSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isRectangularTrimmedSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Entity, Boolean isSurfaceOfLinearExtrusion()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isSurfaceOfLinearExtrusion()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Entity, Boolean isSurfaceOfRevolution()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isSurfaceOfRevolution()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isElementarySurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isElementarySurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isCylindricalSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isCylindricalSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isSphericalSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isSphericalSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isConicalSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isConicalSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isSweptSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isSweptSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isCurveBoundedSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isCurveBoundedSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isBezierSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isBezierSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isBsplineSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isBsplineSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isRationalBezierSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isRationalBezierSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isRationalBsplineSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isRationalBsplineSurface()
        {
            return false;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isUFinite()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isUFinite()
        {
            // Reading the finite and periodic flags also fills the domain cache.
            return uParameterDomain.finite;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isUPeriodic()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isUPeriodic()
        {
            return uParameterDomain.periodic;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isVFinite()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isVFinite()
        {
            return vParameterDomain.finite;
        }
        /// <summary>
        /// PCURVES_Surface, Boolean isVPeriodic()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean isVPeriodic()
        {
            return vParameterDomain.periodic;
        }

        /// <summary>
        /// All the projection of the curvon this surface.
        /// These are the points of this surface lying at the orthogonal offset from the specified curve.
        /// </summary>
        /// <param name="curve">the curvon which this surface is projected</param>
        /// <param name="vector"></param>
        /// <returns>all the projections of this surface on the specified curve</returns>
        public virtual EllanoPolyline projectionsWith(EllanoCurve curve, Ellano3dPoint vector)
        {
            // Only the dimensions are checked; no other property of the curve is compared.
            if (dimension() != curve.dimension())
            {
                throw (new Exception("surface and point are not in same dimension"));
            }
            List<EllanoGeometry> g;
            // The curve is extruded along the vector, and this surface is intersected with that
            // extrusion.
            Ellano3dSurfaceOfLinearExtrusion surf = new Ellano3dSurfaceOfLinearExtrusion(curve, vector);

            g = intersectionsWith(surf, false, false);

            if (g != null)
            {
                if(g.Count > 0)
                {
                    // Only the first intersection is returned, and it is cast to a polyline; any
                    // further results are dropped.
                    return (EllanoPolyline)(g[0]);
                }
                else
                {
                    return null;
                }

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return if contain
        /// </summary>
        /// <param name="point">point</param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean contains(Ellano3dPoint point)
        {
            unsafe
            {
                NativeEntity* t;
                PointHandle* ppoint;
                Boolean s;

                // Both native geometries are closed after the test, whatever the result.
                ppoint = (PointHandle*)point.ghlGeometry().ToPointer();
                t = (NativeEntity*)this.ghlGeometry().ToPointer();
                // The native result counts as contained only when it equals 1; any other value
                // gives false.
                s = EngineNative.e702_g3_khlabs_surface_point_contain(ppoint, t) == 1;
                EngineNative.e707_close_basic_geometry(ppoint);
                EngineNative.e707_close_basic_geometry(t);
                return s;
            }
        }


    }
}
