namespace Dramelia
{
	public partial class GbSymbol
	{
		/// <summary>
		/// Replaces the held copy of the part: the part's contents are scaled from the part's size
		/// to this symbol's size (by the x ratio on every axis when keepRatio is set, per axis
		/// otherwise), then moved from the part's placement to this symbol's placement.
		/// </summary>
		protected void transformByPartAndSize( GbParts parts, bool keepRatio )
		{
			if( parts == null )
				return;
			removeAll();
			GbParts p = ( GbParts )parts.Clone();
			Ge3dPoint ps = parts.size;
			double sx = ps.x != 0.0 ? m_size.x / ps.x : 1.0;
			double sy = ps.y != 0.0 ? m_size.y / ps.y : 1.0;
			double sz = ps.z != 0.0 ? m_size.z / ps.z : 1.0;
			Ge3dPoint scale = keepRatio ? new Ge3dPoint( sx, sx, sx ) : new Ge3dPoint( sx, sy, sz );
			if( scale.x != 1.0 || scale.y != 1.0 || scale.z != 1.0 )
				p.transformBy( Ge3dMatrix.Scale( ref scale ) );
			Ge3dMatrix delta = parts.position.transposedCopy();
			delta.product( m_position );
			p.transformBy( delta );
			base.add( p );
			deleteRenderingCache();
		}
	}
}
