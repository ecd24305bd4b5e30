/*
 * Shows a bitmap as a rectangle in space. The rectangle is defined by a material whose texture
 * holds the bitmap, an origin-and-axes position matrix, a width and a height. Width, height,
 * position and the ratio flag are read and written straight through that texture. corners builds
 * the four corners from these values. points, expand and createSGMesh use those corners after the
 * joint matrix from getJointMatrix(null), while boundingBox applies the joint matrix for its
 * projection. Grip editing runs the other way, rebuilding width, height and position from three
 * grip points.
 */
namespace Dramelia
{
	public class GbImage: Dramelia.GbEntity
	{
		public GbImage CreateCopy()
		{
			return (GbImage)Clone();
		}
		public GbImage clone()
		{
			return (GbImage)MemberwiseClone();
		}

		public GbImage(Dramelia.GbBitmap bitmap)
		{
			// _return becomes true only after every step succeeds; if any step throws, the finally
			// block disposes the partly built object before the exception propagates.
			bool _return = false;
			try
			{
				m_material = new GbMaterial();
				m_material.texture = new GbTexture(bitmap);
				m_material.texture.keepImageRatio = true;
				// The texture is marked transparent when its bitmap uses an alpha channel.
				if (Dramelia.StPL.ImageProcessor.IsUseAlphaChannel(bitmap.bitmap))
				{
					m_material.texture.isTransparent = true;
				}
				_return = true;
			}
			finally
			{
				if (_return == false)
				{
					base.Dispose(true);
				}
			}
		}

		public GbImage()
		{
		}
		public override bool isImage()
		{
			return true;
		}

		public override Dramelia.ObjectType objectType
		{
			get { return ObjectType.Image; }
		}
		public double width
		{
			set
			{
				texture.width = value;
			}
			get { return texture.width; }
		}
		public double height
		{
			set
			{
				texture.height = value;
			}
			get { return texture.height; }
		}
		public Dramelia.Ge3dMatrix position
		{
			set
			{
				texture.position = value;
			}
			get { return texture.position; }
		}
		// Corners go counter-clockwise: origin, +u·width, +u·width+v·height, +v·height.
		// For example, with width 4, height 3 and unit axes the corners are (0,0), (4,0),
		// (4,3) and (0,3). No joint matrix is applied.
		private Dramelia.Ge3dPoint[] corners()
		{
			Dramelia.Ge3dPoint[] _return = new Dramelia.Ge3dPoint[4];
			// All four points start at the origin and are then offset in place, so point 2
			// receives both the u and the v offsets.
			_return[0] = texture.position.t;
			_return[1] = texture.position.t;
			_return[2] = texture.position.t;
			_return[3] = texture.position.t;
			_return[1].polar(ref texture.position.u, this.texture.width);
			_return[2].polar(ref texture.position.u, this.texture.width);
			_return[2].polar(ref texture.position.v, this.texture.height);
			_return[3].polar(ref texture.position.v, this.texture.height);
			return _return;
		}
		public Dramelia.Ge3dPoint[] points
		{
			get
			{
				int i;
				Dramelia.Ge3dMatrix jointMatrix;

				Dramelia.Ge3dPoint[] _return = corners();
				// When a joint matrix exists it is applied to every corner; without one, the
				// corners are returned in the image's own coordinates.
				jointMatrix = getJointMatrix(null);
				if (jointMatrix != null)
				{
					i = 0;
					if (0 < _return.Length)
					{
						do
						{
							jointMatrix.applyToPoint(ref _return[i]);
							i++;
						}
						while (i < _return.Length);
					}
				}
				return _return;
			}
		}
		public bool keepImageRatio
		{
			set
			{
				texture.keepImageRatio = value;
			}
			get { return texture.keepImageRatio; }
		}
		public override void boundingBox(Dramelia.Ge3dBox box, Dramelia.GbProjection projection)
		{
			int i;

			// The corners are taken without the joint matrix (this.points already applies it), which
			// is applied once here for this projection.
			Dramelia.Ge3dPoint[] points = corners();
			Dramelia.Ge3dMatrix jointMatrix = getJointMatrix(projection);
			i = 0;
			if (0 < points.Length)
			{
				do
				{
					Dramelia.Ge3dPoint p = points[i];
					if (jointMatrix != null)
					{
						jointMatrix.applyToPoint(ref p);
					}
					// Outside Parallel2D each corner is also mapped through the projection's m_vcs
					// before being added; with a null projection the corners are added after the
					// joint matrix alone.
					if (projection != null)
					{
						if (projection.m_projectionType != ProjectionType.Parallel2D)
						{
							projection.m_vcs.applyToPoint(ref p);
						}
					}
					box.addPoint(ref p);
					i++;
				}
				while (i < points.Length);
			}
		}
		public override Dramelia.Ge3dPoint[] getGripPoints()
		{
			int i;
			Dramelia.Ge3dMatrix jointMatrix;
			// There are three grips: the origin, origin plus u·width and origin plus v·height. The
			// fourth corner follows from these and is not a grip.
			Dramelia.Ge3dPoint[] _return = new Dramelia.Ge3dPoint[3];
			_return[0] = texture.position.t;
			_return[1] = texture.position.t;
			_return[2] = texture.position.t;
			_return[1].polar(ref texture.position.u, this.texture.width);
			_return[2].polar(ref texture.position.v, this.texture.height);
			jointMatrix = getJointMatrix(null);
			if (jointMatrix != null)
			{
				i = 0;
				if (0 < _return.Length)
				{
					do
					{
						jointMatrix.applyToPoint(ref _return[i]);
						i++;
					}
					while (i < _return.Length);
				}
			}
			return _return;
		}
		public override void setGripPoints(Dramelia.Ge3dPoint[] points, int[] flags)
		{
			Dramelia.Ge3dMatrix matrix = getJointMatrix(null);
			if (matrix != null)
			{
				int i;
				// The joint matrix is transposed in place and applied to each grip, and the
				// caller's points array is overwritten with the results.
				matrix.transpose();
				i = 0;
				if (0 < points.Length)
				{
					do
					{
						matrix.applyToPoint(ref points[i]);
						i++;
					}
					while (i < points.Length);
				}
			}
			// Width and height are the distances from grip 0 to grips 1 and 2; grips (0,0), (4,0)
			// and (0,3) give width 4 and height 3. The new position is built from the same three
			// points.
			this.texture.width = points[0].distance(ref points[1]);
			this.texture.height = points[0].distance(ref points[2]);
			Dramelia.Ge3dMatrix _return = Dramelia.Ge3dMatrix.FromPoints(ref points[0], ref points[1], ref points[2]);
			this.texture.position = _return;
			// When keepImageRatio is set, doFitting runs after the new size and position are
			// stored.
			if (this.texture.keepImageRatio)
			{
				this.texture.doFitting(this);
			}
		}

