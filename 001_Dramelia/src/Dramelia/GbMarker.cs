using System;
using System.Drawing;
namespace Dramelia
{
	/// <summary>
	/// GbMarker
	/// </summary>
	/// <remarks>
	/// グラフィック図形（マーカー）．
	/// </remarks>
	public class GbMarker : GbEntity
	{	
		//----------------------------------------------------------------------
		// member variables
		//----------------------------------------------------------------------		
		protected Ge3dPoint	m_location;				///< 位置	
		protected int		m_style;				///< スタイル	
		protected int		m_size;					///< サイズ

		public GbMarker CreateCopy() { return (GbMarker)this.Clone(); }	///< @~english @brief Copy. @~japanese @brief コピー.
		public GbMarker clone() { return (GbMarker)this.MemberwiseClone(); }	///< @~english @brief Copy. @~japanese @brief コピー.

		public GbMarker(Ge3dPoint location, int style, int size)
		{
			bool _b = false;
			try
			{
				m_location = location;
				m_style = style;
				m_size = size;
				_b = true;
			}
			finally
			{
				// If construction does not reach the end, the object disposes itself.
				if (!_b)
					this.Dispose(true);
			}
		}	///< @~english @param[in] location: default location @brief Constructor @param[in] style %Marker style @param[in] size %Marker size
		public GbMarker()
		{

		}

		public override bool isMarker() { return true; }	///< @~english @brief Determine whether argument is a GbMarker object. @~japanese @brief このオブジェクトがGbMarker オブジェクトであるかどうか．
		public override ObjectType objectType { get { return ObjectType.Marker; } }

		//---------------------------------------------------------------------
		// accessors
		//---------------------------------------------------------------------
		public virtual Ge3dPoint location { get { return m_location; } set { m_location = value; } }	///< @~english @brief Position @~japanese @brief 位置
		public virtual int style { get { return m_style; } set { m_style = value; } }	///< @~english @brief Marker style @~japanese @brief %Markerスタイル
		public virtual int size { get { return m_size; } set { m_size = value; } }									///< @~english @brief Marker sizse @~japanese @brief %Markerサイズ
		
		//---------------------------------------------------------------------

