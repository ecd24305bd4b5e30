using System;

namespace Dramelia
{
	public partial class GbTexture
	{
		/// <summary>
		/// Texture coordinates of points for one face. The texture's frame (its position, or with
		/// the default size the world frame of DefaultCoordinates) gives the mapping by mode:
		/// 0 spherical about the frame origin, 2 cylindrical about its w axis, 1 planar on its
		/// u-v plane, and 3 (box) planar on the side of the frame's box that the face normal
		/// faces most. Planar coordinates count one tile per world size and turn by the
		/// texture's rotation; inverseS/inverseT mirror them.
		/// </summary>
		internal class uv_calculator
		{
			private readonly GbTexture m_texture;
			private readonly Ge2dPoint m_worldSize;
			private readonly Ge3dMatrix m_toLocal;
			private readonly double m_cos;
			private readonly double m_sin;

			public uv_calculator( GbTexture texture, Ge2dPoint worldSize, Ge3dPoint normal, bool isDefault )
			{
				m_texture = texture;
				m_worldSize = worldSize;
				Ge3dMatrix frame = isDefault
					? Ge3dMatrix.FromVector( ref Ge3dPoint.Zero, ref Ge3dPoint.UnitX, ref Ge3dPoint.UnitZ )
					: (Ge3dMatrix)texture.m_position.Clone();
				if( texture.m_mappingMode == 3 ) frame = calculate_box_position( frame, normal );
				m_toLocal = frame.transposedCopy();
				m_cos = Math.Cos( -texture.m_rotateRad );
				m_sin = Math.Sin( -texture.m_rotateRad );
			}

			public Ge2dPoint calculate_uv( Ge3dPoint point )
			{
				Ge3dPoint q = point;
				m_toLocal.applyToPoint( ref q );
				double u, v;
				switch( m_texture.m_mappingMode )
				{
					case 0:
					{
						double r = Math.Sqrt( q.x * q.x + q.y * q.y + q.z * q.z );
						u = Math.Atan2( q.y, q.x ) / ( 2.0 * Math.PI ) + 0.5;
						v = r > 0.0 ? 0.5 + Math.Asin( Math.Max( -1.0, Math.Min( 1.0, q.z / r ) ) ) / Math.PI : 0.5;
						break;
					}
					case 2:
						u = Math.Atan2( q.y, q.x ) / ( 2.0 * Math.PI ) + 0.5;
						v = m_worldSize.y > 0.0 ? q.z / m_worldSize.y : 0.0;
						break;
					default:
					{
						double x = q.x * m_cos - q.y * m_sin, y = q.x * m_sin + q.y * m_cos;
						u = m_worldSize.x > 0.0 ? x / m_worldSize.x : 0.0;
						v = m_worldSize.y > 0.0 ? y / m_worldSize.y : 0.0;
						break;
					}
				}
				if( m_texture.m_inverseS ) u = -u;
				if( m_texture.m_inverseT ) v = -v;
				return new Ge2dPoint( u, v );
			}

			/// <summary>
			/// The side of position's box that normal faces most, as a frame with the same
			/// origin: w is the side's outward normal, u its right and v its up when seen from
			/// outside (the top and bottom keep u, the sides keep v).
			/// </summary>
			public static Ge3dMatrix calculate_box_position( Ge3dMatrix position, Ge3dPoint normal )
			{
				Ge3dPoint u = position.u, v = position.v, w = position.w, t = position.t;
				double du = normal.dotProduct( ref u ), dv = normal.dotProduct( ref v ), dw = normal.dotProduct( ref w );
				Ge3dPoint r, n;
				if( Math.Abs( dw ) >= Math.Abs( du ) && Math.Abs( dw ) >= Math.Abs( dv ) )
				{
					n = dw >= 0.0 ? w : w * -1.0;
					r = dw >= 0.0 ? u : u * -1.0;
				}
				else if( Math.Abs( du ) >= Math.Abs( dv ) )
				{
					n = du >= 0.0 ? u : u * -1.0;
					r = du >= 0.0 ? w * -1.0 : w;
				}
				else
				{
					n = dv >= 0.0 ? v : v * -1.0;
					r = u;
				}
				Ge3dPoint up = Ge3dPoint.CrossProduct( ref n, ref r );
				return new Ge3dMatrix( ref r, ref up, ref n, ref t );
			}
		}
	}
}
