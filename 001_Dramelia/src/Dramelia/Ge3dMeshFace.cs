/*
 * Models one face of a polygon mesh, or an inner loop (hole) of one, as zero-based index lists
 * into the owning Ge3dMesh's vertices, edges and faces. It also keeps lazily built caches of the
 * outline polyline, UV polyline, plane and area. A loop is a face whose parent number is set, and
 * the outer face lists its loops in lNos so that getPolyline3D adds their outlines as holes.
 * Topology edits (divisionBy, insVertexEdge, merge, addLoop, reversed, remove) rewrite the index
 * lists and clear the caches they affect, and checkStartVertex/normalizeStartVertex keep edge 0
 * joining vertex 0 to vertex 1. pushPull drives a mesh-wide extrusion, using m_ppFlag to tell
 * faces that existed before the call from new ones. Faces are saved either by the versioned
 * writeObject/readObject pair or by the length-prefixed writeToSpeed/readFromSpeed pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// 3次元メッシュの面を表すクラス
	/// </summary>
	public partial class Ge3dMeshFace : GeGeometry
	{
		/// <summary>
		/// Owning mesh; every index lookup (getEdge, getVertices, parentLoop and so on) goes
		/// through it, so it must be set before them; remove and postCopy reset it to null.
		/// </summary>
		private Ge3dMesh pMeshs=null;
		/// <summary>
		/// Position of this face in the owning mesh's faces list, or -1 while unplaced; loops store
		/// it as their parent number, and addLoop/parentLoop rely on it being current.
		/// </summary>
		private int mno=-1;

		// ループの場合、親の面の番号が入る
		private int parent=-1;

		/// <summary>
		/// 0開始のインデックス
		/// </summary>
		private List<int> vtxNos;
		/// <summary>
		/// Edge indices in ring order, aligned with vtxNos so that entry 0 joins vertex 0 and
		/// vertex 1, entry 1 joins vertex 1 and vertex 2, and so on.
		/// </summary>
		private List<int> eNos;
		/// <summary>
		/// Face indices of this face's loops; stays null until addLoop first creates it, and
		/// getLoops returns null rather than an empty list in that case.
		/// </summary>
		private List<int> lNos=null;
		/// <summary>
		/// Cached outline built by getPolyline3D; edits set it to null so the next call rebuilds it
		/// from the current vertex points.
		/// </summary>
		private Ge3dPolyline _pline=null;
		/// <summary>
		/// UV coordinates matched point for point with the outline, holes included; getUvMap drops
		/// it when the point counts no longer agree.
		/// </summary>
		private Ge2dPolyline _plineUVs=null;
		/// <summary>
		/// Cached plane built by getPlane from the outline; move clears it on every face touching a
		/// moved vertex.
		/// </summary>
		private Ge3dPlane _plane=null;
		/// <summary>
		/// Cached area, where 0 means "not computed", so getArea recomputes on every call for a
		/// face whose real area is zero.
		/// </summary>
		private double _area=0;
		/// <summary>
		/// pushPull sets it to 1 on every face that exists before the extrusion; faces made during
		/// the call are told apart by still holding 0, and merge carries a non-zero flag over from
		/// the absorbed face.
		/// </summary>
		public byte m_ppFlag=0;

		public Ge3dMeshFace Duplicate()
		{
			return (Ge3dMeshFace)Clone();
		}

		/// <summary>
		/// MemberwiseClone copies only references, so the clone shares the vertex, edge and loop
		/// lists and all caches with this face; an edit through either one shows in both.
		/// </summary>
		public Ge3dMeshFace clone()
		{
			return (Ge3dMeshFace)MemberwiseClone();
		}

		/// <summary>
		/// コンストラクタ（平面を指定）
		/// </summary>
		/// <param name="v"></param>
		/// <param name="e"></param>
		/// <param name="plane"></param>
		public Ge3dMeshFace(
			List<int> v,
			List<int> e,
			Ge3dPlane plane)
		{
			// The given lists are kept, not copied, so the caller hands over ownership and must
			// not reuse them for another face.
			vtxNos=v;
			eNos=e;
			lNos=null;
			_pline=null;
			_plineUVs=null;
			_plane=plane;
			_area=0;
			m_ppFlag=0;
			if(vtxNos==null){
				vtxNos=new List<int>();
			}
			if(eNos==null){
				eNos=new List<int>();
			}
			// The plane is cloned so this face can reverse or transform it alone; rebuildFromEdges
			// passes one plane to several new faces and depends on this.
			if(_plane!=null){
				Ge3dPlane p=(Ge3dPlane)_plane.Clone();
				_plane=p;
			}
		}

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		/// <param name="f"></param>
		public Ge3dMeshFace(Ge3dMeshFace f)
		{
			// Only the vertex and edge lists are copied; the mesh stays null and the index and
			// parent stay -1 from the field initializers, so the copy is detached until placed in
			// a mesh.
			vtxNos=new List<int>(f.vtxNos);
			eNos=new List<int>(f.eNos);
			lNos=null;
			_pline=null;
			_plineUVs=null;
			_area=0;
			m_ppFlag=0;
			_plane=null;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Ge3dMeshFace()
		{
			vtxNos=new List<int>();
			eNos=new List<int>();
			lNos=null;
			_pline=null;
			_plineUVs=null;
			_plane=null;
			_area=0;
			m_ppFlag=0;
		}

		/// <summary>
		/// 親のメッシュ
		/// </summary>
		public Ge3dMesh mesh{
			get{
				return pMeshs;
			}
			set{
				pMeshs=value;
			}
		}

		/// <summary>
		/// 境界ポリライン
		/// </summary>
		public Ge3dPolyline poly{
			get{
				return _pline;
			}
			set{
				_pline=value;
			}
		}

		/// <summary>
		/// UVポリライン
		/// </summary>
		public Ge2dPolyline uvs{
			get{
				return _plineUVs;
			}
			set{
				_plineUVs=value;
			}
		}


		/// <summary>
		/// 平面の方程式
		/// </summary>
		public Ge3dPlane plane {
			get{
				return _plane;
			}
			set{
				_plane=value;
			}
		}

		/// <summary>
		/// 面積
		/// </summary>
		public double area {
			get{
				return _area;
			}
			set{
				_area=value;
			}
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public int index{
			get{
				return mno;
			}
			set{
				mno=value;
			}
		}

		/// <summary>
		/// 親番号
		/// </summary>
		public int parentNo{
			get{
				return parent;
			}
			set{
				parent=value;
			}
		}

		/// <summary>
		/// 親を取得する
		/// </summary>
		public Ge3dMeshFace parentLoop{
			// Resolves the stored parent number through the mesh's faces list, so it needs pMeshs
			// set whenever parent is 0 or more.
			get{
				int i=parent;
				if(i<0) return null;
				return pMeshs.faces[i];
			}
			set{
				// Only the parent's index is kept, so the link names whichever face sits at that
				// position in the mesh's list.
				Debug.Assert(value.mno>=0);
				parent=value.mno;
			}
		}
		
		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public List<int> edgeNumbers{
			get{
				return eNos;
			}
			set{
				eNos=value;
			}
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public List<int> loopNumbers{
			get{
				return lNos;
			}
			set{
				lNos=value;
			}
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public List<int> vertexNumbers{
			get{
				return vtxNos;
			}
			set{
				vtxNos=value;
			}
		}


		// 以下　メッシュのプロパティ

		/// <summary>
		/// 0開始のインデックスでエッジを取得する
		/// インデックスエラー判定はしていない
		/// リストに入っているのは0開始で入る
		/// </summary>
		/// <param name="index"></param>
		public Ge3dMeshEdge getEdge(int index){
			// Two lookups: the position inside this face's ring picks an edge index, and that
			// index picks the edge in the mesh.
			return pMeshs.edges[eNos[index]];
		}

		/// <summary>
		/// 0開始のインデックスでループを取得する
		/// インデックスエラー判定はしていない
		/// リストに入っているのは0開始で入る
		/// </summary>
		/// <param name="index"></param>
		public Ge3dMeshFace getLoop(int index){
			return pMeshs.faces[lNos[index]];
		}

		/// <summary>
		/// 0開始のインデックスで頂点を取得する
		/// インデックスエラー判定はしていない
		/// リストに入っているのは0開始で入る
		/// </summary>
		/// <param name="index"></param>
		public Ge3dMeshVertex getVertex(int index){
			return pMeshs.vertices[vtxNos[index]];
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public List<Ge3dMeshEdge> getEdges(){
			List<Ge3dMeshEdge> l=new List<Ge3dMeshEdge>();
			foreach(int i in eNos){
				l.Add(pMeshs.edges[i]);
			}
			return l;
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public List<Ge3dMeshFace> getLoops(){
			// Returns a fresh list each call, so callers may remove loops from this face while
			// iterating the result.
			if(lNos==null) return null;
			List<Ge3dMeshFace> l=new List<Ge3dMeshFace>();
			foreach(int i in lNos){
				l.Add(pMeshs.faces[i]);
			}
			return l;
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public List<Ge3dMeshVertex> getVertices(){
			List<Ge3dMeshVertex> l=new List<Ge3dMeshVertex>();
			foreach(int i in vtxNos){
				l.Add(pMeshs.vertices[i]);
			}
			return l;
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public void addEdgeList(Ge3dMeshEdge e){
			Debug.Assert(e.index>=0);
			// Edges are appended at the end and duplicates are ignored; the end position matters
			// because the ring order of eNos must stay aligned with vtxNos.
			if(!this.eNos.Contains(e.index)){
				this.eNos.Add(e.index);
			}
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public void removeEdgeList(Ge3dMeshEdge e){
			Debug.Assert(e.index>=0);
			this.eNos.Remove(e.index);
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public void addLoopList(Ge3dMeshFace loop){
			Debug.Assert(loop.mno>=0);
			// Needs lNos to exist; addLoop creates the list before calling this.
			if(!this.lNos.Contains(loop.mno)){
				this.lNos.Add(loop.mno);
			}
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public void removeLoopList(Ge3dMeshFace loop){
			Debug.Assert(loop.mno>=0);
			if(lNos!=null){
				this.lNos.Remove(loop.mno);
			}
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public void addVertexList(Ge3dMeshVertex v){
			Debug.Assert(v.index>=0);
			if(!this.vtxNos.Contains(v.index)){
				this.vtxNos.Add(v.index);
			}
		}

		/// <summary>
		/// リストに入っているのは0開始で入る
		/// </summary>
		public void removeVertexList(Ge3dMeshVertex v){
			Debug.Assert(v.index>=0);
			this.vtxNos.Remove(v.index);
		}

		/// <summary>
		/// 共有するエッジのインデックスを取得する
		/// 0開始のインデックスを返す
		/// 戻り値<0でエラー
		/// </summary>
		/// <param name="f"></param>
		public int getSharedEdgeNumber(Ge3dMeshFace f){
			// Returns the first edge index found in both rings, comparing every pair, or -1 when
			// there is none; for example rings [3,8,5] and [9,5,2] give 5.
			foreach(int i in eNos){
				foreach(int j in f.eNos){
					if(i==j) return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// 他の面と共有する辺があるかどうか調べる
		/// </summary>
		/// <param name="f">調べる面</param>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasSharedEdge(Ge3dMeshFace f){
			return (getSharedEdgeNumber(f)>=0);
		}

		/// <summary>
		/// 共有するエッジか調べる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasEdge(Ge3dMeshEdge e){
			int i=e.index;
			foreach(int j in this.eNos){
				if(j==i) return true;
			}
			return false;
		}

		/// <summary>
		/// 共有する頂点か調べる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasVertex(Ge3dMeshVertex v){
			int i=v.index;
			foreach(int j in this.vtxNos){
				if(j==i) return true;
			}
			return false;
		}

		/// <summary>
		/// ループを持っているか調べる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasLoop(){
			// A list that exists but has been emptied by removeLoopList counts as having no loops.
			if(this.lNos!=null && this.lNos.Count>0) return true;
			return false;
		}

		/// <summary>
		/// リンクテスト
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool linkTest(){
			// Checks that the ring closes: every edge must list this face, edge 0 must be aligned
			// with vertex 0, and a walk from vertex 0 through opposite vertices must return to
			// vertex 0 within as many steps as there are vertices.
			int cei;
			Ge3dMeshVertex stvp;
			int j;
			List<Ge3dMeshEdge> el=getEdges();
			foreach(Ge3dMeshEdge e in el){
				// An edge that does not list this face breaks the face-edge link, so the test
				// fails at once.
				if(e.faceNumbers.Contains(this.mno) ) continue;
				return false;
			}

			// One realignment attempt is made before the test gives up.
			if(!checkStartVertex()){
				normalizeStartVertex();
				if(!checkStartVertex()){
					return false;
				}
			}

			getLoops();
			List<Ge3dMeshVertex> sl=getVertices();
			// The walk starts at edge 0 and vertex 0, so it needs at least one vertex and one
			// edge.
			Ge3dMeshEdge ce=el[0],oe;
			Ge3dMeshVertex sv=sl[0],stv=sv;
			bool rev=false;
			int edgeCount=sl.Count;
			cei=0;
			j=0;
			for(;;){
				// Moves to the far end of the current edge; null means the current vertex is not
				// on that edge and the ring is broken.
				stvp=ce.getOpposite(sv);
				if(stvp==null) return false;
				// Steps to the neighbouring edge in the current direction; if it does not touch
				// the new vertex, the direction flips and the step is taken the other way from the
				// position just tried.
				cei=nextEdgeIndex(cei, rev);
				oe=el[cei];
				if(oe.getOppositeVertexNumber(stvp)<0){
					rev = !rev;
					cei=nextEdgeIndex(cei, rev);
					oe=el[cei];	
				}
				sv=stvp;
				ce=oe;
				j++;
				// Taking more steps than there are vertices means the walk never got back to the
				// start.
				if(j > edgeCount){
					return false;
				}
				if(stvp==stv){
					return true;
				}
			}
		}

		/// <summary>
		/// 始点の頂点と最初のエッジが合っているか調べる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool checkStartVertex(){
			// Faces with fewer than two vertices pass. For vtxNos [4,7,9], an edge 0 joining 4 and
			// 7 passes, while one joining 9 and 4 fails.
			if(this.vtxNos.Count>1){
				Ge3dMeshEdge eq=this.getEdge(0);
				Ge3dMeshVertex eqVertex=this.getVertex(0);
				if(eq.getOppositeVertexNumber(eqVertex)!=this.vtxNos[1]) return false;
			}
			return true;
		}

		/// <summary>
		/// 始点の頂点に合わせてエッジの並びを回転させる
		/// </summary>
		public void normalizeStartVertex(){
			// Rotates eNos left until edge 0 leads from vertex 0 to vertex 1, trying at most Count
			// times. With vtxNos [4,7,9] and edges [9-4, 4-7, 7-9], one rotation gives [4-7, 7-9,
			// 9-4]; if no edge fits, the list ends where it began.
			if(this.vtxNos.Count>1){
				Ge3dMeshEdge eq;
				int j;
				int eqlen;
				Ge3dMeshVertex eqVertex=this.getVertex(0);
				eqlen=this.eNos.Count;
				for(j=0;j<eqlen;j++){
					eq=getEdge(0);
					if(eq.getOppositeVertexNumber(eqVertex)==this.vtxNos[1]){
						break;
					}
					this.eNos.RemoveAt(0);
					this.eNos.Add(eq.index);
				}
			}
		}

		/// <summary>
		/// 法線ベクトルを取得する（平面情報が無い面に対して有効）
		/// </summary>
		public Ge3dPoint getVector()
		{
			// The normal is the plane's z axis; a face whose plane cannot be built yields the zero
			// vector, which later parallel checks must cope with.
			Ge3dPlane mt=getPlane();
			if(mt==null){
				//平面を作成する失敗
				return Ge3dPoint.Zero;
			}
			return mt.zVector;
		}

		/// <summary>
		/// エッジを安全に削除できるかを調べる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isSafeEdgeRemove(Ge3dMeshFace f, Ge3dMeshEdge e){
			// Only faces that both carry UVs are compared; otherwise removal is allowed.
			if(this._plineUVs!=null && f._plineUVs!=null){
				int i,j;
				int elen=this._plineUVs.pointCount;
				int olen=f._plineUVs.pointCount;
				// When every UV point of this face is zero, the face has no real mapping, so
				// removal is allowed.
				for(i=0;i<elen;i++){
					if(!this._plineUVs.points[i].isZero()){
						break;
					}
				}
				if(i>=elen){
					return true;
				}
				int myOHere,myOHere1,oOHere,oOHere1;
				// Positions of the edge's two ends in each ring are skipped in the comparison;
				// IndexOf gives -1 for an absent vertex, so nothing is skipped for it. UV point i
				// is taken to belong to vertex position i.
				myOHere=this.vtxNos.IndexOf(e.startVertexNo);
				myOHere1=this.vtxNos.IndexOf(e.endVertexNo);
				oOHere=f.vtxNos.IndexOf(e.startVertexNo);
				oOHere1=f.vtxNos.IndexOf(e.endVertexNo);
				for(i=0;i<elen;i++){
					if(i==myOHere || i==myOHere1) continue;
					for(j=0;j<olen;j++){
						if(j==oOHere || j==oOHere1) continue;
						// Any other UV point shared by the two faces means the mapping would
						// collide after the merge, so removal is refused.
						if(this._plineUVs.points[i].Equals(f._plineUVs.points[j])){
							return false;
						}
					}
				}
				return true;
			}
			return true;
		}

		/// <summary>
		/// 複製後の処理を行なう
		/// </summary>
		public override StObject postCopy(){
			// Makes a copied face independent: it is detached from any mesh, given its own index
			// lists and cloned caches, and keeps its parent number.
			pMeshs=null;
			mno=-1;
			vtxNos=new List<int>(vtxNos);
			eNos=new List<int>(eNos);
			if(lNos!=null){
				lNos=new List<int>(lNos);
			}
			if(_pline!=null){
				Ge3dPolyline p=(Ge3dPolyline)_pline.Clone();
				_pline=p;
			}
			if(_plineUVs!=null){
				Ge2dPolyline p=(Ge2dPolyline)_plineUVs.Clone();
				_plineUVs=p;
			}
			if(_plane!=null){
				Ge3dPlane p=(Ge3dPlane)_plane.Clone();
				_plane=p;
			}
			return this;
		}

		/// <summary>
		/// ループかどうかを返す
		/// </summary>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isLoop(){
			// Loop and face are told apart only by the parent number, so the two methods always
			// give opposite answers.
			return (parent!=-1);
		}

		/// <summary>
		/// 図形かどうかを返す
		/// </summary>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isFace(){
			return (parent==-1);
		}

		/// <summary>
		/// 面積取得（2Dポリライン）
		/// </summary>
		public double getArea(){
			// The area comes from the outline flattened into the plane's frame; getPolyline2D
			// reads _plane directly, so a plane must already be present, for example from getPlane
			// or the constructor.
			if(_area==0){
				_area=getPolyline2D().Area();
			}
			return _area;
		}

		/// <summary>
		/// 面の平面を取得する（面がXYに置かれて出来る平面）
		/// </summary>
		public Ge3dPlane getPlane(){
			if(_plane==null){
				// Builds the plane from the outline's local-to-world frame; when that frame is
				// null the plane stays null and is tried again on the next call.
				Ge3dMatrix eds=getPolyline3D().localToWorldMatrix();
				if(eds!=(Ge3dMatrix)null){
					_plane=new Ge3dPlane(eds);
				}
			}
			return _plane;
		}

		/// <summary>
		/// 面のポリラインでも2次元で取得する
		/// </summary>
		public Ge2dPolyline getPolyline2D(){
			Ge3dPolyline p=(Ge3dPolyline)getPolyline3D().Clone();
			// The transposed local-to-world matrix maps world points into the plane's frame, as
			// merge and rebuildFromEdges also do; the outline is cloned first so the cache is not
			// moved.
			Ge3dMatrix m=_plane.localToWorldMatrix().transposedCopy();
			p.transformBy(m);
			return new Ge2dPolyline(p);
		}

		/// <summary>
		/// 面のポリラインを出す
		/// 　指定の行列で逆変換して見ます。
		/// </summary>
		/// <param name="mWL"></param>
		public Ge2dPolyline getPolyline2D(Ge3dMatrix mWL){
			Ge3dPolyline p=(Ge3dPolyline)getPolyline3D().Clone();
			// The caller supplies the world-to-local matrix, as adjustMovingDistance does for a
			// frame aligned with the movement.
			p.transformBy(mWL);
			return new Ge2dPolyline(p);
		}

		/// <summary>
		/// 面のポリラインを出す
		/// </summary>
		public Ge3dPolyline getPolyline3D(){
			// The cached polyline itself is returned, so callers that transform it must clone it
			// first, as the other methods here do.
			if(_pline!=null) return _pline;
			int i,fh;
			Ge3dPolyline p;
			fh=this.vtxNos.Count;
			List<Ge3dPoint> vls=new List<Ge3dPoint>(fh);
			for(i=0;i<fh;i++){
				int vj=this.vtxNos[i];
				// Points follow vtxNos order, and the polyline is built closed, so the last vertex
				// joins back to the first.
				vls.Add(pMeshs.vertices[vj].point);
			}
			_pline=new Ge3dPolyline(vls.ToArray(),true);

			// ループの場合
			if(this.lNos!=null){
				foreach(Ge3dMeshFace f in getLoops()){
					p=(Ge3dPolyline)f.getPolyline3D().Clone();
					_pline.addHole(p);
				}
			}
			return _pline;
		}

		/// <summary>
		/// 平面で切断する（切断した平面情報もこの面が持っていれば新たに生成する分割面にコピーして渡す。）
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool divisionBy(Ge3dPlane plane)
		{
			// 中間点の切断
			foreach(Ge3dMeshEdge e in this.getEdges()){
				// Edges of this face are split by the plane first; the loop below then adds the
				// cut edges that lie in the plane.
				e.divisionBy(plane);
			}

			double ax;
			double ay;
			double az;
			double ad;
			ad=plane.Offset;
			ax=plane.NormalX;
			ay=plane.NormalY;
			az=plane.NormalZ;

			bool flag=false;
			// 新規の切断
			double zeroTorelance=Tolerance2.Tol;

			// The cloned outline is divided by the plane. Each side of each piece, including the
			// closing side from the last point back to the first, becomes a new mesh edge when
			// both of its ends are within tolerance of the plane. For the plane z=0, side
			// (0,0,0)-(1,0,0) gives distances 0 and 0 and is added, while (1,0,0)-(1,1,2) gives 0
			// and 2 and is skipped.
			List<Ge3dPolyline> rs=	new Ge3dPolygonDivider((Ge3dPolyline)getPolyline3D().Clone(),plane).doDivide1Result();
			if(rs!=null){
				foreach(Ge3dPolyline r in rs){
					int hpc=r.pointCount;
					int k;
					for(k=0;k<hpc;k++){
						Ge3dPoint sp,ep;
						int eIndex;
						if(k<hpc-1){
							eIndex=k+1;
						}else{
							eIndex=0;
						}
						sp=r.points[k];
						ep=r.points[eIndex];
						//両端が平面上にある場合はエッジを追加する
						double d=sp.y*ay + sp.x*ax + sp.z*az + ad;
						double dz=ep.y*ay + ep.x*ax + ep.z*az + ad;
						if(Math.Abs(d)<zeroTorelance){
							if(Math.Abs(dz)<zeroTorelance){
								this.pMeshs.addEdge(sp,ep);
								flag=true;
							}
							continue;
						}
					}
				}
			}
			// True when at least one cut edge was added to the mesh.
			return flag;
		}

		/// <summary>
		/// 片側で切断する
		/// ver2.2から
		/// </summary>
		/// <param name="v">追加する頂点</param>
		/// <param name="orgEdge">エッジ</param>
		/// <param name="newEdge">新しいエッジ</param>
		public void divisionBy(Ge3dMeshVertex v, Ge3dMeshEdge orgEdge, Ge3dMeshEdge newEdge)
		{
			// Inserts vertex v and newEdge into the rings next to orgEdge. If newEdge's end sits
			// straight after orgEdge's start (wrapping from last to first), the new items go after
			// that position; otherwise they go before it.
			int vls=this.vtxNos.Count;
			int i,j;
			bool forwarded=true;
			int afterIndex,backIndex;
			afterIndex=this.vtxNos.IndexOf(orgEdge.startVertexNo);
			backIndex=this.vtxNos.IndexOf(newEdge.endVertexNo);
			forwarded=true;
			// For vtxNos [0,1,2], orgEdge starting at 1 and newEdge ending at 2: positions 1 and 2
			// are adjacent, so v goes after 1 and the ring becomes [0,1,v,2].
			if(afterIndex+1==backIndex){
				forwarded=false;
			}else if(backIndex==0 && afterIndex==vls-1){
				forwarded=false;
			}

			for(i=0;i<vls;i++){
				if(orgEdge.startVertexNo==this.vtxNos[i]){
					int idx;
					idx=i;
					if(!forwarded){
						idx++;
					}
					if(idx>=0){
						// Position 0 or one past the end both mean "before vertex 0" in a closed
						// ring, so v is appended.
						if(idx<=0 || idx>=vls){
							this.vtxNos.Add(v.index);
						}else{
							this.vtxNos.Insert(idx,v.index);
						}
						// 新しいエッジインデックスを挿入
						int eIdx=-1;
						vls=this.eNos.Count;
						for(j=0;j<vls;j++){
							if(orgEdge.index==this.eNos[j]){
								eIdx=j;
								if(!forwarded){
									eIdx++;
								}
								break;
							}
						}
						// When orgEdge is the last edge and the insert goes after it, the position
						// equals the count and newEdge is appended.
						if(eIdx<vls){
							this.eNos.Insert(eIdx,newEdge.index);
						}else{
							this.eNos.Add(newEdge.index);
						}
						// The outline and area no longer match the rings, so they are cleared and
						// edge 0 is realigned with vertex 0.
						_pline=null;
						_area=0;
						if(!checkStartVertex()){
							normalizeStartVertex();
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// ループを追加する
		/// </summary>
		public void addLoop(Ge3dMeshFace f){
			// The loop list is created on first use, the loop is detached from any earlier parent,
			// and it then takes this face's index as its parent, so this face must already be
			// placed in the mesh.
			if(this.lNos==null){
				this.lNos=new List<int>(1);
			}
			f.removeLoop();
			f.parent=this.mno;
			addLoopList(f);
			// The outline gains a hole and the UV polyline no longer matches it, so both caches
			// and the area are cleared.
			_pline=null;
			_plineUVs=null;
			_area=0;
		}

		/// <summary>
		/// このループを削除する
		/// </summary>
		public void removeLoop(){
			// Does nothing for an outer face; otherwise the parent drops this loop and clears its
			// outline and area, because the hole is gone.
			if(this.parent!=-1){
				Ge3dMeshFace p=parentLoop;
				p.removeLoopList(this);
				p._pline=null;
				p._area=0;
				parent=-1;
			}
		}


		/// <summary>
		/// 方向反転
		/// </summary>
		public void reversed(){
			int i;
			// Vertex 0 stays first and the rest run backwards, while edges are reversed in full.
			// For vertices [a,b,c,d] and edges [ab,bc,cd,da] this gives [a,d,c,b] and
			// [da,cd,bc,ab], so edge 0 still joins vertex 0 to vertex 1.
			int vls=vtxNos.Count;
			List<int> tmpVtxNos=new List<int>(vls);
			tmpVtxNos.Add(vtxNos[0]);
			for(i=vls-1;i>0;i--){
				tmpVtxNos.Add(vtxNos[i]);
			}
			vtxNos=tmpVtxNos;

			vls=eNos.Count;
			List<int> tmpENos=new List<int>(vls);
			for(i=vls-1;i>=0;i--){
				tmpENos.Add(eNos[i]);
			}
			eNos=tmpENos;

			if(this.lNos!=null){
				// Loops are reversed too, so holes keep the opposite turning sense to the outer
				// ring.
				foreach(Ge3dMeshFace lf in getLoops()){
					lf.reversed();
				}
			}

			// The cached outline, UVs and plane are reversed in place rather than discarded.
			if(_pline!=null) _pline.reversed();
			if(_plineUVs!=null) _plineUVs.reversed();
			if(_plane!=null) _plane.reversed();
			checkStartVertex();
		}

		/// <summary>
		/// 削除する
		/// </summary>
		public void remove()
		{
			// A loop leaves its parent, while an outer face removes each of its loops first,
			// working from an array copy because removing changes lNos. Then every edge drops its
			// link to this face, and the mesh drops the face.
			if(pMeshs!=null){
				if(this.parent!=-1){
					removeLoop();
				}else if(this.lNos!=null){
					Ge3dMeshFace[] ls;
					ls=getLoops().ToArray();
					int j;
					for(j=0;j<ls.Length;j++){
						ls[j].remove();
					}
				}
				foreach(Ge3dMeshEdge e in getEdges()){
					e.removeFaceList(this);
				}
				pMeshs.removeFaceList(this);
			}
			// All fields are reset and the lists become null, so the face must not be used after
			// removal.
			pMeshs=null;
			mno=-1;
			parent=-1;
			vtxNos=null;
			eNos=null;
			lNos=null;
			_pline=null;
			_plineUVs=null;
			_plane=null;
			_area=0;
		}

		/// <summary>
		/// 移動
		/// </summary>
		public void move(Ge3dPoint v){
			// Moves this face's caches and loops, then the edges of the face and its loops, then
			// their vertices.
			this.translateBy(ref v);
			foreach(Ge3dMeshEdge e in this.getEdges()){
				e.translateBy(ref v);
			}
			if(this.lNos!=null){
				foreach(Ge3dMeshFace f in this.getLoops()){
					foreach(Ge3dMeshEdge e in f.getEdges()){
						e.translateBy(ref v);
					}
				}
			}

			foreach(Ge3dMeshVertex vx in this.getVertices()){
				vx.translateBy(ref v);
				// Every face touching a moved vertex loses its outline, plane and area, so
				// neighbouring faces rebuild from the new points.
				foreach(Ge3dMeshFace f in vx.getFaces()){
					f._pline=null;
					f._plane=null;
					f._area=0;
				}
			}

			if(this.lNos!=null){
				foreach(Ge3dMeshFace f in this.getLoops()){
					foreach(Ge3dMeshVertex vx in f.getVertices()){
						vx.translateBy(ref v);
						foreach(Ge3dMeshFace f2 in vx.getFaces()){
							f2._pline=null;
							f2._plane=null;
							f2._area=0;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// 押し出し
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool pushPull(Ge3dPoint v, [MarshalAs(UnmanagedType.U1)] bool addFace)
		{
			// Extrudes this face by v and rebuilds the mesh around the result; it returns false
			// only when the face has no mesh and true otherwise.
			Ge3dMesh m=pMeshs;
			int i;
			int mfCount;
			if(m==null) return false;
			// The plane is read before any topology change, because the cap plane below is this
			// plane moved by v.
			Ge3dPlane ma=getPlane();

			Ge3dPoint vn=v.unitVector();
			List<Ge3dMeshVertex> vl=getVertices();
			List<Ge3dMeshEdge> el=getEdges();
			List<Ge3dMeshFace> loopfs;
			// Loop vertices and edges are appended, so holes are extruded as well; the order of vl
			// fixes which offset vertex in vnl pairs with which original.
			if((loopfs=getLoops())!=null){
				foreach(Ge3dMeshFace loopf in loopfs){
					vl.AddRange(loopf.getVertices());
					el.AddRange(loopf.getEdges());
				}
			}

			// UV mapping is cleared on every face of the mesh, since the extrusion reshapes them.
			foreach(Ge3dMeshFace f in this.pMeshs.faces){
				f._plineUVs=null;
			}

			bool colFlg=false;
			// A vertex with fewer than three edges and fewer than two faces marks a free-standing
			// face; that case keeps the original face and flips new top faces.
			foreach(Ge3dMeshVertex v1 in vl){
				if(v1.edgeNumbers.Count<3 && v1.getFaces().Count<2){
					colFlg=true;
					break;
				}
			}

			// Every face existing now is marked 1; later steps treat faces still at 0 as made
			// during this call.
			foreach(Ge3dMeshFace f in m.faces){
				f.m_ppFlag=1;
			}

			// 上側
			List<Ge3dMeshVertex> vnl=new List<Ge3dMeshVertex>(vl.Count);
			// One offset vertex per original vertex, at the same position i in vnl.
			foreach(Ge3dMeshVertex vf in vl){
				Ge3dPoint np=vf.point+v;
				vnl.Add(m.createVertex(np));
			}
			
			List<Ge3dMeshEdge> enl=new List<Ge3dMeshEdge>(vl.Count);

			// Top edges: each original edge is offset by v and run end to start, split by
			// divisionEdge into pieces, and each piece becomes an edge from which createFaces
			// builds the faces it closes.
			foreach(Ge3dMeshEdge e1 in el){
				int fw=this.isForwardEdge(e1);
				Ge3dPoint sp=e1.endVertex.point+v;
				Ge3dPoint ep=e1.startVertex.point+v;
				List<Ge3dCurve> s=m.divisionEdge(ep,sp);
				if(s!=null){
					foreach(Ge3dCurve crv in s){
						Ge3dPoint st=crv.startPoint;
						Ge3dMeshVertex sv=m.createVertex(st);
						Ge3dPoint et=crv.endPoint;
						Ge3dMeshVertex ev=m.createVertex(et);
						Ge3dMeshEdge nav=m.createEdge(sv,ev);
						enl.Add(nav);
						List<Ge3dMeshFace> nfs=m.createFaces(nav);
						if(nfs!=null){
							HashSet<Ge3dMeshFace> daps=m.getDuplicateFaces(nfs);
							// A single new face is flipped for a free-standing face, or when it
							// runs the new edge in a different direction than this face ran the
							// original edge; several new faces are oriented together by
							// adjustFaceClockwise.
							if(nfs.Count==1){
								if(colFlg){
									nfs[0].reversed();
								}else if(fw!=nfs[0].isForwardEdge(nav)){
									nfs[0].reversed();
								}
							}else{
								m.adjustFaceClockwise(nfs,daps);
							}
							m.addFaces(nfs,daps);
						}
					}
				}
			}
			
			// 横面
			for(i=0;i<vl.Count;i++){
				Ge3dMeshEdge ef;
				Ge3dPoint sp=vl[i].point;
				Ge3dPoint ep=vnl[i].point;
				List<Ge3dCurve> s=m.divisionEdge(sp,ep);
				if(s!=null){
					foreach(Ge3dCurve crv in s){
						Ge3dPoint st=crv.startPoint;
						Ge3dMeshVertex sv=m.createVertex(st);
						Ge3dPoint et=crv.endPoint;
						Ge3dMeshVertex ev=m.createVertex(et);
						ef=m.createEdge(sv,ev);
						enl.Add(ef);
						List<Ge3dMeshFace> nfs=m.createFaces(ef);
						if(nfs!=null){
							HashSet<Ge3dMeshFace> daps=m.getDuplicateFaces(nfs);
							m.adjustFaceClockwise(nfs,daps);
							m.addFaces(nfs,daps);
						}
					}
				}
			}
			
			// Finds the cap face EDGEF: the outer face whose vertex set is nearest in size to the
			// offset vertices, with one set contained in the other. For 4 offset vertices, a face
			// holding those 4 gives difference 0 and ends the search, while a 5-vertex face
			// containing all 4 gives difference 1.
			Ge3dMeshFace EDGEF=null;
			int lsLen=m.faces.Count;
			int fsize=vnl.Count;
			int fleast=Int32.MaxValue;
			for(i=0;i<lsLen;i++){
				if(m.faces[i].parent!=-1) continue;
				int iVtxLen;
				List<Ge3dMeshVertex> lvtxs=m.faces[i].getVertices();
				iVtxLen=lvtxs.Count;

				int plus=fsize-iVtxLen;
				plus=Math.Abs(plus);
				if(plus<fleast){
					bool contained=true;
					if(fsize<iVtxLen){
						foreach(Ge3dMeshVertex vtx in vnl){
							if(!lvtxs.Contains(vtx)){
								contained=false;
								break;
							}
						}
					}else{
						foreach(Ge3dMeshVertex vtx in lvtxs){
							if(!vnl.Contains(vtx)){
								contained=false;
								break;
							}
						}
					}
					if(!contained) continue;
					EDGEF=m.faces[i];
					fleast = plus;
					if(plus==0){
						break;
					}
				}
			}
			
			// Unless the face is free-standing or addFace is set, the original face is removed,
			// then edges with fewer than two faces are removed, and so are edges between exactly
			// two faces with parallel normals, which would be seams inside one flat surface.
			if(!colFlg && !addFace){
				// 移動した大本の面を削除する
				this.remove();

				foreach(Ge3dMeshEdge e in el){
					// Edges already removed by an earlier step have index -1 and are skipped.
					if(e.index<0) continue;
					if(e.faceNumbers.Count<2){
						e.remove();
					}else if(e.faceNumbers.Count==2){
						List<Ge3dMeshFace> fl=e.getFaces();
						Ge3dPoint mp1=fl[1].getVector();
						Ge3dPoint mp2=fl[0].getVector();
						if(mp2.isParallel(ref mp1)){
							e.remove();
						}
					}
				}
				// A vertex left with exactly one edge would be a dangling spike, so that edge is
				// removed.
				foreach(Ge3dMeshVertex v1 in vl){
					List<Ge3dMeshEdge> vel=v1.getEdges();
					if(vel.Count==1){
						vel[0].remove();
					}
				}
			}
			
			// A new outer face with the same outer ring as a new loop duplicates that loop and is
			// removed; the count shrinks and j moves back when the removed face came before it.
			mfCount=m.faces.Count;
			for(int j=0;j<mfCount;j++){
				if(m.faces[j].parent==-1) continue;
				if(m.faces[j].m_ppFlag!=0) continue;
				for(i=0;i<mfCount;i++){
					if(m.faces[i].parent!=-1) continue;
					if(m.faces[i].m_ppFlag!=0) continue;
					if(m.faces[j].equalTopologyOuterLoopOnly(m.faces[i])){
						m.faces[i].remove();
						mfCount--;
						if(i<j){
							j--;
						}
					}
				}
			}
			
			// 押し出し面の上下を逆転する
			Ge3dPlane nm=(Ge3dPlane)ma.Clone();
			nm.translateBy(ref v);
			Ge3dPoint nmz=nm.zVector;
			if(!nmz.isEqualVector(ref vn)){
				nm.reversed();
			}

			if(EDGEF!=null){
				int k;
				int li;
				// Walks backwards because remove takes faces out of m.faces. New outer faces,
				// other than EDGEF, that are parallel to the push and lie within 0.0001 of the cap
				// plane are removed.
				for(li=m.faces.Count-1;li>=0;li--){
					Ge3dMeshFace f = m.faces[li];
					if(f!=EDGEF && f.parent==-1 && f.m_ppFlag==0){
						Ge3dPoint fvec=f.getVector();
						if(vn.isParallel(ref fvec)){
							Ge3dPoint op=f.getPlane().location;
							double d=Math.Abs(nm.distance(ref op));
							if(d<0.0001){
								f.remove();
							}
						}
					}
				}

				for(li=m.faces.Count-1;li>=0;li--){
					Ge3dMeshFace f = m.faces[li];
					if(f!=EDGEF && f.parent==-1 && f.m_ppFlag==0 ){
						List<Ge3dMeshVertex> fvs=f.getVertices();
						if(fvs.Count<1) continue;
						// k collects 1 for a vertex on the cap plane and 2 for one on its positive
						// side, and stops with 4 at the first vertex below. Distances 0 and 0.5
						// give 3 and the face is removed; 0 and 0 give 1 and it is kept; 0.5 then
						// -1 gives 6 and it is kept.
						k=0;
						foreach(Ge3dMeshVertex fv in fvs){
							double d=nm.distance(ref fv.point);
							if(Math.Abs(d)<0.0001){
								k|=1;
							}else if(d>0){
								k|=2;
							}else{
								k|=4;
								break;
							}
						}
						if(k==2 || k==3){
							f.remove();
						}
					}
				}

				// A cap face that existed before the extrusion is removed.
				if(EDGEF.m_ppFlag==1){
					EDGEF.remove();
				}
			}

			// New edges that ended up with no face are removed.
			foreach(Ge3dMeshEdge ee in enl){
				if(ee.index<0) continue;
				if(ee.faceNumbers.Count<1){
					ee.remove();									
				}
			}

			// Neighbouring faces with consistent orientation run a shared edge in opposite
			// directions. A new outer face that runs an edge with fewer than three faces the same
			// way as an existing face is reversed and then marked 1, so later faces compare
			// against it.
			foreach(Ge3dMeshFace f in m.faces){
				if(f.parent==-1 && f.m_ppFlag==0){
					bool found=false;
					foreach(Ge3dMeshEdge e in f.getEdges()){
						if(e.faceNumbers.Count<3){
							foreach(Ge3dMeshFace lf in e.getFaces()){
								if(f!=lf && lf.m_ppFlag==1){									
									if(f.isForwardEdge(e)==lf.isForwardEdge(e)){
										found=true;
										break;
									}
								}
							}
						}
						if(found) break;
					}
					if(found){
						f.reversed();
						f.m_ppFlag=1;
					}
				}
			}
			m.healing();
			
			return true;
		}

		/// <summary>
		/// 面を合体させる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool merge(Ge3dMeshFace face, Ge3dMeshEdge edge){

			// Merges face into this face across edge. It returns false when no ring can be built
			// or when no edge of this face survives in the new ring.
			int tolle=face.vtxNos.Count+this.vtxNos.Count;
			int tnolle=face.eNos.Count+this.eNos.Count;
			List<Ge3dMeshVertex> v=new List<Ge3dMeshVertex>(tolle);
			List<Ge3dMeshEdge> e=new List<Ge3dMeshEdge>(tnolle);
			// UV maps of both faces are combined; for a point present in both, the value from this
			// face wins.
			Dictionary<Ge3dPoint,Ge2dPoint> uvm=null;
			if(this._plineUVs!=null){
				uvm=this.getUvMap();
			}
			if(face._plineUVs!=null){
				Dictionary<Ge3dPoint,Ge2dPoint> tmp=
					face.getUvMap();
				if(uvm==null) uvm=tmp;
				else if(tmp!=null){
					foreach(KeyValuePair<Ge3dPoint,Ge2dPoint> px in tmp){
						Ge3dPoint pt=px.Key;
						if(!uvm.ContainsKey(pt)){
							Ge2dPoint pc=px.Value;
							Ge3dPoint pd=px.Key;
							uvm.Add(pd,pc);
						}
					}
				}
			}
			
			// The shared edge is put in the set first, so it is left out of the edge list, while
			// its end vertices are still collected through the other edges.
			HashSet<GeGeometry> cache=new HashSet<GeGeometry>();
			List<Ge3dMeshEdge> l=getEdges();
			l.AddRange(face.getEdges());
			cache.Add(edge);					
			foreach(Ge3dMeshEdge ex in l){
				Ge3dMeshVertex v1,v2;
				if(!cache.Contains(ex)){
					e.Add(ex);
					cache.Add(ex);
				}
				v1=ex.startVertex;
				if(!cache.Contains(v1)){
					v.Add(v1);
					cache.Add(v1);
				}
				v2=ex.endVertex;
				if(!cache.Contains(v2)){
					v.Add(v2);
					cache.Add(v2);
				}
			}

			Ge3dMatrix mWL=getPlane().localToWorldMatrix().transposedCopy();
			// Rings are built in this face's plane frame. When several come back, the one
			// containing the midpoint of the removed edge is chosen, or the first ring if none
			// contains it.
			List<List<Ge3dMeshVertex>> ml=MeshMakePolygon.Min(v,e,null,mWL);
			if(ml!=null){
				int ml_Count;
				ml_Count=ml.Count;
				if(ml_Count<1) return false;
				List<Ge3dMeshVertex> lpl=ml[0];
				if(ml_Count>1){
					Ge3dPoint mp1=(edge.startVertex.point+edge.endVertex.point)*0.5;
					int li=findContainingLoop(ml,mWL,mp1);
					lpl=ml[li];
				}

				int vlLen=lpl.Count;
				List<int> vl=new List<int>(vlLen);
				List<int> el=new List<int>(vlLen);
				int j;
				// Each pair of ring neighbours, including last back to first, is looked up as a
				// mesh edge; a pair with no edge adds nothing, so el can be shorter than vl.
				for(j=0;j<vlLen;j++){
					int s;
					if(j<vlLen-1){
						s=j+1;
					}else{
						s=0;
					}
					vl.Add(lpl[j].index);
					Ge3dMeshEdge edj=pMeshs.findEdge(lpl[j],lpl[s]);
					if(edj!=null){
						el.Add(edj.index);
					}
				}

				Ge3dMeshEdge eqv=null;
				int eqi=-1;
				// Finds the first edge of the new ring that already belonged to this face and
				// records its direction, so the orientation can be checked after the lists are
				// replaced.
				foreach(int eq in el){
					if(this.eNos.Contains(eq)){
						eqv=pMeshs.edges[eq];
						eqi=isForwardEdge(eqv);
						break;
					}
				}
				if(eqv==null) return false;				
				// Edges left inside the merged outline (run by both faces) drop their link to it.
				foreach(int eq in this.eNos){
					if(!el.Contains(eq)) pMeshs.edges[eq].removeFaceList(this);
				}
				// Edges kept in the new ring gain the link to this face; addFaceList is called for
				// every one of them, including those that already had it.
				this.vtxNos=vl;
				this.eNos=el;
				this._pline=null;
				foreach(int eq in el){
					pMeshs.edges[eq].addFaceList(this);
				}
				
				bool revf;
				// If the recorded edge now runs the other way, the merged face is reversed to keep
				// this face's original orientation.
				revf=(eqi!=isForwardEdge(eqv));
				
				// Loops of the absorbed face are moved over to this face.
				if(face.hasLoop()){
					foreach(Ge3dMeshFace lp in face.getLoops()){
						lp.removeLoop();
						this.addLoop(lp);
					}
				}
				
				if(revf){
					this.reversed();
				}

				// 仮に合体後の始点が元の面と違う場合を考慮して調整する
				if(!this.checkStartVertex()){
					this.normalizeStartVertex();
				}
				
				byte fl=face.m_ppFlag;
				if(fl!=0){
					this.m_ppFlag=fl;
				}

				// UVs are rebuilt by looking up each new outline point in the combined map.
				if(uvm!=null){
					this.applyUvMap(uvm);
				}
				
				return true;
			}
			return false;
		}

		/// <summary>
		/// メッシュ上の次のエッジを得る
		/// </summary>
		public Ge3dMeshEdge nextEdge(Ge3dMeshEdge edge)
		{
			// Cyclic successor in the ring, or null when the edge is not in this face; for eNos
			// [3,8,5], the edge after 5 is 3.
			int i;
			int len;
			len=this.eNos.Count;
			for(i=0;i<len;i++){
				if(this.eNos[i]==edge.index) break;
			}
			if(i>=len) return null;
			int tmpNext=i+1;
			int lenide;
			if(tmpNext>=len){
				lenide=0;
			}else{
				lenide=tmpNext;
			}
			int nextEdge=lenide;
			return pMeshs.edges[this.eNos[nextEdge]];
		}

		/// <summary>
		/// メッシュ上の前のエッジを得る
		/// </summary>
		public Ge3dMeshEdge prevEdge(Ge3dMeshEdge edge)
		{
			// Cyclic predecessor in the ring; for eNos [3,8,5], the edge before 3 is 5.
			int i;
			int len;
			len=this.eNos.Count;
			for(i=0;i<len;i++){
				if(this.eNos[i]==edge.index) break;
			}
			if(i>=len) return null;
			int tmpPrev=i-1;
			int prevIndex;
			if(tmpPrev>=0){
				prevIndex=tmpPrev;
			}else{
				prevIndex=len-1;
			}
			return pMeshs.edges[this.eNos[prevIndex]];
		}

		/// <summary>
		/// メッシュ上の次のエッジインデックスを得る
		/// </summary>
		public int nextEdgeIndex(int index, [MarshalAs(UnmanagedType.U1)] bool isRevert)
		{
			// One step through the ring positions, wrapping at both ends; with 4 edges, 3 forward
			// gives 0 and 0 backward gives 3.
			int len=this.eNos.Count;
			if(isRevert){
				index--;
			}else{
				index++;
			}
			int tmpMax=len-1;
			if(index>tmpMax){
				index=0;
			}else if(index<0){
				index=tmpMax;
			}
			return index;
		}

		/// <summary>
		/// 頂点とエッジを挿入する
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool insVertexEdge(Ge3dMeshVertex orgVertex, Ge3dMeshVertex newVertex, Ge3dMeshEdge newEdge, Ge3dMeshFace moveFace)
		{
			// Splits the corner at orgVertex: newEdge goes between the two ring edges that meet
			// there, and the edge that belongs to moveFace is re-pointed to newVertex. It returns
			// false when newEdge is already in the ring or no such corner exists.
			int vtxIns=orgVertex.index;
			int vtxIns1=newVertex.index;
			int i;
			Ge3dMeshEdge forwardE,backE;
			List<Ge3dMeshEdge> meshEList=getEdges();
			
			int oCount=meshEList.Count;
			for(i=0;i<oCount;i++){
				if(meshEList[i]==newEdge){
					return false;
				}
			}
			
			int mfIdx=moveFace.mno;
			// For vertices [a,b,c] and edges [ab,bc,ca] with orgVertex b, the pair (ab,bc) matches
			// at position 0 and newEdge is inserted at position 1, giving [ab,new,bc,ca].
			for(i=0;i<oCount;i++){
				int fi;
				if(i<oCount-1){
					fi=i+1;
				}else{
					fi=0;
				}
				forwardE=meshEList[i];
				backE=meshEList[fi];
				if((forwardE.startVertexNo==vtxIns || forwardE.endVertexNo==vtxIns)
				   &&(backE.startVertexNo==vtxIns || backE.endVertexNo==vtxIns)){
					// When the corner wraps from the last edge to the first, the new edge is
					// appended instead of inserted at position 0.
					if(fi==0){
						// リストに追加
						meshEList.Add(newEdge);
						this.addEdgeList(newEdge);
					}else{
						// リストに挿入
						meshEList.Insert(fi,newEdge);
						this.eNos.Insert(fi,newEdge.index);
					}
					newEdge.startVertex.addEdgeList(newEdge);
					newEdge.endVertex.addEdgeList(newEdge);
					newEdge.addFaceList(this);
					bool backed=false;
					foreach(int jfi in backE.faceNumbers){
						if(jfi==mfIdx){
							backed=true;
							break;
						}
					}
					// If the following edge belongs to moveFace, it is re-pointed to newVertex and
					// newVertex goes after orgVertex; in the example, bc becomes b'c and the
					// vertices become [a,b,b',c].
					if(backed){
						// 後ろのエッジを移動する面側の頂点につなぎ替える
						if(backE.startVertexNo==vtxIns){
							backE.startVertexNo=vtxIns1;
						}else{
							backE.endVertexNo=vtxIns1;
						}

						int maxcount=this.vtxNos.Count;
						for(int j=0;j<maxcount;j++){
							if(this.vtxNos[j]==vtxIns){
								if(j<maxcount-1){
									this.vtxNos.Insert(j+1,vtxIns1);
								}else{
									this.vtxNos.Add(vtxIns1);
								}
								break;
							}
						}
					}else{
						// 前のエッジを移動する面側の頂点につなぎ替える
						if(forwardE.startVertexNo==vtxIns){
							forwardE.startVertexNo=vtxIns1;
						}else{
							forwardE.endVertexNo=vtxIns1;
						}

						int vcount=this.vtxNos.Count;
						for(int j=0;j<vcount;j++){
							if(this.vtxNos[j]==vtxIns){
								this.vtxNos.Insert(j,vtxIns1);
								break;
							}
						}
					}

					// The edge ring changed, so edge 0 is realigned with vertex 0.
					normalizeStartVertex();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 2つの面の法線方向を調べて同じ方向の面か調べる
		/// ※ただし、面法線が逆方向だが表面ではない面に対しては機能しない
		/// 　例としてクロワッサンを想像してもらいたい
		/// 　クロワッサンで表裏ではない部分が接する面の場合は常に同じ方向のベクトルを返す
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool equalFaceNormal(Ge3dMeshFace f){
			// Finds how each face runs the shared edge: 1 if the edge's start is followed by its
			// end in the vertex ring, 2 if the order is the other way. Two consistently oriented
			// faces give opposite signs; for [a,b,c] and [b,a,d] sharing edge a-b, the signs are 1
			// and 2 and the result is true.
			int i,fEvh;
			List<int> fVtxNos;
			int sedge=getSharedEdgeNumber(f);
			if(sedge<0) return false;
			int edgeStV=this.mesh.edges[sedge].startVertexNo;
			int edgeEnV=this.mesh.edges[sedge].endVertexNo;
			int signM,signO;
			signM=signO=0;
			//自分の頂点を検索
			fEvh=this.vtxNos.Count;
			for(i=0;i<fEvh;i++){
				int tmp;
				if(i<fEvh-1){
					tmp=i+1;
				}else{
					tmp=0;
				}
				if(edgeStV==this.vtxNos[i] && edgeEnV==this.vtxNos[tmp]){
					signM=1;
					break;
				}else if(edgeStV==this.vtxNos[tmp] && edgeEnV==this.vtxNos[i]){
					signM=2;
					break;
				}
			}
			
			fVtxNos=f.vtxNos;
			fEvh=fVtxNos.Count;
			for(i=0;i<fEvh;i++){
				int tmp;
				if(i<fEvh-1){
					tmp=i+1;
				}else{
					tmp=0;
				}
				if(edgeStV==fVtxNos[i] && edgeEnV==fVtxNos[tmp]){
					signO=1;
					break;
				}else if(edgeStV==fVtxNos[tmp] && edgeEnV==fVtxNos[i]){
					signO=2;
					break;
				}
			}
			
			if(signM>0 && signO>0 && signM!=signO){
				return true;
			}
			return false;
		}

		/// <summary>
		/// 位相の等しい面かどうか調べる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool equalTopology(Ge3dMeshFace f){
			
			// A loop never matches an outer face, even when the rings are equal.
			if( (this.parent!=-1)!=(f.parent!=-1)){
				return false;
			}
			if(!equalTopologyOuterLoopOnly(f)) return false;

			bool isLoop=(this.parent!=-1);
			if(!isLoop){
				int ll,lo;
				if(this.lNos==null) ll=0;
				else ll=this.lNos.Count;

				if(f.lNos==null) lo=0;
				else lo=f.lNos.Count;
				if(ll!=lo) return false;

				// For outer faces, the loop index lists must have the same length and every loop
				// of f must appear in this face, in any order.
				if(ll>0){
					foreach(int i in f.lNos){
						if(!this.lNos.Contains(i)) return false;
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// 外周のループのみを対象にして位相が等しいかどうか調べる
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool equalTopologyOuterLoopOnly(Ge3dMeshFace f){
			// Compares rings as sets of the same size, ignoring order and start point; [1,2,3]
			// matches [3,1,2].
			if(this.vtxNos.Count!=f.vtxNos.Count) return false;
			if(this.eNos.Count!=f.eNos.Count) return false;
			foreach(int fi in f.vtxNos){
				if(!this.vtxNos.Contains(fi)){
					return false;
				}
			}

			foreach(int fe in f.eNos){
				if(!this.eNos.Contains(fe)){
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 複製を調べる
		/// </summary>
		public Ge3dMeshFace findDuplicateLoop(Ge3dMeshFace loop){
			// Looks among this face's other loops for one with the same outer ring as the given
			// loop.
			if(this.lNos!=null){
				foreach(Ge3dMeshFace lop in getLoops()){
					if(loop==lop) continue;
					if(lop.equalTopologyOuterLoopOnly(loop)){
						return lop;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 複製を調べる
		/// </summary>
		public Ge3dMeshEdge findDuplicateEdge(Ge3dMeshFace f){
			// Returns the first edge object found in both rings, or null.
			foreach(int i in this.eNos){
				foreach(int j in f.eNos){
					if(i==j) return this.pMeshs.edges[i];
				}
			}
			return null;
		}

		/// <summary>
		/// 接続しているループを合体させる
		/// </summary>
		public void mergeConnectedLoop(Ge3dMeshFace loop){
			// Merges the given loop with each sibling loop that shares an edge with it; after a
			// successful merge the shared edge drops the loop and the absorbed sibling is removed.
			// getLoops returns a copy, so removing siblings does not disturb the iteration.
			foreach(Ge3dMeshFace lop in getLoops()){
				if(loop==lop) continue;
				Ge3dMeshEdge e=loop.findDuplicateEdge(lop);
				if(e!=null){
					if(loop.merge(lop,e)){
						e.removeFaceList(loop);
						lop.remove();
					}
				}
			}
		}

		/// <summary>
		/// 指定のエッジを削除して、面を再構築する
		/// </summary>
		/// <param name="delEdge"></param>
		public List<Ge3dMeshFace> rebuildFromEdges(Ge3dMeshEdge delEdge)
		{
			List<Ge3dMeshVertex> vl;
			List<List<Ge3dMeshVertex>> mln;
			List<Ge3dMeshEdge> el;
			int mlLen;
			List<int> vtxses;
			List<int> els;
			List<Ge3dMeshFace> resColl;
			Ge3dPlane mtx;

			// Outer and loop vertices and edges are pooled, and every occurrence of delEdge is
			// taken out before new rings are searched for.
			vl=getVertices();
			el=getEdges();

			// ループの処理
			if(this.lNos!=null){
				foreach(Ge3dMeshFace lf in getLoops()){
					foreach(Ge3dMeshVertex v in lf.getVertices()){
						vl.Add(v);
					}
					foreach(Ge3dMeshEdge e in lf.getEdges()){
						el.Add(e);
					}
				}
			}

			while(el.Remove(delEdge)){

			}

			mtx=(Ge3dPlane)getPlane();
			Ge3dMatrix mWL=mtx.localToWorldMatrix().transposedCopy();

			// Rings are found in the plane frame. Each one becomes a new face sharing a clone of
			// this plane; the new faces are not added to the mesh, and each pair of ring
			// neighbours must be joined by a mesh edge for findEdge to resolve. It returns null
			// when no ring is found.
			mln=MeshMakePolygon.Min(vl,el,null,mWL);
			if(mln!=null && mln.Count>0){
				resColl=new List<Ge3dMeshFace>(mln.Count);
				foreach(List<Ge3dMeshVertex> mRes in mln){
					int j;
					mlLen=mRes.Count;
					vtxses=new List<int>(mlLen);
					els=new List<int>(mlLen);

					for(j=0;j<mlLen;j++){
						int s;
						if(j<mlLen-1){
							s=j+1;
						}else{
							s=0;
						}
						els.Add(
							this.mesh.findEdge(mRes[j],mRes[s]).index);
						vtxses.Add(mRes[j].index);
					}
					Ge3dMeshFace resf=new Ge3dMeshFace(vtxses,els,mtx);
					resColl.Add(resf);
				}
				return resColl;
			}
			return null;
		}


		/// <summary>
		/// 移動方向で他の面などに当たる場合は移動距離を短く調整する
		/// falseが返ってきたら移動できない
		/// </summary>
		/// <param name="rc"></param>
		/// <param name="vec"></param>
		/// <param name="oid"></param>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool adjustMovingDistance(GlRenderingContext rc, ref Ge3dPoint vec, int oid)
		{
			// Shortens vec so the face stops short of obstacles along the movement. It returns
			// false without a rendering context or mesh, or when a neighbour would overlap the
			// face head on.
			if(rc==null) return false;

			Ge3dMesh m=pMeshs;
			if(m==null) return false;

			Ge3dPoint fp;
			double ld=vec.length();

			List<Ge3dMeshVertex> vs=getVertices();

			fp=vec.unitVector();

			Ge3dPlane p=getPlane();

			double l=Double.PositiveInfinity;

			// Builds a frame whose w axis is the movement direction, with v set to w cross u, so
			// the transposed frame projects geometry along the movement.
			Ge3dMatrix mWL=p.localToWorldMatrix();
			if(!mWL.w.isEqualVector(ref fp)){
				mWL=(Ge3dMatrix)mWL.Clone();
				mWL.w=fp;
				Ge3dPoint f = Ge3dPoint.CrossProduct(ref mWL.w,ref mWL.u);
				mWL.v=f;
			}
			Ge3dMatrix mLW=mWL.transposedCopy();
			Ge2dPolyline tmpThisPL=this.getPolyline2D(mLW);

			// 他の面と垂直に重なる場合効かないように
			List<Ge3dMeshEdge> es=getEdges();
			// Neighbour outer faces, except those for which fp.isVertical holds against their
			// normal, are projected. When none of their points lies behind the face (z below
			// -1e-6) and their area exceeds 0.01, a union count from 1 to 4 with this face's
			// projection blocks the move.
			foreach(Ge3dMeshEdge e1 in es){
				foreach(Ge3dMeshFace eo in e1.getFaces()){
					if(eo==this || eo.parent!=-1) continue;
					Ge3dPoint otmp=eo.getVector();
					if(fp.isVertical(ref otmp)) continue;
					Ge3dPolyline otmpo=(Ge3dPolyline)eo.getPolyline3D().Clone();
					otmpo.transformBy(mLW);
					Ge3dPoint[] pls=otmpo.points;
					int i;
					int alen=pls.Length;
					for(i=0;i<alen;i++){
						Ge3dPoint pt=pls[i];
						if(pt.z<-1e-6) break;
					}
					if(i>=alen){
						Ge2dPolyline isopl=new Ge2dPolyline(otmpo);
						double a=isopl.Area();
						if(Math.Abs(a)>0.01){
							int iscount=0;
							var u=Ge2dSetOperation.Union(tmpThisPL,isopl,ref iscount);
							if(u!=null && iscount>0 && iscount<5){
								return false;
							}
						}
					}
				}
			}

			foreach(Ge3dMeshEdge e in es){
				// 交差検査
				Ge3dPoint v1;
				v1=(e.startVertex.point+e.endVertex.point)*0.5;
				PickingInfo pi;
				Ge3dPoint v4=new Ge3dPoint();
				v1.polar(ref fp,0.01);
				// A pick ray from the edge midpoint along the movement that hits another face of
				// the same object limits the distance to the hit distance plus 0.01, unless
				// fp.isVertical holds for that face's normal.
				pi=rc.sceneGraph.PickWorld(rc, v1,fp, ref v4);
				if( pi!=null && pi.oid==oid && pi.faceNo >=0){
					int othN=this.mno;
					if(pi.faceNo!=othN){
						// 移動の場合は面法線と重なるものは無視
						Ge3dPoint mp1=m.faces[pi.faceNo].getVector();
						if(!fp.isVertical(ref mp1)){
							double mp2=v1.distance(ref v4)+0.01;
							if(l>mp2) l=mp2;
						}
					}
				}

				// Frame with x along the edge and y along the movement. In it, y is the distance
				// travelled, and crossings of the edge line and of the box-bottom line with each
				// neighbour outline segment give candidates in (0, box.p1.y].
				Ge3dPoint v=e.getVector();
				Ge3dPoint vec2=fp;
				Ge3dPoint orth=Ge3dPoint.CrossProduct(ref v,ref vec2);
				Ge3dMatrix m1=new Ge3dMatrix(ref v,ref vec2,ref orth,ref e.startVertex.point);
				Ge3dMatrix m2=m1.transposedCopy();
				foreach(Ge3dMeshFace f in e.getFaces()){
					Ge3dPoint mp=f.getVector();
					if(!fp.isVertical(ref mp)) continue;
					Ge3dPoint edgeP=e.startVertex.point;
					edgeP.transformBy(m2);
					Ge3dPoint orgEdgeP=e.endVertex.point;
					orgEdgeP.transformBy(m2);
					Ge2dPolyline pl=f.getPolyline2D(m2);
					Ge2dBox box=new Ge2dBox();
					pl.boundingBox(box);
					Ge2dPoint o_sp=new Ge2dPoint(ref edgeP);
					Ge2dPoint o_ep=new Ge2dPoint(ref orgEdgeP);
					Ge2dPoint b_sp=new Ge2dPoint(edgeP.x,box.p1.y);
					Ge2dPoint b_ep=new Ge2dPoint(orgEdgeP.x,box.p1.y);
					Ge2dLine line=new Ge2dLine(ref o_sp,ref o_ep);
					Ge2dLine bottom=new Ge2dLine(ref b_sp,ref b_ep);
					for(int alen=pl.pointCount,i=0;i<alen;i++){
						int element1=(i<alen-1?(i+1):0);
						Ge2dPoint p1=pl.points[i];
						Ge2dPoint p2=pl.points[element1];
						Ge2dLine line2=new Ge2dLine(ref p1,ref p2);
						Ge2dPoint ip=new Ge2dPoint();
						//点と交差する点があったら
						if(line.intersectWith(line2, ref ip)){							
							double l1=ip.y;
							if(l1>0 && l1<=box.p1.y){
								if(l>l1){
									l=l1;
								}
							}
						}
						if(bottom.intersectWith(line2, ref ip)){							
							double l1=ip.y;
							if(l1>0 && l1<=box.p1.y){
								if(l>l1){
									l=l1;
								}
							}
						}
						double lc=p1.x;
						if(lc>0 && lc<o_ep.x){
							double l2=p1.y;
							if(l2>0 && l2<=box.p1.y){
								if(l>l2){
									l=l2;
								}
							}
						}
					}
				}
			}
			
			// For each vertex, the first connected edge pointing exactly along the movement caps
			// the distance at that edge's length.
			foreach(Ge3dMeshVertex vx in vs){
				List<Ge3dMeshEdge> rel=vx.getEdges();
				foreach(Ge3dMeshEdge oe in rel){
					Ge3dPoint ep=oe.getVector(vx);
					if(!fp.isEqualVector(ref ep)) continue;
					double dl=oe.getLength();
					if(l>dl){
						l=dl;
					}
					break;
				}
			}
			
			// vec keeps its direction and is only shortened; with ld 10 and l 3.5 its length
			// becomes 3.5, while l 12 or an infinite l leaves it unchanged.
			if(l>0 && l<ld){
				vec.setLength(l);
			}
			
			return true;
		}

		/// <summary>
		/// エッジと面の方向判定
		/// </summary>
		public int isForwardEdge(Ge3dMeshEdge edge){			
			// Returns 1 when the edge's end vertex is shared with the next edge in the ring (the
			// face runs it start to end) and 0 otherwise. An edge not in the outer ring is looked
			// for in the loops, and -1 means it was found nowhere.
			Ge3dMeshEdge nextE1=nextEdge(edge);
			if(nextE1==null){
				if(this.hasLoop()){
					foreach(Ge3dMeshFace lp in getLoops()){
						int z=lp.isForwardEdge(edge);
						if(z>=0) return z;
					}
				}
				return -1;
			}
			if(edge.endVertexNo==nextE1.startVertexNo || edge.endVertexNo==nextE1.endVertexNo){
				return 1;
			}
			return 0;

		}

		/// <summary>
		/// このフェースに関して拡張する
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="startIndex"></param>
		/// <param name="tol"></param>
		public void expand(GbGraphicsWork buffer, int startIndex, double tol){
			// A start index of 0 resets the buffer before the skinned outline is added to it.
			if(startIndex==0){
				buffer.initialize();
			}

			Ge3dPolyline pline=applySkinPolyline3D();
			if(pline!=null){
				pline.expand(buffer, startIndex, tol);
			}
		}

		/// <summary>
		/// ポリラインの座標とUV座標の対応を取得する
		/// </summary>
		/// <returns></returns>
		public Dictionary<Ge3dPoint, Ge2dPoint> getUvMap(){
			// Returns null when the face has no UVs, or when the outline no longer matches them.
			if(this._plineUVs==null) return null;
			return getUvMap(getPolyline3D());
		}

		/// <summary>
		/// スキニング処理したポリラインに対してUVポリラインを取得する
		/// </summary>
		/// <returns></returns>
		public Dictionary<Ge3dPoint, Ge2dPoint> getApplySkinUvMap(){
			if(this._plineUVs==null) return null;
			return getUvMap(applySkinPolyline3D());
		}

		/// <summary>
		/// ＸＹポリラインにUVポリラインをアプライする
		/// </summary>
		public void applyUvMap(Dictionary<Ge3dPoint, Ge2dPoint> uvMap){

			// The UV polyline is rebuilt from the current outline, then every point found in the
			// map, including hole points, takes its mapped UV; points without an entry keep
			// whatever the conversion from the outline gave them.
			if(uvMap!=null){
				Ge3dPolyline p;
				this._pline=getPolyline3D();
				this._plineUVs=new Ge2dPolyline(this._pline);
				int i,j;
				Ge2dPoint v=new Ge2dPoint();

				for(i=0;i<this._pline.pointCount;i++){
					if(uvMap.TryGetValue(this._pline.points[i], out v)){
						this._plineUVs.points[i]=v;
					}
				}

				if(this._pline.hasHole()){
					for(i=0;i<this._pline.holes.Count;i++){
						p=this._pline.holes[i];
						Ge2dPolyline pc=this._plineUVs.holes[i];
						for(j=0;j<p.pointCount;j++){
							if(uvMap.TryGetValue(p.points[j], out v)){
								pc.points[j]=v;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// ファセット化を行う
		/// </summary>
		/// <param name="param"></param>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool parametric(GbParametricParam param){
			// Loops first, then the cached outline and plane; the first failure stops the work and
			// returns false.
			if(this.lNos!=null){
				foreach(Ge3dMeshFace lf in getLoops()){
					if(!lf.parametric(param)) return false;
				}
			}
			
			Ge3dPolyline l=this._pline;
			if(l!=null){
				if(!l.parametric(param)) return false;
			}
			
			Ge3dPlane p=this._plane;
			if(p!=null){
				if(!p.parametric(param)) return false;
			}
			return true;
		}

		/// <summary>
		/// トランスフォーム
		/// </summary>
		/// <param name="m"></param>
		public override void transformBy(Ge3dMatrix m){

			// Only the cached outline and plane, and those of the loops, are transformed; mesh
			// vertices are left where they are.
			if(this.lNos!=null){
				foreach(Ge3dMeshFace lf in getLoops()){
					lf.transformBy(m);
				}
			}
			
			Ge3dPolyline l=this._pline;
			if(l!=null){
				l.transformBy(m);
			}
			
			Ge3dPlane p=this._plane;
			if(p!=null){
				p.transformBy(m);
			}
		}

		public override void transformBy(Ge2dMatrix m){

			if(this.lNos!=null){
				foreach(Ge3dMeshFace lf in getLoops()){
					lf.transformBy(m);
				}
			}
			
			Ge3dPolyline l=this._pline;
			if(l!=null){
				l.transformBy(m);
			}
			
			Ge3dPlane p=this._plane;
			if(p!=null){
				p.transformBy(m);
			}
		}

		/// <summary>
		/// 平行移動
		/// </summary>
		/// <param name="v"></param>
		public override void translateBy(ref Ge3dPoint v){

			// Moves only the cached geometry of this face and its loops; move is the method that
			// also moves edges and vertices.
			if(this.lNos!=null){
				foreach(Ge3dMeshFace lf in getLoops()){
					lf.translateBy(ref v);
				}
			}
			
			Ge3dPolyline l=this._pline;
			if(l!=null){
				l.translateBy(ref v);
			}
			
			Ge3dPlane p=this._plane;
			if(p!=null){
				p.translateBy(ref v);
			}
		}

		/// <summary>
		/// 平行移動
		/// </summary>
		/// <param name="v"></param>
		public override void translateBy(ref Ge2dPoint v){

			if(this.lNos!=null){
				foreach(Ge3dMeshFace lf in getLoops()){
					lf.translateBy(ref v);
				}
			}
			
			Ge3dPolyline l=this._pline;
			if(l!=null){
				l.translateBy(ref v);
			}
			
			Ge3dPlane p=this._plane;
			if(p!=null){
				p.translateBy(ref v);
			}
		}

		/// <summary>
		/// スキニング処理
		/// </summary>
		/// <returns></returns>
		public Ge3dPolyline applySkinPolyline3D(){
			// Builds a new skinned outline on each call without touching the cache. Each vertex
			// with a skin matrix is moved by it, wrapped as transposed block times skin times
			// block when the mesh has a block matrix; loops are added as skinned holes.
			int vc=this.vtxNos.Count;
			Ge3dMatrix bm,m;
			bm=this.pMeshs.getBlockMatrix();
			Ge3dMatrix bmt=null;
			if(bm!=(Ge3dMatrix)null){
				bmt=bm.transposedCopy();
			}

			List<Ge3dPoint> vls=new List<Ge3dPoint>(vc);
			int i;
			for(i=0;i<vc;i++){
				Ge3dPoint pt=this.pMeshs.vertices[this.vtxNos[i]].point;
				m=this.pMeshs.getSkinMatrix(this.vtxNos[i]);
				if(m!=(Ge3dMatrix)null){
					if(bm!=(Ge3dMatrix)null){
						m=bmt *m * bm;
					}
					m.applyToPoint(ref pt);
				}
				vls.Add(pt);
			}
			Ge3dPolyline pply=new Ge3dPolyline(vls.ToArray(),true);

			if(this.lNos!=null){
				foreach(Ge3dMeshFace one in getLoops()){
					pply.addHole(one.applySkinPolyline3D());
				}
			}
			return pply;
		}

		/// <summary>
		/// デバッグ情報を出力
		/// </summary>
		public void dump(int level){
			// At level 0 only outer faces print, and loops print through recursion at a deeper
			// level with one tab per level.
			if(level!=0 || parent==-1){
				if(0<level){
					int i=level;
					do{
						Trace.Write("\t");
					}while(0<--i);
				}

				if(parent==-1){
					Trace.Write("Face (id = "+mno);	
				}else{
					Trace.Write("Loop (id = "+mno);
				}
				Trace.Write("\tvertices =");
				foreach(int vi in this.vtxNos){
					Trace.Write(" "+vi);
				}
				Trace.Write("\tedges =");
				foreach(int ei in this.eNos){
					Trace.Write(" "+ei);
				}
				Trace.Write(")");
				Trace.WriteLine("\tflag = "+m_ppFlag);
				
				if(this.lNos!=null){
					foreach(Ge3dMeshFace face in this.getLoops()){
						face.dump(level+1);
					}
				}
			}
		}

		
		//==============================================
		// メッシュの面を書き出し
		//==============================================

		public override void writeObject(ObjectWriter writer){
			// Format version 2: index, parent, counted vertex, edge and loop lists (a null loop
			// list is written as 0), then a flag and the UV polyline.
			writer.write7BitEncodedInt(2);
			writer.write7BitEncodedInt(this.mno);
			writer.write7BitEncodedInt(this.parent);

			writer.write7BitEncodedInt(vtxNos.Count);
			foreach(int i in vtxNos){
				writer.write7BitEncodedInt(i);
			}
			
			writer.write7BitEncodedInt(eNos.Count);
			foreach(int i in eNos){
				writer.write7BitEncodedInt(i);
			}
			
			if(lNos==null){
				writer.write7BitEncodedInt(0);
			}else{
				writer.write7BitEncodedInt(lNos.Count);
				foreach(int i in lNos){
					writer.write7BitEncodedInt(i);
				}
			}
			
			if(this._plineUVs!=null){
				writer.write(true);
				writer.write(this._plineUVs,false);
			}else{
				writer.write(false);
			}
		}
		public override void readObject(ObjectReader reader){
			int i;
			int len,iCount,eCount;
			// Items are appended to the existing lists, so this must run on a freshly constructed
			// face.
			int ver=reader.read7BitEncodedInt();
			
			this.mno=reader.read7BitEncodedInt();
			this.parent=reader.read7BitEncodedInt();

			iCount=reader.read7BitEncodedInt();
			for(i=0;i<iCount;i++){
				vtxNos.Add(reader.read7BitEncodedInt());
			}

			eCount=reader.read7BitEncodedInt();
			for(i=0;i<eCount;i++){
				eNos.Add(reader.read7BitEncodedInt());
			}

			// A loop count of 0 leaves lNos null, as on a new face.
			len=reader.read7BitEncodedInt();
			if(len>0){
				lNos=new List<int>(len);
				for(i=0;i<len;i++){
					lNos.Add(reader.read7BitEncodedInt());
				}
			}

			// Before version 1 the outline, plane and area were stored; they are read past and
			// dropped so that the caches rebuild from the mesh.
			if(ver<1){
				if(reader.readBoolean()){
					this._pline=(Ge3dPolyline)reader.read();
				}
				if(reader.readBoolean()){
					this._plane=(Ge3dPlane)reader.read();
				}
				reader.readDouble();
				this._pline=null;
				this._plane=null;
				this._area=0;
			}

			// UVs exist only from version 2 on; version 1 has neither block.
			if(ver>1){
				if(reader.readBoolean()){
					this._plineUVs=(Ge2dPolyline)reader.read();
				}
			}
		}



		/// <summary>
		/// メッシュの面を書き出し
		/// </summary>
		public virtual void writeToSpeed(BinaryWriter writer){		
			int i,j,vlen,elen;
			
			// The face is written to a memory block first so that WriteToBlock can prefix it with
			// its length. UV data is the point count, the points, the hole count and each hole's
			// points; a point count of 0 means no UVs.
			using(MemoryStream s=new MemoryStream(96))
			using(BinaryWriter w=new BinaryWriter(s,StSystem.Encoding))
			{
				StObject.Write7BitEncodedInt(w, this.mno);
				StObject.Write7BitEncodedInt(w, this.parent);

				StObject.Write7BitEncodedInt(w, vtxNos.Count);
				foreach(int vi1 in vtxNos){
					StObject.Write7BitEncodedInt(w, vi1);
				}
			
				StObject.Write7BitEncodedInt(w, eNos.Count);
				foreach(int ei in eNos){
					StObject.Write7BitEncodedInt(w, ei);
				}
			
				if(lNos==null){
					StObject.Write7BitEncodedInt(w,0);
				}else{
					StObject.Write7BitEncodedInt(w,lNos.Count);
					foreach(int li in lNos){
						StObject.Write7BitEncodedInt(w, li);
					}
				}
			
				if(this._plineUVs!=null){
					vlen=this._plineUVs.points.Length;
					StObject.Write7BitEncodedInt(w, vlen);
					for(j=0;j<vlen;j++){
						this._plineUVs.points[j].writeToSpeed(w);
					}
					if(this._plineUVs.holes==null){
						StObject.Write7BitEncodedInt(w, 0);
					}else{
						elen=this._plineUVs.holes.Count;
						StObject.Write7BitEncodedInt(w, elen);
						for(i=0;i<elen;i++){
							vlen=this._plineUVs.holes[i].points.Length;
							StObject.Write7BitEncodedInt(w, vlen);
							for(j=0;j<vlen;j++){
								this._plineUVs.holes[i].points[j].writeToSpeed(w);
							}
						}
					}
				}else{
					StObject.Write7BitEncodedInt(w, 0);
				}
				StObject.WriteToBlock(w,writer);
			}
		}

		public virtual void readFromSpeed(BinaryReader reader, GbModel model){
			int i,j;
			int mLen,iCount,eCount;
			
			// Exactly the prefixed number of bytes is read, so the outer reader always lands after
			// this face's block.
			int length=StObject.Read7BitEncodedInt(reader);
			using(MemoryStream s=new MemoryStream(reader.ReadBytes(length)))
			using(BinaryReader r=new BinaryReader(s,StSystem.Encoding))
			try{
				this.mno=StObject.Read7BitEncodedInt(r);
				this.parent=StObject.Read7BitEncodedInt(r);

				iCount=StObject.Read7BitEncodedInt(r);
				for(i=0;i<iCount;i++){
					vtxNos.Add(StObject.Read7BitEncodedInt(r));
				}

				eCount=StObject.Read7BitEncodedInt(r);
				for(i=0;i<eCount;i++){
					eNos.Add(StObject.Read7BitEncodedInt(r));
				}

				mLen=StObject.Read7BitEncodedInt(r);
				if(mLen>0){
					lNos=new List<int>(mLen);
					for(i=0;i<mLen;i++){
						lNos.Add(StObject.Read7BitEncodedInt(r));
					}
				}

				mLen=StObject.Read7BitEncodedInt(r);
				if(mLen>0){
					Ge2dPoint[] vls=new Ge2dPoint[mLen];
					for(i=0;i<mLen;i++){
						Ge2dPoint pt=new Ge2dPoint();
						pt.readFromSpeed(r, model);
						vls[i]=pt;
					}
					// The UV outline is rebuilt closed, and holes are added only when outer UV
					// points were present.
					this._plineUVs=new Ge2dPolyline(vls,true);

					mLen=StObject.Read7BitEncodedInt(r);
					if(mLen>0){
						int eCount2;
						for(int oCount=0;oCount<mLen;oCount++){
							eCount2=StObject.Read7BitEncodedInt(r);
							Ge2dPoint[] vls2=new Ge2dPoint[eCount2];
							for(j=0;j<eCount2;j++){
								Ge2dPoint pt=new Ge2dPoint();
								pt.readFromSpeed(r, model);
								vls2[j]=pt;
							}
							Ge2dPolyline p2=new Ge2dPolyline(vls2,true);
							this._plineUVs.addHole(p2);
						}
					}
				}
			
			}catch(EndOfStreamException){
			}
		}
		

		/// <summary>
		/// スキニング処理したポリラインの三角形をSGに設定する
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal bool RenderSkinTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial mat, SGMeshHelperWrap helper){
			// The skinned outline is built on each call and handed on for triangulation.
			Ge3dPolyline pline=this.applySkinPolyline3D();
			
			if(pline!=null){
				return pline.setSGTriangles(rc, buffer, mat, helper);
			}
			return false;
		}

		private Dictionary<Ge3dPoint, Ge2dPoint> getUvMap(Ge3dPolyline p){
			// 座標とuv座標のマップ
			Ge2dPolyline uv=this._plineUVs;

			// UV point i is paired with outline point i, keyed by the 3D point, so a repeated
			// point keeps the last UV given for it. A count mismatch drops the UVs and returns
			// null.
			int pLen=p.pointCount;
			if(pLen!=this._plineUVs.pointCount){
				this._plineUVs=null;
				return null;
			}

			Dictionary<Ge3dPoint, Ge2dPoint> uvMap=new Dictionary<Ge3dPoint, Ge2dPoint>(pLen);
			int i;
			for(i=0;i<pLen;i++){
				uvMap[p.points[i]]=this._plineUVs.points[i];
			}

			// Holes are paired by position, and hole points by position inside each hole.
			if(p.hasHole() && uv.hasHole()){
				int j;
				for(i=0;i<p.holes.Count;i++){
					if(uv.holes.Count<1) break;
					Ge3dPolyline lp=p.holes[i];
					Ge2dPolyline lpc=uv.holes[i];
					pLen=lp.pointCount;
					for(j=0;j<pLen;j++){
						uvMap[lp.points[j]]=lpc.points[j];
					}
				}
			}

			return uvMap;
		}

		private static int findContainingLoop(List<List<Ge3dMeshVertex>> ml, Ge3dMatrix m, Ge3dPoint mp){
			int i,j,vlLen;
			// Every ring and the midpoint are brought into the plane frame, and the first ring
			// that contains the midpoint is chosen; if none does, ring 0 is returned.
			mp.transformBy(m);

			// 中心点が含まれているかどうか
			for(i=0,vlLen=ml.Count;i<vlLen;i++){
				List<Ge3dMeshVertex> lpl=ml[i];
				int vlLen2=lpl.Count;
				List<Ge3dPoint> vl2=new List<Ge3dPoint>(vlLen2);
				for(j=0;j<vlLen2;j++){
					vl2.Add(lpl[j].point);
				}
				Ge3dPolyline l=new Ge3dPolyline(vl2.ToArray(),true);
				l.transformBy(m);
				
				Ge2dPolyline l2=new Ge2dPolyline(l);
				if(Ge2dInside.Test((Ge2dPoint)mp,l2)>0){
					return i;
				}
			}
			return 0;
		}


	}
}
