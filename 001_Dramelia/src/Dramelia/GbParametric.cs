/*
 * Resizes, mirrors, stretches and animates a symbol together with the parts object it holds in
 * m_symbol and m_parts. doParametric works on a clone: it either scales it uniformly along its
 * local x axis or stretches its marked polylines through resizeSymbol and stretchSymbol. It then
 * moves the clone's parts onto the held symbol and disposes the old parts. A symbol must be set,
 * through the constructor or set(), before calling doParametric, doTurn or doStretch, because
 * these dereference m_symbol without checking. The static helpers walk composite trees and sort
 * polylines by parametric type into six buckets: 0 to 2 hold plain x, y and z lines, and 3 to 5
 * hold lines whose flag bit 1 is set when getEqual is true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace Dramelia
{
	/// <summary>
	/// 動的シンボルクラス
	/// </summary>
	public partial class GbParametric
	{
		/// <summary>
		/// シンボル
		/// </summary>
		protected GbSymbol m_symbol;


		/// <summary>
		/// パーツ
		/// </summary>
		protected GbParts m_parts;


		/// <summary>
		/// シンボルプロパティ
		/// </summary>
		public GbSymbol symbol
		{
			get { return m_symbol; }
			set { m_symbol = value; }
		}


		/// <summary>
		/// パーツプロパティ
		/// </summary>
		public GbParts parts
		{
			get { return m_parts; }
			set { m_parts = value; }
		}


		/// <summary>
		/// コンストラクタ(シンボル設定)
		/// </summary>
		/// <param name="symbol">動的を適応させるシンボル</param>
		public GbParametric( GbSymbol symbol )
		{
			set( symbol );
		}


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GbParametric()
		{
			// Leaves both fields null. Only doMotion, deleteRepeated and applyRepeat check for a
			// null m_parts; the other methods need set() to be called first.
			m_symbol = null;
			m_parts = null;
		}


		/// <summary>
		/// 動的を適応させるシンボルを設定する
		/// </summary>
		/// <param name="symbol">動的を適応させるシンボル</param>
		public void set( GbSymbol symbol )
		{
			m_symbol = symbol;
			// The parts come straight from the symbol, so passing a null symbol throws here.
			m_parts = symbol.parts();
		}


		/// <summary>
		/// 動的を実行する
		/// </summary>
		/// <param name="size">大きさ</param>
		/// <param name="overCheck">限界値チェック有効</param>
		public void doParametric( Ge3dPoint size , bool overCheck )
		{
			// The resize runs on a clone, so m_symbol keeps its geometry until the new parts are
			// attached. The working symbol is disposed near the end of this method.
			GbSymbol symbol = (GbSymbol)m_symbol.Clone();	// シンボルを保持

			// Every helper called through symbolParametric acts on the clone, not on m_symbol.
			GbParametric symbolParametric = new GbParametric( symbol );

			Ge3dPoint point;

			// Proportional case: the target endpoint is the u axis of the position matrix,
			// multiplied by size.x and offset by the origin t. For example, t=(10,0,0), u=(1,0,0)
			// and size.x=4 give (14,0,0). scaleProportional then scales by 4 divided by the
			// current size.x.
			if ( m_symbol.isPropotional )
			{	// バランス動的のみ
				point = m_symbol.position.u;
				point.mul( size.x );
				point.add( ref m_symbol.position.t );

				symbolParametric.scaleProportional( m_symbol.position.t , point );

				// The stored size is the requested size as given, even though the actual scale is
				// derived from x only.
				m_symbol.size = size;
			}
			else
			{	// 伸縮動的

				// Only used as the output buffer for the check below; its counts are not read in
				// this method.
				int[] count = null;
				// With no plain marked lines the symbol cannot stretch. Repeats are regenerated
				// and the symbol is switched to proportional.
				if ( false == CountParametricLine( symbol , ref count , true ) )
				{	// 繰り返しの線が無い場合
					symbolParametric.deleteRepeated();		// 重なった部分を削除
					symbolParametric.applyRepeat();			// 繰り返しを再生成
					m_symbol.isPropotional = true;	// the symbol itself, not the working copy disposed below
				}
				else
				{
					Ge3dPoint parametricPoint;

					// resizeSymbol returns a separate symbol, either stretched or a plain clone.
					// The old working clone is disposed and replaced, so the code after the branch
					// reads parts from the resized one.
					GbSymbol halfSizeSymbol = symbolParametric.resizeSymbol( size , overCheck );

					if ( symbol != null ) symbol.Dispose();

					// The size is read back from the result. It can differ from the requested size
					// when overCheck made resizeSymbol keep some axes at their current length.
					parametricPoint = halfSizeSymbol.size;			// 大きさを格納
					symbol = halfSizeSymbol;

					m_symbol.size = parametricPoint;
				}
			}

			// In both branches `symbol` is now the final working symbol. Its parts are taken
			// before it is disposed below.
			GbParts parametricParts = symbol.parts();			// 動的からパーツを取得し、参照する

			// シンボルからパーツを切り離す
			parametricParts.position.t = symbol.position.t;		// paletteへの移動で、位置がずれていたから追加
			m_symbol.position.t = symbol.position.t;		// "
			// The parts are detached from the working symbol before it is disposed at the end of
			// this method.
			parametricParts.unlink();

			// 新規結合
			m_symbol.add( parametricParts );

			if ( symbol != null ) symbol.Dispose();

			// The previous parts are disposed, and from here on m_parts holds the parts built from
			// the working copy.
			if ( m_parts != null ) m_parts.Dispose();
			m_parts = parametricParts;
		}


		/// <summary>
		/// 回転を適応する
		/// </summary>
		public void doTurn()
		{
			// The position matrix is saved here and added last, after its transposed copy has been
			// added first, so the mirror is built in the symbol's local frame.
			Ge3dMatrix matrixToParts = m_symbol.position;			// パーツからシンボルへの行列を退避
			Ge3dMatrix matrixToSymbol = m_symbol.position.transposedCopy();		// シンボルからパーツへの行列

			// 左右変形を求める
			double height = 1.0;										// 結果を1で掛けて、符号のみ利用する
			// When parametricSize has bit 1 set, height becomes 0. Both translations below are
			// then zero, and the mirror is taken about the local origin instead of about half the
			// width.
			if ( 0 != ( m_parts.parametricSize & 1 ) )
			{
				height = 0.0;											// 1方向への変形の場合は、X方向は変形しない
			}

			byte turn = m_symbol.turn;								// 回転

			// 回転の行列を作成
			Ge3dPoint scalePoint = new Ge3dPoint();
			// Turns 0 and 2 mirror x, and turns 1 and 3 mirror y. Any other turn value leaves
			// scalePoint as it was constructed.
			switch ( turn )												// 回転制御
			{
			case 0:
			case 2:
				scalePoint.x = -1;									// 左右反転
				scalePoint.y = 1;
				scalePoint.z = 1;
				break;
			case 1:
			case 3:
				scalePoint.x = 1;
				scalePoint.y = -1;									// 上下反転
				scalePoint.z = 1;
				break;
			}

			var scaleMatrix = Ge3dMatrix.Scale( ref scalePoint );		// 軸スケール

			// 変換後の行列を作成
			Ge3dMatrix mirrorMatrix = new Ge3dMatrix();
			mirrorMatrix.product( matrixToSymbol );	// スケールのみなので、scaleは知らなくてOKだと思う
			Ge3dPoint subtract = new Ge3dPoint();

			// 大きさ反転対応
			Ge3dPoint translatePoint = new Ge3dPoint();
			Ge3dPoint symbolSize = m_symbol.size;							// シンボルのサイズ
			// With height 1 and symbolSize.x=10, subtract becomes (-5,0,0) here and (5,0,0) after
			// the scale, which brackets the mirror between the two shifts. Only x is offset,
			// whichever axis is flipped.
			translatePoint.x = -( symbolSize.x * height );
			subtract = Ge3dPoint.Zero + translatePoint;						// パーツの原点から-1x0(0.5x0.5)への変位
			subtract *= 0.5;												// 1x0から0.5x0.5に平行移動
			mirrorMatrix.product( Ge3dMatrix.Translate( ref subtract ) );	// 行列に追加

			mirrorMatrix.product( scaleMatrix );		// mirrorMatrixを保持しておかないと結果が反映されない

			// 大きさ反転対応
			translatePoint.x = symbolSize.x * height;
			subtract = Ge3dPoint.Zero + translatePoint;						// パーツの原点から-1x0(0.5x0.5)への変位
			subtract *= 0.5;												// 1x0から0.5x0.5に平行移動
			mirrorMatrix.product( Ge3dMatrix.Translate( ref subtract ) );	// 行列に追加

			mirrorMatrix.product( matrixToParts );

			// カウンタ増加
			turn = (byte)( turn + 1 );
			// The counter cycles 0→1→2→3→0, so four calls bring turn back to where it started.
			if ( 4 == turn ) turn = 0;				// 4回転で0

			// 回転
			m_symbol.turn = turn;

			// サブパーツに行列を適応
			m_parts.doTurn( mirrorMatrix );
		}


		/// <summary>
		/// モーションを実行する
		/// </summary>
		public void doMotion()
		{
			GbParts parts = m_parts;
			// With no parts there is nothing to animate, so the call does nothing.
			if ( parts == null ) return;

			foreach ( GbEntity e in parts ) setMotion( e );
		}


		/// <summary>
		/// ストレッチを実行する
		/// </summary>
		/// <param name="point">線分点</param>
		/// <param name="value">値</param>
		/// <param name="dir">方向</param>
		/// <param name="sideFlag">片側動的</param>
		/// <param name="isMove">摘んだ後の処理で移動であるかどうか</param>
		/// <returns>成否</returns>
		public bool doStretch( Ge3dPoint point , double value , int dir , int sideFlag , bool isMove )
		{
			// The asserts only run in debug builds. In release builds a dir outside 0 to 2 leaves
			// baseCoord at 0.
			Debug.Assert( m_symbol != null );
			Debug.Assert( 0 <= dir && dir <= 2 );

			// 基準点及び大きさをパーツに変換しておく
			Ge3dMatrix transpose = (Ge3dMatrix)m_symbol.position.Clone();
			Ge3dMatrix reset = transpose.transposedCopy();

			m_symbol.transformBy( reset );			// シンボルをパーツに変換
			point.transformBy( reset );				// 基準点を変換

			// 片側動的の場合は、長さを半分に
			if ( sideFlag == 0 )
			{
				// With sideFlag 0, a value of 100 becomes 50. The halved value is passed to the
				// parts and is also what gets added to the size below.
				value *= 0.5;
			}

			double baseCoord = 0.0;
			switch ( dir )
			{
			case 0:			// x方向
				baseCoord = point.x;
				break;
			case 1:			// y方向
				baseCoord = point.y;
				break;
			case 2:			// z方向
				baseCoord = point.z;
				break;
			}

			var param = new GbParametricParam();
			param.baseCoord = baseCoord;
			param.value = value;
			param.direction = dir;
			param.sideFlag = sideFlag;
			param.isMove = isMove;

			// 摘んだパーツに動的を実行
			if ( !((GbComposite)m_symbol).parametric( param ) )
			{
				m_symbol.transformBy( transpose );
				return false;
			}

			// シンボルに座標を戻す
			m_symbol.transformBy( transpose );

			// シンボルの大きさを更新
			Ge3dPoint size = m_symbol.size;

			// The size grows only on the stretched axis. For example, dir 1 with value 30 adds 30
			// to size.y.
			switch ( dir )
			{
			case 0:			// x方向
				size.x += value;
				break;
			case 1:			// y方向
				size.y += value;
				break;
			case 2:			// z方向
				size.z += value;
				break;
			}

			m_symbol.size = size;

			return true;
		}


		/// <summary>
		/// シンボルの重複要素を削除する
		/// </summary>
		public void deleteRepeated()
		{
			GbParts parts = m_parts;
			if ( parts == null ) return;
			// Walks the parts from last to first and removes generated repeat items at every
			// depth.
			foreach ( GbEntity e in parts.GetReverseOrder() ) deleteRepeated( e );
		}


		/// <summary>
		/// 2点間の距離に合わせてシンボルを均等に拡大縮小する
		/// </summary>
		/// <param name="start">始点</param>
		/// <param name="end">終点</param>
		private void scaleProportional( Ge3dPoint start , Ge3dPoint end )
		{
			// The saved position is reapplied after the symbol has been scaled in local
			// coordinates and moved back to the origin.
			Ge3dMatrix matrix = (Ge3dMatrix)m_symbol.position.Clone();
			Ge3dMatrix reset = m_symbol.position.transposedCopy();
			m_symbol.transformBy( reset );					// シンボルをパーツに変換

			// 拡大率を算出
			double scale = 1.0;
			Ge3dPoint size = m_symbol.size;
			// A width at or below 1e-06 keeps scale at 1, which avoids dividing by zero.
			// Otherwise, a distance of 4 over size.x 2 gives scale 2 on all three axes.
			if ( Math.Abs( size.x ) > 1e-06 )
			{
				scale = start.distance( ref end ) / size.x;
			}

			Ge3dPoint scalePoint = new Ge3dPoint( scale );
			m_symbol.transformBy( Ge3dMatrix.Scale( ref scalePoint ) );

			// 原点に移動して、位置をリセット
			Ge3dPoint offset = Ge3dPoint.Zero - m_symbol.position.t;
			m_symbol.translateBy( ref offset );
			// After the translation the origin is at zero, so the position is reset to a new
			// matrix. The saved matrix then puts the symbol back in place.
			m_symbol.position = new Ge3dMatrix();

			m_symbol.size = m_symbol.size * scale;

			// 元の位置に戻す
			m_symbol.transformBy( matrix );

			// Generated repeat items are removed before textures are fitted, and they are rebuilt
			// only after the pitches have been scaled.
			deleteRepeated();
			fitTexture( m_symbol );

			// 繰り返しのピッチも拡大縮小する
			List<GbRepeat> repeats = new List<GbRepeat>();
			GetRepeats( m_symbol , repeats );
			for ( int i = 0; i < repeats.Count; ++i )
			{
				// Pitches scale with the geometry; for example, pitch 3 with scale 2 becomes 6.
				// applyRepeat then regenerates the copies at the new spacing.
				repeats[ i ].pitch = repeats[ i ].pitch * scale;
			}

			applyRepeat();
		}


		/// <summary>
		/// 特定属性のオブジェクトを拡大縮小する
		/// </summary>
		/// <param name="scale">拡大率</param>
		private void scaleFlaggedObjects( Ge3dPoint scale )
		{
			List<GbObject> ary = new List<GbObject>();
			// Collects every object whose parametricFlag has bit 2 set. GbRepeat objects are
			// skipped in the loop below.
			GetObjectByParametricFlag( m_symbol , (ParametricFlag)2 , ary );

			int count = ary.Count;
			for ( int i = 0; i < count; ++i )
			{
				GbObject obj = ary[ i ];
				if ( obj is GbRepeat ) continue;

				// 代表点が動かないように拡大縮小する
				Ge3dPoint samplePoint = obj.getSamplePoint();
				Ge3dPoint scaledPoint = samplePoint;
				Ge3dMatrix matrix = Ge3dMatrix.Scale( ref scale );
				scaledPoint.transformBy( matrix );
				// The offset cancels how far the scale moves the sample point. For example, with
				// scale 2, a sample at (3,0,0) scales to (6,0,0) and the offset is (-3,0,0).
				Ge3dPoint offset = samplePoint - scaledPoint;
				matrix.product( Ge3dMatrix.Translate( ref offset ) );
				obj.transformBy( matrix );
			}
		}


		/// <summary>
		/// パーツ中の繰り返しを実行する
		/// </summary>
		private void applyRepeat()
		{
			GbParts parts = m_parts;
			// With no parts there is nothing to regenerate.
			if ( parts == null ) return;

			foreach ( GbEntity e in parts ) applyRepeat( e );
		}


		/// <summary>
		/// 繰り返しを再帰的に実行する
		/// </summary>
		/// <param name="entity">エンティティ</param>
		private void applyRepeat( GbEntity entity )
		{
			GbRepeat repeat = entity as GbRepeat;
			// A repeat runs doRepeat before its own children are visited, when it is a composite.
			if ( repeat != null ) repeat.doRepeat();

			if ( !entity.isComposite() ) return;
			foreach ( GbEntity e in (GbComposite)entity )
			{
				// サブパーツを再帰的確認
				applyRepeat( e );
			}
		}


		/// <summary>
		/// 繰り返しで生成された要素を再帰的に削除する
		/// </summary>
		/// <param name="entity">エンティティ</param>
		private void deleteRepeated( GbEntity entity )
		{
			// Generated items are disposed outright. A GbRepeat clears its own output and is not
			// descended into, and other composites are walked from last to first.
			if ( entity is GbRepeated )
			{
				entity.Dispose();
				return;
			}

			GbRepeat repeat = entity as GbRepeat;
			if ( repeat != null )
			{
				repeat.deleteRepeated();
				return;
			}

			GbComposite composite = entity as GbComposite;
			if ( composite == null ) return;
			foreach ( GbEntity e in composite.GetReverseOrder() )
			{
				// サブパーツを再帰的確認
				deleteRepeated( e );
			}
		}


		/// <summary>
		/// モーションを再帰的に実行する
		/// </summary>
		/// <param name="entity">エンティティ</param>
		private void setMotion( GbEntity entity )
		{
			GbMotion motion = entity as GbMotion;
			// Every GbMotion in the tree receives the same motionNumber and motionParam from the
			// held symbol.
			if ( motion != null ) motion.doMotion( m_symbol.motionNumber , m_symbol.motionParam );

			if ( !entity.isComposite() ) return;
			foreach ( GbEntity e in (GbComposite)entity )
			{
				// サブパーツを再帰的確認
				setMotion( e );
			}
		}


		/// <summary>
		/// テクスチャを再帰的にフィッティングする
		/// </summary>
		/// <param name="entity">エンティティ</param>
		private void fitTexture( GbEntity entity )
		{
			// An entity with a texture ends the descent, even when fitting is off, so its children
			// are never fitted separately.
			if ( entity.texture != null )
			{
				if ( entity.texture.isFitting ) entity.texture.doFitting( entity );
			}
			else if ( entity.isComposite() )
			{
				foreach ( GbEntity e in (GbComposite)entity )
				{
					// サブパーツを再帰的確認
					fitTexture( e );
				}
			}
		}


		/// <summary>
		/// シンボルの拡大縮小をして
		/// 限界値のチェックをする
		/// </summary>
		/// <param name="size">大きさ</param>
		/// <param name="overCheck">限界値チェック有効</param>
		/// <returns></returns>
		private GbSymbol resizeSymbol( Ge3dPoint size , bool overCheck )
		{
			// 繰り返し体の重複要素を削除
			deleteRepeated();

			// rtn always ends up non-null: it is either a stretched clone or, as a last fallback,
			// a plain clone.
			GbSymbol rtn = null;

			Ge3dPoint upperSize;

			// 4回回転までチェックをして、回転対処可能のときは対処
			uint count;
			byte n = m_symbol.turn;
			if ( n != 0 )
			{
				// Turns the symbol forward until turn is 0. For example, n=1 takes three calls,
				// 1→2→3→0.
				for ( count = (uint)( 4 - n ) ; 0 < count ; --count )
				{
					doTurn();
				}
			}

			// 数値を掛けたとき用
			Ge3dPoint orgAnker = m_symbol.position.t;

			// Without overCheck, stretchSymbol returns null only when the symbol has no plain
			// marked lines.
			rtn = stretchSymbol( size , overCheck );

			if ( rtn == null )
			{	// チェックに失敗したとき(サイズが小さかったり、回転が多かったり)
				if ( overCheck )
				{
					// Zサイズまで抜けるかを確認
					Ge3dPoint symbolSize = m_symbol.size;
					// The retries keep some axes at their current size, in this order: Z, Y, X,
					// XZ, YZ, XY. For example, a target of (100,50,30) with a current size of
					// (80,40,20) is retried first as (100,50,20).
					upperSize = size;
					upperSize.z = symbolSize.z;
					// Zチェック
					rtn = stretchSymbol( upperSize , overCheck );

					if ( rtn == null )
					{		// Zサイズでも収まらない場合はYチェック
						upperSize.set( ref size );
						upperSize.y = symbolSize.y;
						rtn = stretchSymbol( upperSize , overCheck );

						if ( rtn == null )
						{	// Yでもダメな場合はXチェック
							upperSize.set( ref size );
							upperSize.x = symbolSize.x;
							rtn = stretchSymbol( upperSize , overCheck );
						}

						if ( rtn == null )
						{	// Xもダメな場合はXZ
							upperSize.set( ref size );
							upperSize.x = symbolSize.x;
							upperSize.z = symbolSize.z;
							rtn = stretchSymbol( upperSize , overCheck );
						}

						if ( rtn == null )
						{	// XZもダメな場合はYZ
							upperSize.set( ref size );
							upperSize.y = symbolSize.y;
							upperSize.z = symbolSize.z;
							rtn = stretchSymbol( upperSize , overCheck );
						}

						if ( rtn == null )
						{	// YZもダメな場合はXY
							upperSize.set( ref size );
							upperSize.x = symbolSize.x;
							upperSize.y = symbolSize.y;
							rtn = stretchSymbol( upperSize , overCheck );
						}
					}
				}

				// XYZも収まらない場合は限界値サイズを返す
				if ( rtn == null )
				{
					// If every combination fails, the fallback is an unstretched clone of the
					// unturned symbol.
					rtn = (GbSymbol)m_symbol.Clone();
				}
			}

			// シンボルと結合しているパーツの一時GbParametricを作成
			GbParametric parametric = new GbParametric( rtn );		// 新しくシンボルを読み込んで、そちらで再度動的を生成する

			// 繰り返しを生成しておく
			parametric.applyRepeat();

			// 動的をして、始点は左下に位置するので、左下が移動しないように表示位置を調整
			Ge3dPoint subtractPoint = orgAnker - rtn.position.t;
			// Moves rtn so that its origin matches the anchor taken after un-turning. This keeps
			// the bottom-left corner fixed while the size changes.
			rtn.translateBy( ref subtractPoint );

			// 元の回転状態に戻す
			uint j;
			var n2 = n;
			if ( 0 < n2 )
			{
				// Both this object and the new symbol's parametric are turned n times. Starting
				// from turn 0, this brings both back to turn n.
				for ( j = (uint)n2 ; 0 < j ; --j )
				{
					doTurn();
					parametric.doTurn();
				}
			}

			return rtn;
		}


		/// <summary>
		/// 拡大縮小をして
		/// 限界値チェック
		/// </summary>
		/// <param name="size">大きさ</param>
		/// <param name="overCheck">限界値チェック有効</param>
		/// <returns></returns>
		private GbSymbol stretchSymbol( Ge3dPoint size , bool overCheck )
		{
			int[] count = null;
			List<List<Ge3dPolyline>> polylineArray = null;

			// シンボルを複製して、単位変換した情報を取得
			GbSymbol symbol = (GbSymbol)m_symbol.Clone();

			// transposeMatrix is the original position, used to move the clone back at the end.
			// The clone is stretched in local coordinates.
			Ge3dMatrix transposeMatrix = m_symbol.position;
			Ge3dMatrix matrix = m_symbol.position.transposedCopy();
			symbol.transformBy( matrix );							// シンボルの変換

			// 大きさの差分を算出
			Ge3dPoint symbolSize = m_symbol.size;
			// This is the per-axis amount to stretch. For example, (100,50,30) minus (80,40,20)
			// gives (20,10,10).
			Ge3dPoint subtract = size - symbolSize;

			// シンボル中の動的属性を数える
			count = null;
			// A symbol with no plain marked lines cannot be stretched, so its clone is disposed
			// and null is returned.
			if ( false == CountParametricLine( symbol , ref count , true ) )
			{
				if ( symbol != null ) symbol.Dispose();
				return null;
			}

			// シンボル中の動的属性をListに格納する
			polylineArray = null;
			GetParametricLines( symbol , ref polylineArray , true );

			var subParametric = new GbParametric( symbol );		// シンボルからパーツ取得

			// 動的制限値に適応させつつ、線分の適応伸縮比率を留意しておく
			var param = new GbParametricParam();
			param.lines = polylineArray;
			param.count = count;
			param.checkOver = overCheck;
			bool ret = subParametric.stretchLines( subtract , param );
			// A failed stretch is rejected only when overCheck is set. Otherwise the clone is
			// returned whatever the result.
			if ( !ret && overCheck )
			{
				if ( symbol != null ) symbol.Dispose();
				return null;
			}

			// シンボルの位置を元の状態に戻す
			symbol.transformBy( transposeMatrix );

			return symbol;
		}


		/// <summary>
		/// タイプ別にオブジェクトの集合を取得する
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="type">抽出したいタイプ</param>
		/// <param name="ary">抽出したオブジェクト集合(参照返し)</param>
		public static void GetObjectByParametricType( GbEntity entity , ParametricType type , List<GbObject> ary )
		{
			// Composites are added as well as leaves when their type matches, and their children
			// are still searched.
			if ( entity.parametricType == type ) ary.Add( entity );	// 判定

			if ( !entity.isComposite() ) return;
			foreach ( GbEntity e in (GbComposite)entity )
			{
				// サブパーツを再帰的確認
				GetObjectByParametricType( e , type , ary );
			}
		}


		/// <summary>
		/// モーションから応じて実行する関数を求める
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="ary"></param>
		public static void GetMotionNumbers( GbEntity entity , List<byte> ary )
		{
			GbMotion motion = entity as GbMotion;
			if ( motion != null ) motion.getMotionNumbers( ary );

			if ( !entity.isComposite() ) return;
			foreach ( GbEntity e in (GbComposite)entity )
			{
				// サブパーツを再帰的確認
				GetMotionNumbers( e , ary );
			}
		}


		/// <summary>
		/// 動的線分の本数を数える
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="count">カウント</param>
		/// <param name="getEqual">等しいポリラインを取得するか</param>
		/// <returns></returns>
		public static bool CountParametricLine( GbEntity entity , ref int[] count , bool getEqual )
		{
			// Indices 0 to 2 count plain x, y and z lines, and 3 to 5 count flagged lines when
			// getEqual is set.
			count = new int[ 6 ];						// 出力の入れ物を確保
			for ( int i = 0; i < 6; ++i ) count[ i ] = 0;

			CountLines( entity , count , getEqual );				// 再帰で属性集計。ポリラインの数を数える

			// 1つでもカウントしていたら、true
			var c1 = count[ 0 ];
			var c2 = count[ 1 ];
			var c3 = count[ 2 ];
			// Only plain lines decide the result. For example, {0,0,0,2,0,0} returns false even
			// though two flagged x lines exist.
			if ( c1 < 1 && c2 < 1 && c3 < 1 ) return false;
			return true;
		}


		/// <summary>
		/// 特定属性のオブジェクトを集める
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="type">エンティティの種類</param>
		/// <param name="ary">オブジェクト配列</param>
		private static void GetObjectByParametricFlag( GbEntity entity , ParametricFlag type , List<GbObject> ary )
		{
			byte f = entity.parametricFlag;
			// Matches when any bit of type is set in the flag, not only when the flag equals type.
			if ( 0 != ( f & (byte)type ) ) ary.Add( entity );

			if ( !entity.isComposite() ) return;
			foreach ( GbEntity e in (GbComposite)entity )
			{
				// サブパーツを再帰的確認
				GetObjectByParametricFlag( e , type , ary );
			}
		}


		/// <summary>
		/// 繰り返し要素を探す
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="ary">オブジェクト配列</param>
		private static void GetRepeats( GbEntity entity , List<GbRepeat> ary )
		{
			GbRepeat repeat = entity as GbRepeat;
			if ( repeat != null ) ary.Add( repeat );

			if ( !entity.isComposite() ) return;
			foreach ( GbEntity e in (GbComposite)entity )
			{
				// サブパーツを再帰的確認
				GetRepeats( e , ary );
			}
		}


		/// <summary>
		/// 動的の線の本数を足してカウントする
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="count">カウント数</param>
		/// <param name="getEqual">等しい属性を数えるどうか</param>
		private static void CountLines( GbEntity entity , int[] count , bool getEqual )
		{
			// A polyline is counted and never descended into. Types other than 1 to 3 are ignored,
			// and composites are searched recursively.
			if ( entity.isPolyline() )			// ポリライン以外なら処理を行わない
			{
				ParametricType type = entity.parametricType;			// ポリラインに合った動的の属性集計
				// With getEqual false, flagged lines fall into the plain buckets 0 to 2.
				if ( getEqual && 0 != ( entity.parametricFlag & 1 ) )	// 等しい比率
				{
					switch ( (byte)type )
					{
					case 1:			// x方向
						count[ 3 ]++;
						break;
					case 2:			// y方向
						count[ 4 ]++;
						break;
					case 3:			// z方向
						count[ 5 ]++;
						break;
					}
				}
				else
				{
					switch ( (byte)type )
					{
					case 1:			// x方向
						count[ 0 ]++;
						break;
					case 2:			// y方向
						count[ 1 ]++;
						break;
					case 3:			// z方向
						count[ 2 ]++;
						break;
					}
				}
			}
			else if ( entity.isComposite() )
			{
				// サブパーツを再帰的確認
				foreach ( GbEntity e in (GbComposite)entity )
				{
					CountLines( e , count , getEqual );
				}
			}
		}


		/// <summary>
		/// 動的の線分を集める
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="ary">線分配列</param>
		/// <param name="getEqual">等しいポリラインも対象とするどうか</param>
		private static void GetParametricLines( GbEntity entity, ref List<List<Ge3dPolyline>> ary, bool getEqual )
		{
			ary = new List<List<Ge3dPolyline>>( 6 );

			// The do-while adds one list for each n from 6 down to 1, giving exactly six empty
			// buckets.
			uint n = 6;

			do
			{
				ary.Add( new List<Ge3dPolyline>() );
			} while( 0 < --n );

			CollectParametricLines( entity, ary, getEqual );
		}


		/// <summary>
		/// 動的の線分を方向別に再帰的に集める
		/// </summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="ary">線分配列</param>
		/// <param name="getEqual">等しいポリラインも対象とするどうか</param>
		private static void CollectParametricLines( GbEntity entity, List<List<Ge3dPolyline>> ary, bool getEqual )
		{
			if ( entity.isPolyline() )         // ポリライン以外なら処理を行わない
			{
				int n;
				ParametricType type = entity.parametricType;             // ポリラインに合った動的の属性集計
				// Uses the same bucket rule as CountLines, so ary[i] lines up with count[i] in
				// stretchSymbol.
				if ( getEqual && 0 != ( entity.parametricFlag & 1 ) )     // 等しい比率
				{
					switch ( (byte)type )
					{
					case 1:			// x方向
						n = 3;
						break;
					case 2:			// y方向
						n = 4;
						break;
					case 3:			// z方向
						n = 5;
						break;
					default:
						return;
					}
				}
				else
				{
					switch ( (byte)type )
					{
					case 1:			// x方向
						n = 0;
						break;
					case 2:			// y方向
						n = 1;
						break;
					case 3:			// z方向
						n = 2;
						break;
					default:
						return;
					}
				}

				var t = entity as Gb3dPolyline;
				// The curve is added through an `as` cast, so a curve that is not a Ge3dPolyline
				// is added as null.
				ary[ n ].Add( t.curve as Ge3dPolyline );
			}
			else if ( entity.isComposite() )
			{
				// サブパーツを再帰的確認
				foreach ( GbEntity e in (GbComposite)entity )
				{
					CollectParametricLines( e, ary, getEqual );
				}
			}
		}
	}
}
