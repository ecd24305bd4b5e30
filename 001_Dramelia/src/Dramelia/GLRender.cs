using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dramelia
{
	public partial class GbGraphicsContext : GbAbstractContext, System.IDisposable
	{
        /// <summary>
        /// These fields hold the handles this context created and the DC's original objects they
        /// replaced. An "old" handle is captured only on first selection, so releaseGdiHandle
        /// restores what the DC held before this context changed it.
        /// </summary>
        private IntPtr m_penHandler;
        private IntPtr m_oldPenHandler;
        private IntPtr m_brushHandler;
        private IntPtr m_oldBrushHandler;
        private IntPtr m_fontHandler;
        private IntPtr m_oldFontHandler;
        private bool m_drawFlag;
        /// <summary>
        /// -1 is also the ARGB value of opaque white, so a cached color alone cannot mean "unset".
        /// changeBrush also requires m_brushHandler to be non-zero before it trusts the cached
        /// color.
        /// </summary>
        private int m_brushColor;
        private int m_penColor;
        private PenStyle m_penStyle;
        private float[] m_stipplePattern;  // For "stipled" line
        private int m_emptyBrushColor;
        private LinkedList<PickingInfo> m_pickingBuffer;
        private int m_oid;
        private int m_faceNo;
        private int m_edgeNo;

        private const byte TEXT_ALIGN_LT = 17;
        private const byte TEXT_ALIGN_CENTER_Y = 2;
        private const byte TEXT_ALIGN_BOTTOM = 4;
        private const byte TEXT_ALIGN_CENTER_X = 32;
        private const byte TEXT_ALIGN_RIGHT = 64;

        /// <summary>
        /// Gets an exact copy of the graphics context.
        /// </summary>
        /// <returns>
        /// An exact copy of the graphics context.
        /// </returns>
        public GbGraphicsContext copy( )
        {
            return ( GbGraphicsContext )this.Clone( );
        }

        /// <summary>
        /// Gets a copy of the graphics context.
        /// </summary>
        /// <returns>
        /// A copy of the graphics context.
        /// </returns>
        public GbGraphicsContext clone( )
        {
            // MemberwiseClone copies field values, so the copy shares the same picking buffer list
            // and the DC's original objects with this instance. The created pen, brush and font
            // stay owned by this instance; the copy creates its own when it draws.
            GbGraphicsContext context = ( GbGraphicsContext )this.MemberwiseClone( );
            context.m_penHandler = IntPtr.Zero;
            context.m_brushHandler = IntPtr.Zero;
            context.m_fontHandler = IntPtr.Zero;
            return context;
        }

		/// <summary>
		/// Constructor
		/// </summary>
		public GbGraphicsContext( GbView view )
		{
            m_highlightMode = false;
            m_grayMode = false;
            m_projection = null;
            m_hDC = IntPtr.Zero;
            m_penHandler = IntPtr.Zero;
            m_oldPenHandler = IntPtr.Zero;
            m_brushHandler = IntPtr.Zero;
            m_oldBrushHandler = IntPtr.Zero;
            m_fontHandler = IntPtr.Zero;
            m_oldFontHandler = IntPtr.Zero;
            m_drawFlag = false;
            m_dpi = 1.0;
            m_isPrinting = false;
            m_pickingBuffer = new LinkedList<PickingInfo>( );
		    m_oid = -1;
		    m_faceNo = -1;
		    m_edgeNo = -1;
		    m_isPicking = false;
		    m_interrupt = false;
            m_isNearestPick = false;
            m_emptyBrushColor = -1;
            m_penColor = -1;
            m_brushColor = -1;
            m_penStyle = PenStyle.Solid;
			m_view = view;
		}

        /// <summary>
        /// Releases GDI handles.
        /// </summary>
        private void clear( )
        {
            releaseGdiHandle( );
		}

        /// <summary>
        /// macro: Window
        /// </summary>
        public IntPtr hWnd
        {
            get { return m_hWnd; }
            set { m_hWnd = value; }
        }

        /// <summary>
        /// macro: hDC
        /// NOTE: will release gdi handle when a new hDC !!!
        /// </summary>
        public IntPtr hDC
        {
            get { return m_hDC; }
            set
            {
                // The release must come before the assignment, because releaseGdiHandle selects
                // the old objects back into m_hDC; done afterwards, it would select them into the
                // new DC. Assigning the same DC, or replacing a zero DC, keeps the handles.
                if ( m_hDC != IntPtr.Zero && m_hDC != value ) releaseGdiHandle( );
                m_hDC = value;
            }
        }

        /// <summary>
        /// Printing flag.
        /// </summary>
        /// <returns>
        /// A flag of printing or not.
        /// </returns>
        public bool isPrinting
        {
            get { return m_isPrinting; }
            set { m_isPrinting = value; }
        }

        /// <summary>
        /// Restores the original GDI objects and deletes the created ones.
        /// </summary>
        public void releaseGdiHandle( )
        {
            // The originals are put back before the created objects are deleted, since a GDI
            // object should not be deleted while it is selected into a DC.
            if ( m_oldPenHandler != IntPtr.Zero ) GdiNativeMethods.SelectObject( m_hDC, m_oldPenHandler );
            if ( m_penHandler != IntPtr.Zero ) GdiNativeMethods.DeleteObject( m_penHandler );
            if ( m_oldBrushHandler != IntPtr.Zero ) GdiNativeMethods.SelectObject( m_hDC, m_oldBrushHandler );
            if ( m_brushHandler != IntPtr.Zero ) GdiNativeMethods.DeleteObject( m_brushHandler );
            if ( m_oldFontHandler != IntPtr.Zero ) GdiNativeMethods.SelectObject( m_hDC, m_oldFontHandler );
            if ( m_fontHandler != IntPtr.Zero ) GdiNativeMethods.DeleteObject( m_fontHandler );
            // Zeroing the fields makes a second call do nothing instead of deleting the same
            // handles twice.
            m_penHandler = IntPtr.Zero;
            m_oldPenHandler = IntPtr.Zero;
            m_brushHandler = IntPtr.Zero;
            m_oldBrushHandler = IntPtr.Zero;
            m_fontHandler = IntPtr.Zero;
            m_oldFontHandler = IntPtr.Zero;
        }

        /// <summary>
        /// Changes current brush to "brush".
        /// </summary>
        /// <param name="brush">
        /// Brush to change
        /// </param>
        public void changeBrush( GbBrush brush )
        {
            // Decide brush color and style
            IntPtr brushHandle;
            // A null brush selects the stock empty brush. This path has no early return, so it
            // always reselects.
            if ( brush == null ) 
            {
                // Use Empty brush
                brushHandle = GdiNativeMethods.GetStockObject( GdiNativeMethods.NULL_BRUSH );
                System.Drawing.Color empty = System.Drawing.Color.Transparent;
                m_brushColor = empty.ToArgb( );
            }
            else
            {
                GbColor gbcolor = brush.color;
                int color = gbcolor.ToArgb( );
                // No GDI work is done when a brush of the same ARGB value is already selected.
                // Alpha takes part in this compare but not in the created brush.
                if ( m_brushHandler != IntPtr.Zero && m_brushColor == color )
                    return;
                m_brushColor = color;
                // Repacks ARGB into the GDI 0x00BBGGRR layout and drops alpha. For example,
                // 0xFF102030 (R 0x10, G 0x20, B 0x30) becomes 0x00302010.
                brushHandle = GdiNativeMethods.CreateSolidBrush( ( uint )( ( ( color >> 16 ) & 0xff ) | ( ( color >> 8 ) & 0xff ) << 8 | ( color & 0xff ) << 16 ) );
            }

            // Change current brush
            IntPtr temp = GdiNativeMethods.SelectObject( m_hDC, brushHandle );
            // The new brush was selected just above, so the previously created brush is no longer
            // in the DC when it is deleted here.
            if ( m_brushHandler != IntPtr.Zero ) GdiNativeMethods.DeleteObject( m_brushHandler );
            m_brushHandler = brushHandle;
            if ( m_oldBrushHandler == IntPtr.Zero ) m_oldBrushHandler = temp;
        }

        internal void DrawComposite( GbGraphicsWork gfxWork, GbComposite gbComposite )
        {
            // In a 2D view, a layer is drawn together with all siblings in its parent. Siblings
            // with bit 8 of m_state set are drawn first and the rest second, so the flagged ones
            // end up underneath.
            if ( m_projection.m_projectionType == ProjectionType.Parallel2D )
            {
                if ( gbComposite.isLayer( ) )
                {
                    GbComposite parent = gbComposite.m_parent;
                    foreach ( GbObject sibling in parent )
                    {
                        if ( sibling.isShowing( m_projection ) && ( sibling.m_state & 8 ) != 0 && !Object.ReferenceEquals( sibling, gbComposite ) )
                        {
                            sibling.displayOn( this, gfxWork );
                        }
                    }
                    foreach ( GbObject gbObject in parent )
                    {
                        // The composite itself is drawn in this second pass even if its own bit 8
                        // is set, which is why the first pass excludes it.
                        if ( gbObject.isShowing( m_projection ) && ( ( gbObject.m_state & 8 ) == 0 || Object.ReferenceEquals( gbObject, gbComposite ) ) ) gbObject.displayOn( this, gfxWork );
                    }
                }
                else
                    gbComposite.displayOn( this, gfxWork );
                return;
            }
            // Outside 2D, a layer draws every showing object of its parent in enumeration order,
            // the layer included, with no state-based ordering.
            if ( gbComposite.isLayer( ) )
            {
                foreach ( GbObject gbObject in gbComposite.m_parent )
                {
                    if ( gbObject.isShowing( m_projection ) ) gbObject.displayOn( this, gfxWork );
                }
                return;
            }
            gbComposite.displayOn( this, gfxWork );
        }

        /// <summary>
        /// Displays a line.
        /// </summary>
        /// <param name="pen">
        /// Pen for line
        /// </param>
        /// <param name="p1">
        /// First endpoint
        /// </param>
        /// <param name="p2">
        /// Second endpoint
        /// </param>
        /// <param name="enableFarClipping">
        /// Enable far clipping
        /// </param>
        /// <returns>
        /// A flag of display status
        /// </returns>
        public virtual bool displayLine( GraphicsPen pen, Ge3dPoint p1, Ge3dPoint p2, bool enableFarClipping )
        {
            Ge3dPoint ptSrc = p1, ptDst = p2;
            // In 2D the points are used as given. Other projections first move them through m_vcs,
            // and clipping works on the result.
            if ( m_projection.m_projectionType != ProjectionType.Parallel2D )
            {
                m_projection.m_vcs.applyToPoint( ref ptSrc );
                m_projection.m_vcs.applyToPoint( ref ptDst );
            }

            // A zero result from clipping means nothing of the segment is left, so it is neither
            // drawn nor recorded as a pick.
            if ( m_projection.clipping3D( ref ptSrc, ref ptDst, enableFarClipping ) == 0 )
                return false;

            // Picking mode may NOT know about screen position
            if ( m_isPicking )
            {
                // Any segment that survives clipping counts as a hit. Picking does not need screen
                // coordinates, so the viewport step is skipped.
                applyPickingBuffer( );
                return true;
            }

            m_projection.viewportTransform( ref ptSrc );
            m_projection.viewportTransform( ref ptDst );

            // The cast truncates toward zero; for example, 12.9 becomes 12 and -0.5 becomes 0.
            System.Drawing.Point p1Clipped = new System.Drawing.Point( ( int )ptSrc.x, ( int )ptSrc.y );
            System.Drawing.Point p2Clipped = new System.Drawing.Point( ( int )ptDst.x, ( int )ptDst.y );
            displayLine( pen, p1Clipped, p2Clipped );

            return true;
        }

        /// <summary>
        /// Displays a rectangle using pen style when the brush is NULL and brush style when the pen is NULL.
        /// </summary>
        /// <param name="pen">
        /// Pen for line
        /// </param>
        /// <param name="brush">
        /// Brush for filling
        /// </param>
        /// <param name="p1">
        /// One corner of rectangle
        /// </param>
        /// <param name="p2">
        /// The opposite corner of p1
        /// </param>
        public virtual void displayRectangle( GraphicsPen pen, GbBrush brush, System.Drawing.Point p1, System.Drawing.Point p2 )
        {
            changePen( pen );
            changeBrush( brush );
            // The pen and the brush are both selected first; a null brush selects the empty brush
            // and leaves the rectangle unfilled.
            GdiNativeMethods.Rectangle( m_hDC, p1.X, p1.Y, p2.X, p2.Y );
        }

        /// <summary>
        /// Displays an ellipse using pen style when the brush is NULL and brush style when the pen is NULL.
        /// </summary>
        /// <param name="pen">
        /// Pen for line
        /// </param>
        /// <param name="brush">
        /// Brush for filling
        /// </param>
        /// <param name="point">
        /// The point
        /// </param>
        /// <param name="size">
        /// Size of a handle
        /// </param>
        public virtual void displayEllipse( GraphicsPen pen, GbBrush brush, System.Drawing.Point point, int size )
        {
            changePen( pen );
            changeBrush( brush );
            // Right and bottom get +1, so point (10,10) with size 3 passes the box from 7,7 to
            // 14,14.
            GdiNativeMethods.Ellipse( m_hDC, point.X - size, point.Y - size, point.X + size + 1, point.Y + size + 1 );
        }

        /// <summary>
        /// Displays a handle.
        /// </summary>
        /// <param name="pen">
        /// Pen for handle
        /// </param>
        /// <param name="brush">
        /// Brush for filling
        /// </param>
        /// <param name="pt">
        /// Point
        /// </param>
        /// <param name="size">
        /// Size of a handle
        /// </param>
        /// <param name="flag">
        /// 0 for a rectangle, otherwise an ellipse
        /// </param>
        /// <returns>
        /// A flag of display status
        /// </returns>
        public virtual bool displayHandle( GraphicsPen pen, GbBrush brush, Ge3dPoint pt, int size, int flag )
        {
            // A point outside the clip region is skipped and reports false. Unlike displayLine, no
            // m_vcs step is applied before clipping.
            if ( !m_projection.clipPoint( ref pt ) )
                return false;
            m_projection.viewportTransform( ref pt );

            int x, y;
            x = ( int )pt.x;
            y = ( int )pt.y;

            changePen( pen );
            changeBrush( brush );
            // There is no +1 here, unlike displayEllipse: size 3 at x 10 passes 7 to 13. Flag 0
            // draws a rectangle; any other value draws an ellipse.
            if ( flag == 0 )
                GdiNativeMethods.Rectangle( m_hDC, x - size, y - size, x + size, y + size );
            else
                GdiNativeMethods.Ellipse( m_hDC, x - size, y - size, x + size, y + size );

            return true;
        }

        /// <summary>
        /// Displays a text.
        /// </summary>
        /// <param name="text">
        /// Text
        /// </param>
        /// <param name="pt">
        /// Display start position
        /// </param>
        /// <param name="font">
        /// Text font
        /// </param>
        /// <param name="color">
        /// Text Color
        /// </param>
        /// <param name="alignment">
        /// Alignment
        /// </param>
        public virtual void displayText( string text, Ge2dPoint pt, GbFont font, System.Drawing.Color color, byte alignment )
        {
            // Builds a translation-only matrix from pt and leaves the drawing to the matrix
            // overload.
            Ge3dMatrix mat = new Ge3dMatrix( );
            mat.t.set( ref pt );

            displayText( text, mat, font, color, alignment );
        }

        /// <summary>
        /// テキストの位置調整を行います。
        /// </summary>
        /// <param name="text">テキスト</param>
        /// <param name="font">フォント</param>
        /// <param name="alignment">位置調整方法</param>
        /// <param name="offsetX">文字列表示の左上からのX方向のオフセット</param>
        /// <param name="offsetY">文字列表示の左上からのY方向のオフセット</param>
        /// <returns>テキストサイズ</returns>
        public System.Drawing.Size getTextAlignmentOffset( string text, GbFont font, byte alignment, ref int offsetX, ref int offsetY )
        {
            // This font is for measuring only. The previous font and text alignment are restored
            // before it is deleted, so the DC never holds a deleted font.
            IntPtr hFont = font.create( m_hDC, 1.0, 0.0 );
            IntPtr oldHFont = GdiNativeMethods.GetCurrentObject( m_hDC, GdiNativeMethods.OBJ_FONT );
            uint oldAlign = GdiNativeMethods.SetTextAlign( m_hDC, GdiNativeMethods.TA_BOTTOM );
            GdiNativeMethods.SelectObject( m_hDC, hFont );
            // offsetX and offsetY keep the caller's values on any axis that no alignment bit sets.
            System.Drawing.Size size = this.getStringSize( text, alignment, ref offsetX, ref offsetY );
            GdiNativeMethods.SelectObject( m_hDC, oldHFont );
            GdiNativeMethods.SetTextAlign( m_hDC, oldAlign );

            GdiNativeMethods.DeleteObject( hFont );

            return size;
        }

        /// <summary>
        /// Gets a set of pick results.
        /// </summary>
        public LinkedList<PickingInfo> pickingBuffer
        {
			// The live list is returned, not a copy; clearPickingBuffer empties the same object
			// that callers hold.
			get{ return m_pickingBuffer; }
 		}

        /// <summary>
        /// Sets the identifiers stored with the next pick result.
        /// </summary>
        public void setPickingId( int id, int faceNo, int edgeNo )
        {
            m_oid = id;
            m_faceNo = faceNo;
            m_edgeNo = edgeNo;
        }

        /// <summary>
        /// Sets the object identifier stored with the next pick result.
        /// </summary>
        public void setPickingId( int id )
        {
            // Face and edge are reset to -1 so the values from an earlier id do not carry into the
            // next pick.
            m_oid = id;
            m_faceNo = -1;
            m_edgeNo = -1;
        }
        
        /// <summary>
        /// Adds the current picking identifiers to the picking buffer.
        /// </summary>
        public void applyPickingBuffer()
        {
            // Every call appends, duplicates included, and the depth is always 0 here.
            LinkedListNode<PickingInfo> node = new LinkedListNode<PickingInfo>(new PickingInfo(m_oid, m_faceNo, m_edgeNo));
            m_pickingBuffer.AddLast(node);
            // In nearest-pick mode the first hit raises m_interrupt. In this code only
            // clearPickingBuffer lowers it again.
            if (m_isNearestPick)
                m_interrupt = true;
        }
        
        /// <summary>
        /// Clears the picking buffer.
        /// </summary>
        public void clearPickingBuffer() 
        {
            m_pickingBuffer.Clear( );
            // Clearing also resets m_interrupt so the next nearest pick can record a hit.
            m_interrupt = false;
        }

        /// <summary>
        /// 文字列のサイズを取得
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="alignment">文字位置調整方法</param>
        /// <param name="offsetX">文字列表示の左上からのX方向のオフセット</param>
        /// <param name="offsetY">文字列表示の左上からのY方向のオフセット</param>
        /// <returns>文字列のサイズ</returns>
        private System.Drawing.Size getStringSize( string text, byte alignment, ref int offsetX, ref int offsetY )
        {
            System.Drawing.Size size = new System.Drawing.Size( 0, 0 );

            // 17 is tested by exact value; any other alignment measures the string, even when no
            // offset bit is set. For TEXT_ALIGN_LT the size stays 0 by 0 and the offsets are
            // untouched.
            if ( alignment != TEXT_ALIGN_LT )
            {
                size = this.getStringSize( text );
                // When both bits are given, vertical centre wins over bottom and horizontal centre
                // wins over right. Example: alignment 34 (32|2) on a 101 by 20 string gives
                // offsetX 50 and offsetY 10.
                if ( ( alignment & TEXT_ALIGN_CENTER_Y ) != 0 )
                {
                    offsetY = ( int )( size.Height * 0.5 );
                }
                else if ( ( alignment & TEXT_ALIGN_BOTTOM ) != 0 )
                {
                    offsetY = size.Height;
                }
                if ( ( alignment & TEXT_ALIGN_CENTER_X ) != 0 )
                {
                    offsetX = ( int )( size.Width * 0.5 );
                }
                else if ( ( alignment & TEXT_ALIGN_RIGHT ) != 0 )
                {
                    offsetX = size.Width;
                }
            }

            return size;
        }

        /// <summary>
        /// 文字列のサイズを取得
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="alignment">文字位置調整方法</param>
        /// <param name="offsetX">文字列表示の左上からのX方向のオフセット</param>
        /// <param name="offsetY">文字列表示の左上からのY方向のオフセット</param>
        /// <param name="charSpacing">文字間隔（px）</param>
        /// <param name="lineSpacing">行間隔（%）</param>
        /// <returns>文字列のサイズ</returns>
        private System.Drawing.Size getStringSize( string text, byte alignment, ref int offsetX, ref int offsetY, double charSpacing, double lineSpacing )
        {
            System.Drawing.Size size = new System.Drawing.Size( 0, 0 );

            // Same rules as the overload above; only the measurement also takes character spacing
            // in pixels and line spacing in percent.
            if ( alignment != TEXT_ALIGN_LT )
            {
                size = this.getStringSize( text, charSpacing, lineSpacing );
                if ( ( alignment & TEXT_ALIGN_CENTER_Y ) != 0 )
                {
                    offsetY = ( int )( size.Height * 0.5 );
                }
                else if ( ( alignment & TEXT_ALIGN_BOTTOM ) != 0 )
                {
                    offsetY = size.Height;
                }
                if ( ( alignment & TEXT_ALIGN_CENTER_X ) != 0 )
                {
                    offsetX = ( int )( size.Width * 0.5 );
                }
                else if ( ( alignment & TEXT_ALIGN_RIGHT ) != 0 )
                {
                    offsetX = size.Width;
                }
            }

            return size;
        }


        #region Dispose of the instance ------------------------------------------------

        /// <summary>
        /// Releases the GDI handles when disposing.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            // With disposing false, nothing is released.
            if ( disposing )
            {
                clear( );
            }
        }

        /// <summary>
        /// Release the instance
        /// </summary>
        public void Dispose( )
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion

        #region Member Variables -----------------------------------------------------

        /// <summary>
        ///デバイスコンテキストの作成に必要なウインドウハンドル
        /// </summary>
	    private IntPtr m_hWnd = IntPtr.Zero;

        /// <summary>
        ///デバイスコンテキストのハンドル
        /// </summary>
	    private IntPtr m_hDC = IntPtr.Zero;

        /// <summary>
        /// 描画プロセスがプリンタへの出力かどうかを示します。
        /// </summary>
        /// <remarks>プリンタ向け出力であればtrue、そうでない場合はfalse</remarks>
        private bool m_isPrinting = false;
        /// <summary>
        /// ピクセル密度
        /// </summary>
        private double m_dpi;

        #endregion

        #region Private methods - -------------------------------------------------------------

        private static class GdiNativeMethods
        {
            public const int NULL_BRUSH = 5;
            public const uint OBJ_FONT = 6;
            public const uint TA_BOTTOM = 8;

            [DllImport( "gdi32.dll" )]
            public static extern IntPtr SelectObject( IntPtr hdc, IntPtr handle );

            [DllImport( "gdi32.dll" )]
            [return: MarshalAs( UnmanagedType.Bool )]
            public static extern bool DeleteObject( IntPtr handle );

            [DllImport( "gdi32.dll" )]
            public static extern IntPtr GetStockObject( int index );

            [DllImport( "gdi32.dll" )]
            public static extern IntPtr CreateSolidBrush( uint color );

            [DllImport( "gdi32.dll" )]
            public static extern IntPtr GetCurrentObject( IntPtr hdc, uint objectType );

            [DllImport( "gdi32.dll" )]
            public static extern uint SetTextAlign( IntPtr hdc, uint align );

            [DllImport( "gdi32.dll" )]
            [return: MarshalAs( UnmanagedType.Bool )]
            public static extern bool Rectangle( IntPtr hdc, int left, int top, int right, int bottom );

            [DllImport( "gdi32.dll" )]
            [return: MarshalAs( UnmanagedType.Bool )]
            public static extern bool Ellipse( IntPtr hdc, int left, int top, int right, int bottom );
        }

        #endregion Private methods

        #region Static Variables -------------------------------------------------------------

        /// <summary>
        /// Dash patterns for styled lines
        /// </summary>
        private static DashPatternTable s_dashPatternTable = new DashPatternTable( );

        #endregion
    }
}

