/*
 * Wraps a pointer to a native curve and hands it to native functions in Module1, together with
 * arguments converted from managed objects. The members come in three matching groups marked 3, P
 * and Q, each with a curve setter, an edge setter, an edge getter and an identity test. Curve
 * setters pass the curve's ghlEntity pointer, edge setters and tests pass the edge's handle, and
 * getters wrap a non-null result in a new EllanoBrepsEdge.
 */
using System;


namespace Dramelia.Ellano
{
    unsafe public class EllanoBrepsCurve : Dramelia.StPL.StObject
    {
        unsafe internal NativeCurve* nativeCurve;

        public new EllanoBrepsCurve Duplicate()
        {
            return (EllanoBrepsCurve)Clone();
        }

        public new EllanoBrepsCurve clone()
        {
            // Copies only the pointer, so both wrappers address the same native curve.
            return (EllanoBrepsCurve)MemberwiseClone();
        }

        public unsafe EllanoBrepsCurve(NativeCurve* curve)
        {
            this.nativeCurve = curve;
        }

        /// <summary>
        /// Leaves the pointer null until it is assigned from inside the assembly.
        /// </summary>
        internal EllanoBrepsCurve()
        {
        }

        public unsafe void setCurve3(EllanoCurve crv)
        {
            // The IntPtr from ghlEntity is reinterpreted as a NativeEntity pointer by way of
            // void*.
            IntPtr entity = crv.ghlEntity();
            Module1.a(this.nativeCurve, (NativeEntity*)(void*)entity);
        }

        public unsafe void setCurveP(EllanoCurve crv)
        {
            IntPtr entity = crv.ghlEntity();
            Module1.b(this.nativeCurve, (NativeEntity*)(void*)entity);
        }

        public unsafe void setCurveQ(EllanoCurve crv)
        {
            IntPtr entity = crv.ghlEntity();
            Module1.c(this.nativeCurve, (NativeEntity*)(void*)entity);
        }

        public unsafe void setEdge3(EllanoBrepsEdge edge)
        {
            Module1.a(this.nativeCurve, edge.handle);
        }

        public unsafe EllanoBrepsEdge getEdge3()
        {
            // A null native result maps to null. Otherwise each call builds a new wrapper, so two
            // results for the same edge are not reference-equal.
            var _v = Module1.d(this.nativeCurve);
            if (_v != null)
                return new EllanoBrepsEdge(_v);
            else
                return null;
        }

        public unsafe Boolean isIdenticalHalfEdge3(EllanoBrepsEdge edge)
        {
            // Returns true exactly when the native call returns 0; the P and Q tests below follow
            // the same rule.
            return (Module1.b(this.nativeCurve, edge.handle) == 0) ? true : false;
        }

        public unsafe void setEdgeP(EllanoBrepsEdge edge)
        {
            Module1.c(this.nativeCurve, edge.handle);
        }

        public unsafe EllanoBrepsEdge getEdgeP()
        {
            var _v = Module1.e(this.nativeCurve);
            if (_v != null)
                return new EllanoBrepsEdge(_v);
            else
                return null;
        }

        public unsafe Boolean isIdenticalHalfEdgeP(EllanoBrepsEdge edge)
        {
            return (Module1.d(this.nativeCurve, edge.handle) == 0) ? true : false;
        }

        public unsafe void setEdgeQ(EllanoBrepsEdge edge)
        {
            Module1.e(this.nativeCurve, edge.handle);
        }

        public unsafe EllanoBrepsEdge getEdgeQ()
        {
            var _v = Module1.f(this.nativeCurve);
            if (_v != null)
                return new EllanoBrepsEdge(_v);
            else
                return null;
        }

        public unsafe Boolean isIdenticalHalfEdgeQ(EllanoBrepsEdge edge)
        {
            return (Module1.f(this.nativeCurve, edge.handle) == 0) ? true : false;
        }

    }
}
