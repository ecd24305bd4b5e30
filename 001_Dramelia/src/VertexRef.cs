/*
 * Pairs a 3D polyline with one vertex index and a byte flag, keeping the point read at that index.
 */
using System;
using Dramelia;

internal class VertexRef
{
    public Ge3dPolyline Polyline;

    public Ge3dPoint Point;

    public int Index;

    public byte Flag;

    public VertexRef(Ge3dPolyline polyline, int index, byte flag)
    {
        this.Polyline = polyline;
        this.Point = polyline.points[index];
        this.Index = index;
        this.Flag = flag;
    }
}
