using System;
using System.Collections.Generic;

namespace Dramelia
{
	public partial class GbParametric
	{
		/// <summary>
		/// Stretches the symbol (in parts space) by subtract on each axis through its marked lines
		/// (param.lines: slots 0-2 plain x/y/z, 3-5 equal-ratio x/y/z). The axis amount is shared
		/// out: plain lines by their length along the axis, equal-ratio lines in equal shares of
		/// their mean length. Each share is a one-sided stretch at the middle of its line, so the
		/// line's near end stays and everything past the middle moves. A line may not shrink to
		/// nothing; with param.checkOver that, a failed part stretch, or an axis with no marked
		/// lines returns false at once, otherwise the rest is still done and false comes at the
		/// end. The symbol size grows by what was applied.
		/// Example: x lines 100 and 300 long, subtract.x 40: they grow by 10 and 30.
		/// </summary>
		private bool stretchLines( Ge3dPoint subtract , GbParametricParam param )
		{
			bool ok = true;
			Ge3dPoint size = m_symbol.size;
			for ( int dir = 0 ; dir < 3 ; ++dir )
			{
				double total = dir == 0 ? subtract.x : dir == 1 ? subtract.y : subtract.z;
				if ( Math.Abs( total ) < 1e-06 ) continue;

				List<Ge3dPolyline> lines = new List<Ge3dPolyline>();
				List<double> weights = new List<double>();
				if ( param.lines != null )
				{
					foreach ( Ge3dPolyline l in param.lines[ dir ] ) { if ( l != null ) { lines.Add( l ); weights.Add( Extent( l , dir ) ); } }
					List<Ge3dPolyline> equal = param.lines[ dir + 3 ];
					double mean = 0.0;
					int n = 0;
					foreach ( Ge3dPolyline l in equal ) if ( l != null ) { mean += Extent( l , dir ); ++n; }
					if ( n > 0 ) mean /= n;
					foreach ( Ge3dPolyline l in equal ) if ( l != null ) { lines.Add( l ); weights.Add( mean ); }
				}
				double sum = 0.0;
				foreach ( double w in weights ) sum += w;
				if ( lines.Count == 0 )
				{
					ok = false;
					if ( param.checkOver ) return false;
					continue;
				}

				double applied = 0.0;
				for ( int i = 0 ; i < lines.Count ; ++i )
				{
					double share = sum > 1e-06 ? total * weights[ i ] / sum : total / lines.Count;
					double length = Extent( lines[ i ] , dir );
					if ( length + share <= 1e-06 )
					{
						ok = false;
						if ( param.checkOver ) return false;
						continue;
					}
					param.baseCoord = Middle( lines[ i ] , dir );
					param.value = share;
					param.direction = dir;
					param.sideFlag = 1;
					param.isMove = false;
					if ( !( (GbComposite)m_symbol ).parametric( param ) )
					{
						ok = false;
						if ( param.checkOver ) return false;
						continue;
					}
					applied += share;
				}
				if ( dir == 0 ) size.x += applied; else if ( dir == 1 ) size.y += applied; else size.z += applied;
			}
			m_symbol.size = size;
			return ok;
		}

		private static double Coord( Ge3dPoint p , int dir ) { return dir == 0 ? p.x : dir == 1 ? p.y : p.z; }

		/// <summary>Length of the line's span along the axis.</summary>
		private static double Extent( Ge3dPolyline l , int dir )
		{
			double lo = double.MaxValue, hi = double.MinValue;
			foreach ( Ge3dPoint p in l.points ) { double c = Coord( p , dir ); if ( c < lo ) lo = c; if ( c > hi ) hi = c; }
			return hi >= lo ? hi - lo : 0.0;
		}

		/// <summary>Middle of the line's span along the axis.</summary>
		private static double Middle( Ge3dPolyline l , int dir )
		{
			double lo = double.MaxValue, hi = double.MinValue;
			foreach ( Ge3dPoint p in l.points ) { double c = Coord( p , dir ); if ( c < lo ) lo = c; if ( c > hi ) hi = c; }
			return hi >= lo ? ( lo + hi ) * 0.5 : 0.0;
		}
	}
}
