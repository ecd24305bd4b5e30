/*
 * Declares FromGhlFunc, a callback that turns an IntPtr into an EllanoGeometry.
 */
using System;

namespace Dramelia.Ellano
{
    public delegate EllanoGeometry FromGhlFunc(IntPtr data);
}
