/*
 * Holds an ordered list of child objects under one composite and keeps each child's stored
 * position, parent and model in step with that list as children are added, inserted, removed,
 * sorted or swapped. Drawing, text, edge and scene-graph rendering walk the children in list
 * order, except picking in displayOn, which walks them in reverse. Appearance updates, cache
 * clearing and identifier swaps are passed down the same way. Persistence writes a format version,
 * the child count, each child and the expanded flag, and reads them back in that order. Disposal
 * disposes every child, then drops the list before the base class is disposed.
 */
#region usingディレクティブ
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Dramelia.StPL;
#endregion

namespace Dramelia
{
    /// <summary>
    /// 1次元スコープコンポジットクラスです。
    /// 並び順を保持する子を持つ事ができ、子の順序が変わると内容も変わるコンポジットオブジェクトです。
    /// 
    /// オブジェクトの移動、複写、削除の処理は、レイヤ・レイヤクラス・ブックマークで実行します。
    /// </summary>
    public class GbArrayedComposite : GbComposite
    {
        /// <summary>
        /// Each child's m_listIndex is expected to equal its position here; add, insert, remove,
        /// sort and SetItem rewrite it, while setList and the list returned by list() do not.
        /// </summary>
        protected List<GbObject> m_list; // 子の並び

        /// <summary>
        /// オブジェクトをディープコピーします。
        /// </summary>
        public GbArrayedComposite CreateCopy()
        {
            // Relies on Clone; the cast assumes Clone returns an object of this class or a
            // subclass.
            return (GbArrayedComposite)Clone();
        }

        /// <summary>
        /// オブジェクトをクローンします。
        /// </summary>
        public GbArrayedComposite clone()
        {
            // MemberwiseClone is shallow, so the copy shares this object's m_list instance;
            // postCopy is what replaces it with a list of cloned children.
            return (GbArrayedComposite)MemberwiseClone();
        }

