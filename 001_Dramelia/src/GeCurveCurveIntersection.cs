/*
 * Supplies IComparer implementations that order Ellano points by their first or second parameter
 * and order plain doubles.
 */
using System.Collections.Generic;

using Dramelia.Ellano;

/// <summary>
/// 比较2d交点上的参数值
/// </summary>
class EllanoPointParameterComparer : IComparer<EllanoPoint>
{
    /// <summary>
    /// Both points must have arg1's dimension: 2d points are read as Ellano2dPointOnCurve, and 3d
    /// points as Ellano3dIntersectionPoint using the X of parameter; a wrong type throws
    /// InvalidCastException.
    /// </summary>
    public virtual int Compare(EllanoPoint arg1, EllanoPoint arg2)
    {
        double p2, p1;
        if (arg1.is2d())
        {
            p1 = ((Ellano2dPointOnCurve) arg1).parameter;
            p2 = ((Ellano2dPointOnCurve) arg2).parameter;
        }
        else
        {
            p1 = ((Ellano3dIntersectionPoint) arg1).parameter.X;
            p2 = ((Ellano3dIntersectionPoint) arg2).parameter.X;
        }

        // NaN parameters compare as equal to everything, since both tests are false.
        if (p1 < p2) return -1;
        if (p2 < p1) return 1;
        return 0;
    }
}

/// <summary>
/// 比较2d交点上的其他参数值
/// </summary>
class EllanoPointParameter2Comparer : IComparer<EllanoPoint>
{
    /// <summary>
    /// Same rules as the comparer above, but ordering by parameter2 instead, and 2d points must be
    /// Ellano2dIntersectionPoint.
    /// </summary>
    public virtual int Compare(EllanoPoint arg1, EllanoPoint arg2)
    {
        double p2, p1;
        if (arg1.is2d())
        {
            p1 = ((Ellano2dIntersectionPoint) arg1).parameter2;
            p2 = ((Ellano2dIntersectionPoint) arg2).parameter2;
        }
        else
        {
            p1 = ((Ellano3dIntersectionPoint) arg1).parameter2.X;
            p2 = ((Ellano3dIntersectionPoint) arg2).parameter2.X;
        }

        if (p1 < p2) return -1;
        if (p2 < p1) return 1;
        return 0;
    }
}

class DescendingDoubleComparer : IComparer<double>
{
    /// <summary>
    /// Smaller values come first: sorting 3, 1, 2 gives 1, 2, 3.
    /// </summary>
    public virtual int Compare(double arg1, double arg2)
    {
        if (arg1 > arg2)
            return 1;
        if (arg1 < arg2)
            return -1;
        return 0;
    }
}

class AscendingDoubleComparer : IComparer<double>
{
    /// <summary>
    /// Larger values come first: sorting 3, 1, 2 gives 3, 2, 1.
    /// </summary>
    public virtual int Compare(double arg1, double arg2)
    {
        if (arg1 > arg2)
            return -1;
        if (arg1 < arg2)
            return 1;
        return 0;
    }
}
