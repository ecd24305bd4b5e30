/*
 * Orders mesh faces by the absolute value of their area, so faces whose areas differ only in sign
 * compare equal and smaller magnitudes sort first.
 */
using System.Collections.Generic;
using Dramelia;

internal class MeshFaceAreaComparer : IComparer<Ge3dMeshFace>
{
    public virtual int Compare(Ge3dMeshFace x, Ge3dMeshFace y)
    {
        double areaX = x.getArea();
        double areaY = y.getArea();
        double absX = (areaX < 0.0) ? -areaX : areaX;
        double absY = (areaY < 0.0) ? (-areaY) : areaY;
        if (absX > absY)
        {
            return 1;
        }
        if (absX < absY)
        {
            return -1;
        }
        return 0;
    }
}
