namespace Dramelia
{
    /// <summary>
    /// Vertex kinds of the polygons built by the set operations, under the polyline's own flags.
    /// </summary>
    public static class GePolygon
    {
        /// <summary>Straight vertex.</summary>
        public const VertexType VERTEX_LINE = VertexType.Normal;
        /// <summary>Middle vertex of an arc through its neighbours.</summary>
        public const VertexType VERTEX_ARC_MID = VertexType.Fillet;
    }
}
