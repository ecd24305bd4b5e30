#define TRACE

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// This vistual class represent the graphic editor dealing with
	/// both two dimension and three dimension, as well as storing display consistency.
	/// <para>CAD has a dependent relationship with GbModel and
	/// should be registered using the method GbModel.AddDependent.</para>
	/// </summary>
	/// <remarks>
	/// <list type="bullet">
	/// <item>Input device handling, such as pointing
	/// device and key board</item><item> Management of display list
	/// in mode of wireframe or rendering</item>
	/// <item>Dependancy from the model object. When the model object diplays, prints, or
	/// updates itself, it tells the information to the CAD object and invokes the
	/// corresponding method.</item>
	/// </list>
	/// <para><b>View</b> has a default value of <b>Presentation</b> property <see cref="PresentationType"/>. represents a
	/// type of PresentationType, which can be rendering. The default value is PresentationType.Wireframe.
	/// The properties <b>Backdrop</b> , <b>BackgroundColor</b> and <b>Operation</b> <see cref="OperationType"/>.
	/// The default value of <b>BackgroundColor</b> is
	/// Color.White and the default value of <b>Operation</b> is OperationType.TwoDimension</para>
	/// </remarks>
	public partial class GbView : GbObject
	{
		protected unsafe WindowHandle* m_hWnd;
		protected unsafe DeviceContextHandle* m_hDC;
		protected Control m_container;
		protected GlRenderingContext m_rc;
		protected GbGraphicsContext m_gc;
		protected GbProjection m_projection;
		protected GbController m_controller;
		protected Ge3dMatrix m_ics;
		protected Ge3dMatrix m_icsInv;
		protected Ge3dMatrix m_saveIcsInv;
		protected PresentationType m_presentation;
		protected OperationType m_operation;
		protected Color m_backgroundColor;
		protected Bitmap m_backdrop;
		protected bool m_isPrinting;
		protected bool m_isDrawing;
		protected bool m_isDraging;
		protected bool m_isDragingByProgram;
		protected bool m_isWrittenCursor;
		protected bool m_needUpdateFrameBuffer;
		protected bool m_disableUpdateFrameBuffer;
		protected bool m_hasLightMap;
		protected bool m_isCopyRenderingContext;
		protected Ge3dPoint m_basePoint;
		protected Ge3dPoint m_gSnapPoint;
		protected OSnap m_oSnapCode;
		protected Ge3dLine m_oSnapLine;
		protected GbObject m_oSnapEntity;
		protected bool m_oSnapBreak;
		protected bool m_oSnapFace;
		protected Ge3dPoint m_oSnapLoc;
		protected Ge3dPoint m_oSnapAxis;
		protected double m_oSnapValueD;
		protected unsafe DeviceContextHandle* m_primaryDC;
		protected unsafe BitmapHandle* m_primaryBitmap;
		protected unsafe void* m_primaryBitmapOld;
		protected unsafe byte* m_primaryBits;
		protected unsafe DeviceContextHandle* m_secondaryDC;
		protected unsafe BitmapHandle* m_secondaryBitmap;
		protected unsafe void* m_secondaryBitmapOld;
		protected unsafe byte* m_secondaryBits;
		protected int m_width;
		protected int m_height;
		protected GbViewRedraw m_viewRedrawHandler;

		/// <summary>
		/// This count is used only for trace output; each constructor raises it and destruct lowers
		/// it.
		/// </summary>
		protected static int InstanceCount = 0;  // Static member variable

		/// <summary>
		/// Copy an object except a data member
		/// </summary>
		public GbView copy() { return (GbView)Clone(); }

		/// <summary>
		/// Clone an object except a data member
		/// </summary>
		public new GbView clone() { return (GbView)MemberwiseClone(); }

		/// <summary>
		/// A default constructor
		/// </summary>
		public GbView(string name)
		{
			// If initialize throws, only the base is disposed, so destruct and its count decrement
			// are skipped for a half-built view.
			bool isConstructorOK = false;
			try
			{
				m_name = name;
				initialize();
				
				// Debugging code
				InstanceCount++;
				System.Diagnostics.Trace.WriteLine( "GbView Instance = " + InstanceCount );
				isConstructorOK = true;
			}
			finally
			{
				if( !isConstructorOK ) base.Dispose( true );
			}
		}

		/// <summary>
		/// A default constructor
		/// </summary>
		public GbView()
		{
			bool isConstructorOK = false;
			try
			{
				initialize();
				
				// Debugging code
				InstanceCount++;
				System.Diagnostics.Trace.WriteLine("GbView Instance = " + InstanceCount);
				isConstructorOK = true;
			}
			finally
			{
				if( !isConstructorOK ) base.Dispose( true );
			}
		}
 
		/// <summary>
		/// Releases the resources and updates the instance count.
		/// </summary>
		private void destruct()
		{
			release();

			// Debugging code
			InstanceCount--;
			System.Diagnostics.Trace.WriteLine("GbView Instance = " + InstanceCount);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns whether this is a view type.
		/// </summary>
		public override bool isView() { return true; }

		/// <summary>
		/// The object identification<see cref="ObjectType"/>　<br/>
		///  It returns an identifier of an object type, if this is AbstractView it returns
		///  ObjectType.View, and if this is ViewRender it returns ObjectType.ViewRender.
		/// </summary>
		public override ObjectType objectType
		{
			get { return ObjectType.View; }
		}

		/// <summary>
		/// Release all
		/// </summary>
		public void release()
		{
			releaseRender();
			ReleaseBuffers();

			if(m_gc != null) { m_gc.Dispose(); m_gc = null; }
		}

		/// <summary>
		/// Release rendering object
		/// </summary>
		public void releaseRender()
		{
			if( m_rc != null )
			{
				// A context is disposed only while m_isCopyRenderingContext is false. One assigned
				// through renderingContext is left to its owner.
				if( !m_isCopyRenderingContext ) m_rc.Dispose();
				m_rc = null;
			}
		}

		/// <summary>
		/// Gets or sets a window handle.　
		/// </summary>
		public unsafe IntPtr hWnd
		{
			get { return new IntPtr( (void*)m_hWnd ); }
			set { m_hWnd = (WindowHandle*)value.ToPointer(); }
		}

		/// <summary>
		/// Gets a display device context handle.　　
		/// </summary>
		public unsafe IntPtr hDC
		{
			get { return new IntPtr( (void*)m_hDC ); }
		}

		/// <summary>
		/// Gets a primary device context handle.　　
		/// </summary>
		public unsafe IntPtr primaryDC
		{
			get { return new IntPtr( (void*)m_primaryDC ); }
		}

		/// <summary>
		/// Gets a secondary device context handle.　　
		/// </summary>
		public unsafe IntPtr secondaryDC
		{
			get { return new IntPtr( (void*)m_secondaryDC ); }
		}

		/// <summary>
		/// Gets ICS matrix.
		/// </summary>
		public Ge3dMatrix ics
		{
			get { return m_ics; }
		}

		/// <summary>
		/// Gets ICS inverse matrix.
		/// </summary>
		public Ge3dMatrix icsInv
		{
			get { return m_icsInv; }
		}

		/// <summary>
		/// ICS inverse the save matrix.
		/// </summary>
		public Ge3dMatrix saveIcsInv
		{
			set
			{
				// Assigning null while a matrix is saved restores that ICS first. Assigning a
				// non-null value only stores it and leaves the current ICS alone.
				if( m_saveIcsInv != null && value == null ) setIcs( m_saveIcsInv.t, m_saveIcsInv.u, m_saveIcsInv.v ); m_saveIcsInv = value;
			}
			get { return m_saveIcsInv; }
		}

		/// <summary>
		/// Model settings.
		/// </summary>
		public override GbModel model
		{
			set 
			{
				GbModel nowModel = m_model;
				// The view moves from the old model's dependents to the new model's before
				// base.model changes, so only the current model sends it updates.
				if( nowModel != null ) nowModel.removeDependent( this );
				if( value != null ) value.addDependent( this );

				base.model = value;
			}
		}

		/// <summary>
		/// Gets or sets a rendering context.　　　
		/// </summary>
		public GlRenderingContext renderingContext
		{
			// Any non-null assignment marks the context as borrowed, so releaseRender will not
			// dispose it.
			set { m_rc = value; if( value != null ) m_isCopyRenderingContext = true; }
			get { return m_rc; }
		}

		/// <summary>
		/// Gets or sets a graphics context.
		/// </summary>
		public GbGraphicsContext graphicsContext
		{
			set { m_gc = value; }
			get { return m_gc; }
		}

		/// <summary>
		/// Gets an abstract context.
		/// </summary>
		public GbAbstractContext abstractContext
		{
			get
			{
				GlRenderingContext rc = m_rc;
				// The rendering context is preferred when it has a projection; the result is null
				// when neither context has one.
				if( rc != null && rc.projection != null ) return m_rc; 		

				GbGraphicsContext gc = m_gc;
				if( gc != null && gc.projection != null ) return m_gc;

				return null;
			}
		}

		/// <summary>
		/// Gets or sets a manipulator.
		/// </summary>
		public GbController controller
		{
			set
			{
				m_controller = value;
				if( value != null ) value.view = this;
			}
			get { return m_controller; }
		}

		/// <summary>
		/// Gets viewport width.
		/// </summary>
		public int Width
		{
			get { return m_width; }
		}

		/// <summary>
		/// Gets viewport height.
		/// </summary>
		public int Height
		{
			get { return m_height; }
		}

		/// <summary>
		/// Gets or sets the container settings.
		/// </summary>
		public Control container
		{
			set { m_container = value; }
			get { return m_container; }
		}

		/// <summary>
		/// Viewport settings.
		/// </summary>
		/// <param name="container">container</param>
		/// <param name="hDC">handle of device context</param>
		/// <param name="width">width</param>
		/// <param name="height">height</param>
		public unsafe void setViewport(Control container, IntPtr hDC, int width, int height)
		{
			m_container = container; m_hDC = (DeviceContextHandle*)hDC.ToPointer();
			// The graphics context takes the new DC even when it is zero.
			m_gc.hDC = hDC;

			// Without a DC the projection viewport is left alone, but the size is still stored.
			if( m_hDC != null )
			{
				if( m_primaryDC != null )
				{
					// Buffers are dropped only when a primary buffer exists and the size changed.
					// The comparison reads the old size, so the assignment of m_width and m_height
					// must stay last.
					if( m_width != width || m_height != height ) ReleaseBuffers();
				}

				m_projection._setViewport( hDC, width, height );
			}

			m_width = width; m_height = height;
		}

		/// <summary>
		/// Gets or sets a projection.　　　
		/// </summary>
		public GbProjection projection
		{
			set { m_projection = value; }
			get { return m_projection; }
		}

		/// <summary>
		/// Gets or sets PresentationType.
		/// </summary>
		public PresentationType presentation
		{
			set
			{
				bool isRendering = this.isRendering;
											
				if( m_presentation != value ) 
				{
					m_presentation = value;

					// isRendering is read before and after the assignment. The context is released
					// only on a change from rendering to non-rendering as that property reports
					// it.
					if( isRendering && !this.isRendering )
					{
						releaseRender();
					}
				}
			}
			get { return m_presentation; }
		}

		/// <summary>
		/// Gets or sets basic point.　　　
		/// </summary>
		public Ge3dPoint basePoint
		{
			set { m_basePoint = value; }
			get { return m_basePoint; }
		}

		/// <summary>
		/// Gets or sets a OperationType.
		/// </summary>
		public OperationType operation
		{
			set { m_operation = value; }
			get { return m_operation; }
		}

		/// <summary>
		/// Gets or sets a background color.
		/// </summary>
		public Color backgroundColor
		{
			set { m_backgroundColor = value; }
			get { return m_backgroundColor; }
		}

		/// <summary>
		/// Resets the handles, buffers and contexts of a copied view.
		/// </summary>
		public override unsafe StObject postCopy()
		{
			base.postCopy(); 

			// The clone shares native handles with the original. They are cleared so the copy
			// never selects into or deletes the original's DCs and bitmaps.
			m_hWnd = null;
			m_hDC = null;
			 
			m_primaryDC = null;
			m_primaryBitmap = null;
			m_primaryBitmapOld = null;
			m_primaryBits = null;
			m_secondaryDC = null;
			m_secondaryBitmap = null;
			m_secondaryBitmapOld = null;
			m_secondaryBits = null;

			m_isDrawing = false;
			
			m_rc = null;
			m_gc = new GbGraphicsContext( this );

			// The projection is cloned so camera changes in the copy do not move the original.
			GbProjection projection = (GbProjection)m_projection.Clone();
			m_projection = projection;
			m_controller = null;
			m_hasLightMap = false;

			return this;
		}

		/// <summary>
		/// Gets or sets a drawing state.
		/// </summary>
		public bool isDrawing
		{
			set { m_isDrawing = value; }
			get { return m_isDrawing; }
		}

		/// <summary>
		/// Gets or sets a printing state.
		/// </summary>
		public bool isPrinting
		{
			set { m_isPrinting = value; }
			get { return m_isPrinting; }
		}

		/// <summary>
		/// Gets or sets a mouse down state.
		/// </summary>
		public bool isDraging
		{
			set { m_isDraging = value; }
			get { return m_isDraging; }
		}

		/// <summary>
		/// Gets or sets the state of the mouse down by program.
		/// </summary>
		public bool isDragingByProgram
		{
			set { m_isDragingByProgram = value; }
			get { return m_isDragingByProgram; }
		}

		/// <summary>
		/// Gets or sets the cursor rendering state.
		/// </summary>
		public bool isWrittenCursor
		{
			set { m_isWrittenCursor = value; }
			get { return m_isWrittenCursor; }
		}

		/// <summary>
		/// Gets value contained in the PresentationType.Wireframe <see cref="PresentationType"/> is determined mode or not it is.
		/// </summary>
		/// <returns> true or false</returns>
		public virtual bool isWireframe
		{
			get { return m_presentation == PresentationType.Wireframe; }
		}

		/// <summary>
		/// Gets whether this is a rendering type or not. <see cref="PresentationType"/> 
		/// </summary>
		/// <returns> true or false</returns>
		public virtual bool isRendering
		{
			// Any projection other than Parallel2D counts as rendering, whatever the presentation.
			get { return m_projection.m_projectionType != ProjectionType.Parallel2D; }
		}

		/// <summary>
		/// Gets whether if it is a memory DC.
		/// </summary>
		public unsafe bool isMemoryDC
		{
			get 
			{
				IntPtr primaryDC = new IntPtr( (void*)m_primaryDC );
				IntPtr secondaryDC = new IntPtr( (void*)m_secondaryDC );

				// A missing buffer has a zero pointer, so a graphics context DC of IntPtr.Zero
				// also counts as a memory DC.
				return ( m_gc.hDC == primaryDC || m_gc.hDC == secondaryDC );
			}
		}

		/// <summary>
		/// Gets or sets to update frame buffer.　
		/// </summary>
		public bool needUpdateFrameBuffer
		{
			set { m_needUpdateFrameBuffer = value; }
			get { return m_needUpdateFrameBuffer; }
		}

		/// <summary>
		/// Gets or sets the state of the update frame buffer.　
		/// </summary>
		public bool disableUpdateFrameBuffer
		{
			set { m_disableUpdateFrameBuffer = value; }
			get { return m_disableUpdateFrameBuffer; }
		}

		/// <summary>
		/// Performs a “light map” setup or not.
		/// </summary>
		public bool hasLightMap
		{
			set { m_hasLightMap = value; }
			get { return m_hasLightMap; }
		}

		/// <summary>
		/// Drawing the model.
		/// </summary>
		public virtual void draw() { draw( null, false ); }

		/// <summary>
		/// it is called at last in the drawing of the model.
		/// </summary>
		public virtual void OnPostDraw()
		{
			GlRenderingContext rc = m_rc;


			// A picking pass draws no overlays and leaves the frame buffer copy untouched.
			if( !rc.isPicking )
			{
				int code = (int)rc.presentation;

				// This test relies on the numeric order of PresentationType. Codes from
				// SolidRendering through BlurRendering, plus RadiosityRendering, skip the edge,
				// pivot, grid and axis overlays. renderModel uses the same test, so both must
				// change together if the enum is reordered.
				if( !( code >= (int)PresentationType.SolidRendering && 
					( code <= (int)PresentationType.BlurRendering ||
					code == (int)PresentationType.RadiosityRendering ) ) )
				{
					GbModel model = this.model; bool bEnableDepth, bLighting;

					GbGraphicsWork graphicsWork = model.graphicsWork;

					StGl.Enable( Constant.GL_POLYGON_OFFSET_FILL );

					// Lighting is off for both edge passes. The depth test is off only for the
					// selection edges, so selected edges show even where faces cover them.
					bLighting = rc.pushDisableLighting();
					model.renderEdge( rc, true );

					bEnableDepth = rc.pushDisableDepthBuffer();
					model.selection.renderEdge( rc, graphicsWork, true );
					rc.popDisableLighting( bLighting );
					rc.popDisableDepthBuffer( bEnableDepth );

					if( !rc.sceneGraph.IsAtmosphere() )
					{
						renderPivot( rc );
						renderGrid( rc );
						renderAxis( rc );
					}
				}

				GlRenderingContext.DisableLineWidth();
				GlRenderingContext.DisableBlend();

				// The copy is taken after the overlays, so the primary buffer holds the picture
				// with pivot, grid and axis.
				updateFrameBuffer();
			}
		}

		/// <summary>
		/// Returns a bounding box.
		/// </summary>
		/// <returns>boundingBox</returns>
		public virtual void boundingBox( Ge3dBox box )
		{
			model.boundingBox( box, m_projection );
		}

		/// <summary>
		/// Scaling and translation, such that boundingBox is contained in window.
		/// </summary>
		/// <param name="boundingBox">boundingBox</param>
		/// <param name="offset">offset</param>
		public void fit( Ge3dBox boundingBox, int offset )
		{
			m_projection._fit( boundingBox, offset );

			// Only 3D parallel projections get this adjustment; Parallel2D and perspective views
			// keep what _fit computed.
			if( m_projection.m_projectionType != ProjectionType.Parallel2D && m_projection.isParallel() )
			{
				Ge3dPlane plane = new Ge3dPlane( m_icsInv );
				GbProjection projection = m_projection;
				Ge3dPoint sightPoint = projection.m_sightPoint;
				Ge3dPoint eyePoint = projection.m_eyePoint;
				Ge3dLine line = new Ge3dLine( ref sightPoint, ref eyePoint );
				Ge3dPoint picPoint = new Ge3dPoint();

				// The line runs from the sight point to the eye point. A parameter of 1 or more
				// means the ICS plane crosses the view axis at or beyond the eye.
				if( plane.intersectWith( line, ref picPoint ) && line.parameterAt( ref picPoint )>=1.0 )
				{
					// The eye is moved to near + 1 beyond that crossing. Example: with near 10 and
					// a crossing 50 units from the sight point, the new eye is 61 units from the
					// sight point, so the plane is 11 units in front of the eye and 1 unit past
					// the near plane.
					double distance = picPoint.distance( ref m_projection.m_sightPoint );

					line.setLength( m_projection.m_near + 1.0 + distance ); // When fitting the view to distance length to the sight point perpendicular 
					Ge3dPoint endPoint = line.endPoint;
					m_projection.m_eyePoint = endPoint; // This view will be near so as not to face the clipping plane.
				}
			}
		}

		/// <summary>
		/// Rebuild all when opening a document.
		/// </summary>
		public virtual void doRebuildIfNeed(){ }

		/// <summary>
		/// Gets the state of whether if it is any rebuild problems.
		/// </summary>
		/// <returns>true/false</returns>
		public virtual bool isRebuild(){ return false; }

		/// <summary>
		/// Gets or sets a backdrop.
		/// </summary>
		public System.Drawing.Bitmap backdrop
		{
			set { m_backdrop = value; }
			get { return m_backdrop; }
		}

		/// <summary>
		/// Provides a visual repesentation of an graphic object.
		/// </summary>
		/// <returns>bitmap</returns>
		public unsafe System.Drawing.Bitmap capture()
		{
			IntPtr ptr = new IntPtr( (void*)m_primaryBitmap );
			// FromHbitmap copies the pixels into a new Bitmap; the handle stays owned by the view.
			return System.Drawing.Bitmap.FromHbitmap( ptr );
		}

		/// <summary>
		/// Draws a main device context onto the specified hDC.
		/// </summary>
		public unsafe void drawPrimaryBuffer( IntPtr hDC )
		{
			DeviceContextHandle* primaryDC = m_primaryDC;

			if( primaryDC != null )
			{
				DeviceContextHandle* target = (DeviceContextHandle*)hDC.ToPointer();

				StGDI.BitBlt( target, 0, 0, m_width, m_height, m_primaryDC, 0, 0, Constant.SRCCOPY ); 
				StGDI.GdiFlush();
			}
		}

		/// <summary>
		/// Draws a main device context onto display device context.
		/// </summary>
		public unsafe void drawPrimaryBuffer()
		{
			Lock locker = null;
			if( m_primaryDC != null ) 
			{
				// In rendering mode the saved pixels are written into the GL back buffer and
				// flushed. This runs under the global lock because the context is made current and
				// then released again.
				if( isRendering && m_rc != null ) 
				{
					locker =  new Lock( StObject.GlobalLocker );
					try
					{
						m_rc.setCurrent();
						IntPtr pBits = new IntPtr( m_primaryBits );
						m_rc.writeBackBuffer( pBits );
						m_rc.flush( true );
						m_rc.zeroCurrent();
					}
					finally
					{
						locker.Dispose();
					}
				}
				else
				{
					StGDI.BitBlt( m_hDC, 0, 0, m_width, m_height, m_primaryDC, 0, 0, Constant.SRCCOPY ); 
					StGDI.GdiFlush();
				}

				// Putting the saved picture back covers any cursor drawn on the window.
				m_isWrittenCursor = false;
			}
		}

		/// <summary>
		/// Draws a seconday device context onto the specified hDC.
		/// </summary>
		public unsafe void drawSecondaryBuffer( IntPtr hDC )
		{
			DeviceContextHandle* secondaryDC = m_secondaryDC;

			if( secondaryDC != null )
			{
				DeviceContextHandle* target = (DeviceContextHandle*)hDC.ToPointer();

				StGDI.BitBlt( target, 0, 0, m_width, m_height, m_secondaryDC, 0, 0, Constant.SRCCOPY ); 
				StGDI.GdiFlush();
			}
		}

		/// <summary>
		/// Draws a seconday device context onto display device context.
		/// </summary>
		public unsafe void drawSecondaryBuffer()
		{
			Lock locker = null;
			if( m_secondaryDC != null ) 
			{
				if( isRendering && m_rc != null ) 
				{
					locker =  new Lock( StObject.GlobalLocker );
					try
					{
						m_rc.setCurrent();
						IntPtr pBits = new IntPtr( m_secondaryBits );
						m_rc.writeBackBuffer( pBits );
						m_rc.flush( true );
						m_rc.zeroCurrent();
					}
					finally
					{
						locker.Dispose();
					}
				}
				else
				{
					StGDI.BitBlt( m_hDC, 0, 0, m_width, m_height, m_secondaryDC, 0, 0, Constant.SRCCOPY ); 
					StGDI.GdiFlush();
				}
			}
		}

		/// <summary>
		/// To copy the contents of the main device context to a secondary device context.
		/// </summary>
		public unsafe void copyPrimaryToSecondaryBuffer()
		{
			// When there is no primary buffer, it is first filled from the screen so the secondary
			// copy has content.
			if( m_primaryDC == null ) copyScreenToPrimaryBuffer(); 
			if( m_secondaryDC == null ) createSecondaryBuffer();

			StGDI.BitBlt( m_secondaryDC, 0, 0, m_width, m_height, m_primaryDC, 
				0, 0, Constant.SRCCOPY );
			StGDI.GdiFlush();
		}

		/// <summary>
		/// To copies the display device context to main device context.
		/// </summary>
		public unsafe void copyScreenToPrimaryBuffer()
		{
			Lock locker = null;

			if( m_primaryDC == null )  createPrimaryBuffer();

			// With a zero width or height the buffer is created but nothing is copied into it.
			if( m_width > 0 && m_height > 0 )
			{
				// In rendering mode the picture is read through the rendering context under the
				// global lock instead of being blitted from m_hDC.
				if( isRendering && m_rc != null )
				{
					locker =  new Lock( StObject.GlobalLocker );
					try
					{
						m_rc.setCurrent();

						IntPtr bits = IntPtr.Zero;
						// readFrontBuffer returns a new bitmap handle and, through bits, a pointer
						// to its pixels. From here on the view owns that bitmap, and m_primaryBits
						// is what drawPrimaryBuffer and renderDimension write back into the GL
						// back buffer.
						BitmapHandle* image = (BitmapHandle*)m_rc.readFrontBuffer( ref bits ).ToPointer(); 
						m_rc.zeroCurrent();

						// The new bitmap is selected into the DC before the old ones are deleted,
						// because GDI cannot delete a bitmap that is still selected into a DC.
						StGDI.SelectObject( m_primaryDC, image );
						StGDI.DeleteObject( m_primaryBitmapOld );
						StGDI.DeleteObject( m_primaryBitmap );
						m_primaryBitmap = image;
						m_primaryBits = (byte*)bits.ToPointer();
					}
					finally
					{
						locker.Dispose();
					}
				}
				else
				{
					StGDI.BitBlt( m_primaryDC, 0, 0, m_width, m_height, m_hDC, 
						0, 0, Constant.SRCCOPY );
					StGDI.GdiFlush();
				}
			}
		}

		/// <summary>
		/// Sets the display graphics mode.
		/// </summary>
		/// <param name="mode"></param>	
		public unsafe void setGraphics( FrameBufferMode mode )
		{
			switch( mode )
			{
				// Display, and any other value, points the graphics context at the window DC. The
				// buffers are created on first use.
				default : 
				{
					IntPtr hDC = new IntPtr( m_hDC );
					m_gc.hDC = hDC;
					break;
				} 
				case FrameBufferMode.Primary : 
				{
					if( m_primaryDC == null ) createPrimaryBuffer();

					IntPtr hDC = new IntPtr( m_primaryDC );
					m_gc.hDC = hDC;
					break;
				} 
				case FrameBufferMode.Secondary : 
				{
					if( m_secondaryDC == null ) createSecondaryBuffer();

					IntPtr hDC = new IntPtr( m_secondaryDC );
					m_gc.hDC = hDC;
					break;
				} 
			}
		}


		/// <summary>
		/// Gets to the display graphics mode.
		/// </summary>
		/// <returns>FrameBufferMode</returns>
		public unsafe FrameBufferMode getGraphicsMode()
		{
			FrameBufferMode mode = FrameBufferMode.Display;

			if( m_primaryDC != null )
			{
				IntPtr hDC = m_gc.hDC;
				// Primary is checked first; Display is returned when the graphics context DC
				// matches neither buffer.
				if( m_primaryDC == (void*)hDC ) return FrameBufferMode.Primary;
			}

			if( m_secondaryDC != null )
			{
				IntPtr hDC = m_gc.hDC;
				if( m_secondaryDC == (void*)hDC ) mode = FrameBufferMode.Secondary;
			}

			return mode;
		}

		/// <summary>
		/// Destroys the main device context.
		/// </summary>
		internal unsafe void ReleasePrimaryBuffers()
		{
			DeviceContextHandle* primaryDC = m_primaryDC;
			if( primaryDC != null )
			{
				// The original bitmap is selected back before the buffer bitmap is deleted. All
				// four fields return to null, so a second call does nothing and the next use
				// recreates the buffer.
				StGDI.SelectObject( primaryDC, m_primaryBitmapOld );
				StGDI.DeleteObject( m_primaryBitmap );
				StGDI.DeleteDC( m_primaryDC );
				m_primaryBitmapOld = null;
				m_primaryBitmap = null;
				m_primaryDC = null; 
				m_primaryBits = null;
			}
		}

		/// <summary>
		/// Destroys the secondary device context.　
		/// </summary>
		internal unsafe void ReleaseSecondaryBuffers()
		{
			DeviceContextHandle* secondaryDC = m_secondaryDC;
			if( secondaryDC != null )
			{
				StGDI.SelectObject( secondaryDC, m_secondaryBitmapOld );
				StGDI.DeleteObject( m_secondaryBitmap );
				StGDI.DeleteDC( m_secondaryDC );
				m_secondaryBitmapOld = null;
				m_secondaryBitmap = null;
				m_secondaryDC = null; 
				m_secondaryBits = null;
			}
		}

		/// <summary>
		/// Releases the main and the secondary device contexts.
		/// </summary>
		internal void ReleaseBuffers()
		{
			ReleasePrimaryBuffers();
			ReleaseSecondaryBuffers();
		}

		/// <summary>
		/// Translation to the ICS.
		/// </summary>
		/// <param name="pt">point</param>
		public void icsTransform( ref Ge3dPoint pt )
		{
			m_ics.applyToPoint( ref pt );
		}

		/// <summary>
		/// ICS inverse translate.
		/// </summary>
		/// <param name="pt">point</param>
		public void inverseIcsTransform( ref Ge3dPoint pt )
		{
			m_icsInv.applyToPoint( ref pt );
		}

		/// <summary>
		/// ICS Settings.
		/// </summary>
		public void setIcs(Ge3dPoint origin, Ge3dPoint xVector, Ge3dPoint yVector)
		{
			// m_ics is always the transpose of m_icsInv, and m_icsInv holds the origin and axes as
			// t, u and v. Code that changes either matrix must go through setIcs so the pair stays
			// consistent.
			Ge3dMatrix canvasIcs = Ge3dMatrix.FromVector( ref origin, ref xVector, ref yVector );
			m_icsInv = canvasIcs;
			m_ics = canvasIcs.transposedCopy();
		}

		/// <summary>
		///  Sets the ICS to the principal plane that faces the view direction most directly.  		
		/// </summary>
		public void computeInputPlane()
		{
			double angle;
			int plane = 0;
			
			Ge3dPoint[] basePoint = { Ge3dPoint.UnitX, Ge3dPoint.UnitY, Ge3dPoint.UnitZ };
			Ge3dPoint temPoint;
			double dAngle = Math.PI *2.0;

			GbProjection prj = m_projection;
			Ge3dPoint tem1 = prj.m_sightPoint;
			temPoint = prj.m_eyePoint - tem1;
			Ge3dPoint unitVector = temPoint.unitVector(); // view direction.

			for( int i=0; i<3; i++)
			{
				// Each angle between the view direction and a world axis is folded into 0..π/2, so
				// an axis pointing toward or away from the eye counts the same. The axis most
				// nearly parallel to the view wins, and the plane perpendicular to it becomes the
				// ICS. Example: an eye straight above the sight point gives a Z angle of 0 and the
				// XY plane.
				angle = Math.Acos( basePoint[i].dotProduct( ref unitVector ) ); //  Inner product operation.
				if( angle > Math.PI/2 ) angle = Math.PI - angle;

				// Strict less-than keeps the first axis on a tie, so X beats Y and Y beats Z.
				if( angle < dAngle )
				{
					dAngle = angle;
					plane = i;
				}
			}

			Ge3dPoint org = Ge3dPoint.Zero;
			Ge3dPoint axis = Ge3dPoint.Zero;

			switch( plane )
			{
				// For the YZ plane the ICS X axis is world Y and the ICS Y axis is world Z. The XZ
				// case uses world X and Z.
				case 0 : // YZ planes
				{
					org = Ge3dPoint.UnitY;
					axis = Ge3dPoint.UnitZ;
					break;
				} 
				case 1 : // XZ Plane
				{
					org = Ge3dPoint.UnitX;
					axis = Ge3dPoint.UnitZ;
					break;
				} 
				case 2 : // XY planes
				{
					org = Ge3dPoint.UnitX;
					axis = Ge3dPoint.UnitY;
					break;
				} 
			}

			// Only the axes change; the ICS origin stays at m_icsInv.t.
			setIcs( m_icsInv.t, org, axis );
		}

		/// <summary>
		/// Returns a plane perpendicular to the current view.　
		/// </summary>
		/// <param name="point2d">view plane point</param>
		public bool projectingInputPlane( Point point2d, ref Ge3dPoint point )
		{
			// The screen point enters with z = 0, and the ref overload turns it in place into a
			// world point on the ICS plane.
			double dx = point2d.X; double dy = point2d.Y;
			point.x = dx; point.y = dy; point.z = 0.0;
			return projectingInputPlane( ref point );
		}

		/// <summary>
		/// Returns a plane perpendicular to the current view.　
		/// </summary>
		/// <param name="point">view plane point</param>
		public bool projectingInputPlane( ref Ge3dPoint point )
		{
			// Set the point on the z-axis from the current view.
			
			m_projection.inverseViewportTransform( ref point ); // Converted to 3d data.
			// In perspective the ray runs from the eye, at the VCS origin, through the screen
			// point placed on z = −perspectiveDistance. In parallel views it runs along the view
			// axis from z = 0 to z = −1 at the same x and y.
			Ge3dPoint ptPers;

			if( m_projection.isPerspective() )
			{
				GbProjection unitPerspective = m_projection;
				if( unitPerspective.m_projectionType == ProjectionType.ShiftPerspective ) 
					point.y = point.y - unitPerspective.m_perspectiveOffset;

				point.z = -m_projection.m_perspectiveDistance; // Set all Z coordinate point as a predetermined coordinate value.
				ptPers = Ge3dPoint.Zero;
			}
			else
			{
				point.z = -1.0;	// Point not to be skipped when generating Line. 
				ptPers = point;
				ptPers.z = 0.0; // Must be zero.
			}

			// Converts the front and rear vertex to point a world coordinate system (WCS).

			GbProjection projection = m_projection;
			// Parallel2D view coordinates are used as world coordinates directly. Every other
			// projection needs both ray ends moved from VCS to WCS before the intersection.
			if( projection.m_projectionType != ProjectionType.Parallel2D )
			{
				projection.m_vcsInv.applyToPoint( ref point	);
				m_projection.m_vcsInv.applyToPoint( ref ptPers );
			}

			Ge3dPlane icsPlane = new Ge3dPlane( m_icsInv );
			Ge3dLine line = new Ge3dLine( ref ptPers, ref point );
			Ge3dPoint pickPoint = new Ge3dPoint();

			if( icsPlane.intersectWith( line, ref pickPoint ) ) // Crossing point of the plane and a straight line.
			{
				// In perspective, a crossing at parameter ≤ 0 lies at or behind the eye and is
				// rejected. Parallel views accept a crossing on either side, because there the ray
				// only fixes a direction.
				if( m_projection.isPerspective() && line.parameterAt( ref pickPoint ) <= 0.0 ) return false;

				point = pickPoint;
				return true;
			}

			// Also false when the ray is parallel to the ICS plane. By then point has already been
			// overwritten with the transformed ray end and no longer holds the input.
			return false;
		}

		/// <summary>
		/// Perform ICS based on point for the raised place.
		/// </summary>
		/// <param name="point">insert point</param>
		/// <returns></returns>
		public bool doDynamicICS( Point point )
		{
			// Runs only when a model exists, no dynamic ICS is active, the view is in 3D operation
			// and system variable 45 is true. In every other case it returns false without
			// touching the ICS.
			if( model != null && m_saveIcsInv == null && 
				m_operation == OperationType.ThreeDimension && 
				GbSystemVariable.GetBoolean( 45 ) == true )
			{
				// find PickPos & N 3D 

				Ge3dPoint pickPos = new Ge3dPoint(); // Crossing line perpendicular to the view and objects 
				Ge3dPoint unitNormal = new Ge3dPoint();

				PickingInfo hitInfo = model.sceneGraph.PickScreen( m_rc, point.X, point.Y, ref pickPos, ref unitNormal );
				if( hitInfo != null )
				{
					unitNormal.normalize(); // Normal vector.
					double z = unitNormal.z; double y = unitNormal.y; double x = unitNormal.x; 
					double d = unitNormal.dotProduct( ref pickPos );

					Ge3dPlane planeICSXYAxis = Ge3dPlane.FromVector( ref pickPos, ref Ge3dPoint.UnitX, ref Ge3dPoint.UnitY );
					Ge3dPlane planeICSZXAxis = Ge3dPlane.FromVector( ref pickPos, ref Ge3dPoint.UnitX, ref Ge3dPoint.UnitZ );
					Ge3dPlane planeICSYZAxis = Ge3dPlane.FromVector( ref pickPos, ref Ge3dPoint.UnitY, ref Ge3dPoint.UnitZ );

					// Each of a, b and c is |acos(n·N) − π/2|. It measures how far the picked
					// surface normal n is from being perpendicular to the normal N of that
					// world-axis plane. The absolute value makes the result the same whichever
					// sign FromVector gives N.
					double veta = planeICSXYAxis.NormalX*x + planeICSXYAxis.NormalY*y + planeICSXYAxis.NormalZ*z;
					double a = Math.Acos( veta ) - Math.PI/2.0; if( a <0 ) a = -a; // Radian surfaces formed by the specified point.

					double vetb = planeICSZXAxis.NormalX*x + planeICSZXAxis.NormalY*y + planeICSZXAxis.NormalZ*z;
					double b = Math.Acos( vetb ) - Math.PI/2.0; if( b <0 ) b = -b; // Minimum radian.

					double vetc = planeICSYZAxis.NormalX*x + planeICSYZAxis.NormalY*y + planeICSYZAxis.NormalZ*z;
					double c = Math.Acos( vetc ) - Math.PI/2.0; if( c <0 ) c = -c; 

					Ge3dPlane verticalPlane;

					// The smallest value wins, so the chosen plane is the world-axis plane through
					// pickPos that most nearly contains the surface normal. On ties the later
					// plane is taken, with YZ as the fallback. Example: n = (0,0,1) gives a = π/2
					// and b = c = 0, so YZ is chosen.
					if ( a < b && a < c ) {
						verticalPlane = planeICSXYAxis; // Select the shortest distance ICS-XY planes
					} else if ( b < c ) {
						verticalPlane = planeICSZXAxis; // Select the shortest distance ICS-ZX planes
					} else {
						verticalPlane = planeICSYZAxis; // Select the shortest distance ICS-YZ planes
					}
				
					// our verticalPlane variable currently contians our new dynamic plane, calculate XVec and YVec
					double dVecXx = verticalPlane.NormalZ* y - verticalPlane.NormalY* z;
					double dVecXy = verticalPlane.NormalX* z - verticalPlane.NormalZ* x;
					double dVecXz = verticalPlane.NormalY* x - verticalPlane.NormalX* y;

					// calculate xVector
					if( (dVecXx*dVecXx +  dVecXy*dVecXy +  dVecXz*dVecXz) > 0.000001 )
					{
						Ge3dPoint xVecTemp = new Ge3dPoint( dVecXx, dVecXy, dVecXz );
						// xVector = (n × N) × n is also perpendicular to n, so both ICS axes lie
						// in the tangent plane at pickPos. Example: n = (0,0,1) with N = (1,0,0)
						// gives a Y axis of (0,1,0) and an X axis of (1,0,0), which is an XY plane
						// through the picked point.
						Ge3dPoint xVector = Ge3dPoint.CrossProduct( ref xVecTemp, ref unitNormal );
										
						// The current matrix is stored before setIcs replaces m_icsInv, and
						// assigning null to saveIcsInv later restores it. The outer test requires
						// m_saveIcsInv to be null, so a second dynamic ICS cannot overwrite the
						// saved original.
						this.saveIcsInv = m_icsInv;
						setIcs( pickPos, xVector, xVecTemp );
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Select the objects within a group.
		/// </summary>
		/// <param name="group">group</param>
		/// <param name="point1">startup point</param>
		/// <param name="point2">end point</param>
		/// <returns>ArrayList</returns>
		public List<PickingInfo> pick( GbComposite group, Point point1, Point point2 ) 
		{
			int absX; if( (absX = point1.X - point2.X) < 0 ) absX = -absX;
			int absY; if( (absY = point1.Y - point2.Y) < 0 ) absY = -absY;

			// A drag under 5 pixels in both directions counts as a point pick. Example: (100,100)
			// to (103,98) is a point; (100,100) to (106,100) is a rectangle.
			bool isPoint = ( absX < 5 && absY < 5 );
			List<PickingInfo> buffer = null;
			Lock locker =  new Lock( StObject.GlobalLocker );

			try
			{
				// Render picking is used only for point picks in rendering views that are not
				// wireframe. Everything else goes through the graphics context, and the whole pick
				// holds the global lock.
				if( isRendering && isPoint && !isWireframe )
				{
					buffer = pickByRendering( group, point1, point2, isPoint );

				} else buffer = pickByGraphics( group, point1, point2, isPoint );
			}
			finally
			{
				locker.Dispose();
			}

			return buffer;
		}

		/// <summary>
		/// Convert screen coordinates to WCS.
		/// <para>- This is pick point snap process.</para>
		/// </summary>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <returns>true</returns>
		public bool snapToObject( Point point, ref Ge3dPoint ptSnap )
		{
			Point ptTem = new Point();
			return snapToObject( point, ref ptSnap, ref ptTem );
		}

		/// <summary>
		/// Convert screen coordinates to WCS.
		/// <para>- This is to snap process.</para>
		/// </summary>
		/// <param name="obj">snap object</param>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <returns>true</returns>
		public bool snapToObject( GbObject obj, Point point, ref Ge3dPoint ptSnap )
		{
			Point ptTem = new Point();
			return snapToObject( obj, point, ref ptSnap, ref ptTem );
		}

		/// <summary>
		/// Convert screen coordinates to WCS.
		/// <para>- This is pick point snap process.</para>
		/// </summary>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <param name="ptView">viewport point</param>
		/// <returns>true</returns>
		public virtual bool snapToObject( Point point, ref Ge3dPoint ptSnap, ref Point ptView )
		{
			// All snap state is reset before any early return, so no result from an earlier snap
			// can be read after this call.
			m_oSnapCode = OSnap.Null; m_oSnapLine = null; 
			m_oSnapEntity = null; m_oSnapBreak = false; m_oSnapFace = false; m_oSnapValueD = double.NaN;
			if( model == null ) return false;

			// Check if the location adsorbs the object.
			if( GbSystemVariable.GetBoolean( 8291 ) && m_operation == OperationType.ThreeDimension )
			{
				Ge3dPoint ptTem = new Ge3dPoint();
				Ge3dPoint unitNormal = new Ge3dPoint(); // Normal

				PickingInfo hitInfo = model.sceneGraph.PickScreen( m_rc, point.X, point.Y, ref ptTem, ref unitNormal );

				if( hitInfo != null ) 
				{
					GbModel GBModel = m_model;
					GBModel.getObjectID( hitInfo.oid );

					unitNormal.normalize();
					Ge3dPoint unitNormalTem = unitNormal;
					Ge3dPoint ptTemTem = ptTem;

					// The face hit is moved from WCS into view coordinates, where the snap point
					// is kept until snapPointToWCS maps it back. oSnapLoc and oSnapAxis are
					// therefore in view coordinates too.
					m_projection.m_vcs.applyToPoint( ref ptTemTem );
					m_projection.m_vcs.applyToVector( ref unitNormalTem );

					ptSnap = ptTemTem;

					m_oSnapLoc = ptTemTem;
					m_oSnapAxis = unitNormalTem;
					m_oSnapFace = true;
				}
			}

			// A gripper snap takes precedence. Only when there is no gripper, or it does not snap,
			// is the current group asked, and a layer hands over to its parent. Either of them may
			// overwrite a face snap's ptSnap.
			if( model.gripper == null || !model.gripper.snap( this, point, ref ptSnap ) ) // It is possible to pass the object a point as a child.
			{
				GbComposite context = model.currentGroup;
				if( context != null )
				{
					if( context.isLayer() ) context = context.m_parent; // Snap the proxy point object.
					if( context != null )  context.oSnap( this, point, ref ptSnap );
				}	
			}

			// Success needs an object snap code or a face hit.
			if( m_oSnapCode == OSnap.Null && !m_oSnapFace ) return false;

			// Icon displays the snap object.
			Ge3dPoint dRes = ptSnap; 
			GbProjection projection = m_projection;
			// The perspective transform is applied only to points beyond the near plane (z <
			// −near); closer points get the viewport transform alone.
			if( projection.isPerspective() ) if( dRes.z < -projection.m_near ) projection.perspectiveTransform( ref dRes );
			projection.viewportTransform( ref dRes );
			snapPointToWCS( ref ptSnap, dRes );
			// Screen coordinates are truncated toward zero, not rounded.
			ptView = new Point( (int)dRes.x, (int)dRes.y );
			return true;
		}

		 /// <summary>
		/// Convert screen coordinates to WCS.
		/// <para>- This is OSnap process.</para>
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <param name="ptView">viewport point</param>
		/// <returns>true</returns>
		public virtual bool snapToObject( GbObject obj, Point point, ref Ge3dPoint ptSnap, ref Point ptView )
		{
			m_oSnapCode = OSnap.Null; m_oSnapLine = null; 
			m_oSnapEntity = null; m_oSnapBreak = false; m_oSnapFace = false; m_oSnapValueD = double.NaN;
			if( model == null ) return false;

			if( obj != null ) obj.oSnap( this, point, ref ptSnap ); // Snap processing.

			if( m_oSnapCode != OSnap.Null )
			{
				// Icon displays the snap object.
				Ge3dPoint dRes = ptSnap; 
				GbProjection projection = m_projection;
				if( projection.isPerspective() ) if( dRes.z < -projection.m_near ) projection.perspectiveTransform( ref dRes );
				projection.viewportTransform( ref dRes );
				snapPointToWCS( ref ptSnap, dRes );
				ptView = new Point( (int)dRes.x, (int)dRes.y );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Convert screen coordinates to the object point on the screen.
		/// </summary>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <param name="ptView">view port</param>
		/// <returns>true/false</returns>
		public bool snapToSelection( Point point, ref Ge3dPoint ptSnap, ref Point ptView ) 
		{
			m_oSnapCode = OSnap.Null; m_oSnapLine = null; m_oSnapEntity = null; 
			m_oSnapBreak = false; m_oSnapFace = false; m_oSnapValueD = double.NaN;
			// When bit 2 of system variable 0 is set, selection snapping is off; the snap state
			// has already been cleared.
			if( ( GbSystemVariable.GetInt32( 0 ) & 2 ) != 0 ) return false;

			if( model.gripper == null || !model.gripper.snap( this, point, ref ptSnap ) )
			{
				// Selected objects are tried last-first. Hidden ones are skipped, and with bit 4
				// of system variable 0 set only fully shown ones are considered.
				foreach( GbObject obj in model.selection.GetReverseOrder() )
				{
					if( m_oSnapBreak ) break;

					DrawStatus showing = obj.testShowing( m_projection );
					if( showing == DrawStatus.Invisible ) continue; // Is an item that can not be displayed from the beginning.
					if( ( GbSystemVariable.GetInt32( 0 ) & 4 ) != 0 && 
						showing != DrawStatus.Visible )  continue;

					// The search stops at the first end, mid, intersection, center or quadrant
					// snap, or when an object sets oSnapBreak. Other snap kinds let later objects
					// replace the result.
					if( obj.oSnap( this, point, ref ptSnap ) && (   
						m_oSnapCode == OSnap.EndPoint || m_oSnapCode == OSnap.MidPoint || 
						m_oSnapCode == OSnap.Intersection || m_oSnapCode == OSnap.Center || 
						m_oSnapCode == OSnap.Quadrant ) ) break;
				}
			}

			if( m_oSnapCode != OSnap.Null ) 
			{
				Ge3dPoint dRes = ptSnap;
				GbProjection projection = m_projection;
				if( projection.isPerspective() ) if( dRes.z < -projection.m_near ) projection.perspectiveTransform( ref dRes );
				projection.viewportTransform( ref dRes );

				snapPointToWCS( ref ptSnap, dRes );
				ptView = new Point( (int)dRes.x, (int)dRes.y );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Convert screen coordinates to the object point on the screen.
		/// </summary>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <returns>true/false</returns>
		public bool snapToSelection( Point point, ref Ge3dPoint ptSnap ) 
		{
			Point ptTem = new Point();
			return snapToSelection( point, ref ptSnap, ref ptTem );
		}

		/// <summary>
		/// Convert screen coordinates to the grid position.
		/// </summary>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <param name="viewport">view port</param>
		/// <returns></returns>
		public bool snapToGrid( Point point, ref Ge3dPoint ptSnap, ref Point viewport )
		{
			if( !snapToGrid( point, ref ptSnap ) ) return false;
			Ge3dPoint ptRes = ptSnap;
			GbProjection projection = m_projection;
			if( projection.m_projectionType != ProjectionType.Parallel2D )
			{
				// Compute the viewportTransform, for the z adjust for grid.
				projection.m_vcs.applyToPoint( ref ptRes );
				if( m_projection.isPerspective() ) m_projection.perspectiveTransform( ref ptRes );
			}
			
			// ptSnap stays in WCS and only the copy ptRes goes to screen coordinates. Unlike
			// object snapping, the perspective transform here is applied without a near-plane
			// check.
			m_projection.viewportTransform( ref ptRes );

			viewport.X = (int)ptRes.x; viewport.Y = (int)ptRes.y;
			return true;
		}

		/// <summary>
		/// Convert screen coordinates to WCS.
		/// <para>- This is to snap process.</para>
		/// </summary>
		/// <param name="point">global input point</param>
		/// <param name="ptSnap">oSnap point</param>
		/// <returns>true/false</returns>
		public bool snapToGrid( Point point, ref Ge3dPoint ptSnap )
		{
			if( !projectingInputPlane( point, ref ptSnap ) ) return false;
			// Grid rounding applies only when system variable 8234 is non-zero. Otherwise the
			// point on the input plane is returned as is.
			if( GbSystemVariable.GetInt32( 8234 ) != 0 && !getGridPoint( ref ptSnap ) ) return false;
			return true;
		}

		public bool snapToDynamicGrid( Point point, ref Ge3dPoint ptSnap, ref Point viewport )
		{
			if( !snapToDynamicGrid( point, ref ptSnap ) ) return false;
			Ge3dPoint ptRes = ptSnap;
			GbProjection projection = m_projection;
			if( projection.m_projectionType != ProjectionType.Parallel2D )
			{
				// Compute the viewportTransform, for the z adjust for grid.
				projection.m_vcs.applyToPoint( ref ptRes );
				if( m_projection.isPerspective() ) m_projection.perspectiveTransform( ref ptRes );
			}

			m_projection.viewportTransform( ref ptRes );

			viewport.X = (int)ptRes.x; viewport.Y = (int)ptRes.y;
			return true;
		}

		public bool snapToDynamicGrid( Point point, ref Ge3dPoint ptSnap )
		{
			if( !projectingInputPlane( point, ref ptSnap ) ) return false;
			// When system variable 8290 is false the method returns false, but ptSnap already
			// holds the input-plane point.
			if( !GbSystemVariable.GetBoolean( 8290 ) ) return false;

			// The snap step is four pixel-accuracy units mapped onto the ladder 1, 5, 10, 50, 100,
			// 500, 1000. Anything from 50 up to 500 maps to 100. Example: an accuracy of 0.3 gives
			// 1.2, which becomes a step of 5.
			double pixel = m_projection.getPixelAccuracy( ptSnap ) * 4.0;

			if( pixel < 1.0 ) pixel = 1.0;
			else if( pixel < 5.0 ) pixel = 5.0;
			else if( pixel < 10.0 ) pixel = 10.0;
			else if( pixel < 50.0 ) pixel = 50.0;
			else if( pixel < 500.0 ) pixel = 100.0;
			else if( pixel < 1000.0 ) pixel = 500.0;
			else pixel = 1000.0;

			// Converted from WCS to ICS.

			icsTransform( ref ptSnap );
			// Rounding is floor(v/step + 0.5), so halves go toward positive infinity. With step 5,
			// 12.6 gives 15 and −12.5 gives −10.
			ptSnap.x = Math.Floor( ptSnap.x / pixel + 0.5 ) * pixel;
			ptSnap.y = Math.Floor( ptSnap.y / pixel + 0.5 ) * pixel;
			inverseIcsTransform( ref ptSnap );
			return true;
		}

		/// <summary>
		/// Gets or sets the grid snap point.
		/// </summary>
		public Ge3dPoint gSnapPoint
		{
			set { m_gSnapPoint = value; }
			get { return m_gSnapPoint; }
		}

		/// <summary>
		/// Gets or sets oSnap code.
		/// </summary>
		public OSnap oSnapCode
		{
			set { m_oSnapCode = value; }
			get { return m_oSnapCode; }
		}

		/// <summary>
		/// Gets or sets oSnap line.
		/// </summary>
		public Ge3dLine oSnapLine
		{
			set { m_oSnapLine = value; }
			get { return m_oSnapLine; }
		}

		/// <summary>
		/// Gets or sets oSnap entity.
		/// </summary>
		public GbObject oSnapEntity
		{
			set { m_oSnapEntity = value; }
			get { return m_oSnapEntity; }
		}

		/// <summary>
		/// Sets oSnap break.
		/// </summary>
		public bool oSnapBreak
		{
			set { m_oSnapBreak = value; }
			get { return m_oSnapBreak; }
		}
 
		/// <summary>
		/// Gets or sets oSnap face state.
		/// </summary>
		public bool oSnapFace
		{
			set { m_oSnapFace = value; }
			get { return m_oSnapFace; }
		}

		/// <summary>
		/// Gets or sets oSnap location.
		/// </summary>
		public Ge3dPoint oSnapLoc
		{
			set { m_oSnapLoc = value; }
			get { return m_oSnapLoc;}
		}

		/// <summary>
		/// Gets or sets oSnap axis.
		/// </summary>
		public Ge3dPoint oSnapAxis
		{
			set { m_oSnapAxis = value; }
			get { return m_oSnapAxis; }
		}

		/// <summary>
		/// Gets oSnap value.
		/// </summary>
		public double oSnapValueD
		{
			get
			{
				// This is computed lazily as the plane constant d in axis·p + d = 0 through the
				// snap location. Example: axis (0,0,1) at location (0,0,5) gives −5. Every snap
				// call resets it to NaN so it is recomputed for the new face.
				if( double.IsNaN( m_oSnapValueD ) ) 
					m_oSnapValueD = -m_oSnapAxis.dotProduct( ref m_oSnapLoc );

				return m_oSnapValueD;
			}
		}

		/// <summary>
		/// Gets the grid span.
		/// </summary>
		/// <param name="point">point</param>
		/// <returns></returns>
		public bool getGridSpan( ref Ge2dPoint point )
		{
			double x = model.getVDouble( 4100 );
			double y = model.getVDouble( 4101 );
			int gridUnit = model.getVInt32( 4096 );

			// Depending on the grid unit values acquisition.
			if( gridUnit > 1 ) { double unit = gridUnit; x = x / unit; y = y / unit; }

			// Spans under 1e-6 make getGridPoint fail instead of dividing by a near-zero step.
			if( x < 0.000001 || y < 0.000001 ) return false;
			point.x = x; point.y = y;
			return true;
		}

		/// <summary>
		/// Gets the grid point.
		/// </summary>
		/// <param name="point">point</param>
		/// <returns></returns>
		public bool getGridPoint( ref Ge3dPoint point )
		{
			double gridSpaceZ, gridSpaceX;

			Ge2dPoint gridSpan = new Ge2dPoint();
			if( !getGridSpan( ref gridSpan ) ) return false;
 
			// Rounding happens in ICS so grid points follow the current input plane; ICS z is left
			// as it was.
			icsTransform( ref point ); // Converted from WCS to ICS.
										 // Acquisition of the grid X coordinates.
			gridSpaceX = gridSpan.x;  
			point.x = Math.Floor( point.x/ gridSpaceX + 0.5 ) * gridSpaceX;

			// Acquisition of grid Y-coordinates.
			gridSpaceZ = gridSpan.y;
			point.y = Math.Floor( point.y / gridSpaceZ + 0.5 ) * gridSpaceZ;

			inverseIcsTransform( ref point ); // ICS to WCS reconversion.
			return true;
		}

		/// <summary>
		/// Updating the view when the model is changed.
		/// </summary>
		/// <param name="boundingBox">boundingBox</param>
		public unsafe void update( Ge3dBox boundingBox )
		{
			// Rendering views always repaint the whole window. A partial repaint needs a DC and a
			// non-null box.
			if( isRendering )
			{
				this.Refresh();
			}
			else if( m_hDC != null )
			{
				if( boundingBox == null )
				{
					this.Refresh();
				}
				else
				{
					Ge3dPoint dMin = new Ge3dPoint();
					Ge3dPoint dMax = new Ge3dPoint();

					if( m_projection.viewportMinMax( boundingBox, ref dMin, ref dMax, true ) )
					{
						double y = dMin.y; double x = dMin.x; 
						// The dirty rectangle is the projected box widened by one pixel, then
						// inflated on every side by 2.5 times the pixel size. Example:
						// (100,50)-(180,90) gives (99,49,81,41); with pixels.x = 2 the amount is
						// 5, which gives (94,44,91,51).
						Rectangle rect = new Rectangle( (int)x-1, (int)y-1, (int)( dMax.x- x) + 1,( int)( dMax.y- y )+ 1 );

						Ge2dPoint pixel = m_projection.m_pixels; 
						int amount = (int)( pixel.x * 2.5 );
						rect.Inflate( amount, amount );

						// Area update.
						Invalidate( rect );
						UpdateWindow();
					}
				}
			}
		}

		/// <summary>
		/// Updates all observers using the specified information.
		/// </summary>
		/// <param name="aspect">aspect</param>
		public unsafe void update( object aspect )
		{
			if( m_hDC != null )
			{
				if( aspect == null )
				{
					Refresh();
				}
				else
				{
					Lock locker =  new Lock( StObject.GlobalLocker );
					try
					{
						// Aspects are compared by reference, so only the same interned literal
						// strings match a branch. An equal string built at run time, or any
						// non-string aspect, falls through to a full Refresh.
						if( aspect as string == null )
						{
							Refresh();
						}
						else if( aspect == (object)"ReleaseRender" )
						{
							releaseRender(); Refresh();
						}
						else if( aspect == (object)"DrawRender" )
						{
							if( isRendering ) draw();
						}
						else if( aspect == (object)"Draw" ) // Drawing
						{
							draw();
						}
						else if( aspect == (object)"Fit" ) // fit All
						{
							Ge3dBox box = new Ge3dBox();
							boundingBox( box );
							// This calls _fit directly, so the eye-point adjustment that fit
							// applies to 3D parallel views does not happen here.
							m_projection._fit( box, 0 );
							Refresh();
						}
						else if( aspect == (object)"Invalidate" )
						{
							Invalidate();
						}
						else if( aspect == (object)"UpdateWindow" )
						{
							UpdateWindow();
						}
						else
						{
							Refresh();
						}
					}
					finally
					{
						locker.Dispose();
					}
				}
			}
		}
		  
		/// <summary>
		/// Updates all dependents.
		/// </summary>
		/// <param name="evt"></param>
		public override unsafe void update( DependentEvent evt ) 
		{
			// Nothing is repainted until a display DC is attached.
			if( m_hDC != null )
			{
				if( evt == null )
				{
					Refresh();
				}
				else
				{
					update( evt.getAspect() );
				}
			}
		}

		public override void writeObject( ObjectWriter writer ) 
		{
			base.writeObject( writer );

			// The version written is 1; readObject treats 0 as the older layout, which has no
			// operation byte.
			writer.write7BitEncodedInt( 1 );
			writer.write( (byte)m_presentation );
			writer.write( m_projection );
			
			m_icsInv.writeTo( writer.writer );
			writer.write( (byte)m_operation );
		}

		public override void readObject( ObjectReader reader ) 
		{
			base.readObject( reader );

			// The layout is a 7-bit version, a presentation byte, the projection, the ICS matrix,
			// and from version 1 on an operation byte. writeObject must keep the same order.
			int dataVersion = reader.read7BitEncodedInt();
			m_presentation = (PresentationType)reader.readByte();
			m_projection = (GbProjection)reader.read();
			m_icsInv = new Ge3dMatrix(); m_icsInv.readFrom( reader.reader ); 
			Ge3dMatrix icsInv = m_icsInv;
			// Only m_icsInv is stored, so setIcs rebuilds m_ics from its origin and axes.
			setIcs( icsInv.t, icsInv.u, icsInv.v ); // Considering the case reads the Doc.

			if( dataVersion == 0 ) // Considering the version of history.
			{
				// Version 0 data carries no operation byte, so the operation is inferred: 3D for
				// perspective projections and 2D otherwise.
				if( m_projection.isPerspective() ) m_operation = OperationType.ThreeDimension;
				else m_operation = OperationType.TwoDimension;
			}
			else 
			{
				m_operation = (OperationType)reader.readByte();
			}

			PresentationType presentation = m_presentation;
			// Light map and radiosity presentations are never restored from a file; they load as
			// WireSolidRendering.
			if( presentation == PresentationType.LightMapRendering ||
				presentation == PresentationType.RadiosityRendering ) m_presentation = PresentationType.WireSolidRendering;
		}

		/// <summary>
		/// Viewing events during rendering.
		/// </summary>
		public event GbViewRedraw redrawEvent
		{
			add 
			{ 
				this.m_viewRedrawHandler = (GbViewRedraw)Delegate.Combine( 
					this.m_viewRedrawHandler, value );
			}
			remove 
			{ 
				this.m_viewRedrawHandler = (GbViewRedraw)Delegate.Remove( 
					this.m_viewRedrawHandler, value );
			}
		}

		/// <summary>
		/// Viewing events during rendering.
		/// </summary>
		public void viewControlRedraw()
		{
			if ( m_viewRedrawHandler != null ) m_viewRedrawHandler();
		}
			
		/// <summary>
		/// Removes every occurrence of the handler.
		/// </summary>
		/// <param name="removeEvent"> RedrawEvent </param>
		public void RemoveRedrawHandler( GbViewRedraw removeEvent )
		{
			// RemoveAll drops every copy of the handler, whereas the event's remove accessor drops
			// only the last one.
			this.m_viewRedrawHandler = (GbViewRedraw)Delegate.RemoveAll( this.m_viewRedrawHandler, removeEvent );
		}

		/// <summary>
		/// Dragging occurs after an object enters into the boundary of the specified view.
		/// </summary>	
		/// <param name="parameter"></param>
		/// <returns></returns>
		public virtual DragDropEffects dragEnterObject( string parameter ) { return DragDropEffects.None; }

		/// <summary>
		/// Dragging occurs after an object leaves the boundary of the specified view.
		/// </summary>
		public virtual void dragLeaveObject() { }

		/// <summary>
		/// Determines whether or not the specified drag works properly.
		/// </summary>
		/// <param name="point"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public virtual bool dragObject( Point point, string parameter ) { return false; }

		/// <summary>
		/// Determines whether or not the specified drop works properly.
		/// </summary>
		/// <param name="point"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public virtual bool dropObject( Point point, string parameter ) { return false; }

		/// <summary>
		/// Print the model.
		/// </summary>
		/// <param name="graphics">graphics</param>
		/// <param name="size">printer size</param>
		/// <param name="offset">offset of position</param>
		/// <param name="scale">magnification ratio</param>
		public virtual unsafe void print( Graphics graphics, SizeF size, SizeF offset, double scale)
		{
			Lock locker =  new Lock(StObject.GlobalLocker); m_isPrinting = true;

			try
			{
				// Save
				GbProjection projection = m_projection;
				// The camera, scale, pixel size and container are saved so the window view can be
				// restored after drawing to the printer.
				double dscale = projection.m_scale; Ge2dPoint dPixel = projection.m_pixels;
				Ge3dPoint eyePoint = projection.m_eyePoint; Ge3dPoint sightPoint = projection.m_sightPoint;
				Ge3dPoint upVector = projection.m_upVector;
				Control saveContainer = m_container;
				Ge3dBox box = new Ge3dBox(); 
				boundingBox( box );
				// The restored viewport size comes from the projection's half view, captured
				// before the fit.
				double Width = projection.m_halfView.x * 2.0; double Height = projection.m_halfView.y*2.0;
				if( box != null) { m_projection._fit( box, 0 ); }

				// Print
				m_projection.scale = scale;
				// The local hWnd holds the display DC, which setViewport gets back at the end.
				IntPtr hWnd = new IntPtr( m_hDC );
				IntPtr hDC = graphics.GetHdc();

				DeviceContextHandle* hdcStdPtr = (DeviceContextHandle*)hDC.ToPointer();
				// The printer origin is moved by the offset for the drawing and set back to 0,0
				// afterwards.
				StGDI.SetViewportOrgEx( hdcStdPtr, (int)offset.Width, (int)offset.Height, null );

				// Giving the viewport the printer size releases the off-screen buffers whenever it
				// differs from the window size.
				setViewport( null, hDC, (int)size.Width, (int)size.Height );
				m_projection.setCamera();

				m_gc.isPrinting = true;
				draw(); 
				m_gc.isPrinting = false;

				StGDI.SetViewportOrgEx( hdcStdPtr, 0, 0, null );
				graphics.ReleaseHdc();
				graphics.Flush();
					
				m_projection.m_pixels = dPixel;
				m_projection.m_eyePoint = eyePoint; m_projection.m_sightPoint = sightPoint;
				m_projection.m_upVector = upVector;m_projection.scale = dscale;
				setViewport( saveContainer, hWnd, (int)Width, (int)Height );
			}
			finally
			{
				// Recovery
				locker.Dispose();
			}
			m_isPrinting = false;
		}

		/// <summary>
		/// Invalidates the client rectangle within this view.
		/// </summary>
		/// <param name="rect"></param>
		public void Invalidate( Rectangle rect )
		{
			Size size = rect.Size;
			Point pt = rect.Location;
			Invalidate( pt, size );
		}

		/// <summary>
		/// Invalidates the client rectangle within this view.
		/// </summary>
		public unsafe void Invalidate() 
		{
			// The update region is not erased first, and the call does nothing without a window
			// handle.
			WindowHandle* hWnd = m_hWnd; if( hWnd != null ) StWin32.InvalidateRect( hWnd, null, false ); 
		}

		/// <summary>
		/// Validates the client rectangle within this view.
		/// </summary>
		/// <param name="rect"></param>
		public void Validate( Rectangle rect )
		{
			Size size = rect.Size;
			Point pt = rect.Location;
			Validate( pt, size );
		}

		/// <summary>
		/// Validates the client rectangle within this view.
		/// </summary>
		public unsafe void Validate() 
		{
			WindowHandle* hWnd = m_hWnd; if( hWnd != null ) StWin32.ValidateRect( hWnd, null ); 
		}

		/// <summary>
		/// Updates the display window.
		/// </summary>
		public unsafe void UpdateWindow() 
		{
			WindowHandle* hWnd = m_hWnd; if( hWnd != null ) StWin32.UpdateWindow( hWnd ); 
		}

		/// <summary>
		/// Forces a Repaint of the client.
		/// </summary>
		public void Refresh() { Invalidate(); UpdateWindow(); }

		/// <summary>
		/// Change the input focus to a window specifying window handle.
		/// </summary>
		public unsafe void SetFocus() 
		{
			WindowHandle* hWnd = m_hWnd; if( hWnd != null ) StWin32.SetFocus( hWnd ); 
		}

		/// <summary>
		/// Uses the mouse .
		/// </summary>
		public unsafe void SetCapture() 
		{
			WindowHandle* hWnd = m_hWnd; if( hWnd != null ) StWin32.SetCapture( hWnd ); 
		}

		/// <summary>
		/// Sends the mouse responses.
		/// </summary>
		public unsafe void ReleaseCapture() 
		{
			WindowHandle* hWnd = m_hWnd; if( hWnd != null ) StWin32.ReleaseCapture(); 
		}

		/// <summary>
		/// Confirmed a point.
		/// </summary>
		/// <param name="ptSnap">snap point</param>
		/// <param name="ptView">viewport</param>
		/// <returns></returns>
		protected bool snapPointToWCS( ref Ge3dPoint ptSnap, Ge3dPoint ptView )
		{
			// Under the direct object, if in 2D mode it picks up the point.
			GbProjection projection = m_projection; 
			// In a 2D projection the snapped z is replaced by the current class elevation plus the
			// current layer elevation, or by 0 when there is no model.
			if( projection.m_projectionType == ProjectionType.Parallel2D )
			{
				if( model != null )
				{
					GbLinkedLayer layer = model.currentLayer as GbLinkedLayer;
					ptSnap.z = model.currentClass.elevation+( layer != null ? layer.elevation : 0.0 );
				}
				else ptSnap.z = 0.0;

			}
			else // Maintain the point of the object if it is 3d display mode.
			{
				// 3D operation keeps the snapped depth and only maps view coordinates back to WCS.
				if( m_operation == OperationType.ThreeDimension )
				{
					projection.m_vcsInv.applyToPoint( ref ptSnap );
				}
				else // Processing the object as a 2D point.
				{
					// Returns the opposite points on the plane which is parallel with the view.
					ptSnap = ptView; ptSnap.z = 0.0;
					// In 2D operation the depth is discarded and the screen position is projected
					// onto the ICS plane, so the result lies on the input plane. The method
					// returns false when that projection fails.
					if( !projectingInputPlane( ref ptSnap ) ) return false;
				}
			}	
			return true;
		}

		/// <summary>
		/// Performs shared processes among constructors.
		/// </summary>
		protected unsafe void initialize()
		{
			m_hWnd = null;		m_hDC = null;
			 
			m_primaryDC = null;
			m_primaryBitmap = null;
			m_primaryBitmapOld = null;
			m_primaryBits = null;
			m_secondaryDC = null;
			m_secondaryBitmap = null;
			m_secondaryBitmapOld = null;
			m_secondaryBits = null;

			m_width = 0;
			m_height = 0;

			m_presentation = PresentationType.Wireframe;
			m_isDrawing = false;

			// initial  value
			m_projection = GbProjection.NewParallel2D();
			m_operation = OperationType.TwoDimension;
			m_rc = null;

			GbGraphicsContext gc = new GbGraphicsContext( this );
			m_gc = gc;
			gc.projection = m_projection;

			m_controller = null;
			setIcs( Ge3dPoint.Zero, Ge3dPoint.UnitX, Ge3dPoint.UnitY );

			m_oSnapCode= OSnap.Null;
			m_oSnapLine = null; m_oSnapEntity = null; m_oSnapBreak = false;
			m_backdrop = null;
			m_backgroundColor = Color.White;
			m_hasLightMap = false;
			m_disableUpdateFrameBuffer = false;
		}

		/// <summary>
		/// Displays the model.
		/// <para><b>Notes</b>For the rendering engine drawing the model. Drawing
		/// objects using a rendering engine and an interactive process is scheduled to precede
		/// the rendering.</para>
		/// </summary>
		/// <param name="gc">drawing context</param>
		/// <param name="displayObject">selectional object</param>
		/// <param name="displaySelection">the selection mode state</param>
		protected virtual unsafe void displayModel( GbGraphicsContext gc,
			GbObject displayObject, bool displaySelection )
		{
			GbModel model = this.model;

			// A picking pass skips the backdrop and all overlays.
			if( gc.isPicking ) 
			{
				displayOn( gc, displayObject, displaySelection ); // Drawing
			}
			else
			{
				// Draws the backdrop bitmap when one is set.
				if( m_backdrop != null )
				{
					DeviceContextHandle* hMemoryDC = StGDI.CreateCompatibleDC( m_hDC );

					// GetHbitmap makes a new GDI bitmap on every call, so it is deleted after the
					// stretch. The memory DC's original bitmap is selected back first.
					BitmapHandle* image = (BitmapHandle*)m_backdrop.GetHbitmap().ToPointer();
					BitmapHandle* image1 = (BitmapHandle*)StGDI.SelectObject( hMemoryDC, image );

					StGDI.SetStretchBltMode( m_hDC, 3 );
					StGDI.StretchBlt( m_hDC, 0, 0, m_width, m_height,
						hMemoryDC, 0, 0, m_backdrop.Width, m_backdrop.Height, Constant.SRCCOPY ); 
					StGDI.GdiFlush();
					StGDI.SelectObject( hMemoryDC, (void*)image1 );
					StGDI.DeleteObject( image );
					StGDI.DeleteDC( hMemoryDC );
				}

				displayOn( gc, displayObject, displaySelection ); // Drawing
				displayPaperFrame( gc );
				displayGrid( gc );
				displayAxis( gc );
			}
		}

		/// <summary>
		/// Displays the model.
		/// </summary>
		/// <param name="rc">rendering context</param>
		/// <param name="displayObject">selectional object</param>
		/// <param name="displaySelection">the selection mode state</param>
		/// <param name="jitCount">Just in time rendering</param>
		protected virtual void renderModel( GlRenderingContext rc,
			GbObject displayObject, bool displaySelection, int jitCount )
		{
			GbModel model = this.model;
 
			SGSceneGraph sg = rc.sceneGraph; //Scene Graph for this renderer

			// Lights are set up only on the first pass of a jittered render.
			if( jitCount == 0 ) lightingOn( rc ); // Process setting light
			// rm is 1 when system variable 6 is non-zero, otherwise 0.
			int val = GbSystemVariable.GetInt32( 6 ); RenderingMode rm = (RenderingMode)(val != 0 ? 1 : 0);
			
			if( rc.isPicking ) 
			{
				sg.DrawBegin( this, rm );
				renderOn( rc, displayObject, displaySelection ); 
				sg.DrawEnd( this );
			} 
			else 
			{
				// The light-map presentation follows m_hasLightMap. While a light map exists,
				// Solid and WireSolid are promoted to LightMapRendering; once it is gone,
				// LightMapRendering falls back to WireSolidRendering. The view and the context are
				// changed together.
				if( m_hasLightMap ) 
				{
					PresentationType pm = m_presentation;
					if( pm == PresentationType.SolidRendering ||
						pm == PresentationType.WireSolidRendering )
					{
						m_presentation = PresentationType.LightMapRendering;
						rc.presentation = PresentationType.LightMapRendering;
					}
				} 
				else 
				{
					if( m_presentation == PresentationType.LightMapRendering )
					{
						m_presentation = PresentationType.WireSolidRendering;
						rc.presentation = PresentationType.WireSolidRendering;
					}
				}

				PresentationType presentation = rc.presentation;

				int code = (int)presentation;
				if( code>= (int)PresentationType.SolidRendering &&
					( code <= (int)PresentationType.BlurRendering ||
					code == (int)PresentationType.RadiosityRendering ) )
				{
					renderOn( rc, displayObject, displaySelection ); 

					if( !sg.IsLive() ) { sg.StartLive(); }

					sg.DrawBegin( this, rm );

					// Toon rendering is drawn as solid while dragging, and the context is set back
					// to Toon afterwards.
					if( m_isDraging && presentation == PresentationType.ToonRendering )	
					{
						rc.presentation = PresentationType.SolidRendering; sg.DrawEnd( this );
						rc.presentation = PresentationType.ToonRendering;
					} 
					else
					{
						sg.DrawEnd( this );
					}
				}
				else 
				{
					// Execute “Back ground bitmap composite drawing” the process.
					Bitmap backImage = m_backdrop;
					// Outside the renderer range the backdrop goes into the back buffer before the
					// model, so the model draws over it.
					if( backImage != null ) rc.writeBackBuffer( backImage ); 

					renderOn( rc, displayObject, displaySelection ); 

					if( !sg.IsLive() ) { sg.StartLive(); }

					sg.DrawBegin( this, rm ); sg.DrawEnd( this );
				}
			} 
		}

		/// <summary>
		/// Displays the models top 'virtual'.
		/// </summary>
		/// <param name="gc">GbGraphicsContext</param>
		/// <param name="displayObject">display object</param>
		/// <param name="displaySelection">display selection</param>
		protected virtual void displayOn( GbGraphicsContext gc, GbObject displayObject, bool displaySelection )
		{
			// Top display of the system level non-virtual.
			GbModel model = this.model;
			GbGraphicsWork graphicsWork = model.graphicsWork;

			if( displayObject != null ) displayObject.displayOn( gc, graphicsWork );
			else if( displaySelection ) model.selection.displayOn( gc, graphicsWork );
			else model.displayOn( gc );
		}

		/// <summary>
		/// Renders the models top 'virtual'.
		/// </summary>
		/// <param name="rc">rendering context</param>
		/// <param name="displayObject">display object</param>
		/// <param name="displaySelection">display selection</param>
		protected virtual void renderOn( GlRenderingContext rc, GbObject displayObject, bool displaySelection )
		{
			GbModel model = this.model;
			GbGraphicsWork graphicsWork =model.graphicsWork;

			if( displayObject != null ) displayObject.renderOn( rc, graphicsWork );
			else if( displaySelection ) model.selection.renderOn( rc, graphicsWork );
			else model.renderOn( rc );
		}

		protected virtual void renderEdge( GlRenderingContext rc, GbObject displayObject, bool displaySelection, GraphicsPen pen, 
			bool enableBreak )
		{
			GbModel model = this.model;
			GbGraphicsWork graphicsWork = model.graphicsWork;

			if( displayObject != null ) displayObject.renderEdge( rc, graphicsWork, pen, enableBreak );
			else if( displaySelection ) model.selection.renderEdge( rc, graphicsWork, enableBreak );
			else model.renderEdge( rc, pen, enableBreak );
		}

		/// <summary>
		/// Displays the grid.
		/// </summary>
		/// <param name="gc">graphics context</param>
		protected virtual unsafe void displayGrid( GbGraphicsContext gc ) 
		{
			// The grid, axis, pivot and paper frame all return early while printing, so they never
			// reach paper.
			if( m_isPrinting )return;

			GraphicsPen pen = null;
			Color dgnGridColor = Color.FromArgb(GbSystemVariable.GetInt32(8197));
			Color gridColor = Color.FromArgb(GbSystemVariable.GetInt32(8198));

			// A colour read with alpha 0 is given alpha 128.
			if(dgnGridColor.A == 0) { dgnGridColor = Color.FromArgb(128, dgnGridColor); }
			if(gridColor.A == 0) { gridColor = Color.FromArgb(128, gridColor); }
			double maxX = model.getVDouble( 4102 );
			double maxZ = model.getVDouble( 4103 );

			IntPtr hDC = gc.hDC;
			// The raster mode is switched for the grid and set to 13 at the end, whatever the DC
			// used before.
			StGDI.SetROP2( (DeviceContextHandle*)hDC.ToPointer(), 9 );

			// Show grid when one is on.
			if( model.getVBoolean( 8286 ) )
			{

				Color normalColor = Color.FromArgb(GbSystemVariable.GetInt32(8195));
				Color axisColor = Color.FromArgb(GbSystemVariable.GetInt32(8196));

				if(normalColor.A == 0) { normalColor = Color.FromArgb(128, normalColor); }
				if(axisColor.A == 0) { axisColor = Color.FromArgb(128, axisColor); }

				model.getVInt32( 4096 );
				int dgnGridtimes  = GbSystemVariable.GetInt32( 8208 ); // Drawn dgn file specified
				double spaceZ = model.getVDouble( 4101 );
				double spaceX = model.getVDouble( 4100 );

				// The maximum display range restrictions. 
				// Represent without the remainder because of the display grid. 
				// Process the rounded number.
				if( maxX % spaceX > 0.000001 ) maxX = ( (int)( maxX / spaceX ) )*spaceX + spaceX;
				if( maxZ % spaceZ > 0.000001 ) maxZ = ( (int)( maxZ / spaceZ )  )*spaceZ + spaceZ;

				int end;
				int start;
				double mgrid;
				double interval;
				Ge3dPoint point2;
				Ge3dPoint point;

				for( int m=0; m<2; m++ )
				{
					// In the case of vertical lines.
					if( m == 0 )
					{
						point = Ge3dPoint.Zero;
						point2 = Ge3dPoint.Zero;

						point.y = maxZ; double Z1 = -maxZ; point2.y = Z1;
						interval = spaceX; end=(int)Math.Ceiling( -maxX / spaceX ); start=(int)Math.Floor( maxX / spaceX );
					} 
					else // When a horizontal line
					{
						point = Ge3dPoint.Zero;
						point2 = Ge3dPoint.Zero;

						point.x = maxX; double X1 = -maxX; point2.x = X1;
						interval = spaceZ; end=(int)Math.Ceiling( -maxZ / spaceZ ); start=(int)Math.Floor( maxZ / spaceZ );
					}

					for( int i = end; i<=start; i++ ) 
					{
						// One pen is made per line and disposed before the next; the last one is
						// disposed after the loops.
						if( pen != null ) { IDisposable dispose = pen as IDisposable; if (dispose != null) dispose.Dispose(); };

						// Set the pen color and the thickness of the dgn file specification.
						if( dgnGridtimes > 0 && i % dgnGridtimes == 0 ) { pen = new GraphicsPen( axisColor, 1 ); }
						else { pen = new GraphicsPen( normalColor, 1 ); }

						// Setting up the Vertex.
						if( m == 0  )
						{
							mgrid = i*interval; point.x = mgrid; point2.x = mgrid;
						} 
						else 
						{
							mgrid = i*interval; point.y = mgrid; point2.y = mgrid;
						}

						// Off to convert the model coordinate system.
						Ge3dPoint temp = point2; inverseIcsTransform( ref temp );
						Ge3dPoint temp2 = point; inverseIcsTransform( ref temp2 );
						
						gc.displayLine( pen, temp, temp2, false );
					}
				}
			}

			// The X axis line runs from the ICS origin to maxX and the Y axis line to maxZ. Both
			// use the rounded extents when the grid is shown.
			if( GbSystemVariable.GetBoolean( 7 ) ) 
			{
				Ge3dPoint originPoint = Ge3dPoint.Zero;
				Ge3dPoint xAxisPoint = new Ge3dPoint( maxX, 0.0, 0.0 );
				Ge3dPoint temp = originPoint; inverseIcsTransform( ref temp );
				Ge3dPoint temp2 = xAxisPoint; inverseIcsTransform( ref temp2 );

				if( pen != null ) { IDisposable dispose = pen as IDisposable; if (dispose != null) dispose.Dispose(); };

				// Drawing the x-axis.
				pen = new GraphicsPen( dgnGridColor, 2 );
				gc.displayLine( pen, temp, temp2, false );

				Ge3dPoint yAxisPoint = new Ge3dPoint( 0.0, maxZ, 0.0 );
				temp2 = yAxisPoint; inverseIcsTransform( ref temp2 );

				{ IDisposable dispose = pen as IDisposable; if (dispose != null) dispose.Dispose(); };
				pen = new GraphicsPen( gridColor, 2 );
				gc.displayLine( pen, temp, temp2, false );
			}
			if( pen != null ){ IDisposable dispose = pen as IDisposable; if (dispose != null) dispose.Dispose(); };

			IntPtr hDC2 = gc.hDC;
			StGDI.SetROP2( (DeviceContextHandle*)hDC2.ToPointer(), 13 );
		}

		protected virtual void lightingOn( GlRenderingContext rc )
		{
			model.lightingOn( rc );
		}

		/// <summary>
		/// Drawing the axis info.
		/// </summary>
		protected virtual void displayAxis( GbGraphicsContext gc )
		{
			if( m_isPrinting ) return;
			if( !GbSystemVariable.GetBoolean( 7 ) ) return;

			Ge3dPoint[] axis = new Ge3dPoint[ 4 ];
			axis[0] = Ge3dPoint.Zero; axis[1] = Ge3dPoint.UnitX;
			axis[2] = Ge3dPoint.UnitY; axis[3] = Ge3dPoint.UnitZ;

			Point[] point = new Point[ 4 ];

			GbProjection projection;
			Ge3dPoint maxPoint = new Ge3dPoint( double.NegativeInfinity );
			Ge3dPoint minPoint = new Ge3dPoint( double.PositiveInfinity );
			int i;

			for( i = 0 ; i < 4 ; i++ )
			{
				// Converted from VCS to World Coordinate System.
				projection = m_projection;
				projection.m_vcs.applyToPoint( ref axis[i] );
				projection.viewportTransform( ref axis[i] );
				minPoint = minPoint.minPoint( ref axis[i] );
				maxPoint = maxPoint.maxPoint( ref axis[i] );
			}

			Ge2dPoint rightBottom = new Ge2dPoint( maxPoint.x, minPoint.y ); 

			Ge2dPoint leftTop = minPoint.as2dPoint();
			double W = rightBottom.distance( ref leftTop ); 
			Ge2dPoint rightBottom2 = maxPoint.as2dPoint();
			double H = rightBottom.distance( ref rightBottom2 ); 
			int width = m_width;
			int height = m_height;

			double sizeOfAxis;
			// The triad is scaled so its screen extent is 10% of the smaller window side, then
			// placed 20 pixels from the left and bottom. Example: an 800×600 view gives 60 pixels
			// with the top-left corner at (20,520).
			if( width > height ) sizeOfAxis = height*0.1;
			else sizeOfAxis = width*0.1;

			// the arrow is in the corner point of axisCamera lower left corner.
			Ge3dPoint zero = new Ge3dPoint( -minPoint.x, -minPoint.y, 0.0 ); // 1.Equating the standard point in a matrix-axis.
			Ge3dMatrix m = Ge3dMatrix.Translate( ref zero );

			Ge3dPoint scale = new Ge3dPoint( 1.0 ); 
			// An extent under 1e-6 keeps a scale of 1 on that axis instead of dividing by it.
			if( W > 0.000001 ) scale.x = sizeOfAxis/W; 
			if( H > 0.000001 ) scale.y = sizeOfAxis/H;
			m.product( Ge3dMatrix.Scale( ref scale ) );

			zero.x = 20.0; zero.y = m_height-sizeOfAxis-20.0;
			m.product( Ge3dMatrix.Translate( ref zero ) );

			// Parameters of the axis of the lower left corner.
			axis[0].transformBy( m );


			GraphicsPen pen;
			for( i = 1 ; i < 4 ; i++ ) // Draw in 1,2,3 
			{
				// Color arrow.
				pen = null;
				switch( i )
				{
					case 1 : 
					{
						pen = new GraphicsPen( Color.Red, 1 );
						break;
					} 
					case 2 : 
					{
						pen = new GraphicsPen( Color.Green, 1 );
						break;
					} 
					case 3 : 
					{
						pen = new GraphicsPen( Color.Blue, 1 );
						break;
					} 
				}

				// Convert point of axis.
				axis[i].transformBy( m ); 
				Point point2 = new Point( (int)axis[0].x, (int)axis[0].y );
				Point point1 = new Point( (int)axis[i].x, (int)axis[i].y );
				// An axis pointing straight at the viewer collapses to one pixel; then no line or
				// glyph is drawn, and the pen is disposed here.
				if( point2 == point1 )
				{
					IDisposable dispose = pen as IDisposable; if (dispose != null) dispose.Dispose(); 
				} // Note: gdi+ bug.
				else
				{
					gc.displayLine( pen, point2, point1 ); // 2.display line

					// Lengthen 10 for arrow.
					Ge3dLine line = new Ge3dLine( ref axis[0], ref axis[i] );
					// The glyph is placed 10 pixels past the end of the axis line.
					line.setLength( line.length()+10.0 );
					Ge3dPoint tem = line.endPoint;
					Ge3dPoint tem2 = tem; axis[i] = tem2; // Calculating the location of the icon.

					// Move the point of colored axis.
					switch( i )
					{
						// The three cases draw small X, Y and Z glyphs around that point.
						case 1 : 
						{
							point[0].X = (int)( axis[1].x-3.0 );
							point[0].Y = (int)( axis[1].y-3.0 );
							point[1].X = (int)( axis[1].x+3.0 );
							point[1].Y = (int)( axis[1].y-3.0 );
							point[2].X = (int)( axis[1].x+4.0 );
							point[2].Y = (int)( axis[1].y+4.0 );
							point[3].X = (int)( axis[1].x-4.0 );
							point[3].Y = (int)( axis[1].y+4.0 );
							gc.displayLine( pen, point[0], point[2] );
							gc.displayLine( pen, point[1], point[3] );
							break;
						} 
						case 2 : 
						{
							point[0].X = (int)( axis[2].x-4.0 );
							point[0].Y = (int)( axis[2].y-4.0 );
							point[1].X = (int)( axis[2].x+4.0 );
							point[1].Y = (int)( axis[2].y-4.0 );
							point[2].X = (int)axis[2].x;
							point[2].Y = (int)( axis[2].y+5.0 );
							point[3].X = (int)axis[2].x;
							point[3].Y = (int)axis[2].y;
							gc.displayLine( pen, point[3], point[0] );
							gc.displayLine( pen, point[3], point[1] );
							gc.displayLine( pen, point[3], point[2] );
							break;
						}

						case 3 : 
						{
							point[0].X = (int)( axis[3].x-3.0 );
							point[0].Y = (int)( axis[3].y-3.0 );
							point[1].X = (int)( axis[3].x+3.0 );
							point[1].Y = (int)( axis[3].y-3.0 );
							point[2].X = (int)( axis[3].x+4.0 );
							point[2].Y = (int)( axis[3].y+3.0 );
							point[3].X = (int)( axis[3].x-3.0 );
							point[3].Y = (int)( axis[3].y+3.0 );
							gc.displayLine( pen, point[0], point[1] );
							gc.displayLine( pen, point[1], point[3] );
							gc.displayLine( pen, point[3], point[2] );
							break;
						}
					}

					IDisposable dispose = pen as IDisposable; if (dispose != null) dispose.Dispose(); 
				}
			}
		}

		protected virtual unsafe void renderAxis( GlRenderingContext rc )
		{
			if( m_isPrinting ) return;
			if( !GbSystemVariable.GetBoolean( 7 ) ) return;

			Ge3dPoint[] axis = new Ge3dPoint[ 4 ];
			axis[0] = Ge3dPoint.Zero; axis[1] = Ge3dPoint.UnitX;
			axis[2] = Ge3dPoint.UnitY; axis[3] = Ge3dPoint.UnitZ;

			Point[] point = new Point[ 4 ];
			GbProjection projection;

			int i;
			Ge3dPoint maxPoint = new Ge3dPoint( double.NegativeInfinity );
			Ge3dPoint minPoint = new Ge3dPoint( double.PositiveInfinity );

			for( i = 0 ; i < 4 ; i++ )
			{
				// Converted from VCS to World Coordinate System.
				projection = m_projection;
				projection.m_vcs.applyToPoint( ref axis[i] );
				projection.viewportTransform( ref axis[i] );
				minPoint = minPoint.minPoint( ref axis[i] );
				maxPoint = maxPoint.maxPoint( ref axis[i] );
			}

			Ge2dPoint rightBottom = new Ge2dPoint( maxPoint.x, minPoint.y ); 

			Ge2dPoint leftTop = minPoint.as2dPoint();
			double W = rightBottom.distance( ref leftTop ); 
			Ge2dPoint rightBottom2 = maxPoint.as2dPoint();
			double H = rightBottom.distance( ref rightBottom2 ); 
			int width = m_width;
			int height = m_height;

			double sizeOfAxis;
			if( width > height ) sizeOfAxis = height*0.1;
			else sizeOfAxis = width*0.1;

			// The arrow is moved to the corner point of axisCamera lower left corner.
			Ge3dPoint zero = new Ge3dPoint( -minPoint.x, -minPoint.y, 0.0 ); // 1.Equating the standard point in a matrix-axis.
			Ge3dMatrix m = Ge3dMatrix.Translate( ref zero );

			Ge3dPoint scale = new Ge3dPoint( 1.0 ); 
			if( W > 0.000001 ) scale.x = sizeOfAxis/W; 
			if( H > 0.000001 ) scale.y = sizeOfAxis/H;
			m.product( Ge3dMatrix.Scale( ref scale ) );

			zero.x = 20.0; zero.y = m_height-sizeOfAxis-20.0;
			m.product( Ge3dMatrix.Translate( ref zero ) );

			// Parameters of the axis in the lower left corner.
			axis[0].transformBy( m );

			GlRenderingContext.PushMatrix();
			StGl.MatrixMode( Constant.GL_PROJECTION );
			StGl.LoadIdentity();
			// This orthographic projection is in window pixels with y = 0 at the top, matching the
			// screen coordinates the triad was computed in.
			StGl.Ortho( 0.0, m_width, m_height, 0.0 );
			StGl.MatrixMode( Constant.GL_MODELVIEW );
			// The 0.375 offset puts integer vertices inside pixel centres so one-pixel lines
			// rasterise on predictable pixels.
			StGl.Translatef( 0.375f, 0.375f, 0.0f );

			bool lighting = rc.pushDisableLighting();
			bool disableDepth = rc.pushDisableDepthBuffer();

			
			for( i = 1 ; i < 4 ; i++ ) // Represent the axis in 1,2,3. 
			{
				// Represent the color of the axis.
				switch( i )
				{
					case 1 : 
					{
						StGl.Color4f( 1.0f, 0.0f, 0.0f, 1.0f );
						break;
					} 
					case 2 : 
					{
						StGl.Color4f( 0.0f, 1.0f, 0.0f, 1.0f );
						break;
					} 
					case 3 : 
					{
						StGl.Color4f( 0.0f, 0.0f, 1.0f, 1.0f );
						break;
					} 

				}

				// Convert the point of axis.
				axis[i].transformBy( m );
				Point point2 = new Point( (int)axis[0].x, (int)axis[0].y );
				Point point1 = new Point( (int)axis[i].x, (int)axis[i].y );
				if( point2 == point1 )
				{} // Caution: bug.
				else
				{
					StGl.Begin( Constant.GL_LINE_STRIP );
					StGl.Vertex2i( point2.X, point2.Y );
					StGl.Vertex2i( point1.X, point1.Y );
					StGl.End();

					// Lengthen 10 for arrow.
					Ge3dLine line = new Ge3dLine( ref axis[0], ref axis[i] );
					line.setLength( line.length()+10.0 );
					Ge3dPoint tem = line.endPoint;
					Ge3dPoint tem2 = tem; axis[i] = tem2; // Calculating the location of the icon.

					// Move the point of colored axis.
					switch( i )
					{
						case 1 : 
						{	
							point[0].X = (int)( axis[1].x-3.0 );
							point[0].Y = (int)( axis[1].y-3.0 );
							point[1].X = (int)( axis[1].x+3.0 );
							point[1].Y = (int)( axis[1].y-3.0 );
							point[2].X = (int)( axis[1].x+4.0 );
							point[2].Y = (int)( axis[1].y+4.0 );
							point[3].X = (int)( axis[1].x-4.0 );
							point[3].Y = (int)( axis[1].y+4.0 );
							StGl.Begin( Constant.GL_LINE_STRIP );
							StGl.Vertex2i( point[0].X, point[0].Y ); StGl.Vertex2i( point[2].X, point[2].Y );
							StGl.End();
							StGl.Begin( Constant.GL_LINE_STRIP );
							StGl.Vertex2i( point[1].X, point[1].Y ); StGl.Vertex2i( point[3].X, point[3].Y );
							StGl.End();
							break;
						} 
						case 2 : 
						{
							point[0].X = (int)( axis[2].x-4.0 );
							point[0].Y = (int)( axis[2].y-4.0 );
							point[1].X = (int)( axis[2].x+4.0 );
							point[1].Y = (int)( axis[2].y-4.0 );
							point[2].X = (int)axis[2].x;
							point[2].Y = (int)( axis[2].y+5.0 );
							point[3].X = (int)axis[2].x;
							point[3].Y = (int)axis[2].y;
							StGl.Begin( Constant.GL_LINE_STRIP );
							StGl.Vertex2i( point[0].X, point[0].Y ); StGl.Vertex2i( point[3].X, point[3].Y ); StGl.Vertex2i( point[1].X, point[1].Y );
							StGl.End();
							StGl.Begin( Constant.GL_LINE_STRIP );
							StGl.Vertex2i( point[3].X, point[3].Y ); StGl.Vertex2i( point[2].X, point[2].Y );
							StGl.End();
							break;
						} 
						case 3 : 
						{
							point[0].X = (int)( axis[3].x-3.0 );
							point[0].Y = (int)( axis[3].y-3.0 );
							point[1].X = (int)( axis[3].x+3.0 );
							point[1].Y = (int)( axis[3].y-3.0 );
							point[2].X = (int)( axis[3].x+4.0 );
							point[2].Y = (int)( axis[3].y+3.0 );
							point[3].X = (int)( axis[3].x-3.0 );
							point[3].Y = (int)( axis[3].y+3.0 );
							StGl.Begin( Constant.GL_LINE_STRIP );
							StGl.Vertex2i( point[0].X, point[0].Y ); StGl.Vertex2i( point[1].X, point[1].Y );
							StGl.Vertex2i( point[3].X, point[3].Y ); StGl.Vertex2i( point[2].X, point[2].Y );
							StGl.End();
							break;
						} 
					}
				}
			}

			GlRenderingContext.PopMatrix();
			rc.popDisableDepthBuffer( disableDepth );
			rc.popDisableLighting( lighting );
		}

		protected virtual unsafe void renderPivot(GlRenderingContext rc )
		{
			if( m_isPrinting ) return;
			// The pivot is shown only while dragging in 3D operation with system variable 8 true.
			if( m_isDraging && m_operation   == OperationType.ThreeDimension && 
				GbSystemVariable.GetBoolean( 8 ) )
			{
				StGl.MatrixMode( Constant.GL_MODELVIEW );
				StGl.PushMatrix();

				GbProjection projection = rc.projection; 
				Ge3dPoint pivot = projection.m_pivot;
				Ge3dPoint tem = pivot; StGl.Translated( tem.x, tem.y, tem.z );

				// The sphere radius is 10 pixels converted to model units, where size is pixels
				// per unit. A size under 1e-6 is taken as 1.
				double size = projection.getNumPixelsInUnitPoint( pivot );
				if( size < 0.000001 ) size = 1.0;
		
				bool lighting = rc.pushDisableLighting();
	
				StGl.LineWidth( 2.0f);
				Color color = Color.Magenta; StGl.Color4f( color.R/(float)(255), color.G/(float)(255), color.B/(float)(255), color.A/(float)(255) ); // opaque magenta
				DisplayListHandle* quadObj = StGl.NewQuadric () ; StGl.QuadricDrawStyle( quadObj, Constant.GLU_LINE ) ;

				StGl.Sphere( quadObj, 10.0/size ,10 ,10 );
				StGl.DeleteQuadric( quadObj );
				StGl.LineWidth( 1.0f );

				rc.popDisableLighting( lighting );
				StGl.PopMatrix();
			}
		}

		/// <summary>
		/// Drawing the paper frame
		/// </summary>
		/// <param name="gc">gc</param>
		protected unsafe void displayPaperFrame( GbGraphicsContext gc, Ge2dPolyline paper, Ge2dPolyline margin )
		{
			if( m_isPrinting ) return;
			if( gc.isPicking ) return;
			// The paper frame is drawn only on screen, outside picking, in a 2D projection.
			if( m_projection.m_projectionType != ProjectionType.Parallel2D ) return;

			IntPtr hDC = gc.hDC;
			StGDI.SetROP2( (DeviceContextHandle*)hDC.ToPointer(), 9 ); 

			GraphicsPen pen = null;
			if( paper != null || margin != null )
			{
				pen = new GraphicsPen( Color.DarkGray, 1 );
				if( paper != null ) paper.displayOn( gc, model.graphicsWork, pen, null );
				if( margin != null ) margin.displayOn( gc, model.graphicsWork, pen, null );
			}

			if( pen != null ) { IDisposable dispose = pen as IDisposable; if (dispose != null) dispose.Dispose(); }

			IntPtr hDC2 = gc.hDC;
			StGDI.SetROP2( (DeviceContextHandle*)hDC2.ToPointer(), 13 );
		}

		protected virtual void displayPaperFrame( GbGraphicsContext gc )
		{
			displayPaperFrame( gc, null, null );
		}

		/// <summary>
		/// frame buffer updates.
		/// </summary>
		protected unsafe void updateFrameBuffer()
		{
			GbController controller;

			bool draging = m_isDraging;
			// While dragging, the copy is put off unless the controller shows only a bounding box.
			// m_needUpdateFrameBuffer records that a copy is owed.
			if( draging )
			{
				controller = m_controller;
				if( controller == null || !controller.isShowingBoundingBox() )
				{
					m_needUpdateFrameBuffer = true;
					return;
				}
			}

			if( m_disableUpdateFrameBuffer ) return;
			if( isRendering ) 
			{
				GlRenderingContext rc = m_rc;
				if( rc != null )
				{
					IntPtr bits = IntPtr.Zero;
					// This is the same bitmap swap as in copyScreenToPrimaryBuffer, but it reads
					// the rendered image, which already includes the overlays.
					BitmapHandle* image = (BitmapHandle*)rc.readImage( ref bits ).ToPointer();
 					StGDI.SelectObject( m_primaryDC, image );
					StGDI.DeleteObject( m_primaryBitmapOld );
					StGDI.DeleteObject( m_primaryBitmap );
					m_primaryBitmap = image;
					m_primaryBits = (byte*)bits.ToPointer();
				}
			}
		}

		/// <summary>
		/// Pick in graphics mode.
		/// </summary>
		/// <param name="group">group</param>
		/// <param name="point1">startup point</param>
		/// <param name="point2">end point</param>
		/// <param name="isPoint">cursor point type</param>
		/// <returns>ArrayList</returns>
		protected List<PickingInfo> pickByGraphics( GbComposite group, Point point1, Point point2, bool isPoint )
		{
			GbGraphicsContext gc = m_gc; gc.clearPickingBuffer();
			gc.projection = m_projection; gc.isPicking = true; gc.interrupt = false; gc.isNearestPick = isPoint;
			m_gc.lockFlag = 0;
			if( GbSystemVariable.GetBoolean( 3 ) ) m_gc.lockFlag = 1;
			if( GbSystemVariable.GetBoolean( 4 ) ) m_gc.lockFlag = 2;
			// Picking reuses the display pass: displayModel runs with isPicking set and clipping
			// limited to the pick area, and it collects hits instead of drawing.
			m_projection.setClippingRect( point1, point2 );
			displayModel( m_gc, group, false );
			m_projection.releaseClippingRect();
			m_gc.isPicking = false;
			m_gc.interrupt = false;
			
			// The hits are copied into a new list and the buffer is cleared. The result is null,
			// not an empty list, when nothing was hit.
			LinkedList<PickingInfo> list = m_gc.pickingBuffer;

			List<PickingInfo> buffer = null;
			int count = list.Count; 
			if( count > 0 ) 
			{
				buffer = new List<PickingInfo>( count );
				foreach( PickingInfo info in list )
				{
					buffer.Add( info );
				}
			}
			m_gc.clearPickingBuffer();
			m_gc.lockFlag = 0;

			return buffer;
		}

		/// <summary>
		/// Pick in Rendering.
		/// </summary>
		/// <param name="group">group</param>
		/// <param name="point1">startup point</param>
		/// <param name="point2">end point</param>
		/// <param name="isPoint">cursor point type</param>
		/// <returns>ArrayList</returns>
		protected List<PickingInfo> pickByRendering( GbComposite group, Point point1, Point point2, bool isPoint )
		{
			m_rc.lockFlag = 0;
			// System variable 4 is checked after 3, so when both are true the flag ends as 2.
			if( GbSystemVariable.GetBoolean( 3 ) ) m_rc.lockFlag = 1;
			if( GbSystemVariable.GetBoolean( 4 ) ) m_rc.lockFlag = 2;
			// With a lock flag set, scene graph shape visibility is refreshed from testShowing
			// before picking. For a current layer, every object of its parent is refreshed.
			if( m_rc.lockFlag > 0 )
			{
				m_rc.isPicking = true;
				GbComposite context = model.currentGroup;
				if( context.isLayer() )
				{
					foreach( GbObject obj in context.m_parent )
					{
						DrawStatus showing = obj.testShowing( m_rc.projection );
						obj.setVisibleSGShape( m_rc, showing );
					}
				}
				else 
				{
					DrawStatus showing = context.testShowing( m_rc.projection );
					context.setVisibleSGShape( m_rc, showing );
				}
				m_rc.isPicking = false;
				m_rc.lockFlag = 0;
			}
		
			List<PickingInfo> buffer;
			GlRenderingContext rc;
			if( isPoint )
			{
				const int deltaPixel = 3;
				int x = point1.X - deltaPixel; int y = point1.Y - deltaPixel;
				// The render pick area is 9 by 9 pixels starting 3 pixels up and left of the
				// cursor, so it spans x−3 to x+5. Example: a cursor at (100,100) covers 97..105 in
				// both directions.
				rc = m_rc; buffer = rc.sceneGraph.PickByRender( rc, x, y, 9, 9 );
				// When the render pick finds nothing the graphics pick is tried; rectangle picks
				// have no such fallback.
				if( buffer == null && m_gc != null ) buffer = pickByGraphics( group, point1, point2, isPoint );
			}
			else
			{
				int minX; if( point1.X < point2.X ) minX = point1.X; else minX = point2.X;
				int minY; if( point1.Y < point2.Y ) minY = point1.Y; else minY = point2.Y;
				int changeX = point2.X - point1.X; if( changeX < 0 ) changeX = -changeX; 
				int changeY = point2.Y - point1.Y; if( changeY < 0 ) changeY = -changeY; 
				rc = m_rc; buffer = rc.sceneGraph.PickByRender( rc, minX, minY, changeX, changeY );
			}
			return buffer;
		}

		/// <summary>
		/// Display the base point.
		/// </summary>
		public virtual void displayBasePoint()
		{
			if( m_isPrinting || m_gc.hDC == IntPtr.Zero ) return;
			GraphicsPen pen = new GraphicsPen( Color.FromArgb( 0xff, 0x40, 0xff, 0xff ), 1 );
			
			{
				Ge3dPoint point = m_basePoint;
				GbProjection projection = m_projection;
				// Outside a 2D projection the base point is passed through m_vcs before drawing.
				if( projection.m_projectionType != ProjectionType.Parallel2D ) 
					projection.m_vcs.applyToPoint( ref point );

				m_gc.displayHandle( pen, null, point, GbSystemVariable.GetInt32( 8203 ), 1 );
			}
		}

		/// <summary>
		/// Rendering mode, and cursor in the dimension of work being considered. It may appear when the engine is rendered.
		/// </summary>
		/// <param name="p1">Point 1</param>
		/// <param name="p2">Point 2</param>
		public virtual unsafe void renderDimension(Ge3dPoint p1, Ge3dPoint p2)
		{
			Lock locker = null;
			// Drawing needs a rendering view, a context and saved primary pixels; otherwise
			// nothing happens.
			if( isRendering && m_rc != null && m_primaryBits != null )
			{
				locker = new Lock( StObject.GlobalLocker );
				try
				{
					m_rc.setCurrent();
					bool bEnableDepth = m_rc.pushDisableDepthBuffer();
					bool lighting = m_rc.pushDisableLighting();

					IntPtr pBits = new IntPtr( m_primaryBits );

					// The saved picture is written back first, so the previous dimension
					// disappears and only the current one shows.
					m_rc.writeBackBuffer( pBits );
					StGl.Disable( Constant.GL_DEPTH_TEST );
 
					// first draw the line
					StGl.LineWidth( 2.0f );
					StGl.Color4f( 1.0f, 0.0f, 0.0f, 0.0f );
					GlRenderingContext.RenderLine( p1, p2 );
					StGl.LineWidth( 1.0f );

					// draw the points
					StGl.PointSize( 6.0f );
					StGl.Begin( Constant.GL_POINTS );
					StGl.Vertex3f( (float)p1.x, (float)p1.y, (float)p1.z );
					StGl.Vertex3f( (float)p2.x, (float)p2.y, (float)p2.z );
					StGl.End();

					m_rc.popDisableLighting( lighting );
					m_rc.popDisableDepthBuffer( bEnableDepth );

					// flush is passed true only when the graphics context is not drawing into an
					// off-screen buffer.
					bool val = !isMemoryDC; m_rc.flush( val );
					m_rc.zeroCurrent();
				}
				finally
				{
					locker.Dispose();
				}
			}
		}

		/// <summary>
		/// Display the cursor.
		/// </summary>
		/// <param name="point">cursor</param>
		internal protected virtual void displayCursor( Ge3dPoint point )
		{
			if( m_gc.hDC == IntPtr.Zero ) return;

			// Set the size of the cursor.
			double moved, size;
			Ge3dPoint tem, tem3;

			double scale = m_projection.m_scale;
			// The cross size is system variable 8220 divided by the view scale, so it stays the
			// same on screen at any zoom.
			size = GbSystemVariable.GetDouble( 8220 )/ scale;
			GraphicsPen pen = new GraphicsPen( Color.FromArgb( GbSystemVariable.GetInt32( 8194 ) ), 1 );
			// The arms are laid out along the ICS X and Y axes and converted back to WCS for
			// display.
			tem = point; icsTransform( ref tem );

			for( int i=0; i<3; i++ )
			{
				tem3 = default( Ge3dPoint ); Ge3dPoint tem2 = default( Ge3dPoint );
				if( i == 0 ) 
				{
					tem2 = tem; 
					tem3 = tem;
					moved = tem.x;
					tem3.x = moved-size;
					tem2.x = moved+size; 
				}
				else if( i == 1 )
				{
					tem2 = tem; 
					tem3 = tem;
					moved = tem.y;
					tem3.y = moved-size;
					tem2.y = moved+size; 
				}

				inverseIcsTransform( ref tem3 );
				inverseIcsTransform( ref tem2 );
				m_gc.displayLine( pen, tem3, tem2, false ); 
			}

			m_isWrittenCursor = true;
		}

		/// <summary>
		/// Display the cursor vertical port.
		/// </summary>
		/// <param name="point">cursor</param>
		internal protected void displayCursor( Point point )
		{
			Ge3dPoint icsPoint = new Ge3dPoint();
			if( !projectingInputPlane( point, ref icsPoint ) ) 
			{
				// A point that cannot be projected onto the input plane shows the No cursor and
				// draws nothing.
				if( m_controller != null ) m_controller.setCursorID( CursorID.No ); return;
			}
			displayCursor( icsPoint );
		}

		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				try
				{
					// The managed path releases GDI and GL resources and lowers the count.
					// base.Dispose runs in finally so the base is cleaned up even if release
					// throws.
					destruct();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else {
				base.Dispose( false );
			}
		}
	}
}
