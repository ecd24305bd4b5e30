/*
 * Abstract base that marks its surfaces as bounded: isBoundedSurface is overridden to true, where
 * EllanoSurface returns false by default.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    ///<summary>Surface</summary> 
    public abstract class EllanoBoundedSurface : EllanoSurface
    {

        protected EllanoBoundedSurface()
        {

        }

        /// <summary>
        /// PCurves_BoundedSurface, Boolean isBoundedSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isBoundedSurface()
        {
            return true;
        }

    }
}