        /// <summary>
        /// Same set-up as the parameterless constructor, plus the name.
        /// </summary>
        public GbArrayedComposite(string strName)
        {
            // The flag turns true only once set-up has finished; if anything above throws, the
            // finally block disposes the base part before the exception leaves the constructor.
            bool disposed = false;
            try
            {
                m_list = new List<GbObject>();
                m_name = strName;
                disposed = true;
            }
            finally
            {
                if (!disposed)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Starts with an empty child list, with no name set here.
        /// </summary>
        public GbArrayedComposite()
        {
            bool disposed = false;
            try
            {
                m_list = new List<GbObject>();
                disposed = true;
            }
            finally
            {
                if (!disposed)
                {
                    base.Dispose(true);
                }
            }

        }

        /// <summary>
        /// このオブジェクトを破棄可能な状態にします。
        /// </summary>
        private void ReleaseResources()
        {
            // Disposes every child through removeAll before the list itself is dropped.
            removeAll();
            IDisposable disposable = m_list as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            // After this, childCount, indexOf, the model setter and the cache methods treat the
            // composite as empty through their null checks.
            m_list = null;
            // Stops the finalizer from running once disposal has already taken place.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// このオブジェクトが配列コンポジットだったら <code>true</code> を返します。
        /// </summary>
        public override bool isArrayedComposite()
        {
            return true;
        }

        /// <summary>
        /// オブジェクトタイプを返します
        /// </summary>
        public override ObjectType objectType
        {
            get { return ObjectType.ArrayedComposite; }
        }

        /// <summary>
        /// モデルを取得します。
        /// </summary>
        public override GbModel model
        {
            set
            {
                base.model = value;
                // Every child gets the same model as this composite; the null check lets the
                // setter run while m_list does not exist.
                for (int i = 0, count = m_list?.Count ?? 0; i < count; i++)
                    m_list[i].model = value;
            }
        }

        /// <summary>
        /// 子オブジェクト数を取得します。
        /// 後方互換の為に、既存のメソッドを残しておきます
        /// </summary>
        public override int childCount
        {
            get
            {
                // A released composite with no list reports 0 rather than throwing.
                return m_list?.Count ?? 0;
            }
        }

        /// <summary>
        /// リスト数を取得します。
        /// 現コンポジット配下の要素数を取得できます。
        /// サブコンポジットの場合は、サブコンポジットが持つ要素数もカウントされます。
        /// </summary>
        public override int listCount
        {
            get
            {
                // Counts each direct child once, then adds the listCount of any composite child,
                // so nesting is counted depth first. Example: three children, one of them a
                // composite whose own listCount is 4, gives 3 + 4 = 7.
                int result = 0;
                using (var enumerator = this.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        GbObject obj = enumerator.Current;
                        result++;
                        if (obj.isComposite())
                        {
                            result += ((GbComposite)obj).listCount;
                        }
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// 子を持っているかを返します。
        /// </summary>
        public override bool hasChild()
        {
            return m_list.Count > 0;
        }

        /// <summary>
        /// このコンポジット内の子の最初の位置インデクスを返します。
        /// </summary>
        /// <param name="o">
        /// 要素が含まれているかを検索するオブジェクト。
        /// </param>
        /// <returns>
        /// このコンポジット内の子の最初の位置インデクス。
        /// 見つからなかった場合は -1。
        /// </returns>
        public override int indexOf(GbObject o)
        {
            // Searches m_list, so an object that is not a child of this composite gives -1.
            return m_list?.IndexOf(o) ?? -1;
        }
        
        /// <summary>
        /// オブジェクトをコンポジットの末尾に追加します。
        /// </summary>
        /// <param name="o">
        /// 追加するオブジェクト
        /// </param>
        public override void add(GbObject o)
        {
            // An object that still has a parent is detached from it first and a trace message is
            // written, so a child never stays linked to two parents.
            if (o.m_parent != null)
            {
                o.unlink();
                System.Diagnostics.Trace.WriteLine("■■■リンクがあるオブジェクトが登録された。■■■");
            }
            m_list.Add(o);
            // m_listIndex is the child's position in m_list; after Add the new child is last, so its
            // position is Count - 1.
            o.m_listIndex = m_list.Count - 1;
            // The model is given before the parent link is set, so the child takes the model of
            // the composite it joins.
            o.model = model;
            o.m_parent = this;
        }

        /// <summary>
        /// コンポジット内の子を削除します。
        /// こちらはコレクション内のやつを検索して削除するメソッド
        /// 
        /// indexの設定をしっかり行わないと使えないのでinternalに降格させました
        /// </summary>
        /// <param name="o">
        /// 削除するオブジェクト。
        /// </param>
        /// <returns>
        /// 削除できた場合は <code>true</code>。
        /// そうでないなら <code>false</code>。
        /// </returns>
        internal override bool remove(GbObject o)
        {
            // removeAll sets this flag while it disposes children, so a remove arriving during
            // that pass returns false and leaves the list intact for the backward walk; removeAll
            // clears the list itself afterwards.
            if (m_isRemoveList)
            {
                // 反復処理中なので削除禁止
                return false;
            }
            // List.Remove takes only the first occurrence and returns false when the object is not
            // a child, in which case no position is touched.
            bool ret = m_list.Remove(o);
            if (ret)
            {
                // 要素が削除されたので、要素のインデックスを更新する
                int count = m_list.Count;
                for (int i = 0; i < count; ++i)
                {
                    // Every remaining child is renumbered, because the removed object's position
                    // is not taken from its m_listIndex.
                    m_list[i].m_listIndex = i;
                }
            }
            return ret;
        }

        /// <summary>
        /// オブジェクトをコンポジットの指定した位置に挿入します。
        /// </summary>
        /// <param name="index">
        /// オブジェクトを挿入するインデックス
        /// </param>
        /// <param name="p">
        /// 挿入するオブジェクト
        /// </param>
        public override void insert(int index, GbObject p)
        {
            // An index at or past the end falls through to add, so the object is appended. A
            // negative index reaches List.Insert, which throws ArgumentOutOfRangeException.
            if (index < m_list.Count)
            {
                if (p.m_parent != null)
                {
                    p.unlink();
                    System.Diagnostics.Trace.WriteLine("■■■リンクがあるオブジェクトが登録された。■■■");
                }
                // Example: with [A, B, C], insert(1, P) gives [A, P, B, C], and the loop below
                // rewrites positions 1 to 3 so P is 1, B is 2 and C is 3.
                m_list.Insert(index, p);
                // 要素が挿入されているので、以降の要素のインデックスを更新する
                int count = m_list.Count;
                for (int i = index; i < count; ++i)
                {
                    m_list[i].m_listIndex = i;
                }
                // As in add, the model is set before the parent link.
                p.model = model;
                p.m_parent = this;
            }
            else
            {
                // add covers the appended case, including detaching a linked object and setting
                // its position.
                this.add(p);
            }
        }

        /// <summary>
        /// オブジェクトをコンポジットのオブジェクトoの位置に挿入します。
        /// </summary>
        /// <param name="o">
        /// 位置の基準となるオブジェクト。
        /// </param>
        /// <param name="p">
        /// 挿入するオブジェクト
        /// </param>
        public override void insert(GbObject o, GbObject p)
        {
            // Puts p at the position o reports, so p lands just before o and o moves back one
            // place; o is expected to be a child of this composite.
            this.insert(o.listIndex, p);
        }

        /// <summary>
        /// オブジェクトをコンポジットの先頭に挿入します。
        /// </summary>
        /// <param name="p">
        /// 挿入するオブジェクト
        /// </param>
        public override void insert(GbObject p)
        {
            // Inserting at 0 goes through the insert branch whenever the list is not empty, and
            // through add when it is.
            this.insert(0, p);
        }

        /// <summary>
        /// コンポジット内の子を削除します。
        /// </summary>
        public override void removeAll()
        {
            // Raised before children are disposed, so removal requests made during their disposal
            // are refused by remove.
            m_isRemoveList = true;
            // Walks from the end so disposing a child never shifts the positions of those not yet
            // visited; null entries are skipped.
            for (int i = m_list.Count - 1; i >= 0; --i)
            {
                m_list[i]?.Dispose();
            }
            m_isRemoveList = false;

            // Children are dropped only after all of them are disposed; their m_listIndex and
            // parent fields are not reset here.
            m_list.Clear();
        }

        /// <summary>
        /// オブジェクトリストをアルゴリズムを使用して全体または一部をソートします。
        /// </summary>
        /// <param name="comparison">
        /// 要素を比較するときに使用する <seealso cref="Comparison{GbObject}"/> 
        /// </param>
        public virtual void sort(Comparison<GbObject> comparison)
        {
            // Positions are rebuilt afterward because List.Sort moves the children without
            // touching m_listIndex. Its ordering of equal elements is not guaranteed to stay the same.
            this.m_list.Sort(comparison);

            for (int i = 0, count = this.m_list.Count; i < count; ++i)
            {
                this.m_list[i].m_listIndex = i;
            }
        }

        /// <summary>
        /// 格納しているものを再生成する。
        /// </summary>
        /// <returns>
        /// 自分自身。
        /// </returns>
        public override Dramelia.StPL.StObject postCopy()
        {
            base.postCopy();

            int i, count;

            // After a memberwise clone the copy still points at the source's list, so that list is
            // replaced here with one of cloned children.
            if (this.m_list != null)
            {
                count = this.m_list.Count;
                GbObject obj;
                // Keeps the source children reachable while m_list is swapped for a fresh list
                // sized to the same count.
                var preList = new List<GbObject>(this.m_list);
                this.m_list = new List<GbObject>(count);
                for (i = 0; i < count; i++)
                {
                    // Each clone goes through add, so it gets this copy as parent, this copy's
                    // model and its position, and the source children are left where they were.
                    obj = (GbObject)preList[i].Clone();
                    this.add(obj);
                }
            }
            return this;
        }


        /// <summary>
        /// 最初のオブジェクトを返します。
        /// 無い場合は <code>null</code> が返ります。
        /// </summary>
        public override GbObject first()
        {
            // An empty composite gives null rather than throwing.
            if (m_list.Count > 0)
            {
                return m_list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 最後のオブジェクトを返します。
        /// 無い場合は <code>null</code> が返ります。
        /// </summary>
        public override GbObject last()
        {
            int count = m_list.Count;
            if (count > 0)
            {
                return m_list[count - 1];
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 指定番号のオブジェクトを返します。
        /// </summary>
        /// <param name="index">
        /// オブジェクトの番目
        /// </param>
        public override GbObject this[int index]
        {
            get
            {
                int count = m_list.Count;
                // Out-of-range indexes, negative ones included, give null instead of an exception.
                if (index >= 0 && index < count)
                {
                    return m_list[index];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 指定番号のオブジェクトを変更します。
        /// </summary>
        /// <param name="index">
        /// オブジェクトの番号
        /// </param>
        /// <param name="o">
        /// オブジェクト
        /// </param>
        internal void SetItem(int index, GbObject o)
        {
            int count = m_list.Count;
            // Out-of-range indexes are ignored without error.
            if (index >= 0 && index < count)
            {
                // Only the new object's m_listIndex is set. Its parent and model, and the replaced object,
                // are left as they are.
                m_list[index] = o;
                o.m_listIndex = index;
            }
        }


        /// <summary>
        /// 現在保持する容量を取得または設定します。
        /// </summary>
        /// <value>
        /// コレクションが new オブジェクトなしで格納できる要素数。
        /// </value>
        /// <remarks>
        /// <para>
        /// 設定値が現在の <see cref="Capacity"/> より大きい場合にのみ容量を拡張します。
        /// </para>
        /// <para>
        /// サイズ変更操作をメモリに格納しようとして、メモリ不足または <see
        /// cref="Capacity"/> のシステム制限値を超えた場合、
        /// <see cref="OutOfMemoryException"/>
        /// がスローされます。
        /// </para>
        /// </remarks>
        public override int Capacity
        {
            get { return m_list.Capacity; }
            set
            {
                // The capacity only grows; a smaller value is ignored. Example: capacity 16,
                // setting 8 keeps 16, setting 32 raises it to 32.
                if (value > m_list.Capacity)
                {
                    m_list.Capacity = value;
                }
            }
        }


        //-------------------------------------------------------------
        // User method
        //-------------------------------------------------------------

        /// <summary>
        /// このオブジェクトは <code>obj</code> の内容に入れ替わります。
        /// </summary>
        /// <param name="obj">
        /// 入れ替わる <seealso cref="GbObject"/> オブジェクト。
        /// </param>
        public override void swapObject(GbObject obj)
        {
            // Only another arrayed composite has its children exchanged; any other object is
            // handled by the base swap alone.
            if (obj.isArrayedComposite())
            {
                base.swapObject(obj);

                int i, j;
                int count = m_list.Count;
                // Both counts are read before any child moves, so the loops below work from the
                // sizes the two lists had at the start.
                int count2 = ((GbArrayedComposite)obj).m_list.Count;

                // This loop only stops at the smaller count, leaving i as the length of the range
                // both lists share.
                for (i = 0; i < count; i++)
                {
                    if (i >= count2)
                    {
                        break;
                    }
                }
                // When this composite has more children, the surplus is moved to obj. Example: 5
                // here and 3 in obj gives i = 3, and two children are moved.
                if (i < count)
                {
                    // Each pass reads position i again, so it expects unlink to take that child
                    // out of this list and bring the next one up to i.
                    for (j = count - i; j > 0; --j)
                    {
                        GbObject o = m_list[i];
                        o.unlink();
                        ((GbArrayedComposite)obj).add(o);
                    }
                }

                // When obj has more children, its surplus from position i onward moves here in the
                // same way, appended by add.
                if (i < count2)
                {
                    for (int h = count2 - i; h > 0; --h)
                    {
                        // Read at position i on every pass for the same reason as above: each
                        // unlinked child is expected to leave obj's list.
                        GbObject src = ((GbArrayedComposite)obj).m_list[i];
                        src.unlink();
                        add(src);
                    }
                }
            }
            else
            {
                base.swapObject(obj);
            }
        }

        /// <summary>
        /// このオブジェクトの図形を描画します。
        /// 
        /// 図形の描画条件が異なるので、必ずコンポジット毎にオーバーライドして下さい。
        /// </summary>
        /// <param name="gc">
        /// 描画に使用するコンテキスト
        /// </param>
        /// <param name="buffer">
        /// データ描画バッファ
        /// </param>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            GbObject o;
            int count, i;

            // Picking walks the children in reverse list order, so later children are offered
            // before earlier ones.
            if (gc.isPicking)
            {
                using (var enumerator = GetReverseOrder().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        o = enumerator.Current;

                        if (gc.interrupt)
                        {
                            break;
                        }
                        // Visible children are always drawn; Lock children are drawn only when
                        // lockFlag is positive and the bit below allows it; other states are
                        // skipped.
                        DrawStatus flag = o.testShowing(gc.projection);
                        if (flag == DrawStatus.Visible)
                        {
                            o.displayOn(gc, buffer);
                        }
                        else if (flag == DrawStatus.Lock && gc.lockFlag > 0)
                        {
                            // A lockFlag of 1 tests bit 5 of the child's layer state; any other
                            // positive value tests bit 5 of the child's _class state. A missing
                            // layer or class means the child is skipped.
                            if (gc.lockFlag == 1)
                            {
                                if (o.layer() != null && ((o.layer().m_state >> 5) & 0x1) != 0)
                                {
                                    o.displayOn(gc, buffer);
                                }
                            }
                            else
                            {
                                if (o._class != null && ((o._class.m_state >> 5) & 0x1) != 0)
                                {
                                    o.displayOn(gc, buffer);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Normal drawing walks the children in list order and draws all but Invisible
                // ones.
                count = m_list.Count;
                for (i = 0; i < count; i++)
                {
                    if (gc.interrupt)
                    {
                        break;
                    }
                    var flag = m_list[i].testShowing(gc.projection);
                    if ((DrawStatus.Invisible != flag))
                    {
                        gc.grayMode = (flag > DrawStatus.Visible); // Gray and Lock, as in GbLinkedComposite
                        m_list[i].displayOn(gc, buffer);
                    }
                    // Called after each child, visible or not, so a long list keeps the context's
                    // event handling running between children.
                    gc.doEvents();
                    if (i >= count - 1)
                    {
                        break;
                    }
                }
            }
            // Turns grey drawing off so the last child's state does not carry over to whatever is
            // drawn next.
            gc.grayMode = false;
        }

        /// <summary>
        /// このオブジェクトの文字を描画します。
        /// 
        /// 図形の描画条件が異なるので、必ずコンポジット毎にオーバーライドして下さい。
        /// </summary>
        /// <param name="gc">
        /// 描画に使用するコンテキスト
        /// </param>
        /// <param name="buffer">
        /// データ描画バッファ
        /// </param>
        public override void displayText(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            GbObject o;
            DrawStatus flag;
            int count = m_list.Count;
            int i;
            for (i = 0; i < count; i++)
            {
                if (gc.interrupt)
                {
                    break;
                }
                o = m_list[i];
                flag = o.testShowing(gc.projection);
                // Picking uses the same Visible and Lock rules as displayOn, but walks the list
                // forwards rather than in reverse.
                if (gc.isPicking)
                {
                    if (flag == DrawStatus.Visible)
                    {
                        o.displayText(gc, buffer);
                    }
                    else if (flag == DrawStatus.Lock && gc.lockFlag > 0)
                    {
                        if (gc.lockFlag == 1)
                        {
                            if (o.layer() != null && ((o.layer().m_state >> 5) & 0x1) != 0)
                            {
                                o.displayText(gc, buffer);
                            }
                        }
                        else
                        {
                            if (o._class != null && ((o._class.m_state >> 5) & 0x1) != 0)
                            {
                                o.displayText(gc, buffer);
                            }
                        }
                    }
                }
                else
                {
                    if (DrawStatus.Invisible != flag)
                    {
                        gc.grayMode = (flag > DrawStatus.Visible); // Gray and Lock, as in GbLinkedComposite
                        o.displayText(gc, buffer);
                    }
                }
                if (i >= count - 1)
                {
                    break;
                }
            }
            gc.grayMode = false;
        }

        /// <summary>
        /// このオブジェクトの図形を <code>GlRenderingContext</code> に描画します。
        /// 
        /// 図形の描画条件が異なるので、必ずコンポジット毎にオーバーライドして下さい。
        /// </summary>
        /// <param name="rc">
        /// 描画に使用するコンテキスト
        /// </param>
        /// <param name="buffer">
        /// データ描画バッファ
        /// </param>
        public override void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            GbObject mem;
            DrawStatus flag;
            int count = m_list.Count;
            int i;
            // Children rendered below are registered inside this composite's scene-graph group,
            // which EndGroup closes at the end on every path.
            rc.sceneGraph.BeginGroup2(this);

            // The composite's own state is tested first; when it is Invisible, no child is visited
            // and only this composite's mesh is hidden.
            flag = testShowing(rc.projection);
            if (DrawStatus.Invisible != flag)
            {
                for (i = 0; i < count; i++)
                {
                    if (rc.interrupt)
                    {
                        break;
                    }
                    mem = m_list[i];
                    // grayMode is set for every child, Invisible ones included, before the
                    // decision to render it.
                    flag = mem.testShowing(rc.projection);
                    rc.grayMode = (flag > DrawStatus.Visible); // Gray and Lock, as in GbLinkedComposite
                    if (flag != DrawStatus.Invisible)
                    {
                        mem.renderOn(rc, buffer);
                        // グループの場合はSGが次を登録済みなので、以下は必要ない。
                        if (!mem.isComposite())
                        {
                            mem.setVisibleSGMesh(rc, flag);
                        }
                    }
                    else
                    {
                        // An Invisible child is not rendered, but its mesh is still marked hidden
                        // so an earlier visible state does not remain in the scene graph.
                        mem.setVisibleSGMesh(rc, DrawStatus.Invisible);
                    }
                }
            }
            else
            {
                setVisibleSGMesh(rc, DrawStatus.Invisible);
            }
            rc.sceneGraph.EndGroup();
        }

        /// <summary>
        /// このオブジェクトの文字を <code>GlRenderingContext</code> に描画します。
        /// 
        /// 図形の描画条件が異なるので、必ずコンポジット毎にオーバーライドして下さい。
        /// </summary>
        /// <param name="rc">
        /// 描画に使用するコンテキスト
        /// </param>
        /// <param name="buffer">
        /// データ描画バッファ
        /// </param>
        public override void renderText(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            int i;
            int count = m_list.Count;

            for (i = 0; i < count; i++)
            {
                if (rc.interrupt)
                {
                    break;
                }
                DrawStatus flag = m_list[i].testShowing(rc.projection);
                if (DrawStatus.Invisible != flag)
                {
                    rc.grayMode = (flag > DrawStatus.Visible); // Gray and Lock, as in GbLinkedComposite
                    m_list[i].renderText(rc, buffer);
                }
                if (i >= count - 1)
                {
                    break;
                }
            }
            rc.grayMode = false;
        }

        /// <summary>
        /// このオブジェクトの<code>pen</code>で指定された見た目で <code>GlRenderingContext</code>
        /// に輪郭を描画します
        /// </summary>
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
        {
            int i;
            DrawStatus flag;
            GbObject o;
            int count = m_list.Count;

            for (i = 0; i < count; ++i)
            {
                if (rc.interrupt)
                {
                    break;
                }
                o = m_list[i];
                flag = o.testShowing(rc.projection);
                // Only children not Invisible get their edges drawn, with grey mode set for Gray
                // and Lock; grayMode is not reset after the loop.
                if (DrawStatus.Invisible != flag)
                {
                    rc.grayMode = (flag > DrawStatus.Visible); // Gray and Lock, as in GbLinkedComposite
                    o.renderEdge(rc, buffer, pen, enableBreak);
                }
                if (i >= count - 1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// このオブジェクトの輪郭を <code>GlRenderingContext</code> に描画キャッシュの更新後に高速描画します
        /// </summary>
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, bool enableBreak)
        {
            int i;
            DrawStatus flag;
            GbObject o;
            int count = m_list.Count;

            // Same walk as the pen overload, but each child draws its edge from its rendering
            // cache without a pen.
            for (i = 0; i < count; ++i)
            {
                if (rc.interrupt)
                {
                    break;
                }
                o = m_list[i];
                flag = o.testShowing(rc.projection);
                if (DrawStatus.Invisible != flag)
                {
                    rc.grayMode = (flag > DrawStatus.Visible); // Gray and Lock, as in GbLinkedComposite
                    o.renderEdge(rc, buffer, enableBreak);
                }
                if (i >= count - 1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 描画キャッシュを削除する。
        /// </summary>
        public override unsafe void deleteRenderingCache()
        {
            if (m_list != null)
            {
                int count, i;
                // When system variable 14 is true, a pointer-based step through a runs before the
                // children are processed; in both branches every child is then asked to delete its
                // cache.
                if (GbSystemVariable.GetBoolean(14))
                {
                    ap* _this = this.a;
                    bk* val_cache;
                    if (_this != null)
                    {
                        val_cache = Module1.b(_this);
                        if (val_cache != null && Module1.c(val_cache))
                        {
                            Module1.d(val_cache);
                        }
                    }
                    count = m_list.Count;
                    for (i = 0; i < count; i++)
                    {
                        m_list[i].deleteRenderingCache();
                    }
                }
                else
                {
                    count = m_list.Count;
                    for (i = 0; i < count; i++)
                    {
                        m_list[i].deleteRenderingCache();
                    }
                }
            }
            // The base class deletes its own part after all children, on both branches and also
            // when m_list is null.
            base.deleteRenderingCache();
        }

        /// <summary>
        /// 次回の描画時に描画キャッシュを新規再描画する用にフラグを立てます。
        /// </summary>
        public override void clearRenderingCache()
        {
            // Children are flagged first and this composite last, with a null list skipped.
            int count, i;
            if (m_list != null)
            {
                count = m_list.Count;
                for (i = 0; i < count; i++)
                {
                    m_list[i].clearRenderingCache();
                }
            }
            base.clearRenderingCache();
        }

        /// <summary>
        /// このオブジェクトの外観特性を更新します。
        /// </summary>
        public override void updateAppearance()
        {
            // The base appearance is updated before the children, so each child's update runs
            // after this composite's.
            base.updateAppearance();

            int i, count;
            if (m_list != null)
            {
                count = m_list.Count;
                for (i = 0; i < count; i++)
                {
                    m_list[i].updateAppearance();
                }
            }
        }

        /// <summary>
        /// このオブジェクトの外観特性を更新します。
        /// </summary>
        /// <param name="material">
        /// 設定する素材。
        /// </param>
        public override void setAppearance(GbMaterial material)
        {
            // The same material is handed to this composite and then to every child, which apply
            // it recursively if they are composites.
            base.setAppearance(material);

            int i, count;
            if (m_list != null)
            {
                count = m_list.Count;
                for (i = 0; i < count; i++)
                {
                    m_list[i].setAppearance(material);
                }
            }
        }

        /// <summary>
        /// このオブジェクトのバウンディングボックスを取得します。
        /// 使用に関してはメモリ管理上処理が異なるので <code>Ge3dBox</code> のマニュアルを参照して下さい。
        /// </summary>
        /// <param name="box">
        /// 計算結果を返す <code>Ge3dBox</code> オブジェクト。
        /// </param>
        /// <param name="projection">
        /// 座標系を示す<code>GbProjection</code>オブジェクト。
        /// </param>
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            int i;
            bool flag = false;
            // A ShiftPerspective projection is switched to Perspective while the children add
            // their extents, and switched back afterwards.
            if (projection != null)
            {
                flag = (projection.projectionType == ProjectionType.ShiftPerspective);
                if (flag)
                {
                    projection.projectionType = ProjectionType.Perspective;
                }
            }
            GbObject o;
            int count = m_list.Count;
            // Every showing child adds to the same box, so the result covers all of them on top of
            // whatever box already held.
            for (i = 0; i < count; i++)
            {
                o = m_list[i];
                if (o.isShowing(projection))
                {
                    o.boundingBox(box, projection);
                }
            }
            // Restores only a projection that was changed above; a null projection is never
            // touched.
            if (flag)
            {
                projection.projectionType = ProjectionType.ShiftPerspective;
            }
        }

        /// <summary>
        /// メンバーをストリームに書き出します。
        /// </summary>
        /// <param name="writer">
        /// ライター
        /// </param>
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Format version written after the base data; readObject reads m_isExpanded only when
            // this value is above 0.
            writer.write7BitEncodedInt(1);
            int i;
            int count = childCount;

            // The count is written before the children so readObject knows how many objects to
            // read back.
            writer.write7BitEncodedInt(count);
            for (i = 0; i < count; i++)
            {
                writer.write(m_list[i]);
            }
            writer.write(m_isExpanded);
        }

        /// <summary>
        /// メンバーをストリームから読み込みます。
        /// </summary>
        /// <param name="reader">
        /// リーダー
        /// </param>
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // Must be read in the order writeObject wrote them: version, then count, then the
            // children.
            int version = reader.read7BitEncodedInt();
            int count = reader.read7BitEncodedInt();
            // Sets this composite as the reader's parent before any child is read.
            reader.parent = this;
            // The pre-decrement runs the body exactly count times; example: count 3 reads at 2, 1
            // and 0, then stops. A count of 0 reads nothing.
            while (--count >= 0)
            {
                add(reader.read());
            }
            // Data written with version 0 has no expanded flag, so m_isExpanded keeps its current
            // value.
            if (version > 0)
            {
                m_isExpanded = reader.readBoolean();
            }
        }

        /// <summary>
        /// このコレクションのデータに含まれるメンバーのリストを返します。
        /// </summary>
        /// <returns>
        /// このオブジェクトの要素からなる <code>GbObject</code> のリスト。
        /// </returns>
        public List<GbObject> list()
        {
            // Returns the live list itself; adding, removing or reordering through it bypasses the
            // m_listIndex, parent and model upkeep done by add, insert and remove.
            return m_list;
        }

        /// <summary>
        /// このコレクションのデータに含まれるメンバーのリストを設定します。
        /// </summary>
        /// <param name="o">
        /// 設定する <code>GbObject</code> のリスト。
        /// </param>
        public void setList(List<GbObject> o)
        {
            // The new list is used as given; its children's m_listIndex, parent and model are not updated.
            m_list = o;
        }

        /// <summary>
        /// このコレクションのデータに含まれるメンバーのリストを返します。
        /// </summary>
        /// <returns>
        /// このオブジェクトの要素からなる <code>GbObject</code> のリスト。
        /// </returns>
        public override List<GbObject> ToArray()
        {
            return new List<GbObject>(m_list); // a snapshot, as GbLinkedComposite gives: callers unlink while walking it
        }

        /// <summary>
        /// 指定された型のオブジェクトを返す。
        /// </summary>
        /// <param name="type">
        /// 型。
        /// </param>
        /// <returns>
        /// 指定の型のオブジェクト。
        /// 無い場合は <code>null</code> を返す。
        /// </returns>
        public override GbObject findType(Type type)
        {
            // The base search runs first; only if it finds nothing are the children searched,
            // depth first in list order, with the first match returned.
            GbObject p = base.findType(type);
            if (p != null)
            {
                return p;
            }
            int count = this.childCount;
            for (int i = 0; i < count; i++)
            {
                p = m_list[i].findType(type);
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// この ArrrayList に対して反復処理を単純化する列挙子を返します。
        /// </summary>
        public override IEnumerator<GbObject> GetEnumerator()
        {
            // Forward enumeration used by listCount and foreach over this composite.
            return new GbArrayedCompositeEnumerator(this);
        }

        public override IEnumerable<GbObject> GetReverseOrder()
        {
            // Reverse-order sequence used by picking in displayOn.
            return new GbArrayedCompositeReverseOrderEnumerable(this);
        }

        /// <summary>
        /// 現オブジェクトと引数オブジェクトのオブジェクト識別子を入れ替える。
        /// 現オブジェクトと引数オブジェクトの構成が異なっている場合は、
        /// 共通する範囲の子のみ入れ替える。
        /// </summary>
        /// <param name="o"></param>
        internal override void swapObjectID(GbObject o)
        {
            base.swapObjectID(o);
            // Children are paired by position up to the smaller count; extra children on either
            // side keep their identifiers.
            if (o.isArrayedComposite())
            {
                int i;
                int count = m_list.Count;
                int count2 = ((GbArrayedComposite)o).m_list.Count;

                for (i = 0; i < count; i++)
                {
                    if (i < count2)
                    {
                        // The exchange recurses, so nested arrayed composites swap identifiers at
                        // every level where the structure matches.
                        m_list[i].swapObjectID((((GbArrayedComposite)o)).m_list[i]);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// インスタンスを破棄または開放する
        /// </summary>
        /// <param name="disposing">
        /// <code>true</code> ならばインスタンスを破棄する。<code>false</code> ならばインスタンスを開放する。
        /// </param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose releases the children; the finalizer path goes straight to
            // the base class.
            if (disposing)
            {
                try
                {
                    // Disposes every child, drops the list and suppresses finalization before the
                    // base part is disposed.
                    ReleaseResources();
                }
                finally
                {
                    // In a finally block so the base class is disposed even if releasing the
                    // children throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    } // class GbArrayedComposite
} // namespace Dramelia

/*** end of gbArrayedComposite.cs ***********************************************/
