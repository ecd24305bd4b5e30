/*
 * Describes how one bitmap image is laid onto 3D geometry, and turns 3D points into 2D texture
 * coordinates for it. The bitmap is held only by object ID and looked up through that ID when
 * needed. Placement is kept in an orthonormal frame in m_position, together with a width, height,
 * radius and mapping mode that doFitting can size from an object's bounding box. makeCoordinates
 * then hands each point to uv_calculator. getGlTexture caches one GlTexture per texture and shares
 * it through the bitmap's textures list. The bitmap setter and deleteGlTexture keep that list in
 * step with the cache. writeObject/readObject and writeToSpeed/readFromSpeed are two serialized
 * forms, and each pair must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dramelia.StPL;

namespace Dramelia
{
	public partial class GbTexture : StObject, IEquatable<GbTexture>
	{
		/// <summary>
		/// Bitmap reference kept as an object ID, resolved through its Target by the bitmap
		/// property; null means no image.
		/// </summary>
		private GbObjectID m_bitmapID;

		/// <summary>
		/// Placement frame: u and v are the texture's S and T directions, w is the normal and t is
		/// the origin.
		/// </summary>
		private Ge3dMatrix m_position;

		private bool m_keepImageRatio;

		private bool m_isFitting;

		private bool m_isTransparent;

		private bool m_inverseS;

		private bool m_inverseT;

		private bool m_repeatS;

		private bool m_repeatT;

		private double m_width;

		private double m_height;

		private double m_radius;

		private double m_rotateRad;

		private double m_blendRatio;

		/// <summary>
		/// Modes 0 and 2 place the texture at the bounding-box center and use m_radius in doFitting
		/// and Equals; every other value, including the default 3, uses the box origin.
		/// </summary>
		private byte m_mappingMode;

		private byte m_transparentTolerance;

		private Color m_transparentColor;

		private bool m_isBumpMap;

		private float m_bumpMapStrength;

		/// <summary>
		/// Cached GL texture, also listed in the bitmap's textures collection so other textures
		/// with the same bitmap can reuse it.
		/// </summary>
		private GlTexture m_textureGL;

		private bool m_tempLockCoords;

		private const double DefaultWorldWidth = 1000d;

		private const double DefaultWorldHeight = 1000d;

		/// <summary>
		/// Unit axes and their negations, filled by the static constructor and compared against
		/// normals in computeMatrixForNormal.
		/// </summary>
		private static Ge3dPoint AxisX;

		private static Ge3dPoint AxisY;

		private static Ge3dPoint AxisZ;

		private static Ge3dPoint AxisNegX;

		private static Ge3dPoint AxisNegY;

		private static Ge3dPoint AxisNegZ;

		/// <summary>
		/// Base frames whose w axis is the named direction; for example PlusYMatrix has u = -X, v =
		/// Z, w = +Y.
		/// </summary>
		private static readonly Ge3dMatrix PlusZMatrix;

		private static readonly Ge3dMatrix MinusYMatrix;

		private static readonly Ge3dMatrix PlusXMatrix;

		private static readonly Ge3dMatrix MinusZMatrix;

		private static readonly Ge3dMatrix PlusYMatrix;

		private static readonly Ge3dMatrix MinusXMatrix;

		/// <summary>
		/// Goes through StObject's Clone; clone() below is a plain MemberwiseClone, so its copy
		/// shares the m_position matrix object and cached m_textureGL with the original, because
		/// postCopy is not run on it.
		/// </summary>
		public GbTexture Duplicate()
		{
			return (GbTexture)this.Clone();
		}

		public GbTexture clone()
		{
			return (GbTexture)MemberwiseClone();
		}

		/// <summary>
		/// initialize runs first so the property setters below work on a fresh m_position, and
		/// deleteGlTexture finds nothing to remove. The position setter copies the caller's matrix
		/// into that fresh one in normalized form and does not keep the caller's object.
		/// </summary>
		public GbTexture(GbBitmap anBitmap, Ge3dMatrix position)
		{
			initialize();

			this.bitmap = anBitmap;
			this.position = position;
		}

		public GbTexture(GbBitmap anBitmap)
		{
			initialize();

			this.bitmap = anBitmap;
		}

		/// <summary>
		/// A System.Drawing bitmap is wrapped in a new GbBitmap; a null image leaves the texture
		/// without a bitmap.
		/// </summary>
		public GbTexture(Bitmap anImage, Ge3dMatrix position)
		{
			initialize();

			if (anImage != null)
				this.bitmap = new GbBitmap(anImage);

			this.position = position;
		}

		public GbTexture(Bitmap anImage)
		{
			initialize();

			if (anImage != null)
				this.bitmap = new GbBitmap(anImage);
		}

		public GbTexture()
		{
			initialize();
		}

		/// <summary>
		/// Resets every persisted setting to its default: a 1000 by 1000 size, fitting on, repeat
		/// on in both directions, mode 3, full blend ratio and an identity-constructed matrix.
		/// m_tempLockCoords is left unchanged.
		/// </summary>
		public void initialize()
		{
			this.m_bitmapID = null;
			m_keepImageRatio = false;
			this.m_isFitting = true;
			this.m_isTransparent = false;
			this.m_inverseS = false;
			this.m_inverseT = false;
			this.m_repeatS = true;
			this.m_repeatT = true;
			this.m_width = 1000.0;
			this.m_height = 1000.0;
			this.m_mappingMode = 3;
			this.m_radius = 0.0;
			this.m_rotateRad = 0.0;
			this.m_transparentTolerance = 0;

			Color color = Color.Black;
			this.m_transparentColor = color;
			this.m_blendRatio = 1.0;
			this.m_position = new Ge3dMatrix();
			this.m_isBumpMap = false;
			this.m_bumpMapStrength = 1f;
			this.m_textureGL = null;
		}

		/// <summary>
		/// The getter returns whatever the ID's Target holds, so it can change if the ID is
		/// retargeted elsewhere.
		/// </summary>
		public GbBitmap bitmap
		{
			get
			{
				if (this.m_bitmapID == null)
				{
					return null;
				}

				return (GbBitmap)this.m_bitmapID.Target;
			}
			set
			{
				// Runs before the ID is replaced so deleteGlTexture still resolves the old bitmap
				// and removes the cached GL texture from that bitmap's list.
				deleteGlTexture();

				if (value == null)
				{
					this.m_bitmapID = null;
				}
				else
				{
					this.m_bitmapID = value.m_objectID;
				}
			}
		}

		/// <summary>
		/// Unlike the bitmap setter, this swaps the ID directly and leaves any cached GL texture in
		/// place.
		/// </summary>
		public GbObjectID bitmapID
		{
			get
			{
				return this.m_bitmapID;
			}
			set
			{
				this.m_bitmapID = value;
			}
		}

		public double width
		{
			get
			{
				return this.m_width;
			}
			set
			{
				this.m_width = value;
			}
		}

		public double height
		{
			get
			{
				return this.m_height;
			}
			set
			{
				this.m_height = value;
			}
		}

		public double radius
		{
			get
			{
				return this.m_radius;
			}
			set
			{
				this.m_radius = value;
			}
		}

		public byte mappingMode
		{
			get
			{
				return this.m_mappingMode;
			}
			set
			{
				this.m_mappingMode = value;
			}
		}

		public double rotateRad
		{
			get
			{
				return this.m_rotateRad;
			}
			set
			{
				this.m_rotateRad = value;
			}
		}

		public bool keepImageRatio
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_keepImageRatio;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_keepImageRatio = value;
			}
		}

		public bool isFitting
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_isFitting;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_isFitting = value;
			}
		}

		public bool isTransparent
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_isTransparent;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_isTransparent = value;
			}
		}

		public bool inverseS
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_inverseS;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_inverseS = value;
			}
		}

		public bool inverseT
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_inverseT;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_inverseT = value;
			}
		}

		public bool repeatS
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_repeatS;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_repeatS = value;
			}
		}

		public bool repeatT
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_repeatT;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_repeatT = value;
			}
		}

		/// <summary>
		/// Writes into the existing m_position object rather than replacing it. For example, u =
		/// (2,0,0) and v = (0,3,0) become (1,0,0) and (0,1,0), and w becomes (0,0,1).
		/// </summary>
		public Ge3dMatrix position
		{
			get
			{
				return this.m_position;
			}
			set
			{
				Ge3dPoint u = value.u.unitVector();
				this.m_position.u = u;

				Ge3dPoint v = value.v.unitVector();
				this.m_position.v = v;

				Ge3dMatrix b2 = this.m_position;
				// The normal is always rebuilt from the normalized u and v, so any w in the passed
				// matrix is ignored.
				Ge3dPoint cross = Ge3dPoint.CrossProduct(ref b2.u, ref b2.v);
				Ge3dPoint w = cross.unitVector();
				this.m_position.w = w;

				ref Ge3dPoint reference = ref this.m_position.t;
				reference = value.t;

			}
		}

		public byte transparentTolerance
		{
			get
			{
				return this.m_transparentTolerance;
			}
			set
			{
				this.m_transparentTolerance = value;
			}
		}

		public Color transparentColor
		{
			get
			{
				return this.m_transparentColor;
			}
			set
			{
				this.m_transparentColor = value;
			}
		}

		/// <summary>
		/// Sets color and tolerance together, only when either differs; a tolerance above 255 is
		/// truncated by the byte cast, so 300 becomes 44.
		/// </summary>
		public void transparentColor_(Color color, int transparentTolerance)
		{
			if ((this.m_transparentColor.ToArgb() != color.ToArgb()) ||
				(this.m_transparentTolerance != transparentTolerance))
			{
				this.m_transparentColor = color;
				this.m_transparentTolerance = (byte)transparentTolerance;
			}
		}

		/// <summary>
		/// 合成率設定(0 ～ 1.0)
		/// </summary>
		public double blendRatio
		{
			get
			{
				return this.m_blendRatio;
			}
			// Clamps into 0..1, so -0.5 stores 0 and 1.7 stores 1.0; a NaN fails both comparisons
			// and is stored as is.
			set
			{
				if (value < 0)
					this.m_blendRatio = 0;
				else if (1.0 < value)
					this.m_blendRatio = 1.0;
				else
					this.m_blendRatio = value;
			}
		}

		public GlTexture textureGL
		{
			get
			{
				return this.m_textureGL;
			}
			set
			{
				this.m_textureGL = value;
			}
		}

		/// <summary>
		/// true:バンプマップ false:通常
		/// </summary>
		public bool isBumpMap
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_isBumpMap;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_isBumpMap = value;
			}
		}

		public float bumpMapStrength
		{
			get
			{
				return this.m_bumpMapStrength;
			}
			set
			{
				this.m_bumpMapStrength = value;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasGlTexture()
		{
			int neFlag;

			if (this.m_textureGL == null)
				neFlag = 0;
			else
				neFlag = 1;

			return (neFlag != 0);
		}

		public bool tempLockCoords
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_tempLockCoords;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_tempLockCoords = value;
			}
		}

		/// <summary>
		/// テクスチャを削除する
		/// </summary>
		public void deleteGlTexture()
		{
			GbBitmap bitmap;
			List<GlTexture> textures;

			if (this.m_textureGL != null)
			{
				bitmap = this.bitmap;
				if (bitmap != null)
				{
					textures = bitmap.textures;
					if (textures != null)
						textures.Remove(this.m_textureGL);
				}

				this.m_textureGL = null;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator ==(GbTexture o1, GbTexture o2)
		{
			if (object.ReferenceEquals(o1, null))
				return object.ReferenceEquals(o2, null);

			return o1.Equals(o2);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator !=(GbTexture o1, GbTexture o2)
		{
			if (object.ReferenceEquals(o1, null))
				return (object.ReferenceEquals(o2, null) == false);

			return (o1.Equals(o2) == false);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Equals(object o)
		{
			GbTexture d = o as GbTexture;
			if (object.ReferenceEquals(d, null))
				return false;

			return this == d;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Equals(GbTexture o)
		{
			if (object.ReferenceEquals(o, null))
				return false;

			if (this.m_bitmapID != o.m_bitmapID)
				return false;

			double w = this.m_width - o.m_width;
			if (w < 0.0) w = -w;
			if (1e-006 < w)
				return false;

			w = this.m_height - o.m_height;
			if (w < 0.0) w = -w;
			if (1e-006 < w)
				return false;

			w = this.m_rotateRad - o.m_rotateRad;
			if (w < 0.0) w = -w;
			if (1e-006 < w)
				return false;

			if (this.m_mappingMode != o.m_mappingMode)
				return false;

			if ((this.m_mappingMode == 0) ||
				(this.m_mappingMode == 2))
			{
				w = this.m_radius - o.m_radius;
				if (w < 0.0) w = -w;
				if (1e-006 < w)
					return false;
			}

			if (this.m_keepImageRatio != o.m_keepImageRatio)
				return false;

			if (this.m_isFitting != o.m_isFitting)
				return false;

			if (this.m_isTransparent != o.m_isTransparent)
				return false;

			if (this.m_inverseS != o.m_inverseS)
				return false;

			if (this.m_inverseT != o.m_inverseT)
				return false;

			if (this.m_repeatS != o.m_repeatS)
				return false;

			if (this.m_repeatT != o.m_repeatT)
				return false;

			if (this.m_transparentTolerance != o.m_transparentTolerance)
				return false;

			if (this.m_transparentColor.ToArgb() != o.m_transparentColor.ToArgb())
				return false;

			w = this.m_blendRatio - o.m_blendRatio;
			if (w < 0.0) w = -w;
			if (1e-006 < w)
				return false;

			if (this.m_isBumpMap != o.m_isBumpMap)
				return false;

			// The difference is taken in double and then narrowed to float before the 1e-6 test.
			float w2 = (float)((double)this.m_bumpMapStrength - (double)o.m_bumpMapStrength);
			if (w2 < 0f) w2 = -w2;
			if (1e-006 < w2)
				return false;

			// The frame is compared with Ge3dMatrix's own != operator.
			if (this.m_position != o.m_position)
				return false;

			return true;
		}

		/// <summary>
		/// Gives the copy its own position matrix, so transforming it does not move the original.
		/// It also drops the cached GL texture, which the next getGlTexture looks up again.
		/// </summary>
		public override StObject postCopy()
		{
			base.postCopy();

			Ge3dMatrix matrix = (Ge3dMatrix)this.m_position.Clone();
			this.m_position = matrix;

			this.m_textureGL = null;

			return this;
		}

		/// <summary>
		/// The frame always follows m. Width and height are rescaled only when m has no cross terms
		/// (XAxis.y and YAxis.x both under 1e-6): a matrix built from just the two diagonal factors
		/// is applied to (width, height).
		/// </summary>
		public virtual void transformBy(Ge2dMatrix m)
		{
			this.m_position.product(m);
			double ow, ox;

			Ge2dPoint size;
			Ge2dMatrix scaleMatrix;

			double y = m.XAxis.y;
			if (y < 0.0) y = -y;
			if (y < 1e-006)
			{
				ow = m.YAxis.x;
				if (ow < 0.0) ow = -ow;
				if (ow < 1e-006)
				{
					scaleMatrix = new Ge2dMatrix();
					scaleMatrix.XAxis.x = m.XAxis.x;
					scaleMatrix.YAxis.y = m.YAxis.y;

					size = new Ge2dPoint(this.m_width, this.m_height);
					scaleMatrix.applyToPoint(ref size);

					ox = size.x;
					this.m_width = ox;
					ow = size.y;
					this.m_height = ow;

					// A mirroring factor can make a size negative; its absolute value is stored so
					// width and height stay non-negative.
					if (ox < 0.0)
					{
						ox = this.m_width;
						if (ox < 0.0)
							ox = -ox;
						this.m_width = ox;
					}
					if (ow < 0.0)
					{
						ow = this.m_height;
						if (ow < 0.0)
							ow = -ow;
						this.m_height = ow;
					}
				}
			}
		}

		/// <summary>
		/// As in the 2D overload: the size is rescaled from u.x and v.y only when all six
		/// off-diagonal terms of u, v and w are under 1e-6. w.z never affects the size.
		/// </summary>
		public virtual void transformBy(Ge3dMatrix m)
		{
			this.m_position.product(m);
			double ow, ox;

			Ge2dPoint size;
			Ge2dMatrix scaleMatrix;

			double y = m.u.y;
			if (y < 0.0) y = -y;
			if (y < 1e-006)
			{
				ow = m.u.z;
				if (ow < 0.0) ow = -ow;
				if (ow < 1e-006)
				{
					ow = m.v.x;
					if (ow < 0.0) ow = -ow;
					if (ow < 1e-006)
					{
						ow = m.v.z;
						if (ow < 0.0) ow = -ow;
						if (ow < 1e-006)
						{
							ow = m.w.x;
							if (ow < 0.0) ow = -ow;
							if (ow < 1e-006)
							{
								ow = m.w.y;
								if (ow < 0.0) ow = -ow;
								if (ow < 1e-006)
								{
									scaleMatrix = new Ge2dMatrix();
									scaleMatrix.XAxis.x = m.u.x;
									scaleMatrix.YAxis.y = m.v.y;

									size = new Ge2dPoint(this.m_width, this.m_height);
									scaleMatrix.applyToPoint(ref size);

									ox = size.x;
									this.m_width = ox;
									ow = size.y;
									this.m_height = ow;

									// A negative size from a mirroring factor is flipped back to
									// its absolute value.
									if (ox < 0.0)
									{
										ox = this.m_width;
										if (ox < 0.0)
											ox = -ox;
										this.m_width = ox;
									}
									if (ow < 0.0)
									{
										ow = this.m_height;
										if (ow < 0.0)
											ow = -ow;
										this.m_height = ow;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null without a bitmap. A cached texture is kept while EqualsGL accepts the
		/// material; otherwise it is removed from the bitmap's list and a replacement is looked for
		/// or built.
		/// </summary>
		public GlTexture getGlTexture(GbMaterial material)
		{
			GlTexture glTexture;
			GbBitmap bitmap = this.bitmap;
			if (bitmap == null)
				return null;

			List<GlTexture> textures;
			int i, elemCount;

			if (this.m_textureGL != null)
			{
				if (this.m_textureGL.EqualsGL(material))
					return this.m_textureGL;

				textures = bitmap.textures;
				if (textures != null)
					textures.Remove(this.m_textureGL);

				this.m_textureGL = null;
			}

			// Always true at this point: either the cache was empty or it was just cleared.
			if (this.m_textureGL == null)
			{
				textures = bitmap.textures;
				if (textures == null)
				{
					// A new list is empty, so the search is skipped and a new GlTexture is added
					// below.
					bitmap.textures = new List<GlTexture>(2);
				}
				else
				{
					elemCount = textures.Count;
					// Reuses the first GlTexture in the bitmap's list that accepts this material,
					// so textures sharing a bitmap share a GL object.
					for (i = 0; i < elemCount; ++i)
					{
						glTexture = bitmap.textures[i];
						if (glTexture.EqualsGL(material))
						{
							this.m_textureGL = glTexture;
							break;
						}
					}
				}

				if (this.m_textureGL == null)
				{
					glTexture = new GlTexture(material);
					this.m_textureGL = glTexture;

					bitmap.textures.Add(glTexture);
				}
			}

			return this.m_textureGL;
		}

		/// <summary>
		/// Packs the bitmap ID number into the high 32 bits. The low 32 bits hold the transparent
		/// color's RGB (alpha masked off), the blend ratio times 100 in bits 24 to 30, and bit 31
		/// when transparent. For example, ID 5, red, blend 0.5 and transparent give 0x5_B2FF0000.
		/// Returns 0 without a bitmap ID, and the tolerance is not included.
		/// </summary>
		public long getBmpCacheID()
		{
			long posted;
			uint num;

			GbObjectID id = this.m_bitmapID;
			if (id == null) return 0;

			posted = ((long)id.m_number) << 32;
			Color q = this.m_transparentColor;
			num = (uint)(q.ToArgb() & 16777215);

			if (this.m_isTransparent)
			{
				num += ((uint)((int)(this.m_blendRatio * 100.0) << 24)) | 0x80000000u;
			}
			else
			{
				num += (uint)((int)(this.m_blendRatio * 100.0) << 24);
			}

			return (((long)num) + posted);
		}

		/// <summary>
		/// Sizes and places the texture from o's bounding box. o is never modified: a clone is
		/// transformed into the relevant frame and measured. Object kinds outside the three
		/// branches change nothing except the final ratio step.
		/// </summary>
		public void doFitting(GbObject o)
		{
			Ge3dBox box;
			Ge3dBox size;

			Ge3dMatrix matrix, matrix1, matrix2;
			Ge3dMatrix inverseMatrix2, inverseMatrix;

			GbObject clone;
			double dwX;

			GbObject clone1;
			double dwY, new_dwZ;

			GbObject clone2;

			Ge3dPoint origin;
			Ge3dPoint placement, placement1, placement2, placement3, placement4, placement5, placement6;

			Ge3dMatrix t;

			if (o.isCurve())
			{
				GbGeometry p = (GbGeometry)o;
				matrix = p.geometry3D.localToWorldMatrix();

				// A curve without a local frame skips sizing; only the ratio adjustment at the end
				// can still apply.
				if (matrix != null)
				{
					clone2 = (GbObject)o.Clone();

					// When the texture normal is parallel to the curve's, the texture's own frame
					// is measured in instead of the curve's.
					if (this.m_position.w.isParallel(ref matrix.w))
					{
						t = this.m_position;
						matrix = Ge3dMatrix.FromVector(ref t.t, ref t.u, ref t.v);
					}

					// The transposed copy serves as the inverse, bringing the clone into the
					// frame's local coordinates before measuring.
					inverseMatrix = matrix.transposedCopy();
					clone2.transformBy(inverseMatrix);

					size = new Ge3dBox();
					clone2.boundingBox(size, null);

					dwX = size.width();
					this.m_width = dwX;

					// Mode 0 uses a square sized by the box width; other modes take the box
					// height.
					if (this.m_mappingMode == 0)
					{
						new_dwZ = dwX;
					}
					else
					{
						new_dwZ = size.height();
					}

					this.m_height = new_dwZ;

					switch (this.m_mappingMode)
					{
						case 0:
						case 2:
							origin = size.center();
							this.m_position.t = origin;
							break;

						default:
							placement5 = size.origin();
							this.m_position.t = placement5;
							break;
					}

					// The axes are reset to world axes and then multiplied by the frame, so the
					// result lines up with the measuring frame and carries the box point back to
					// world space.
					this.m_position.u = Ge3dPoint.UnitX;// 1.0, 0.0, 0.0;
					this.m_position.v = Ge3dPoint.UnitY;// 0.0, 1.0, 0.0;
					this.m_position.w = Ge3dPoint.UnitZ;// 0.0, 0.0, 1.0;

					this.m_position = this.m_position * matrix;
					this.m_radius = size.width() * 0.5;
				}
			}
			else if (o.isComposite())
			{
				// Composite objects are measured in the texture's current frame, and the chosen
				// box point is mapped back to world with that frame.
				t = this.m_position;
				matrix2 = Ge3dMatrix.FromVector(ref t.t, ref t.u, ref t.v);

				clone = (GbObject)o.Clone();
				inverseMatrix2 = matrix2.transposedCopy();
				clone.transformBy(inverseMatrix2);

				box = new Ge3dBox();
				clone.boundingBox(box, null);

				// Mode 0 uses half the box width as radius, width and height. Mode 2 uses half the
				// width with the full box height. Other modes use the full box size anchored at
				// the box origin.
				switch (this.m_mappingMode)
				{
					case 0:
						dwX = box.width() * 0.5;
						this.m_radius = dwX;

						this.m_width = dwX;
						this.m_height = dwX;

						placement6 = box.center();
						placement6.transformBy(matrix2);
						this.m_position.t = placement6;
						break;
					case 2:
						dwX = box.width() * 0.5;
						this.m_radius = dwX;

						this.m_width = dwX;
						this.m_height = box.height();

						placement = box.center();
						placement.transformBy(matrix2);
						this.m_position.t = placement;
						break;

					default:
						this.m_radius = box.width() * 0.5;

						this.m_width = box.width();
						this.m_height = box.height();

						placement3 = box.origin();
						placement3.transformBy(matrix2);
						this.m_position.t = placement3;
						break;
				}
			}
			else if (o.isSweep() ||
				o.isNurbsSurface() ||
				o.isTrimmedSurface() ||
				o.isIndexedFaceSet() ||
				o.isTopology() ||
				o.isMesh())
			{
				// Same measuring and sizing rules as the composite branch, applied to surface,
				// solid and mesh kinds.
				t = this.m_position;
				matrix1 = Ge3dMatrix.FromVector(ref t.t, ref t.u, ref t.v);

				clone1 = (GbObject)o.Clone();
				clone1.transformBy(matrix1.transposedCopy());

				box = new Ge3dBox();
				clone1.boundingBox(box, null);

				switch (this.m_mappingMode)
				{
					case 0:
						dwY = box.width() * 0.5;
						this.m_radius = dwY;

						this.m_width = dwY;
						this.m_height = dwY;

						placement2 = box.center();
						placement2.transformBy(matrix1);
						this.m_position.t = placement2;
						break;
					case 2:
						dwY = box.width() * 0.5;
						this.m_radius = dwY;

						this.m_width = dwY;
						this.m_height = box.height();

						placement4 = box.center();
						placement4.transformBy(matrix1);
						this.m_position.t = placement4;
						break;

					default:
						this.m_radius = box.width() * 0.5;

						this.m_width = box.width();
						this.m_height = box.height();

						placement1 = box.origin();
						placement1.transformBy(matrix1);
						this.m_position.t = placement1;
						break;
				}
			}

			// Makes height follow the image aspect: width 1000 with a 200 by 100 image gives ratio
			// 0.5 and height 500. This is skipped in mode 0 and when no usable image size gives a
			// ratio above 1e-6.
			if ((this.m_keepImageRatio) &&
				(this.m_mappingMode != 0))
			{
				double y = ratioOfImageSize();
				if (1e-006 < y)
				{
					this.m_height = this.m_width * y;
				}
			}
		}

		/// <summary>
		/// Maps each point through uv_calculator using either a fixed 1000 by 1000 world size or
		/// the texture's own size. The zero-size check always uses the texture's own size, even in
		/// default-size mode, and then returns default-valued points.
		/// </summary>
		public Ge2dPoint[] makeCoordinates(Ge3dPoint[] anArray, Ge3dPoint normalVector, [MarshalAs(UnmanagedType.U1)] bool isDefaultSize)
		{
			double worldSizeY;
			if (isDefaultSize)
				worldSizeY = 1000.0;
			else
				worldSizeY = this.m_height;

			double worldSizeX;
			if (isDefaultSize)
				worldSizeX = 1000.0;
			else
				worldSizeX = this.m_width;

			Ge2dPoint[] coords = new Ge2dPoint[anArray.Length];

			if ((this.m_width < 1E-006) ||
				(this.m_height < 1E-006))
			{
				return coords;
			}

			Ge2dPoint ge2dPoint = new Ge2dPoint(worldSizeX, worldSizeY);
			uv_calculator calculator = new uv_calculator(this, ge2dPoint, normalVector, isDefaultSize);
			int num = 0;

			if (0 < anArray.Length)
			{
				do
				{
					Ge2dPoint ge2dPoint2 = calculator.calculate_uv(anArray[num]);
					ref Ge2dPoint ge2dPoint3 = ref coords[num];

					ge2dPoint3 = ge2dPoint2;
					++num;
				} while (num < anArray.Length);
			}
			return coords;
		}

		public Ge2dPoint[] makeCoordinates(Ge3dPoint[] anArray, Ge3dPoint normalVector)
		{
			// The default-size choice comes from a system-wide boolean setting rather than the
			// caller.
			bool isDefaultSize = GbSystemVariable.GetBoolean(18);

			return makeCoordinates(anArray, normalVector, isDefaultSize);
		}

		/// <summary>
		/// Measures points in a frame chosen for the normal and divides by 1000, so 1000 world
		/// units span one texture repeat. A local point (2500, 500) gives (2.5, 0.5).
		/// </summary>
		public static Ge2dPoint[] DefaultCoordinates(Ge3dPoint[] points, Ge3dPoint normalVector)
		{
			int i;

			// 長さを取得
			int len = points.Length;

			Ge3dPoint o;

			// 座標配列を新規生成
			Ge2dPoint[] ge2dPointArr;
			ge2dPointArr = new Ge2dPoint[len];

			// 法線に対する正面の接する平面を求める
			Ge3dMatrix matrix;
			// The starting frame has origin zero with X and Z axes; calculate_box_position then
			// turns it to suit the normal.
			matrix = Ge3dMatrix.FromVector(ref Ge3dPoint.Zero, ref Ge3dPoint.UnitX, ref Ge3dPoint.UnitZ);

			matrix = uv_calculator.calculate_box_position(matrix, normalVector);
			Ge3dMatrix matrix2 = matrix.transposedCopy();

			// 座標をセットする
			for (i = 0; i < len; ++i)
			{
				o = points[i];
				o.transformBy(matrix2);

				ge2dPointArr[i].x = o.x / 1000.0;
				ge2dPointArr[i].y = o.y / 1000.0;
			}

			return ge2dPointArr;
		}

		/// <summary>
		/// Always uses the texture's own width and height, never the default world size; zero-size
		/// textures give default-valued points.
		/// </summary>
		public Ge2dPoint[] makeCoordinates3ds(Ge3dPoint[] points, Ge3dPoint normalVector)
		{
			int i;

			Ge2dPoint[] coords = new Ge2dPoint[points.Length];

			double ge2dPoint = this.m_width;
			if (1e-006 <= ge2dPoint)
			{
				ge2dPoint = this.m_height;
				if (1e-006 <= ge2dPoint)
				{

					Ge2dPoint ge2dPoint1 = new Ge2dPoint(this.m_width, this.m_height);
					uv_calculator calculator = new uv_calculator(this, ge2dPoint1, normalVector, false);

					i = 0;
					if (0 < points.Length)
					{
						do
						{
							Ge2dPoint ge2dPoint2 = calculator.calculate_uv(points[i]);
							ref Ge2dPoint ge2dPoint3 = ref coords[i];

							ge2dPoint3 = ge2dPoint2;
							++i;
						} while (i < points.Length);
					}
				}
			}

			return coords;
		}

		/// <summary>
		/// テクスチャイメージの幅に対する高さの比率を計算
		/// </summary>
		public double ratioOfImageSize()
		{
			GbBitmap bitmap = this.bitmap;
			if (bitmap == null)
			{
				return 0.0;
			}

			int height, width;

			width = bitmap.width();
			height = bitmap.height();
			if ((0 < width) && (0 < height))
			{
				return (double)height / (double)width;
			}

			return 0.0;
		}

		public static Ge3dMatrix ComputeMatrix(Ge3dPoint normal)
		{
			return computeMatrixForNormal(normal);
		}

		/// <summary>
		/// Builds a frame from a polygon. The first non-degenerate edge (closing edge included)
		/// whose direction has near-zero z becomes u, v is normal × u, and w is the normal. It
		/// returns null when no such edge exists, including for an empty array.
		/// </summary>
		public static Ge3dMatrix ComputeMatrixFromPoints(Ge3dPoint normal, Ge3dPoint[] points)
		{
			// 配列長を取得
			int len = points.Length;

			int i, ctr;
			double w;

			Ge3dPoint ge3dPoint, ctrPoint = default(Ge3dPoint), ctrPoint2;
			Ge3dPoint ge3dPoint2 = default(Ge3dPoint), source1, source2;

			for (i = 0; i < len; ++i)
			{
				// The last index wraps to 0 so the closing edge is tested too.
				ctr = (i == (len - 1)) ? 0 : (i + 1);

				source1 = points[i];
				source2 = points[ctr];

				if (!source1.Equals(ref source2, 1e-006))
				{
					ge3dPoint = source2 - source1;
					ge3dPoint2 = ge3dPoint.unitVector();

					ctrPoint = ge3dPoint2;

					w = ctrPoint.z;
					if (w < 0.0) w = -w;
					if (w < 1e-006)
					{
						break;
					}
				}
			}

			// i stays below len only when the loop broke on a horizontal edge.
			if (i < len)
			{
				ctrPoint2 = Ge3dPoint.CrossProduct(ref normal, ref ge3dPoint2);
				// Flips u so v points upward. For normal (0,-1,0) and edge (1,0,0), v is (0,0,1)
				// and no flip is needed.
				if (ctrPoint2.z < 0.0)
				{
					ge3dPoint = ctrPoint * -1.0;
					ctrPoint = ge3dPoint;

					ctrPoint2 = Ge3dPoint.CrossProduct(ref normal, ref ge3dPoint);
				}
				return new Ge3dMatrix(ref ctrPoint, ref ctrPoint2, ref normal, ref Ge3dPoint.Zero);
			}

			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool isUsed(GbObjectID objectID)
		{
			return (this.m_bitmapID == objectID);
		}

		/// <summary>
		/// The ID is replaced only when it is non-null and present in the map; other textures are
		/// left as they were.
		/// </summary>
		public void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
		{
			if ((this.m_bitmapID != null) &&
				changeMap.ContainsKey(this.m_bitmapID))
			{
				this.m_bitmapID = changeMap[this.m_bitmapID];
			}
		}

		public override void writeObject(ObjectWriter writer)
		{
			// A leading encoded 0 that readObject reads and discards; both methods must keep the
			// field order below in step.
			writer.write7BitEncodedInt(0);

			if (this.bitmap != null)
			{
				writer.write(true);
				// The bitmap object itself is written, preceded by a presence flag; the GL cache
				// and m_tempLockCoords are not stored.
				writer.write(this.bitmap, true);
			}
			else
				writer.write(false);

			writer.write(this.m_position);
			writer.write(this.m_keepImageRatio);
			writer.write(this.m_isFitting);
			writer.write(this.m_isTransparent);
			writer.write(this.m_inverseS);
			writer.write(this.m_inverseT);
			writer.write(this.m_repeatS);
			writer.write(this.m_repeatT);
			writer.write(this.m_width);
			writer.write(this.m_height);
			writer.write7BitEncodedInt(this.m_mappingMode);
			writer.write(this.m_radius);
			writer.write(this.m_rotateRad);
			writer.write7BitEncodedInt(this.m_transparentTolerance);
			writer.write(this.m_transparentColor.ToArgb());
			writer.write(this.m_blendRatio);
			writer.write(this.m_isBumpMap);
			writer.write(this.m_bumpMapStrength);
		}

		public override void readObject(ObjectReader reader)
		{
			reader.read7BitEncodedInt();

			// Goes through the bitmap setter, so any cached GL texture is dropped. A false flag
			// leaves the current bitmap as it was.
			if (reader.readBoolean())
				this.bitmap = (GbBitmap)reader.read();

			// Assigned directly, so the stored matrix is not renormalized through the position
			// setter.
			this.m_position = (Ge3dMatrix)reader.read();
			this.m_keepImageRatio = reader.readBoolean();
			this.m_isFitting = reader.readBoolean();
			this.m_isTransparent = reader.readBoolean();
			this.m_inverseS = reader.readBoolean();
			this.m_inverseT = reader.readBoolean();
			this.m_repeatS = reader.readBoolean();
			this.m_repeatT = reader.readBoolean();
			this.m_width = reader.readDouble();
			this.m_height = reader.readDouble();
			this.m_mappingMode = (byte)reader.read7BitEncodedInt();
			this.m_radius = reader.readDouble();
			this.m_rotateRad = reader.readDouble();
			this.m_transparentTolerance = (byte)reader.read7BitEncodedInt();

			Color color = Color.FromArgb(reader.readInt32());
			this.m_transparentColor = color;
			this.m_blendRatio = reader.readDouble();
			this.m_isBumpMap = reader.readBoolean();
			this.m_bumpMapStrength = reader.readSingle();
		}

		/// <summary>
		/// Writes a compact form into a memory buffer that WriteToBlock passes to the outer writer.
		/// Only the bitmap ID number is stored. keepImageRatio, isFitting and blendRatio are left
		/// out; readFromSpeed restores them to fixed values.
		/// </summary>
		public virtual void writeToSpeed(BinaryWriter writer)
		{
			int objectID;

			MemoryStream memoryStream = new MemoryStream(96);
			try
			{
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream, StSystem.Encoding);
				try
				{
					BinaryWriter output = binaryWriter;

					if (this.bitmap != null)
					{
						output.Write(true);
						objectID = this.m_bitmapID.m_number;

						StObject.Write7BitEncodedInt(output, objectID);
					}
					else
						output.Write(false);

					this.m_position.writeToSpeed(output);

					output.Write(this.m_isTransparent);
					output.Write(this.m_inverseS);
					output.Write(this.m_inverseT);
					output.Write(this.m_repeatS);
					output.Write(this.m_repeatT);
					output.Write(this.m_width);
					output.Write(this.m_height);
					output.Write(this.m_mappingMode);
					output.Write(this.m_radius);
					output.Write(this.m_rotateRad);
					output.Write(this.m_transparentTolerance);
					output.Write(this.m_transparentColor.ToArgb());
					output.Write(this.m_isBumpMap);
					output.Write(this.m_bumpMapStrength);
					StObject.WriteToBlock(output, writer);
				}
				finally
				{
					((IDisposable)binaryWriter).Dispose();
				}
			}
			finally
			{
				((IDisposable)memoryStream).Dispose();
			}
		}

		public virtual void readFromSpeed(BinaryReader reader, GbModel model)
		{
			// The whole block is read first, so fields missing from a short block cannot run into
			// data belonging to the outer stream.
			int num1 = StObject.Read7BitEncodedInt(reader);
			byte[] buffer = reader.ReadBytes(num1);
			MemoryStream memoryStream = new MemoryStream(buffer);

			try
			{
				BinaryReader binaryReader = new BinaryReader(memoryStream, StSystem.Encoding);
				try
				{
					BinaryReader input = binaryReader;
					try
					{
						if (input.ReadBoolean())
						{
							int num = StObject.Read7BitEncodedInt(input);
							// An ID of -1 or a null model leaves m_bitmapID unchanged. It is set
							// directly, without dropping a cached GL texture.
							if (-1 != num)
							{
								if (model != null)
								{
									this.m_bitmapID = model.newObjectID(num);
								}
							}
						}

						// A fresh matrix is installed before reading, so even a truncated block
						// leaves a new frame.
						Ge3dMatrix matrix = new Ge3dMatrix();
						this.m_position = matrix;

						matrix.readFromSpeed(input, model);

						this.m_isTransparent = input.ReadBoolean();
						this.m_inverseS = input.ReadBoolean();
						this.m_inverseT = input.ReadBoolean();
						this.m_repeatS = input.ReadBoolean();
						this.m_repeatT = input.ReadBoolean();
						this.m_width = input.ReadDouble();
						this.m_height = input.ReadDouble();
						this.m_mappingMode = input.ReadByte();
						this.m_radius = input.ReadDouble();
						this.m_rotateRad = input.ReadDouble();
						this.m_transparentTolerance = input.ReadByte();

						Color color = Color.FromArgb(input.ReadInt32());
						this.m_transparentColor = color;

						this.m_isBumpMap = input.ReadBoolean();
						this.m_bumpMapStrength = input.ReadSingle();
					}
					catch (EndOfStreamException)
					{
					}

					// These are not in this format, so they always come back as fitting off, ratio
					// off and full blend.
					this.m_keepImageRatio = false;
					this.m_isFitting = false;
					this.m_blendRatio = 1.0;
				}
				finally
				{
					((IDisposable)binaryReader).Dispose();
				}
			}
			finally
			{
				((IDisposable)memoryStream).Dispose();
			}
		}

		#region Static members
		/// <summary>
		/// Normals within 1e-6 of an axis get a clone of the matching base frame, so callers can
		/// change it without altering the shared static. Otherwise a normal with one near-zero
		/// component (x, then y, then z tried in that order) is rotated from a base frame. A normal
		/// with all three components nonzero gets null.
		/// </summary>
		private static Ge3dMatrix computeMatrixForNormal(Ge3dPoint normal)
		{
			Ge3dMatrix result = null;
			if (normal.Equals(ref AxisZ, 1e-006))
				result = (Ge3dMatrix)PlusZMatrix.Clone();
			else if (normal.Equals(ref AxisNegZ, 1e-006))
				result = (Ge3dMatrix)MinusZMatrix.Clone();
			else if (normal.Equals(ref AxisX, 1e-006))
				result = (Ge3dMatrix)PlusXMatrix.Clone();
			else if (normal.Equals(ref AxisNegX, 1e-006))
				result = (Ge3dMatrix)MinusXMatrix.Clone();
			else if (normal.Equals(ref AxisNegY, 1e-006))
				result = (Ge3dMatrix)MinusYMatrix.Clone();
			else if (normal.Equals(ref AxisY, 1e-006))
				result = (Ge3dMatrix)PlusYMatrix.Clone();
			else
			{
				double oa, ob;

				double oc = normal.x;
				if (oc < 0.0) oc = -oc;
				if (oc < 1e-006)
				{
					result = computeRotatedMatrix(normal.innerAngle(ref AxisY), (normal.z > 1e-006), (short)0);
				}
				else
				{
					ob = normal.y;
					if (ob < 0.0) ob = -ob;
					if (ob < 1e-006)
					{
						result = computeRotatedMatrix(normal.innerAngle(ref AxisX), (normal.z > 1e-006), (short)1);
					}
					else
					{
						oa = normal.z;
						if (oa < 0.0) oa = -oa;
						if (oa < 1e-006)
						{
							result = computeRotatedMatrix(normal.innerAngle(ref AxisX), (normal.y > 1e-006), (short)2);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// axisKind picks two opposite rotation axes and two base frames, and any other kind
		/// returns null. Angles above π/2 use wideBase with angle − 2π, so 2.0 becomes about
		/// −4.283. Smaller angles use narrowBase with the angle negated, and isPositive chooses
		/// which axis direction the rotation uses.
		/// </summary>
		private static Ge3dMatrix computeRotatedMatrix(double angle, [MarshalAs(UnmanagedType.U1)] bool isPositive, short axisKind)
		{
			Ge3dPoint firstAxis, secondAxis;
			Ge3dMatrix wideBase, narrowBase;
			Ge3dMatrix result;

			switch (axisKind)
			{
				case 0:
					firstAxis = AxisX;
					secondAxis = AxisNegX;
					wideBase = MinusYMatrix;
					narrowBase = PlusYMatrix;
					break;
				case 1:
					firstAxis = AxisNegY;
					secondAxis = AxisY;
					wideBase = MinusXMatrix;
					narrowBase = PlusXMatrix;
					break;
				case 2:
					firstAxis = AxisZ;
					secondAxis = AxisNegZ;
					wideBase = PlusXMatrix;
					narrowBase = MinusXMatrix;
					break;
				default:
					return null;
			}

			if ((Math.PI / 2.0) < angle)
			{
				angle = angle - (Math.PI * 2.0);
				if (isPositive)
					result = wideBase * Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref firstAxis, angle);
				else
					result = wideBase * Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref secondAxis, angle);
			}
			else
			{
				angle = -angle;
				if (isPositive)
					result = narrowBase * Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref secondAxis, angle);
				else
					result = narrowBase * Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref firstAxis, angle);
			}

			return result;
		}

		/// <summary>
		/// Each base frame is built as (u, v, w, origin) with w along the direction in its name and
		/// the origin at zero.
		/// </summary>
		static GbTexture()
		{
			AxisX = Ge3dPoint.UnitX;
			AxisY = Ge3dPoint.UnitY;
			AxisZ = Ge3dPoint.UnitZ;

			AxisNegX = AxisX * -1.0;
			AxisNegY = AxisY * -1.0;
			AxisNegZ = AxisZ * -1.0;

			PlusZMatrix = new Ge3dMatrix(ref AxisX, ref AxisY, ref AxisZ, ref Ge3dPoint.Zero);
			MinusYMatrix = new Ge3dMatrix(ref AxisX, ref AxisZ, ref AxisNegY, ref Ge3dPoint.Zero);
			PlusXMatrix = new Ge3dMatrix(ref AxisY, ref AxisZ, ref AxisX, ref Ge3dPoint.Zero);
			MinusZMatrix = new Ge3dMatrix(ref AxisNegX, ref AxisY, ref AxisNegZ, ref Ge3dPoint.Zero);
			PlusYMatrix = new Ge3dMatrix(ref AxisNegX, ref AxisZ, ref AxisY, ref Ge3dPoint.Zero);
			MinusXMatrix = new Ge3dMatrix(ref AxisNegY, ref AxisZ, ref AxisNegX, ref Ge3dPoint.Zero);
		}
		#endregion
	}
}
