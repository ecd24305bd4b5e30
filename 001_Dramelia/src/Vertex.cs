/*
 * Holds a 3D point with a kind and a weight, and compares vertices by value: points must match
 * within a shared tolerance, kinds must be identical, and weights may differ by at most 1E-06.
 * Omitted constructor arguments default to kind Normal and weight 1.
 */
using System;
using Dramelia;

internal class Vertex
{
    public Ge3dPoint Point;
    public VertexType Kind;
    public double Weight;
    public Vertex(Ge3dPoint point, VertexType kind, double weight)
    {
        this.Point = point;
        this.Kind = kind;
        this.Weight = weight;
    }

    public Vertex(Ge3dPoint point, VertexType kind)
    {
        this.Point = point;
        this.Kind = kind;
        this.Weight = 1;
    }

    public Vertex(Ge3dPoint point, double weight)
    {
        this.Point = point;
        this.Kind = VertexType.Normal;
        this.Weight = weight;
    }

    public Vertex(Ge3dPoint point)
    {
        this.Point = point;
        this.Kind = VertexType.Normal;
        this.Weight = 1;
    }
    public static bool IsEqualTo(Vertex left, Vertex right)
    {
        // Covers the same instance and also two nulls, which count as equal.
        if (object.ReferenceEquals(left, right))
        {
            return true;
        }
        if (!object.ReferenceEquals(left, null) && !object.ReferenceEquals(right, null))
        {
            if (!left.Point.Equals(ref right.Point, Tolerance2.Tol))
            {
                return false;
            }
            if (left.Kind != right.Kind)
            {
                return false;
            }
            // Absolute weight difference, e.g. 1.0 against 1.0000005 gives 5E-07 and still
            // matches, while 1.00001 gives 1E-05 and fails.
            double diff = left.Weight - right.Weight;
            double absDiff;
            if (diff < 0.0)
            {
                double negated = -diff;
                absDiff = negated;
            }
            else
            {
                absDiff = diff;
            }
            if (absDiff > 1E-06)
            {
                return false;
            }
            return true;
        }
        // Exactly one side is null.
        return false;
    }

    public static bool IsNotEqualTo(Vertex left, Vertex right)
    {
        return !Vertex.IsEqualTo(left, right);
    }
    public override bool Equals(object o)
    {
        Vertex other = o as Vertex;
        // Null or a non-Vertex argument yields false.
        if (object.ReferenceEquals(other, null))
        {
            return false;
        }
        return Vertex.IsEqualTo(this, other);
    }
}