#region -------------------------------------------------
/// <summary>
/// Store pattern pitch
/// </summary>
internal class DashPatternTable
{
    /// <summary>
    /// Each pattern is a list of relative lengths in pairs. The arrays are returned by reference
    /// and the table is a single static instance, so changing a returned array changes it for every
    /// context. The two user-defined patterns are the dash-dot and dash-double-dot patterns scaled
    /// by two.
    /// </summary>
    private float[] dashedPattern = { 1.0f, 0.5f };
    private float[] phantomPattern = { 2.0F, 1.0F };
    private float[] dottedPattern = { 0.5f, 1.0f };
    private float[] phantomX2Pattern = { 1.0f, 2.0f };
    private float[] dashedDotPattern = { 3.0F, 1.0F, 1.0F, 1.0F };
    private float[] userDefinedPattern1 = { 6.0F, 2.0F, 2.0F, 2.0F };
    private float[] dashedDoubleDotPattern = { 3.0F, 1.0F, 1.0F, 1.0F, 1.0F, 1.0F };
    private float[] userDefinedPattern2 = { 6.0F, 2.0F, 2.0F, 2.0F, 2.0F, 2.0F };

    public float[] GetPattern( Dramelia.PenStyle style )
    {
        switch ( style )
        {
            case Dramelia.PenStyle.Dash:
                return dashedPattern;
            case Dramelia.PenStyle.Dot:
                return dottedPattern;
            case Dramelia.PenStyle.DashDot:
                return dashedDotPattern;
            case Dramelia.PenStyle.DashDotDot:
                return dashedDoubleDotPattern;
            case Dramelia.PenStyle.Dash2:
                return phantomPattern;
            case Dramelia.PenStyle.Dot2:
                return phantomX2Pattern;
            case Dramelia.PenStyle.DashDot2:
                return userDefinedPattern1;
            case Dramelia.PenStyle.DashDotDot2:
                return userDefinedPattern2;
            // Solid, and any style not listed above, lands here: a debug assert fires and the
            // dashed pattern is returned.
            default:
	            Debug.Assert(false);
	            return dashedPattern;
        }
    }

}
#endregion
