using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// The part of GbView that GbView.cs calls but lacks: the draw entry, the off-screen buffers,
	/// the partial invalidation and the rendered grid.
	/// </summary>
	public partial class GbView
	{
		[StructLayout( LayoutKind.Sequential )]
		private struct RECT { public int left, top, right, bottom; }

		/// <summary>
		/// Draws the model, one object (displayObject) or the selection (displaySelection): through
		/// the rendering context in a rendering view that has one, otherwise as wireframe through the
		/// graphics context. A draw already running is not re-entered.
		/// </summary>
		public virtual void draw( GbObject displayObject, bool displaySelection )
		{
			if( model == null || m_isDrawing ) return;
			Lock locker = new Lock( StObject.GlobalLocker );
			m_isDrawing = true;
			try
			{
				GlRenderingContext rc = m_rc;
				if( isRendering && rc != null )
				{
					rc.projection = m_projection;
					rc.setCurrent();
					renderModel( rc, displayObject, displaySelection, 0 );
					OnPostDraw();
					rc.flush( !isMemoryDC );
					rc.zeroCurrent();
				}
				else if( m_gc != null )
				{
					m_gc.projection = m_projection;
					m_gc.isPicking = false; m_gc.interrupt = false;
					displayModel( m_gc, displayObject, displaySelection );
				}
			}
			finally
			{
				m_isDrawing = false;
				locker.Dispose();
			}
		}

		private unsafe void createBuffer( ref DeviceContextHandle* dc, ref BitmapHandle* bitmap, ref void* bitmapOld, ref byte* bits )
		{
			if( m_hDC == null || m_width <= 0 || m_height <= 0 ) return;
			DeviceContextHandle* memoryDC = StGDI.CreateCompatibleDC( m_hDC );
			if( memoryDC == null ) return;
			byte* pixels = null;
			BitmapHandle* image = StGDI.CreateDIBSection( m_hDC, m_width, m_height, &pixels );
			if( image == null ) { StGDI.DeleteDC( memoryDC ); return; }
			dc = memoryDC; bitmap = image; bits = pixels;
			bitmapOld = StGDI.SelectObject( memoryDC, image );
		}

		/// <summary>Creates the primary off-screen buffer (a memory DC with a 32-bit bitmap of the view size).</summary>
		public unsafe void createPrimaryBuffer()
		{
			if( m_primaryDC != null ) return;
			createBuffer( ref m_primaryDC, ref m_primaryBitmap, ref m_primaryBitmapOld, ref m_primaryBits );
		}

		/// <summary>Creates the secondary off-screen buffer.</summary>
		public unsafe void createSecondaryBuffer()
		{
			if( m_secondaryDC != null ) return;
			createBuffer( ref m_secondaryDC, ref m_secondaryBitmap, ref m_secondaryBitmapOld, ref m_secondaryBits );
		}

		/// <summary>Invalidates a rectangle of the window (not erased first).</summary>
		public unsafe void Invalidate( Point pt, Size size )
		{
			WindowHandle* hWnd = m_hWnd; if( hWnd == null ) return;
			RECT rect = new RECT { left = pt.X, top = pt.Y, right = pt.X + size.Width, bottom = pt.Y + size.Height };
			StWin32.InvalidateRect( hWnd, &rect, false );
		}

		/// <summary>Validates a rectangle of the window.</summary>
		public unsafe void Validate( Point pt, Size size )
		{
			WindowHandle* hWnd = m_hWnd; if( hWnd == null ) return;
			RECT rect = new RECT { left = pt.X, top = pt.Y, right = pt.X + size.Width, bottom = pt.Y + size.Height };
			StWin32.ValidateRect( hWnd, &rect );
		}

		/// <summary>
		/// Renders the grid and the ICS axes in a rendering view with the same lines, colours and
		/// system variables as displayGrid, lighting off.
		/// </summary>
		protected virtual void renderGrid( GlRenderingContext rc )
		{
			if( m_isPrinting ) return;
			bool lighting = rc.pushDisableLighting();
			double maxX = model.getVDouble( 4102 );
			double maxZ = model.getVDouble( 4103 );
			if( model.getVBoolean( 8286 ) )
			{
				Color normalColor = Color.FromArgb( GbSystemVariable.GetInt32( 8195 ) );
				Color axisColor = Color.FromArgb( GbSystemVariable.GetInt32( 8196 ) );
				int dgnGridtimes = GbSystemVariable.GetInt32( 8208 );
				double spaceZ = model.getVDouble( 4101 );
				double spaceX = model.getVDouble( 4100 );
				if( spaceX > 0.0 && spaceZ > 0.0 )
				{
					if( maxX % spaceX > 0.000001 ) maxX = ( (int)( maxX / spaceX ) )*spaceX + spaceX;
					if( maxZ % spaceZ > 0.000001 ) maxZ = ( (int)( maxZ / spaceZ ) )*spaceZ + spaceZ;
					for( int m = 0; m < 2; m++ )
					{
						double interval = m == 0 ? spaceX : spaceZ, extent = m == 0 ? maxX : maxZ, across = m == 0 ? maxZ : maxX;
						for( int i = (int)Math.Ceiling( -extent / interval ); i <= (int)Math.Floor( extent / interval ); i++ )
						{
							Color c = ( dgnGridtimes > 0 && i % dgnGridtimes == 0 ) ? axisColor : normalColor;
							StGl.Color4f( c.R/255f, c.G/255f, c.B/255f, c.A == 0 ? 0.5f : c.A/255f );
							Ge3dPoint p1 = m == 0 ? new Ge3dPoint( i*interval, -across, 0.0 ) : new Ge3dPoint( -across, i*interval, 0.0 );
							Ge3dPoint p2 = m == 0 ? new Ge3dPoint( i*interval, across, 0.0 ) : new Ge3dPoint( across, i*interval, 0.0 );
							inverseIcsTransform( ref p1 ); inverseIcsTransform( ref p2 );
							GlRenderingContext.RenderLine( p1, p2 );
						}
					}
				}
			}
			rc.popDisableLighting( lighting );
		}
	}
}