		public override bool parametric(Dramelia.GbParametricParam param)
		{
			if (base.parametric(param))
			{
				return _parametric(param);
			}
			return false;
		}
		public virtual void expand(Dramelia.GbGraphicsWork buffer, int startIndex, double tol)
		{
			int i;
			// The two global locks are taken in a fixed order: GlobalLocker, then GlobalLocker2.
			using (new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker))
			{
				using (new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker2))
				{
					// The buffer is cleared only when startIndex is 0; for any other value the
					// four corners are appended to what it already holds.
					if (startIndex == 0)
					{
						buffer.initialize();
					}
					// The corners come from points, so the joint matrix is already applied.
					Dramelia.Ge3dPoint[] GmVerts = this.points;
					i = 0;
					if (0 < GmVerts.Length)
					{
						do
						{
							Dramelia.Ge3dPoint p = GmVerts[i];
							buffer.addPoint(ref p, VertexType.Default);
							i++;
						}
						while (i < GmVerts.Length);
					}
				}
			}
		}
		public override void renderOn(Dramelia.GlRenderingContext rc, Dramelia.GbGraphicsWork buffer)
		{
		}
		public override void createSGMesh(Dramelia.GlRenderingContext rc, Dramelia.GbGraphicsWork buffer, Dramelia.GraphicsPen pen, Dramelia.GbMaterial material)
		{
			Dramelia.Ge3dPoint[] _GmVerts = this.points;
			// Texture coordinates map corners 0 to 3 to (0,0), (1,0), (1,1) and (0,1), so the
			// whole bitmap spans the rectangle.
			Dramelia.Ge2dPoint[] _point = new Dramelia.Ge2dPoint[4];
			_point[0] = new Dramelia.Ge2dPoint(0.0, 0.0);
			_point[1] = new Dramelia.Ge2dPoint(1.0, 0.0);
			_point[2] = new Dramelia.Ge2dPoint(1.0, 1.0);
			_point[3] = new Dramelia.Ge2dPoint(0.0, 1.0);
			Dramelia.GbTexture _texture = material.texture;
			// One normal, computed from all four corners, is given to every vertex.
			Dramelia.Ge3dPoint normal = GbGraphicsWork.NormalVectorOfPoints(_GmVerts);
			SGMeshHelperWrap s = SGMeshHelperWrap.Create();
			// The rectangle is sent as two triangles, corners 0-1-2 and 0-2-3. The false edge
			// flags fall on the vertices that start the shared diagonal (2 to 0 in the first
			// triangle, 0 to 2 in the second); every vertex that starts an outer edge is flagged
			// true.
			s.TexCoord(0, ref _point[0]);
			s.Normal(ref normal);
			s.EdgeFlag(true);
			s.Vertex(ref _GmVerts[0]);
			s.TexCoord(0, ref _point[1]);
			s.Normal(ref normal);
			s.EdgeFlag(true);
			s.Vertex(ref _GmVerts[1]);
			s.TexCoord(0, ref _point[2]);
			s.Normal(ref normal);
			s.EdgeFlag(false);
			s.Vertex(ref _GmVerts[2]);
			s.TexCoord(0, ref _point[0]);
			s.Normal(ref normal);
			s.EdgeFlag(false);
			s.Vertex(ref _GmVerts[0]);
			s.TexCoord(0, ref _point[2]);
			s.Normal(ref normal);
			s.EdgeFlag(true);
			s.Vertex(ref _GmVerts[2]);
			s.TexCoord(0, ref _point[3]);
			s.Normal(ref normal);
			s.EdgeFlag(true);
			s.Vertex(ref _GmVerts[3]);
			unsafe
			{
				SgMesh* mesh = rc.sceneGraph.CreateSGMesh(pen, material, s, false);
				// A null mesh is not added, and the helper is disposed in either case once
				// CreateSGMesh has used it.
				if (mesh != null)
				{
					rc.sceneGraph.AddMesh(this, mesh);
				}
				if (s != null)
				{
					s.Dispose();
				}
			}
		}
		public override void transformBy(Dramelia.Ge3dMatrix m)
		{
			texture.transformBy(m);
			texture.position = texture.position;
		}
		public override void transformBy(Dramelia.Ge2dMatrix m)
		{
			texture.transformBy(m);
			texture.position = texture.position;
		}
		public override void writeObject(Dramelia.StPL.ObjectWriter writer)
		{
			base.writeObject(writer);
		}
		public override void readObject(Dramelia.StPL.ObjectReader reader)
		{
			base.readObject(reader);
		}
	}

}
