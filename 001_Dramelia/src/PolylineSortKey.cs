/*
 * Pairs a 2D polyline with a numeric key, so sorting these pairs orders the polylines by ascending
 * key.
 */
using System;
using Dramelia;

internal class PolylineSortKey : IComparable
{
    public Ge2dPolyline Polyline;

    public double Key;

    public PolylineSortKey(Ge2dPolyline polyline, double key)
    {
        Polyline = polyline;
        Key = key;
    }

    public virtual int CompareTo(object o)
    {
        PolylineSortKey other = o as PolylineSortKey;
        // A null argument or any object of another type throws ArgumentException, so a sorted
        // collection must hold only these keys.
        if (object.ReferenceEquals((object)other, (object)null))
        {
            throw new ArgumentException();
        }
        double otherKey = other.Key;
        double key = this.Key;
        if (key > otherKey)
        {
            return 1;
        }
        if (key < otherKey)
        {
            return -1;
        }
        return 0;
    }
}
