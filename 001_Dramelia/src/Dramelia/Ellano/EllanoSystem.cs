/*
 * Keeps a process-wide registry that turns native geometry handles into managed EllanoGeometry
 * objects, plus kernel-wide tolerances. Initialize first sets up the native module and then
 * registers one converter per GhlType. FromGhl looks up the converter for a type and calls it with
 * the raw pointer. The converter map and the tolerances are static, so every caller shares them.
 * The map exists only after AddFromGhl has run, so Initialize or AddFromGhl must come before any
 * lookup.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public class EllanoSystem
    {
        /// <summary>
        /// The private constructor allows only the static _Sys instance, which Current hands out.
        /// </summary>
        private EllanoSystem()
        {
        }

        public static EllanoSystem Current()
        {
            return _Sys;
        }

        /// <summary>
        /// InitializeGhl runs before any converter is registered. The calls below map every 1d, 2d
        /// and 3d point, placement, curve and surface GhlType to its matching Ellano class's
        /// FromGhl factory.
        /// </summary>
        public static void Initialize()
        {
            NativeModule.InitializeGhl();
            AddFromGhl(GhlType.GhlPoint1dType, Ellano1dPoint.FromGhl);
            AddFromGhl(GhlType.GhlAxis2Placement2dType, Ellano2dAxis2Placement.FromGhl);
            AddFromGhl(GhlType.GhlBezierCurve2dType, Ellano2dBezierCurve.FromGhl);
            AddFromGhl(GhlType.GhlBSplineCurve2dType, Ellano2dBsplineCurve.FromGhl);
            AddFromGhl(GhlType.GhlCircle2dType, Ellano2dCircle.FromGhl);
            AddFromGhl(GhlType.GhlCompositeCurve2dType, Ellano2dCompositeCurve.FromGhl);
            AddFromGhl(GhlType.GhlEllipse2dType, Ellano2dEllipse.FromGhl);
            AddFromGhl(GhlType.GhlHyperbola2dType, Ellano2dHyperbola.FromGhl);
            AddFromGhl(GhlType.GhlLine2dType, Ellano2dLine.FromGhl);
            AddFromGhl(GhlType.GhlParabola2dType, Ellano2dParabola.FromGhl);
            AddFromGhl(GhlType.GhlPoint2dType, Ellano2dPoint.FromGhl);
            AddFromGhl(GhlType.GhlPolyline2dType, Ellano2dPolyline.FromGhl);
            AddFromGhl(GhlType.GhlRationalBezierCurve2dType, Ellano2dRationalBezierCurve.FromGhl);
            AddFromGhl(GhlType.GhlRationalBSplineCurve2dType, Ellano2dRationalBsplineCurve.FromGhl);
            AddFromGhl(GhlType.GhlTrimmedCurve2dType, Ellano2dTrimmedCurve.FromGhl);
            AddFromGhl(GhlType.GhlAxis2Placement3dType, Ellano3dAxis2Placement.FromGhl);
            AddFromGhl(GhlType.GhlBezierCurve3dType, Ellano3dBezierCurve.FromGhl);
            AddFromGhl(GhlType.GhlBezierSurfaceType, Ellano3dBezierSurface.FromGhl);
            AddFromGhl(GhlType.GhlBSplineCurve3dType, Ellano3dBsplineCurve.FromGhl);
            AddFromGhl(GhlType.GhlBSplineSurfaceType, Ellano3dBsplineSurface.FromGhl);
            AddFromGhl(GhlType.GhlCircle3dType, Ellano3dCircle.FromGhl);
            AddFromGhl(GhlType.GhlCompositeCurve3dType, Ellano3dCompositeCurve.FromGhl);
            AddFromGhl(GhlType.GhlConeType, Ellano3dConicalSurface.FromGhl);
            AddFromGhl(GhlType.GhlCurveBoundedSurfaceType, Ellano3dCurveBoundedSurface.FromGhl);
            AddFromGhl(GhlType.GhlCylinderType, Ellano3dCylindricalSurface.FromGhl);
            AddFromGhl(GhlType.GhlEllipse3dType, Ellano3dEllipse.FromGhl);
            AddFromGhl(GhlType.GhlHyperbola3dType, Ellano3dHyperbola.FromGhl);
            AddFromGhl(GhlType.GhlLine3dType, Ellano3dLine.FromGhl);
            AddFromGhl(GhlType.GhlParabola3dType, Ellano3dParabola.FromGhl);
            AddFromGhl(GhlType.GhlPlaneType, Ellano3dPlane.FromGhl);
            AddFromGhl(GhlType.GhlPoint3dType, Ellano3dPoint.FromGhl);
            AddFromGhl(GhlType.GhlPolyline3dType, Ellano3dPolyline.FromGhl);
            AddFromGhl(GhlType.GhlRationalBezierCurve3dType, Ellano3dRationalBezierCurve.FromGhl);
            AddFromGhl(GhlType.GhlRationalBezierSurfaceType, Ellano3dRationalBezierSurface.FromGhl);
            AddFromGhl(GhlType.GhlRationalBSplineCurve3dType, Ellano3dRationalBsplineCurve.FromGhl);
            AddFromGhl(GhlType.GhlRationalBSplineSurfaceType, Ellano3dRationalBsplineSurface.FromGhl);
            AddFromGhl(GhlType.GhlRectangularTrimmedSurfaceType, Ellano3dRectangularTrimmedSurface.FromGhl);
            AddFromGhl(GhlType.GhlSphereType, Ellano3dSphericalSurface.FromGhl);
            AddFromGhl(GhlType.GhlSurfaceOfLinearExtrusionType, Ellano3dSurfaceOfLinearExtrusion.FromGhl);
            AddFromGhl(GhlType.GhlSurfaceOfRevolutionType, Ellano3dSurfaceOfRevolution.FromGhl);
            AddFromGhl(GhlType.GhlTrimmedCurve3dType, Ellano3dTrimmedCurve.FromGhl);
        }

        public static void InitTolerance()
        {
            NativeModule.InitializeTolerance();
        }

        /// <summary>
        /// Registering the same GhlType again replaces the earlier converter with no error, so the
        /// last registration wins.
        /// </summary>
        public static void AddFromGhl(GhlType ghlType, FromGhlFunc pFromGhl)
        {
            if (m_fromGhlFuncMap == null)
            {
                // The map is built lazily here with room for 100 entries, because the static field
                // starts as null.
                m_fromGhlFuncMap = new Dictionary<int, FromGhlFunc>(100);
            }
            // Keys are the enum's underlying int values, so FindFromGhl must cast in the same way
            // for lookups to match.
            m_fromGhlFuncMap[(int)ghlType] = pFromGhl;
        }

        public static FromGhlFunc FindFromGhl(GhlType ghl_type)
        {
            FromGhlFunc pFunc = null;
            // TryGetValue leaves pFunc null for an unregistered type, and that null is returned.
            // If no AddFromGhl call has run, the map is still null and this line throws.
            m_fromGhlFuncMap.TryGetValue((int)ghl_type, out pFunc);
            return pFunc;
        }

        /// <summary>
        /// Dispatches on the native type tag: for example, GhlType.GhlCircle2dType finds
        /// Ellano2dCircle.FromGhl, which receives ghlGeom and builds the managed object.
        /// </summary>
        public static EllanoGeometry FromGhl(GhlType ghlType, IntPtr ghlGeom)
        {
            var pFunc = FindFromGhl(ghlType);
            // Debug.Assert checks only in Debug builds. In other builds an unregistered type
            // reaches the call below with a null delegate.
            System.Diagnostics.Debug.Assert(pFunc != null);
            return pFunc(ghlGeom);
        }

        /// <summary>
        /// This map is shared by all threads and all callers, and nothing here locks it.
        /// </summary>
        static Dictionary<int, FromGhlFunc> m_fromGhlFuncMap = null;
        private static readonly EllanoSystem _Sys = new EllanoSystem();

        /// <summary>Distance under which the kernel takes two points as one; InitTolerance resets it.</summary>
        public static double Tolerance { get; set; } = DefaultTolerance;

        /// <summary>Parameter difference under which the kernel takes two parameters as one.</summary>
        public static double ParameterTolerance { get; set; } = 1e-6;

        /// <summary>
        /// Because this is a compile-time constant, the Tolerance initializer above gets 1e-6 no
        /// matter the order in which static fields are set up.
        /// </summary>
        public const double DefaultTolerance = 1e-6;
    }
}