		public override void boundingBox(Ge3dBox box,	///< @~english @param[out] box: Bounding box @brief This method returns a bounding box of GbMarker.
			GbProjection projection)					///< @~english @param[in] projection: projection @~japanese @brief このオブジェクトのバウンディングボックスを取得する．
		{
			Ge3dPoint p = m_location;

			Ge3dMatrix m = this.getJointMatrix(projection);
			if (m != null)
				m.applyToPoint(ref p);

			// Without a projection, the box only gets the world point after the joint matrix, with
			// no size margin.
			if (projection == null)
			{
				box.addPoint(ref p);
				return;
			}

			// world coordinate to normalized device coordinate.
			if (projection.m_projectionType != ProjectionType.Parallel2D)
				projection.m_vcs.applyToPoint(ref p);

			// normalized device coordinate to window pixel coordinate, where y-axis is inverted.
			projection.viewportTransform(ref p);	

			// store min and max window coordinate.
			Ge3dPoint p0, p1;
			p0 = p1 = p;

			// The marker size is a pixel radius, so it is added in window pixels, not world units.
			// With the point at pixel (100, 50) and size 4, the corners are (96, 46) and (104, 54)
			// before mapping back.
			double r = (double)m_size;
			p0.x -= r; p0.y -= r;
			p1.x += r; p1.y += r;

			// window pixel coordinate to normalized device coordinate.
			projection.inverseViewportTransform(ref p0);
			projection.inverseViewportTransform(ref p1);

			// With a projection, the box holds normalized device coordinates, not world
			// coordinates.
			box.addPoint(ref p0);
			box.addPoint(ref p1);
		}
		public virtual void displayOn(GbGraphicsContext gc,	///< @~english @param[in] gc: Graphics context @brief Draw this object.
			GbGraphicsWork buffer,							///< @~english @param[in] buffer: Graphics buffer (not used) @~japanese @brief マーカーを描画する．
			GraphicsPen pen,										///< @~english @param[in] pen: Pen @~japanese @param[in] pen: ペン
		    GbBrush brush)									///< @~english @param[in] brush: Brush @~japanese @param[in] brush: ブラシ
		{
			// The picking id is set before clipping. A negative id leaves the current id
			// unchanged, but a visible marker still writes to the picking buffer.
			if (gc.isPicking)
			{
				int i = this.m_objectID.m_number;
				if (i >= 0) gc.setPickingId(i);
			}

			Ge3dPoint p = m_location;

			Ge3dMatrix m = this.getJointMatrix(gc.projection);
			if (m != null)
				m.applyToPoint(ref p);

			GbProjection projection = gc.projection;
			if (projection.m_projectionType != ProjectionType.Parallel2D)
				projection.m_vcs.applyToPoint(ref p);

			// projection clipping
			if (projection.clipPoint(ref p) != false)
			{
				if (gc.isPicking)
				{
					gc.applyPickingBuffer();
					return;
				}

				// normalized device coordinate to window pixel coordinate, where y-axis is inverted.
				projection.viewportTransform(ref p);

				// display
				Point p2 = new Point((int)p.x, (int)p.y);
				int style = m_style;
				int k = m_size;
				// Style 0 is drawn as style 1, so a default-constructed marker still shows up.
				gc.displayMarker(pen, brush, p2, (style == 0) ? 1 : style, k);
			}
		}
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
		{
			Ge3dPoint p = m_location;

			Ge3dMatrix m = this.getJointMatrix(gc.projection);
			if (m != null)
				m.applyToPoint(ref p);

			GbProjection projection = gc.projection;
			if (projection.m_projectionType != ProjectionType.Parallel2D)
				projection.m_vcs.applyToPoint(ref p);

			// projection clipping
			if (projection.clipPoint(ref p) != false)
			{
				// Picking returns early only when the object has a non-negative id.
				if (gc.isPicking)
				{
					int i = this.m_objectID.m_number;
					if (i >= 0)
					{
						gc.setPickingId(i);
						gc.applyPickingBuffer();
						return;
					}
				}

				// normalized device coordinate to window pixel coordinate, where y-axis is inverted.
				projection.viewportTransform(ref p);

				// create pen, brush
				Point p2 = new Point((int)p.x, (int)p.y);
				int style = m_style;
				int k = m_size;

				// This call creates the pen and brush and disposes them after drawing. The casts
				// skip disposal for types that do not implement IDisposable.
				GraphicsPen pen = new GraphicsPen(this.drawingPenColor(gc), 1);
				GbBrush brush = this.drawingBrush(gc);

				gc.displayMarker(pen, brush, p2, (style == 0) ? 1 : style, k);

				// dispose pen, brush
				System.IDisposable disposable;
				disposable = pen as System.IDisposable;
				if (disposable != null)
					disposable.Dispose();
				//
				disposable = brush as System.IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}

		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen,	///< @~english @param[in] rc: GL drawing context @param[in] buffer: Drawing buffer @param[in] pen: pen @param[int] enableBreak: if false, render entire edges without taking into account preference settings of whether line style is enabled or not. @brief This method is called when drawing edges of GbSolid, GbSolidElement and GbMesh.
			bool enableBreak)							///< @~japanese @param[in] rc: GL描画コンテキスト @param[in] buffer: 描画キャッシュバッファ @param[in] pen: ペン @param[in] enableBreak: falseのとき、線種切り替え有無の環境設定に関わらず、全線分を描画する。
		{
			// Only the joint matrix is applied here. OpenGL applies the view projection itself.
			Ge3dPoint p = m_location;

			Ge3dMatrix m = this.getJointMatrix(rc.projection);
			if (m != null)
				m.applyToPoint(ref p);

			// Lighting is turned off so the point takes the pen color unshaded. The returned state
			// must be passed back to popDisableLighting.
			bool b = rc.pushDisableLighting();

			GbColor gbcolor = pen.color;
			Color color = gbcolor.ToColor();
			// Color channels are scaled from 0–255 to 0–1, for example R = 255 becomes 1.0.
			GbOpenGL.glColor4f((float)color.R / 255.0f, (float)color.G / 255.0f, (float)color.B / 255.0f, (float)color.A / 255.0f);

			// The point is a fixed 3 pixels, whatever m_size is.
			GbOpenGL.glPointSize(3);
			// Mode 0 is GL_POINTS.
			GbOpenGL.glBegin(0);
			GbOpenGL.glVertex3f((float)p.x, (float)p.y, (float)p.z);
			GbOpenGL.glEnd();

			rc.popDisableLighting(b);
		}

		//---------------------------------------------------------------------
		// property
		//---------------------------------------------------------------------
		public override void updateAppearance() { this.setAppearance(null); }	///< @~english @brief Reset the appearance and reconstruct it when it requires. @~japanese @brief 外観をリセットする．@~english @details [c#] See GvType::updateRealAppearance about differences to the updateRealAppearance method().
	
