/*
 * Places a copy of a part figure (GbParts) as this composite's first child and keeps the placement
 * beside it: a frame (origin t and axes u, v, w), a size, a quarter-turn code and display flags.
 * Move, rotate, mirror and scale overrides change the children through the base class and keep the
 * frame and size in step with them. Grip editing runs through calcCoordinate: getGripPoints shows
 * the origin and the ends of the axes, and setGripPoints turns dragged grips into a new frame,
 * turn code, size (applied by GbParametric), offset and rotation. Billboarding rotates the symbol
 * toward the eye point, either as Euler angles for the scene graph or as a rotated clone. When
 * checkByReference passes, writeObject saves no children and readObject rebuilds them from the
 * referenced part through loadFromParts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Dramelia.StPL;


namespace Dramelia
{
	/// <summary>
	/// 部品図記号
	/// </summary>
	[global::System.Reflection.DefaultMember( "Item" )]
	public partial class GbSymbol : GbLinkedComposite
	{
		/// <summary>
		/// 部品ID(複数の親からの参照は禁止)
		/// </summary>
		protected GbObjectID m_partsID;

		/// <summary>
		/// 配置座標軸
		/// </summary>
		protected Ge3dMatrix m_position;

		/// <summary>
		/// 配置サイズ
		/// </summary>
		protected Ge3dPoint m_size;

		/// <summary>
		/// ｘ方向向き(0:0度 1:90度 2:180度 3:270度)
		/// ｘ方向が負→逆にする(回転描画が不要なように意味付けする)
		/// </summary>
		protected byte m_turn;

		/// <summary>
		/// モーションナンバー
		/// </summary>
		protected byte m_motionNumber;

		/// <summary>
		/// モーションパラメータ
		/// アニメーション実行時の拡大率、傾き。%で指定
		/// </summary>
		protected byte m_motionParam;

		/// <summary>
		/// 比例変形
		/// </summary>
		protected bool m_isPropotional;

		/// <summary>
		/// ビルボード設定
		/// </summary>
		protected bool m_isBillboard;

		/// <summary>
		/// 両面描画可否フラグ -- 投影プレーンの属性を強制的に置き換えるため
		/// </summary>
		protected bool m_enableDoubleFace;

		/// <summary>
		/// 部品参照か?
		/// </summary>
		protected bool m_byReference;

		/// <summary> コピーを作成  実装用 </summary>
		public GbSymbol CreateCopy()
		{
			// Goes through Clone, so the postCopy step below can give the copy a frame of its own.
			return ( GbSymbol )Clone();
		}

		/// <summary> 浅いコピー  実装用 </summary>
		public GbSymbol clone()
		{
			// MemberwiseClone copies fields only, so the child list and any reference-typed field
			// stay shared with the original.
			return ( GbSymbol )MemberwiseClone();
		}

		/// <summary> setter </summary>
		public override GbTexture texture
		{
			set
			{
				// The symbol takes the texture itself. Then every child the enumeration yields
				// that is a GbEntity but not a GbImage loses its material. Images and non-entity
				// children keep theirs.
				base.texture = value;
				foreach( GbObject g in this )
				{
					GbEntity b = g as GbEntity;
					// ビルボード化可能なType or GbImageのみ、テクスチャを引き継げる。
					if( b == null || g is GbImage )
						continue;

					b.material = null;
				}
			}
		}

		/// <summary>部品ID</summary>
		public GbObjectID partsID
		{
			get
			{
				return m_partsID;
			}
			set
			{
				m_partsID = value;
			}
		}

		/// <summary>配置座標軸</summary>
		public Ge3dMatrix position
		{
			get
			{
				return m_position;
			}
			set
			{
				// Only u, v and t are taken from value; its w is ignored. The axes are normalised
				// and w is rebuilt as u × v. For example, u (2,0,0) and v (0,3,0) are stored as
				// (1,0,0) and (0,1,0), with w (0,0,1).
				m_position.u = value.u;
				m_position.v = value.v;
				m_position.u.normalize();
				m_position.v.normalize();
				m_position.w = Ge3dPoint.CrossProduct( ref m_position.u, ref m_position.v );
				m_position.t = value.t;
			}
		}

		/// <summary>配置のサイズ</summary>
		public Ge3dPoint size
		{
			get
			{
				return m_size;
			}
			set
			{
				m_size = value;
			}
		}

		/// <summary>比例変形か?</summary>
		public bool isPropotional
		{
			get
			{
				return m_isPropotional;
			}
			set
			{
				m_isPropotional = value;
			}
		}

		/// <summary>配置の向き</summary>
		public byte turn
		{
			get
			{
				return m_turn;
			}
			set
			{
				m_turn = value;
			}
		}

		/// <summary>モーションナンバー</summary>
		public byte motionNumber
		{
			get
			{
				return m_motionNumber;
			}
			set
			{
				m_motionNumber = value;
			}
		}

		/// <summary>モーションパラメータ</summary>
		public byte motionParam
		{
			get
			{
				return m_motionParam;
			}
			set
			{
				m_motionParam = value;
			}
		}

		/// <summary>ビルボード設定だったら</summary>
		public bool isBillboard
		{
			get
			{
				return m_isBillboard;
			}
			set
			{
				m_isBillboard = value;
				// Drops the cached rendering so that the next draw follows the new billboard
				// setting.
				deleteRenderingCache();
			}
		}

		/// <summary>両面描画可否フラグ</summary>
		public bool enableDoubleFace
		{
			get
			{
				return m_enableDoubleFace;
			}
			set
			{
				m_enableDoubleFace = value;

				// The flag is pushed down to the part child when there is one. With no child, only
				// the field changes.
				var prt = this.parts();
				if( prt != null )
				{
					prt.enableDoubleFace = value;
				}
			}
		}

		/// <summary>部品参照か?</summary>
		public bool byReference
		{
			get
			{
				return m_byReference;
			}
			set
			{
				m_byReference = value;
			}
		}

		/// <summary>構築</summary>
		public GbSymbol( GbParts parts )
		{
			try
			{
				// 属性ゼロ化
				m_isPropotional = false;
				m_turn = 0;
				m_motionNumber = 0;
				m_motionParam = 0;
				m_isBillboard = false;
				m_enableDoubleFace = true;
				m_byReference = true;

				// 部品図形
				if( parts != null )
				{
					// Takes the part's ID, a clone of its frame, its size and its billboard and
					// double-face flags. The part is then cloned and added as the only child,
					// which is where parts() finds it at index 0.
					m_partsID = parts.m_objectID;
					m_position = ( Ge3dMatrix )parts.position.Clone();
					m_size = parts.size;
					m_isBillboard = parts.isBillboard;
					m_enableDoubleFace = parts.enableDoubleFace;
					// The symbol holds its own GbParts object rather than the one passed in.
					GbParts p = ( GbParts )parts.Clone();
					base.add( p );
				}
				else
				{
					// With no part there is no ID and no child, the frame is the identity and the
					// size is zero. This is the same state the parameterless constructor sets.
					m_partsID = null;
					m_position = Ge3dMatrix.Unity;
					m_size = Ge3dPoint.Zero;
				}
			}
			catch
			{
				// Anything already built is released before the exception goes on to the caller.
				Dispose( true );
				throw;
			}
		}

		/// <summary>構築</summary>
		public GbSymbol()
		{
			try
			{
				// 属性ゼロ化
				m_partsID = null;
				m_position = Ge3dMatrix.Unity;
				m_size = Ge3dPoint.Zero;
				m_isPropotional = false;
				m_turn = 0;
				m_motionNumber = 0;
				m_motionParam = 0;
				m_isBillboard = false;
				m_enableDoubleFace = true;
				m_byReference = true;
			}
			catch
			{
				Dispose( true );
				throw;
			}
		}


		/// <summary>CGbSymbol型 です？-- true固定</summary>
		public override bool isSymbol()
		{
			return true;
		}

		/// <summary>本当のオブジェクトタイプ </summary>
		public override ObjectType objectType { get { return ObjectType.Symbol; } }

		/// <summary>deep copy の後処理</summary>
		public override StObject postCopy()
		{
			//	親クラス
			base.postCopy();

			//	位置ポインタ
			if( m_position != null )
			{
				// After a deep copy the frame is replaced with its own clone, so the copy and the
				// original do not move one shared matrix.
				Ge3dMatrix p = ( Ge3dMatrix )m_position.Clone();
				m_position = p;
			}
			return this;
		}

		/// <summary>部品図形を返す</summary>
		/// <returns>部品図形へのポインタ</returns>
		public GbParts parts()
		{
			// Returns null both when there are no children and when child 0 is not a GbParts.
			if( childCount < 1 )
				return null;
			return this[0] as GbParts;
		}

		/// <summary>図形の参照関係をチェック ※Thread Safe</summary>
		public override bool isUsed( GbObjectID o )
		{
			if( base.isUsed( o ) )
				return true;
			// The symbol uses an ID if any child uses it or if it is the part ID stored here.
			return ( o == m_partsID );
		}

		/// <summary>IDの付け替え ※Thread Safe</summary>
		public override void changeReferenceID( Dictionary<GbObjectID, GbObjectID> changeMap )
		{
			base.changeReferenceID( changeMap );
			// Precondition: m_partsID is not null, because Dictionary.ContainsKey throws on a null
			// key. An ID missing from the map is left as it is.
			if( changeMap.ContainsKey( m_partsID ) )
				m_partsID = changeMap[m_partsID];
		}

		/// <summary>図形の分解 ※Thread Safe</summary>
		public override List<GbObject> explode()
		{
			// Exploding a symbol gives the pieces of its part child. The result is null when there
			// is no part or when the part itself returns null.
			var prts = parts();
			if( prts == null )
				return null;
			var l = prts.explode();
			if( l == null )
				return null;

			return l;
		}

		/// <summary>平行移動 ※Thread Safe</summary>
		public override void translateBy( ref Ge3dPoint v )
		{
			base.translateBy( ref v );
			// Children and frame origin both move by v. The axes and size do not change.
			m_position.t.add( ref v );
		}

		/// <summary>平行移動 ※Thread Safe</summary>
		public override void translateBy( ref Ge2dPoint v )
		{
			base.translateBy( ref v );
			m_position.t.add( ref v );
		}

		/// <summary>座標変換R3 ※Thread Safe</summary>
		public override void transformBy( Ge3dMatrix m )
		{
			// Before the transform, the far end of each size component is taken in world space by
			// pushing (x,0,0), (0,y,0) and (0,0,z) through the frame.
			Ge3dPoint pw = new Ge3dPoint( m_size.x, 0, 0 );
			Ge3dPoint ph = new Ge3dPoint( 0, m_size.y, 0 );
			Ge3dPoint pd = new Ge3dPoint( 0, 0, m_size.z );
			pw.transformBy( m_position );
			ph.transformBy( m_position );
			pd.transformBy( m_position );

			// The children and the frame are transformed first, so the distances below are
			// measured from the new origin.
			base.transformBy( m );
			m_position.product( m );

			pw.transformBy( m );
			ph.transformBy( m );
			pd.transformBy( m );
			// Each size component is taken again as the distance from the new origin to its
			// transformed end point. Sizes therefore come out non-negative, even after a mirroring
			// transform.
			m_size.x = pw.distance( ref m_position.t );
			m_size.y = ph.distance( ref m_position.t );
			m_size.z = pd.distance( ref m_position.t );
		}

		/// <summary>座標変換R2 ※Thread Safe</summary>
		public override void transformBy( Ge2dMatrix m )
		{
			// The 2D form updates children and frame only; m_size is not recomputed.
			base.transformBy( m );
			m_position.product( m );
		}

		/// <summary>回転 ※Thread Safe</summary>
		public override void doTurn( Ge3dMatrix m )
		{
			// When bit value 4 of parametricFlag is set, nothing rotates, neither the children nor
			// the frame.
			if( ( parametricFlag & 4 ) == 0 )
			{
				base.doTurn( m );
				m_position.product( m );
			}
		}

		/// <summary>回転R2 ※Thread Safe</summary>
		public override void doTurn( Ge2dMatrix m )
		{
			if( ( parametricFlag & 4 ) == 0 )
			{
				base.doTurn( m );
				m_position.product( m );
			}
		}

		/// <summary>拡大縮小 ※Thread Safe</summary>
		public override void scaleBy( Ge3dMatrix m )
		{
			// Only m.u.x is read, as one uniform ratio for all three components. For example, size
			// (10,4,0) with m.u.x = 2 becomes (20,8,0), and GbParametric resizes the content to
			// it.
			Ge3dPoint sz = m_size;
			double rt = m.u.x;
			sz.x *= rt;
			sz.y *= rt;
			sz.z *= rt;

			new GbParametric( this ).doParametric( sz, true );

			// Both matrices are built before either transform runs, because the first transformBy
			// changes m_position. mPositive keeps the frame's axes but places them at the scaled
			// origin.
			Ge3dMatrix mNegative = m_position.transposedCopy();

			Ge3dPoint pt = m_position.t;
			m.applyToPoint( ref pt );
			Ge3dMatrix mPositive = Ge3dMatrix.FromVector( ref pt, ref m_position.u, ref m_position.v );

			// The symbol is first taken back through the transposed frame and then placed again by
			// mPositive at the scaled origin.
			transformBy( mNegative );
			transformBy( mPositive );
		}

		/// <summary>平面対象移動 ※Thread Safe</summary>
		public override void mirrorBy( Ge3dMatrix m )
		{
			// The frame is worked on as a copy, and its w is rebuilt as u × v before mirroring.
			Ge3dMatrix pos = ( Ge3dMatrix )m_position.Clone();

			Ge3dMatrix mirror = ( Ge3dMatrix )m.Clone();
			// The translation is cleared so that only the linear part of the mirror acts on the
			// axis vectors.
			mirror.t = Ge3dPoint.Zero;

			var w = Ge3dPoint.CrossProduct( ref pos.u, ref pos.v );
			pos.w = w;

			mirror.applyToVector( ref pos.u );
			mirror.applyToVector( ref pos.v );
			mirror.applyToVector( ref pos.w );

			// A mirror reverses handedness. Rebuilding v as w × u keeps the mirrored normal w and
			// makes the frame right-handed again.
			var v = Ge3dPoint.CrossProduct( ref pos.w, ref pos.u );
			pos.v = v;

			// The origin takes the full mirror, translation included. The children go through
			// base.transformBy, so this class's size recomputation is skipped.
			pos.t.transformBy( m );
			base.transformBy( m );

			//	ｙ成分が重要（ｘ＝ｙ、ｙ＝ｘにし、ｘ軸平行の場合、 ｘを３６０度の回転になるように）
			switch( m_turn )
			{
				// The turn code is swapped 0↔3 and 1↔2 to match the flipped v axis. Any other
				// value is kept.
				case 0:
					m_turn = 3;
					break;
				case 1:
					m_turn = 2;
					break;
				case 2:
					m_turn = 1;
					break;
				case 3:
					m_turn = 0;
					break;
				default:
					break;
			}

			// The position setter normalises u and v and recomputes w from them.
			position = pos;
		}

		/// <summary> 普通の図形を描画</summary>
		public override void renderOn( GlRenderingContext rc, GbGraphicsWork buffer )
		{
			// 表示（断面指示線は表示しない）
			if( this.isShowing( rc.projection ) )
			{
				// The angles and the point stay zero unless the symbol is a billboard and the
				// projection is not Parallel2D.
				Ge3dPoint ang = Ge3dPoint.Zero;
				Ge3dPoint pt = Ge3dPoint.Zero;
				if( m_isBillboard )
				{
					//平行か
					if( rc.projection.m_projectionType != ProjectionType.Parallel2D )
					{
						// In scene-graph mode, billboarded returns null and only fills the two ref
						// points, which are then handed to BeginSymbolGroup.
						billboarded( rc, ref ang, ref pt, true, false );
					}
				}

				// ※SimplifyBox
				bool bOuterSimplify = rc.sceneGraph.m_simplifyBox;
				// A simplify box is opened only if none is open yet. Nested symbols share the
				// outermost box, and each symbol closes only the box it opened.
				if( bOuterSimplify == false )
					rc.sceneGraph.BeginSimplifyBox();

				rc.sceneGraph.BeginSymbolGroup( this, ang, pt );
				base.renderOn( rc, buffer );
				rc.sceneGraph.EndGroup();

				if( bOuterSimplify == false )
					rc.sceneGraph.EndSimplifyBox();
			}
			else
			{
				// A hidden symbol still has its scene-graph meshes marked invisible, so nothing
				// drawn earlier stays on screen.
				setVisibleSGMesh( rc, DrawStatus.Invisible );
			}
		}

		/// <summary>線画の描画</summary>
		public override void renderEdge( GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak )
		{
			// 表示（断面指示線は表示しない）
			if( ( this.isShowing( rc.projection ) ) )
			{
				Ge3dPoint pt = Ge3dPoint.Zero;
				Ge3dPoint ang = Ge3dPoint.Zero;
				if( m_isBillboard )
				{
					//平行か
					if( rc.projection.m_projectionType != ProjectionType.Parallel2D )
					{
						// For a billboard in a non-Parallel2D projection, a rotated clone with
						// attributes copied draws the edges instead. The clone has isBillboard
						// cleared, so its own renderEdge does not billboard again.
						billboarded( rc, ref pt, ref ang, false, false ).renderEdge( rc, buffer, pen, enableBreak );
						return;
					}
				}
				base.renderEdge( rc, buffer, pen, enableBreak );
			}
		}

		/// <summary>線画の描画</summary>
		public override void renderEdge( GlRenderingContext rc, GbGraphicsWork buffer, bool enableBreak )
		{
			// 表示（断面指示線は表示しない）
			if( ( this.isShowing( rc.projection ) ) )
			{
				Ge3dPoint pt = Ge3dPoint.Zero;
				Ge3dPoint ang = Ge3dPoint.Zero;
				if( m_isBillboard )
				{
					//平行か
					if( rc.projection.m_projectionType != ProjectionType.Parallel2D )
					{
						// Same as the pen overload: the billboarded clone draws the edges in place
						// of this symbol.
						billboarded( rc, ref pt, ref ang, false, false ).renderEdge( rc, buffer, enableBreak );
						return;
					}
				}
				base.renderEdge( rc, buffer, enableBreak );

			}
		}

		/// <summary> 指定視点に対してビルボード化した記号を生成 ※ビルボード化するだけなのでエンティティを渡してもらうだけでよい。</summary>
		/// <param name="rc"> 描画用コンテキスト </param>
		/// <param name="pt"> ビルボードの位置になる部品図形に書かれているセッターの原点 </param>
		/// <param name="angle"> ビルボードの角度（オイラー角） </param>
		/// <param name="isSGSceneGraph"> シーングラフ用か否か   true →　シーングラフ　falseの場合その場で部品図記号の座標系を変換して上げる</param>
		public GbSymbol billboarded( GlRenderingContext rc, ref Ge3dPoint pt, ref Ge3dPoint angle, bool isSGSceneGraph, bool noAttrCopy )
		{
			// The rotation is built in two steps, both about the frame origin. The first turns v
			// about w toward the eye direction as seen in the frame plane. The second turns the
			// result about u toward the eye direction itself.
			Ge3dMatrix pos = ( Ge3dMatrix )m_position.Clone();
			Ge3dPoint drt = pos.t;
			//視点からの方向ベクトルはあっている
			Ge3dPoint vec = pos.v;
			Ge3dPoint eye = rc.projection.m_eyePoint;
			// Points from the eye point to the symbol origin.
			Ge3dPoint dvec = drt - eye;
			Ge3dPoint evec = dvec.unitVector();
			Ge3dPoint policitvec = evec;

			//yz平面の方に部品図形平面の法線がくるように回す
			Ge3dPoint aho = evec + drt;
			Ge3dPlane p = new Ge3dPlane( ( Ge3dMatrix )pos.Clone() );
			p.projectionOf( ref aho );
			aho = aho - drt;
			// innerAngle gives no sign. v is therefore rotated both ways, and the sign whose
			// result lands nearer aho is kept.
			double rv = aho.innerAngle( ref vec );
			Ge3dPoint vec1 = vec;
			vec1.transformBy( Ge3dMatrix.Rotate( ref Ge3dPoint.Zero, ref pos.w, rv ) );
			Ge3dPoint vec2 = vec;
			vec2.transformBy( Ge3dMatrix.Rotate( ref Ge3dPoint.Zero, ref pos.w, -rv ) );
			//0度回転の場合、も大丈夫だが、0になることがあり、その場合視点にとっての上方向を返すため、
			//部図形記号のｙを上方向になるようにし、サイズ３６０度の回転が起き、つぶれる
			if( aho.distance(ref vec1) > aho.distance(ref vec2) )
			{
				rv = rv * -1;
			}
			// The first rotation is applied to the plane, the frame copy and vec, so the second
			// angle is measured from the already turned v.
			Ge3dMatrix m = Ge3dMatrix.Rotate( ref pos.t, ref pos.w, rv );
			p.transformBy( m );
			pos.transformBy( m );
			m.applyToVector( ref vec );

			// The second angle is signed the same way, this time about the rotated u axis.
			double rv2 = policitvec.innerAngle( ref vec );
			vec1 = vec;
			vec1.transformBy( Ge3dMatrix.Rotate( ref Ge3dPoint.Zero, ref pos.u, rv2 ) );
			vec2 = vec;
			vec2.transformBy( Ge3dMatrix.Rotate( ref Ge3dPoint.Zero, ref pos.u, -rv2 ) );
			if( policitvec.distance(ref vec1) > policitvec.distance(ref vec2) )
			{
				rv2 = rv2 * -1;
			}
			Ge3dMatrix m2 = Ge3dMatrix.Rotate( ref pos.t, ref pos.u, rv2 );

			// アニメーションする場合戻り値を返却
			GbSymbol ret = null;

			if( isSGSceneGraph )
			{
				// The two rotations are combined into one matrix, starting from the identity, so
				// that Euler angles can be read from it.
				Ge3dMatrix backM = Ge3dMatrix.Unity;
				//一回転の
				backM.transformBy( m );
				backM.transformBy( m2 );

				// 回転
				double beta = Math.Asin( backM.w.x );
				double cosb = Math.Cos( beta );
				double cosbAbs = ( ( cosb < 0 ) ? -cosb : cosb );
				double alpha;
				double gamma;
				if( cosbAbs > 0.005 )
				{
					alpha = Math.Atan2( -( backM.w.y / cosb ), ( backM.w.z / cosb ) );
					gamma = Math.Atan2( -( backM.v.x / cosb ), ( backM.u.x / cosb ) );
				}
				//たぶん０面に立った場合の場合は
				else
				{
					alpha = 0;
					gamma = Math.Atan2( backM.u.y, backM.v.y );
				}
				angle.x = alpha;
				angle.y = beta;
				angle.z = gamma;
				// Both rotations are about pos.t, so this is still the symbol's original origin.
				pt = pos.t;
			}
			else
			{
				// Outside the scene graph, a clone with the billboard flag cleared is rotated by
				// both matrices and returned. The scene-graph path returns null.
				ret = ( GbSymbol )Clone();
				ret.isBillboard = false;
				if( !noAttrCopy )
					billboardCopyAttribute( ret, this, rc );
				ret.transformBy( m );
				ret.transformBy( m2 );
			}

			return ret;
		}

		/// <summary>部品図形から作る</summary>
		public void loadFromParts( GbParts parts )
		{
			// The two load methods differ only in the flag passed to transformByPartAndSize: true
			// here, false in the free-size form.
			transformByPartAndSize( parts, true );
		}

		/// <summary>部品図形から作る 比率の維持を行わず、大きさの比率にて変換を行う</summary>
		public void loadFromPartsFreeSize( GbParts parts )
		{
			transformByPartAndSize( parts, false );
		}

		/// <summary>マテリアル情報による整合を判定</summary>
		public bool checkByReference()
		{
			// Precondition: when m_byReference is true, m_partsID must not be null, since its
			// Target is read. A false flag is returned as it stands without any comparison.
			bool retv = m_byReference;

			if( retv )
			{
				// The first test compares the entity counts of the referenced part and of this
				// symbol's own part child.
				if( Module1.CountEntities( m_partsID.Target ) != Module1.CountEntities( parts() ) )
				{
					retv = false;
				}
				else
				{
					List<GbMaterial> oldMaterial = new List<GbMaterial>();
					List<GbMaterial> nowMaterial = new List<GbMaterial>();
					Module1.CollectMaterials( ( GbEntity )m_partsID.Target, oldMaterial );
					Module1.CollectMaterials( parts(), nowMaterial );

					if( oldMaterial.Count != nowMaterial.Count )
					{
						retv = false;
					}
					else
					{
						// Both material lists are folded FNV-1 style: multiply by 16777619, then
						// XOR in each GetHashCode. Because the fold follows list order, the same
						// materials in another order normally give a different seed.
						ulong seed1 = 2166136261, seed2 = 2166136261;
						foreach( var x in oldMaterial )
						{
							seed1 = (ulong)x.GetHashCode() ^ seed1*16777619;
						}
						foreach( var x in nowMaterial )
						{
							seed2 = (ulong)x.GetHashCode() ^ seed2*16777619;
						}

						retv = ( seed1 == seed2 ? retv: false );
					}
				}
			}
			return retv;
		}

		/// <summary>グリップポイントを返す</summary>
		/// <returns> グリップポイントの配列 ※順番は意味がある </returns>
		public override Ge3dPoint[] getGripPoints()
		{
			// Precondition: CountParametricLine fills dir with at least six entries. Entries 0–2
			// and 3–5 are read per axis x, y, z.
			int[] dir = null;
			Ge3dPoint orig, width, height, depth;
			this.calcCoordinate( out orig, out width, out height, out depth );

			List<Ge3dPoint> rvt = new List<Ge3dPoint>( 4 );
			// The origin always comes first. The array is not padded, so with x fixed and y free
			// the result is {origin, height}.
			rvt.Add( orig );

			// パラメトリック参照によるグリップ点不能化 - 比率固定は特殊なので例外
			GbParametric.CountParametricLine( this, ref dir, true );
			// A proportional symbol always gets the width grip and stops after it, so it has two
			// points.
			if( dir[0] > 0 || dir[3] > 0 || m_isPropotional )
			{
				rvt.Add( width );

				// 比例変形の場合は2点のみ
				if( m_isPropotional )
					return rvt.ToArray();
			}
			if( dir[1] > 0 || dir[4] > 0 )
			{
				rvt.Add( height );
			}
			if( dir[2] > 0 || dir[5] > 0 )
			{
				// The depth grip is left out for a flat symbol, whose z size is zero.
				if( ( m_size ).z != 0 )
				{
					rvt.Add( depth );
				}
			}

			return rvt.ToArray();
		}

		/// <summary>グリップポイントを更新</summary>
		/// <param name="points">グリップポイントの配列</param>
		/// <param name="indexes">グリップポイントのインデックス(0:始点,1〜:記号独自)</param>
		public override void setGripPoints( Ge3dPoint[] points, int[] indexes )
		{
			double rethata;
			double alpha;
			Ge3dPoint[] orgs = new Ge3dPoint[4];
			Ge3dPoint orig, width, height, depth;
			// checkData rewrites m_position and m_turn from these points before anything else is
			// decided. This happens even when the early return below is taken.
			this.calcCoordinate( out orig, out width, out height, out depth );
			orgs[0] = orig;
			orgs[1] = width;
			orgs[2] = height;
			orgs[3] = depth;
			this.checkData( orgs );

			int chkOrigin, chkWidth, chkHeight, chkDepth;
			this.checkGripIndex( indexes, out chkOrigin, out chkWidth, out chkHeight, out chkDepth, false );

			// 原点、横、奥行のいずれかが変化されている
			if( chkOrigin != 0 || chkWidth != 0 || chkHeight != 0 || chkDepth != 0 )
			{
				// 原点は常に水平であることを想定

				// 新しいシンボルサイズを取得
				Ge3dPoint newSize;
				newSize = this.getSizeToSetGrip( indexes, points );
				Ge3dPoint tmp = newSize;
				// The update stops when every size component is under 1e-6.
				if( tmp.x < 0.000001 && tmp.y < 0.000001 && tmp.z < 0.000001 )
				{
					return;
				}

				// シンボルの元の状態を取得
				Ge3dPoint orgOrigin, orgWidth, orgHeight, orgDepth;
				this.calcCoordinate( out orgOrigin, out orgWidth, out orgHeight, out orgDepth );
				rethata = this.getRotateValue( indexes, points );

				// 部品構成(garm)の比例変形をチェック
				if( m_isPropotional )
					// 2座標により回転量を求める -- 従来通りの処理
					this.rotateGripPoints( indexes, orgs, rethata );
				else
					// 3座標により変形を求める。さらに、回転量を求める
					this.rotateGripPoints( indexes, points, rethata );

				// 記号の新サイズを設定
				new GbParametric( this ).doParametric( newSize, true );

				// グリップポイントの移動量を計算しtranslateで割り当て。
				Ge3dPoint de = points[0] - m_position.t;
				this.translateBy( ref de );

				if( rethata < 0 )
					alpha = (-rethata);
				else
					alpha = rethata;
				// The absolute value only tests for a non-zero angle. The rotation itself keeps
				// the sign, turning about world Z through the new origin.
				if( alpha > 0.0 )
				{
					Ge3dMatrix rotateMatrix = Ge3dMatrix.Rotate( ref m_position.t, ref Ge3dPoint.UnitZ, rethata );
					this.transformBy( rotateMatrix );
				}
			}
		}

		//--------------------- Archive

		/// <summary>アーカイブ書込み</summary>
		public override void writeObject( ObjectWriter writer )
		{
			// The check result is written back to m_byReference, and the stored flag below matches
			// it.
			byte wRef = (byte)( checkByReference() ? 1 : 0);
			m_byReference = ( wRef == 1 );
			if( wRef == 1 )
			{
				// マテリアル情報より、マテ同士の結びつきの解析結果が明快な場合。

				//一時的に部品図形は保存しない
				var temp = m_list;
				// The child list is swapped for an empty one while the base class writes, so no
				// part geometry goes to the archive. readObject rebuilds it from the part
				// reference.
				m_list = new LinkedList<GbObject>();

				base.writeObject( writer );

				m_list = temp;
			}
			else
			{
				base.writeObject( writer );
			}

			// The version number and the field order written here must match readObject.
			const int iVersion = 2;
			writer.write7BitEncodedInt( iVersion );
			m_position.writeTo( writer.writer );
			m_size.writeTo( writer.writer );
			writer.write( m_turn );
			writer.write( m_motionNumber );
			writer.write( m_motionParam );
			writer.write( m_isPropotional );
			writer.write( m_isBillboard );
			writer.write( m_enableDoubleFace );
			writer.write( this.m_byReference );
			// Precondition: m_partsID is not null, because its Target is written.
			writer.write( m_partsID.Target, true );
		}

		/// <summary>アーカイブ読込み</summary>
		public override void readObject( ObjectReader reader )
		{
			//	親クラス
			base.readObject( reader );
			//	自分のデータ
			int iVersion = reader.read7BitEncodedInt();

			// The version gates the fields: version 0 has no double-face flag and version 1 has no
			// reference flag. A field that is missing keeps the value the object already had.
			m_position.readFrom( reader.reader );
			m_size.readFrom( reader.reader );
			m_turn = reader.readByte();
			m_motionNumber = reader.readByte();
			m_motionParam = reader.readByte();
			m_isPropotional = reader.readBoolean();
			m_isBillboard = reader.readBoolean();
			//バージョン対応
			if( iVersion > 0 )
			{
				m_enableDoubleFace = reader.readBoolean();
			}
			if( iVersion > 1 )
			{
				m_byReference = reader.readBoolean();
			}

			// Precondition: the stream holds a GbObject here, since its m_objectID is read without
			// a null check.
			GbObjectID id = ( reader.read() as GbObject).m_objectID;
			m_partsID = id;
			// Because writeObject dropped the children for by-reference symbols, they are rebuilt
			// here from the referenced part.
			if( id != null
			 && this.m_byReference )
			{
				loadFromParts( ( GbParts )m_partsID.Target );
			}
		}

		/// <summary>ユーザビルボードの場合、ユーザ定義のオブジェクトの内容を引き継ぐ</summary>
		///<param name="dst">渡す先</param>
		///<param name="src">渡す元</param>
		protected void billboardCopyAttribute( GbEntity dst, GbEntity src, GlRenderingContext rc )
		{
			if( dst != null && src != null )
			{
				// A clear bit means visible. Bit 0 controls 2D and bit 1 controls 3D. For example,
				// m_state 2 (binary 10) gives visible in 2D and hidden in 3D.
				int vis2d = ~src.m_state & 1;
				dst.isVisible2D = ( (byte)vis2d == 0 ) ? false : true;
				int vis3d = ~( src.m_state >> 1 ) & 1;
				dst.isVisible3D = ( (byte)vis3d == 0 ) ? false : true;

				if( src.material != null )
				{
					// The material is cloned, and the pen and brush are rebuilt from their
					// colours, so dst ends up with its own objects.
					GbMaterial mat = ( GbMaterial )src.material.Clone();
					dst.material = mat;
				}
				if( src.pen != null )
				{
					GbColor col = src.pen.color;
					Color pencol = col.ToColor();
					dst.pen = new GraphicsPen( src.pen.dashStyle, pencol, src.pen.width );
				}
				if( src.brush != null )
				{
					GbColor con = src.brush.color;
					Color brushcol = con.ToColor();
					dst.brush = new GbBrush( src.brush.brushStyle, brushcol );
				}
				if( src.isComposite() )
				{
					// Precondition: when src is a composite, dst must be a GbComposite with at
					// least as many children, all of them GbEntity, in the same order.
					List<GbObject> cos = ( ( GbComposite )dst ).ToArray();
					List<GbObject> cs = ( ( GbComposite )src ).ToArray();
					// Walking from the last index down means a removal never shifts an index that
					// has not been visited yet. dst and src are indexed alike, so they must have
					// the same child order.
					int csn = cs.Count - 1;
					if( csn >= 0 )
					{
						do
						{
							if( cs[csn].isShowing( rc.projection ) )
							{
								billboardCopyAttribute( ( GbEntity )cos[csn], ( GbEntity )cs[csn], rc );
							}
							else
							{
								cos[csn].unlink(); // cos is a snapshot: the hidden child leaves dst itself
							}
						}
						while( --csn >= 0 );
					}
				}
			}
		}

		/// <summary>次に何を動かすことが出来る点を返却する</summary>
		/// <param name = "pOrg">原点座標を格納するポインタ アドレスを渡して使用</param>
		/// <param name = "pWidth">横方向に移動可能なグリップがある座標を格納するポインタ アドレスを渡して使用</param>
		/// <param name = "pHeight">奥方向に移動可能なグリップがある座標を格納するポインタ アドレスを渡して使用</param>
		/// <param name = "pDepth">高さ方向に移動可能なグリップがある座標を格納するポインタ アドレスを渡して使用</param>
		void calcCoordinate( out Ge3dPoint pOrg, out Ge3dPoint pWidth, out Ge3dPoint pHeight, out Ge3dPoint pDepth )
		{
			// 回転の考えを入れる。
			pOrg = m_position.t; // 原点

			//回転方向で原点を変えること
			switch( m_turn )
			{
				case 1:
				case 2:
					//グリップ関連で負数の長さのサイズの値を更新できないので回避済み
					Ge3dPoint ad = m_position.u;
					ad = ad * m_size;
					pOrg.translateBy( ref ad );
					break;
			}

			//defo値セット
			pDepth = pOrg; // 原点
			pHeight = pDepth; // 原点
			pWidth = pHeight; // 原点

			// 記号が持つ配置座標系
			var mt = m_position;
			Ge3dPoint u = mt.u; // ｘ軸
			Ge3dPoint v = mt.v; // ｙ軸
			Ge3dPoint w = Ge3dPoint.UnitZ;
			mt = m_position;
			w = Ge3dPoint.CrossProduct( ref mt.u, ref mt.v ); // ｚ軸

			// グリップ表示の都合上アバウトにする。-- ベクトルに拡大率を乗算
			{
				// Each axis vector is stretched by its size component. A proportional symbol
				// scales only u, so its height and depth grips stay one unit from the origin.
				double scale = m_size.x;
				u.x = u.x * scale;
				u.y = u.y * scale;
				u.z = u.z * scale;
			}
			if( !m_isPropotional )
			{
				double scale = m_size.y;
				v.x = v.x * scale;
				v.y = v.y * scale;
				v.z = v.z * scale;
				scale = m_size.z;
				w.x = w.x * scale;
				w.y = w.y * scale;
				w.z = w.z * scale;
			}

			// 回転状態を反転する。
			switch( m_turn )
			{
				case 1:
					u = u * -1;
					break;
				case 2:
					u = u * -1;
					v = v * -1;
					break;
				case 3:
					v = v * -1;
					break;
			}

			// ｘ軸移動グリップ点
			pWidth.translateBy( ref u );

			// ｙ軸移動グリップ点
			pHeight.translateBy( ref v );

			// ｚ軸移動グリップ点
			pDepth.translateBy( ref w );
		}

		//ย้ายตามgripที่เหมาะสม
		Ge3dPoint getSizeToSetGrip( int[] indexes, Ge3dPoint[] points )
		{
			// Precondition: dir gets at least six entries. Here checkGripIndex swaps the origin
			// and width flags for turn 1 or 2.
			int[] dir = null;
			// 移動可の方向を取得
			GbParametric.CountParametricLine( this, ref dir, true );

			int chkOrigin, chkWidth, chkHeight, chkDepth;
			this.checkGripIndex( indexes, out chkOrigin, out chkWidth, out chkHeight, out chkDepth, true );

			Ge3dPoint newSize;
			Ge3dPoint orgOrigin, orgWidth, orgHeight, orgDepth;
			this.calcCoordinate( out orgOrigin, out orgWidth, out orgHeight, out orgDepth );
			newSize = m_size;
			// Only the first matching branch runs, and an axis that is not free keeps its old
			// size. Example: dragging only the origin to (1,0,0) with the old width grip at
			// (5,0,0) gives x = 4.
			if( chkOrigin != 0 )
			{
				if( chkWidth != 0 )
				{
					// When origin, width and height all move together, the size does not change.
					if( chkHeight != 0 )
					{
						// サイズは変更できない
						newSize = m_size;
					}
					else if( dir[1] > 0 || dir[4] > 0 || m_isPropotional )
					{
						newSize.y = points[0].distance( ref orgHeight );
					}
				}
				else if( dir[0] > 0 || dir[3] > 0 || m_isPropotional )
				{
					newSize.x = points[0].distance( ref orgWidth );
				}
			}
			else if( chkWidth != 0 )
			{
				// 原点は固定
				if( dir[0] > 0 || dir[3] > 0 || m_isPropotional )
				{
					// When a single axis grip is dragged, that axis becomes the distance from the
					// old origin to the grip's new point, points[1] to points[3] by slot.
					newSize.x = orgOrigin.distance( ref points[1] );
				}
			}
			else if( chkHeight != 0 )
			{
				// 原点は固定
				if( dir[1] > 0 || dir[4] > 0 || m_isPropotional )
				{
					newSize.y = orgOrigin.distance( ref points[2] );
				}
			}
			else if( chkDepth != 0 )
			{
				// 原点は固定
				if( dir[2] > 0 || dir[5] > 0 || m_isPropotional )
				{
					newSize.z = orgOrigin.distance( ref points[3] );
				}
			}
			return newSize;
		}

		double getRotateValue( int[] indexes, Ge3dPoint[] points )
		{
			int[] dir = null;

			// グリップ座標系を取得
			Ge3dPoint orgOrigin, orgWidth, orgHeight, orgDepth;
			this.calcCoordinate( out orgOrigin, out orgWidth, out orgHeight, out orgDepth );
			// The width and height grips give unit direction vectors, measured from the origin
			// grip.
			Ge3dPoint widthVec = orgWidth - orgOrigin;
			widthVec = widthVec.unitVector();
			Ge3dPoint heightVec = orgHeight - orgOrigin;
			heightVec = heightVec.unitVector();

			GbParametric.CountParametricLine( this, ref dir, true );
			int chkOrigin, chkWidth, chkHeight, chkDepth;
			this.checkGripIndex( indexes, out chkOrigin, out chkWidth, out chkHeight, out chkDepth, true );

			// 不適切な組み合わせで回転を要求された場合、処理は行わない
			if( chkOrigin != 0 )
			{
				// No rotation comes from dragging origin, width and height together, or from a
				// drag that moves neither the origin, the width nor the height grip.
				if( chkWidth != 0 && chkHeight != 0 )
					return 0.0;
			}
			else if( chkWidth == 0 && chkHeight == 0 )
			{
				return 0.0;
			}

			bool movableX = dir[0] > 0 || dir[3] > 0;
			bool movableY = dir[1] > 0 || dir[4] > 0;

			Ge3dPoint nowGrip = default( Ge3dPoint ); // 回転前の向き
			Ge3dPoint baseGrip = default( Ge3dPoint ); // 回転の基点
			Ge3dPoint tgtGrip = default( Ge3dPoint ); // 移動後のグリップ

			// Dragging the origin pivots about the opposite grip. nowGrip is negated so that it
			// points from that pivot toward the origin.
			if( chkOrigin != 0 )
			{
				tgtGrip = points[0];
				if( chkWidth != 0 )
				{
					if( !( movableX && movableY ) && !m_isPropotional )
						return 0.0;
					baseGrip = orgHeight;
					nowGrip = heightVec;
				}
				else if( chkHeight != 0 )
				{
					if( !( movableX && movableY ) && !m_isPropotional )
						return 0.0;
					baseGrip = orgWidth;
					nowGrip = widthVec;
				}
				else
				{
					if( !movableX && !m_isPropotional )
						return 0.0;
					baseGrip = orgWidth;
					nowGrip = widthVec;
				}
				nowGrip.negate();
			}
			else if( chkWidth != 0 && ( movableX || m_isPropotional ) )
			{
				baseGrip = orgOrigin;
				tgtGrip = points[1];
				nowGrip = widthVec;
			}
			else if( chkHeight != 0 && ( movableY || m_isPropotional ) )
			{
				baseGrip = orgOrigin;
				tgtGrip = points[2];
				nowGrip = heightVec;
			}

			Ge3dPoint secGrip = tgtGrip - baseGrip;
			secGrip = secGrip.unitVector();
			nowGrip = nowGrip.unitVector();

			// acos gives an angle from 0 to π. It is made negative when secGrip falls on the
			// clockwise side in XY. Example: nowGrip (1,0,0) with secGrip (0,1,0) gives +π/2, and
			// with secGrip (0,-1,0) gives -π/2.
			double rethata = Math.Acos( nowGrip.dotProduct( ref secGrip ) );
			if( rethata > 0.0 && this.checkRProduct( Ge3dPoint.Zero, nowGrip, secGrip ) == 0 )
				rethata = rethata * -1;
			return rethata;
		}

		/// <summary>グリップの移動に合わせて記号の向きを変える</summary>
		/// <param name="indexes">グリップインデックス</param>
		/// <param name="coordi">回転したいグリップ</param>
		/// <param name="secAngle">回転量</param>
		/// <returns>常にfalse</returns>
		bool rotateGripPoints( int[] indexes, Ge3dPoint[] coordi, double secAngle )
		{
			int chkOrigin, chkWidth, chkHeight, chkDepth;
			checkGripIndex( indexes, out chkOrigin, out chkWidth, out chkHeight, out chkDepth, false );
			// Here the raw indexes are used with no turn swap, and any drag that includes grip 0
			// leaves the turn unchanged.
			if( chkOrigin == 1 )
			{
				return false;
			}

			// The points are brought through the transposed frame so that the side test below runs
			// in the frame's own axes.
			Ge3dMatrix travers = m_position.transposedCopy();
			Ge3dPoint orig = coordi[0];
			Ge3dPoint aft = coordi[1];
			Ge3dPoint bef;
			// With fewer than three points, the fixed point is taken from the current height grip.
			if( coordi.Length < 3 )
			{
				Ge3dPoint id, ie, go;
				this.calcCoordinate( out id, out go, out bef, out ie );
			}
			else
			{
				bef = coordi[2];
			}

			orig.transformBy( travers ); //アンカー点
			aft.transformBy( travers ); //更新ポイント
			bef.transformBy( travers ); //不動ポイント

			if( chkWidth != 0 )
			{
				bef.transformBy( Ge3dMatrix.Rotate( ref orig, ref m_position.w, secAngle ) );
			}

			if( chkHeight != 0 )
			{
				aft.transformBy( Ge3dMatrix.Rotate( ref orig, ref m_position.w, secAngle ) );
			}

			int product = 0;
			// The side test picks a target turn code. When the result is 0, the turn maps 0→3,
			// 1→2, 2→1, 3→0; otherwise it maps 0→0, 1→3, 2→2, 3→1.
			int rt = checkRProduct( bef, orig, aft );
			if( rt == 0 )
			{
				switch( m_turn )
				{
					case 0:
						product = 3;
						break;
					case 1:
						product = 2;
						break;
					case 2:
						product = 1;
						break;
					case 3:
						product = 0;
						break;
				}
			}
			else
			{
				switch( m_turn )
				{
					case 0:
						product = 0;
						break;
					case 1:
						product = 3;
						break;
					case 2:
						product = 2;
						break;
					case 3:
						product = 1;
						break;
				}
			}

			byte ba = m_turn;
			// The number of quarter turns is (turn − product) mod 4. Example: turn 1 with side
			// result 0 gives product 2 and count 3, so doTurn runs three times. Turn 3 with result
			// 0 gives count 3, which equals the turn, so none runs.
			int count = (int)ba - product;
			if( count < 0 )
			{
				count = count + 4;
			}
			if( (int)ba != count && 0 < count )
			{
				int i = count;
				do
				{
					new GbParametric( this ).doTurn();
					--i;
				}
				while( i != 0 );
			}
			return false;
		}

		void checkGripIndex( int[] indexes, out int chkOrigin, out int chkWidth, out int chkHeight, out int chkDepth, bool isEarlyAccess )
		{
			// Each of the indexes 0–3 raises its flag once. Duplicates change nothing and other
			// values are ignored.
			chkOrigin = 0;
			chkWidth = 0;
			chkHeight = 0;
			chkDepth = 0;

			for( int st = 0; st < indexes.Length; st++ )
			{
				int index = indexes[st];
				switch( index )
				{
					case 0:
						{
							chkOrigin = 1;
						}
						break;
					case 1:
						{
							chkWidth = 1;
						}
						break;
					case 2:
						{
							chkHeight = 1;
						}
						break;
					case 3:
						{
							chkDepth = 1;
						}
						break;
				}
			}
			int origin = chkOrigin;
			int width = chkWidth;

			// 向きの調整を行い、比較対象の座標系を設定する
			if( isEarlyAccess ) //初めのサイズの取得や回転の取得だとチェックにより回転させる。
			{
				// For turn 1 or 2 the origin grip sits at the far end of u, so the origin and
				// width flags trade places. Example: turn 2 with indexes {0} yields chkOrigin 0
				// and chkWidth 1.
				switch( m_turn )
				{
					case 1:
					case 2:
						{
							// 始点と幅を入れ替える
							chkOrigin = ( width != 0 ) ? 1 : 0;
							chkWidth = ( origin != 0 ) ? 1 : 0;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Side test in XY only: ap is measured against the directed line from fp to bp.
		/// </summary>
		int checkRProduct( Ge3dPoint fp, Ge3dPoint bp, Ge3dPoint ap )
		{
			double dx = bp.x - fp.x;
			double dy = bp.y - fp.y;
			// When fp and bp are closer than 0.001, the result is 0. This is the same value as the
			// right side, not the -1 used for collinear points.
			double len = dx * dx + dy * dy;
			if( len < 0.000001 )
			{
				return 0;
			}
			len = 1 / Math.Sqrt( len );
			// fp → bp の直線の法線
			Ge3dPoint vec = new Ge3dPoint( -( len * dy ), len * dx, 0 );
			double bias = fp.x * len * bp.y - bp.x * len * fp.y;
			vec.z = bias;

			double dot = vec.y * ap.y + vec.x * ap.x + bias;
			double absDot = ( dot < 0 ) ? -dot : dot;

			// The result is -1 within 1e-6 of the line, 1 on the left (counterclockwise) side and
			// 0 on the right.
			if( absDot < 0.000001 )
			{
				return -1;
			}
			if( dot > 0 )
			{
				return 1;
			}
			return 0;
		}

		bool checkData( Ge3dPoint[] points )
		{
			Ge3dPoint zp = points[0];
			Ge3dPoint xp = points[1];
			Ge3dPoint spo = xp;
			// The width grip is turned a quarter about the frame normal at the origin to give a
			// third point. The frame is then rebuilt from origin, width grip and that point, and
			// it replaces m_position.
			spo.transformBy( Ge3dMatrix.Rotate( ref zp, ref m_position.w, Math.PI / 2 ) );
			Ge3dMatrix M2 = Ge3dMatrix.FromPoints( ref zp, ref xp, ref spo );
			m_position = M2;
			spo = points[2];
			Ge3dMatrix l2g = M2.transposedCopy();
			zp.transformBy( l2g );
			xp.transformBy( l2g );
			spo.transformBy( l2g );

			// The width grip is tested against the line from the height grip to the origin. A
			// result of 1 or -1 gives turn 0 and a result of 0 gives turn 3, so m_turn always ends
			// as 0 or 3.
			int product = checkRProduct( spo, zp, xp );
			if( product != -1 )
			{
				switch( product )
				{
					case 0:
						{
							m_turn = 3;
						}
						break;
					case 1:
						{
							m_turn = 0;
						}
						break;
				}
			}
			else
			{
				m_turn = 0;
			}
			return false;
		}
	}
}