		//---------------------------------------------------------------------
		// transforming
		//---------------------------------------------------------------------
		public override void transformBy(Ge3dMatrix m)	///< @~english @brief 3D-matrix transform @param[in] m: Axis transform matrix @~japanese @brief 3次元行列を使った移動と変形を行う。@param[in] m: 移動と変形行列
		{
			m_location.transformBy(m);
		}
		public override void transformBy(Ge2dMatrix m)	///< @~english @brief 2D-matrix transform @param[in] m: Axis transform matrix @~japanese @brief 2次元行列を使った移動と変形を行う。@param[in] m: 移動と変形行列
		{
			m_location.transformBy(m);
		}
		public override void translateBy(ref Ge3dPoint v)	///< @~english @brief Translation @param[in] v: the amount translate @~japanese @brief 3次元ベクトルを使った移動を行う。@param[in] v: 移動量
		{
			m_location.translateBy(ref v);
		}
		public override void translateBy(ref Ge2dPoint v)	///< @~english @brief Translation @param[in] v: the amount translate @~japanese @brief 2次元ベクトルを使った移動を行う。@param[in] v: 移動量
		{
			m_location.translateBy(ref v);
		}

		//---------------------------------------------------------------------
		// snapping, gripping
		//---------------------------------------------------------------------

		public override bool oSnap(GbView view,   // [in]  view to snap
									System.Drawing.Point point,	// [in] pointing on the view
									ref Ge3dPoint snapPoint)   // [out] point snaped
		{
			GbProjection projection = view.projection;

			// This narrows clipping to the area around the cursor, so clipPoint succeeds only when
			// the marker is under it. The rect must be released on both outcomes before returning.
			projection.setClippingRect(point);
			bool b;
			Ge3dPoint p1 = this.location;
			Ge3dMatrix m = this.getJointMatrix(projection);
			if (m != null)
				m.applyToPoint(ref p1);

			if (projection.m_projectionType != ProjectionType.Parallel2D)
				projection.m_vcs.applyToPoint(ref p1);

			// The copy is taken before clipPoint, which takes the point by ref. The snap result is
			// the projected point from before clipping.
			Ge3dPoint p2 = p1;
			b = (projection.clipPoint(ref p1));
			if (b)
			{
				snapPoint = p2;
				view.oSnapCode = OSnap.EndPoint;
			}

			projection.releaseClippingRect();
			return b;
		}    ///< @~english @param[in] view: target view for snapping @param[in] point: target point for snapping @param[out] snapPoint: snapping point @brief object snapping @details need not to transform snapPoint to returned value. see oSnap in GbAbstractView.
		
		public override Ge3dPoint[] getGripPoints()	///< @~english @return Vertices @brief This method retrieves vertices constructing edge lines for the GrEdit command.
		{
			Ge3dMatrix m;
			Ge3dPoint p1 = this.location;

			// A null projection gives the joint matrix in model space, matching setGripPoints.
			m = this.getJointMatrix(null);
			if (m != null)
				m.applyToPoint(ref p1);

			Ge3dPoint[] p2 = {p1};

			return p2;
		}
		
		public override void setGripPoints(Ge3dPoint[] points,	// [in] points gripped
													int[] flags)	// [in] information related to edit
		{
			// Grip points arrive with the joint matrix applied, so the transposed matrix maps them
			// back before storing. Only points[0] is read, and it must exist. That element of the
			// caller's array is overwritten, and flags is ignored.
			Ge3dMatrix rm = this.getJointMatrix(null);
			if (rm != null)
			{
				rm.transpose();
				rm.applyToPoint(ref points[0]);
			}
			location = points[0];
		}    ///< @~english @param[in] points: Points gripped @param[in] flags: information related to edit @brief This method moves edge handles.
		
		//---------------------------------------------------------------------
		// parametric
		//---------------------------------------------------------------------
		public override bool parametric(GbParametricParam param)	///< @~english @param[in] param: constrained parameter information @return Success or failure of constraint @brief This method allows modification of the object with the where-clause
		{
			// Base constraints must succeed first; otherwise the marker's own constraints are not
			// applied.
			if (base.parametric(param) != true)
				return false;
			return this._parametric(param);
		}

		//---------------------------------------------------------------------
		// writing and reading
		//---------------------------------------------------------------------
		public override void writeObject(Dramelia.StPL.ObjectWriter writer)	///< @~english @param[in] writer: Object writer. @brief Object write method.
		{
			base.writeObject(writer);
			// This 0 must stay in step with the value readObject reads and discards. The field
			// order must match readObject exactly.
			writer.write7BitEncodedInt(0);
			m_location.writeTo(writer.writer);
			writer.write7BitEncodedInt(m_style);
			writer.write7BitEncodedInt(m_size);
		}
		public override void readObject(Dramelia.StPL.ObjectReader reader)		///< @~english @param[in] reader: Object reader. @brief Object read method.
		{
			base.readObject(reader);
			// The value written first by writeObject is read and discarded.
			reader.read7BitEncodedInt();
			m_location.readFrom(reader.reader);
			m_style = reader.read7BitEncodedInt();
			m_size = reader.read7BitEncodedInt();
		}
	}
}
