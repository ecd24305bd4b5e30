/*
 * Holds the shared drawing state of a drawable entity: pen, brush, material, a master-surface
 * reference, parametric settings and three tag bytes. The drawing calls turn that state into
 * effective values. Pen and brush settings marked as layer or class references are looked up on
 * the owning layer or class. Selection, gray and highlight modes swap in colors from system
 * variables. The material is taken from the entity, its master surface, the parent composites, and
 * finally the brush or pen color, in that order. Geometry operations clear the rendering cache and
 * carry the texture placement along. Two serialization formats are kept, a versioned object stream
 * and a length-prefixed compact block, and each reader consumes fields in the same order its
 * writer emits them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    // 図形クラスの抽象クラス
    public abstract class GbEntity : GbObject
    {
        // ペン
        protected GraphicsPen m_pen;

        // ブラシ
        protected GbBrush m_brush;

        // マテリアル
        protected GbMaterial m_material;

        // マスターサーフェス
        protected GbObjectID m_masterSurfaceId;

        // パラメトリック生成線図種別
        protected ParametricType m_parametricType;

        // パラメトリック属性
        protected byte m_parametricFlag;

        // パターンの厚み
        // null の場合は 0 とみなす。
        protected object m_parametricPatternThick;

        // 地区ID
        protected byte m_tagID;

        // 地区NO
        protected byte m_tagNO;

        // 地区内管理番号
        protected byte m_tagFlag;



        // 複製して返します。
        public GbEntity CreateCopy()
        {
            // Goes through Clone, unlike clone below, and casts the result back to GbEntity.
            return (GbEntity)Clone();
        }

        // 複製します。
        public GbEntity clone()
        {
            // MemberwiseClone is shallow, so the copy shares pen, brush, material and
            // master-surface ID instances with the original until postCopy replaces them.
            return (GbEntity)MemberwiseClone();
        }

        // コンストラクタ
        protected GbEntity()
        {
            // Ordinary entities defer pen and brush to their layer; a width of -1 is resolved as a
            // layer reference in _drawingPenWeight.
            m_pen = new GraphicsPen(PenStyle.ByLayer, GbColor.ByLayer, -1);
            m_brush = new GbBrush(BrushStyle.ByLayer, GbColor.ByLayer);

            // Layer and class objects are the targets of those references, so they get concrete
            // values instead: solid black, width 18 (0.18 mm in the 1/100 mm units of
            // _drawingPenWeight), and a transparent brush.
            if (isLayer() || isClass())
            {
                Color c = Color.Black;
                m_pen = new GraphicsPen(PenStyle.Solid, c, 18);
                m_brush = GbBrush.Transparent;
            }

            // A null thickness means 0, which keeps it out of the object stream's optional field.
            m_parametricType = ParametricType.Null;
            m_parametricFlag = 0;
            m_parametricPatternThick = null;

            m_tagID = 0;
            m_tagNO = 0;
            m_tagFlag = 0;
        }

        // 派生クラスで使用する自己内部状態複製
        public override StObject postCopy()
        {
            // Runs after a shallow copy: the base state is fixed up first, then each reference
            // field is replaced by its own clone so edits to the copy do not reach the original.
            base.postCopy();

            if (m_material != null)
                m_material = (GbMaterial)(m_material.Clone());

            if (m_pen != null)
                m_pen = (GraphicsPen)(m_pen.Clone());

            if (m_brush != null)
                m_brush = (GbBrush)(m_brush.Clone());

            return this;
        }

        // 属性のみをコピーします。
        public override void copyToProperty(GbObject o)
        {
            base.copyToProperty(o);

            if (o.isEntity())
            {
                GbEntity e = (GbEntity)o;
                // The target's pen, brush and material are cleared first, so a null on the source
                // side leaves null on the target rather than the target's old value.
                e.m_material = null;
                e.m_pen = null;
                e.m_brush = null;

                // マテリアル
                if (m_material!=null)
                {
                    // Clones are assigned so the two objects never share a mutable pen, brush or
                    // material.
                    GbMaterial m = (GbMaterial)m_material.Clone();
                    e.m_material = m;
                }

                // ペン
                if (m_pen != null)
                {
                    GraphicsPen p = (GraphicsPen)m_pen.Clone();
                    e.m_pen = p;
                }

                // ブラシ
                if (m_brush != null)
                {
                    GbBrush b = (GbBrush)m_brush.Clone();
                    e.m_brush = b;
                }

                // マスターサーフェス
                if (m_masterSurfaceId != null)
                    e.masterSurface = masterSurface;

                // その他
                e.m_parametricType = m_parametricType;
                // The plain value fields are copied directly. The master surface above is set
                // through the property setter, so the target also runs updateAppearance. When the
                // source has no master-surface ID, the target keeps its own.
                e.m_parametricFlag = m_parametricFlag;
                // The thickness is a boxed double, and a boxed value cannot be changed, so sharing
                // the box is enough.
                e.m_parametricPatternThick = m_parametricPatternThick;
                e.m_tagID = m_tagID;
                e.m_tagNO = m_tagNO;
                e.m_tagFlag = m_tagFlag;
            }
        }


        // プロパティを編集します。
        public virtual GraphicsPen pen
        {
            get
            {
                return m_pen;
            }
            // Stores the reference as given, with no clone and no updateAppearance, unlike the
            // material, texture and master-surface setters.
            set
            {
                m_pen=value;
            }
        }

        public virtual GbBrush brush
        {
            get
            {
                return m_brush;
            }
            set
            {
                m_brush=value;
            }
        }

        public virtual GbMaterial material
        {
            get
            {
                return m_material;
            }
            // Routed through setMaterial so the texture and appearance are updated together.
            set
            {
                setMaterial(value);
            }
        }

        /// <summary>
        /// The texture has no field of its own; it lives inside the material.
        /// </summary>
        public virtual GbTexture texture
        {
            get
            {
                // マテリアルのテクスチャを取得
                if (m_material!=null)
                    return m_material.texture;

                return null;
            }
            // setTexture may create a material or drop a default one as a side effect.
            set
            {
                setTexture(value);
            }
        }

        public virtual GbMasterSurface masterSurface
        {
            // The surface is found through its object ID; while that ID is not attached to a model
            // the getter yields null.
            get
            {
                // マスターサーフェスを取得
                if (m_masterSurfaceId != null && m_masterSurfaceId.model!=null)
                    return m_masterSurfaceId.obj as GbMasterSurface;

                return null;
            }

            set
            {
                // Only the ID is kept, so later renumbering through changeReferenceID stays
                // consistent.
                if (value != null)
                    m_masterSurfaceId = value.m_objectID;
                else
                    m_masterSurfaceId = null;

                updateAppearance();
            }
        }

        // パラメトリック生成線図種別
        public virtual ParametricType parametricType
        {
            get
            {
                return m_parametricType;
            }

            set
            {
                m_parametricType = value;
            }
        }

        // パラメトリック属性
        public virtual byte parametricFlag
        {
            get
            {
                return m_parametricFlag;
            }

            set
            {
                m_parametricFlag=value;
            }
        }

        // パターンの厚み(mm)
        public virtual double parametricPatternThick
        {
            // Stored as null when zero; see the setter.
            get
            {
                // nullである場合は０
                if (m_parametricPatternThick == null)
                    return 0;

                return (double)m_parametricPatternThick;
            }

            // Exactly 0 is stored as null, so writeObject writes a false flag and no double.
            set
            {
                // ０である場合はnullに
                if (value == 0)
                    m_parametricPatternThick = null;
                else
                    m_parametricPatternThick = value;
            }
        }

        // 地区ID
        public byte tagID
        {
            get
            {
                return m_tagID;
            }

            set
            {
                m_tagID = value;
            }
        }

        // 地区NO
        public byte tagNO
        {
            get
            {
                return m_tagNO;
            }

            set
            {
                m_tagNO = value;
            }
        }

        // 地区内管理番号
        public byte tagFlag
        {
            get
            {
                return m_tagFlag;
            }

            set
            {
                m_tagFlag = value;
            }
        }

        /// <summary>
        /// Always reports false, and assignments are ignored.
        /// </summary>
        public virtual bool lockTextureCoords { get { return false; } set { } }



        // 描画用のマテリアルを取得します。
        public override GbMaterial drawingMaterial(GbAbstractContext rc)
        {
            // グレー状態の場合は除外
            if (rc != null && rc.grayMode)
                return GbMaterial.Transparent;

            // The gray-mode check above is the only difference from calling _drawingMaterial
            // directly.
            GbMaterial r = _drawingMaterial(rc);

            return r;
        }

        // 描画用のマテリアルを取得します。
        public virtual GbMaterial _drawingMaterial(GbAbstractContext rc)
        {
            // Resolution order: own material; if there is a master surface, a clone of its
            // material that keeps this entity's texture position, rotation and temporary lock;
            // then each parent composite upward; finally a plain color material from the brush, or
            // from the pen if the brush is transparent.
            GbMaterial r;

            // This is a reference to the entity's own material, not a copy, when no master surface
            // overrides it.
            r = m_material;

            // マスターサーフェスを持つ場合
            if (masterSurface != null)
            {
                // マスターサーフェスがマテリアルを持っていれば
                if (masterSurface.material != null)
                {
                    // マスターサーフェスが持つマテリアルをコピー
                    r = (GbMaterial)(masterSurface.material).Clone();

                    // 本体が持つテクスチャがあれば
                    if (r.texture != null && m_material != null && m_material.texture != null)
                    {
                        // 本体のテクスチャの位置を引き継ぐ
                        Ge3dMatrix m = (Ge3dMatrix)m_material.texture.position.Clone();
                        // The matrix is cloned so the rendering copy and the entity do not share
                        // one position object.
                        r.texture.position = m;

                        // 本体のテクスチャの回転を引き継ぐ
                        r.texture.rotateRad = m_material.texture.rotateRad;

                        // 一時固定座標モードを引き継ぐ
                        r.texture.tempLockCoords = m_material.texture.tempLockCoords;
                    }
                }
                else
                {
                    // A master surface without a material suppresses the entity's own material and
                    // sends the search to the parents.
                    r = null;
                }
            }

            // Parent search: it stops at the first composite that yields a material, or at the top
            // composite, whose m_parent is null.
            if (r == null)
            {
                // 親のコンポジットからマテリアルを探す
                GbComposite c = m_parent;
                if (c != null)
                {
                    // Each composite with a master surface is handled like the entity step above:
                    // the surface's material is cloned, and the composite's own texture placement
                    // is carried over.
                    do
                    {
                        if (c.masterSurface != null)
                        {
                            // コンポジットがマテリアルを持っていれば
                            if (c.material != null)
                            {
                                // マテリアルのクローンを取得
                                r = (GbMaterial)(c.material).Clone();
                            }
                            else
                            {
                                r = (GbMaterial)null;
                            }

                            // マスターサーフェスがマテリアルを持っていれば
                            if (c.masterSurface.material != null)
                            {
                                // マスターサーフェスのマテリアルのコピーを作成
                                GbMaterial m = (GbMaterial)(c.masterSurface.material).Clone();

                                // 両方にテクスチャがあれば
                                if (m.texture != null && r != null && r.texture != null)
                                {
                                    // コンポジットのテクスチャの位置を引き継ぐ
                                    Ge3dMatrix p = (Ge3dMatrix)r.texture.position.Clone();
                                    m.texture.position = p;

                                    // コンポジットのテクスチャの回転を引き継ぐ
                                    m.texture.rotateRad = r.texture.rotateRad;

                                    // 一時固定座標モードを引き継ぐ
                                    m.texture.tempLockCoords = r.texture.tempLockCoords;
                                }

                                // Replaces r even when no texture placement could be carried over.
                                r = m;
                            }
                            else
                            {
                                // マスターサーフェスがマテリアルを持たない場合はコンポジットのマテリアルをなくす
                                r = null;
                            }
                        }
                        else
                        {
                            // A composite without a master surface contributes its own material by
                            // reference, not as a clone.
                            r = c.material;
                        }

                        if (r != null)
                            break;

                        // 親のコンポジットに対して処理を継続
                        c = c.m_parent;
                    }
                    while (c != null);
                }

                // 未設定の場合は、ペンの色かブラシの色のどちらかから判断
                if (r == null)
                {
                    Color color;

                    color = _drawingBrushColor(rc);
                    // Alpha 0 means no visible brush. Example: brush transparent, pen black gives
                    // a white material, since the pen branch also maps black to white.
                    if (color.A != 0)
                    {
                        // 黒の場合は白に置き換える
                        if (color.ToArgb() == Color.Black.ToArgb())
                            color = Color.White;

                        r = new GbMaterial(color);
                    }
                    else
                    {
                        color = _drawingPenColor(rc);
                        if (color.A != 0)
                        {
                            // 黒の場合は白に置き換える
                            if (color.ToArgb() == Color.Black.ToArgb())
                                color = Color.White;

                            r = new GbMaterial(color);
                        }
                    }
                }
            }

            // Can be null when both the brush and the pen colors are fully transparent.
            return r;
        }

        // 描画用のペンを取得します。
        public override GraphicsPen drawingPen(GbAbstractContext rc)
        {
            // 選択状態である場合はシステム変数のペン幅を使う
            int w = 0;
            // A selected entity first takes its width from system variable 8211; a value of 0
            // there falls back to the computed weight.
            if (isSelected())
                w = GbSystemVariable.GetInt32(8211);
            if (w == 0)
                w = drawingPenWeight(rc);

            Color c = drawingPenColor(rc);
            PenStyle penStyle = PenStyle.Solid;
            float[] floatArray = null;

            // Resolves layer or class dash references; see drawingDash.
            drawingDash(out penStyle, out floatArray);

            return new GraphicsPen(penStyle, c, w, floatArray);
        }

        // 描画用のブラシを取得します。
        public override GbBrush drawingBrush(GbAbstractContext rc)
        {
            Color c = drawingBrushColor(rc);
            // A transparent color yields no brush at all, rather than a transparent one.
            if (c.A == 0)
                return null;

            return new GbBrush(c);
        }

        // nameと一致している場合はマテリアルを適用
        public override bool applyNamedMaterial(string name, GbMaterial material)
        {
            // A null m_name never matches, even when name is null.
            if (m_name != null && m_name.Equals(name))
            {
                // Assigned directly rather than through setMaterial, so the texture sync in
                // setTexture does not run.
                m_material = material;
                updateAppearance();
                return true;
            }

            return false;
        }

        // nameと一致している場合はマテリアルを返す
        public override GbMaterial getNamedMaterial(string name)
        {
            if (m_name != null && m_name.Equals(name))
            {
                return m_material;
            }

            return null;
        }

        // マテリアルを設定
        public virtual void setMaterial(GbMaterial v)
        {
            // Stored first so the texture assignment below, which runs setTexture, works on this
            // material.
            m_material = v;
            if (v != null)
            {
                // テクスチャも同時に設定
                texture = v.texture;
                // Re-assigned because setTexture sets m_material to null when the texture is null
                // and the material reports isDefault.
                m_material = v;
            }
            else
            {
                // 値がなくても更新
                updateAppearance();
            }
        }

        // テクスチャを設定
        public virtual void setTexture(GbTexture v)
        {
            // マテリアルのない場合は作る
            if (v != null && m_material == null)
                m_material = new GbMaterial();

            // テクスチャがnullかつデフォルトであるならマテリアルの削除
            if (v == null && m_material != null && m_material.isDefault)
                m_material = null;

            // マテリアルがnullでないならばテクスチャを設定
            if (m_material != null)
                m_material.texture = v;

            // Example: with no material and a non-null texture, a new GbMaterial is created to
            // hold it. With a null texture and a default material, the material is dropped. With a
            // null texture and a non-default material, only the texture is cleared.
            updateAppearance();
        }

        // 実体図形かを判定します。
        public override bool isEntity()
        {
            return true;
        }

        /// <summary>ID of the entity this one was first made from: its own unless it records a source.</summary>
        public virtual GbObjectID makeFirstID() { return m_objectID; }

        // マスターサーフェス参照、マテリアル参照
        public override bool isUsed(GbObjectID o)
        {
            // An object counts as used when it is referenced by the base, directly as the master
            // surface, by anything the master surface uses, or by the material.
            if (base.isUsed(o))
                return true;

            if (m_masterSurfaceId == o)
                return true;

            if (masterSurface != null && masterSurface.isUsed(o))
                return true;

            if (m_material == null)
                return false;

            bool r = m_material.isUsed(o);

            return r;
        }

        // 行列を変換
        public override void doTurn(Ge3dMatrix m)
        {
            // レンダリング用のキャッシュ情報を削除
            deleteRenderingCache();

            // 一部分指定でなければ変換する
            if ((parametricFlag & 4)==0)
                transformBy(m);
        }

        // 行列を変換
        public override void doTurn(Ge2dMatrix m)
        {
            // レンダリング用のキャッシュ情報を削除
            deleteRenderingCache();

            // 一部分指定でなければ変換する
            if ((parametricFlag & 4)==0)
                transformBy(m);
        }

        // 点を平行移動
        public override void translateBy(ref Ge3dPoint v)
        {
            // レンダリング用のキャッシュ情報を削除
            deleteRenderingCache();

            // Only the texture origin is moved here; the texture follows its entity.
            if (texture != null)
                texture.position.t.translateBy(ref v);
        }

        // 点を平行移動
        public override void translateBy(ref Ge2dPoint v)
        {
            // レンダリング用のキャッシュ情報を削除
            deleteRenderingCache();

            if (texture != null)
                texture.position.t.translateBy(ref v);
        }

        // 行列を変換
        public override void transformBy(Ge3dMatrix m)
        {
            // Base transform first, then the texture is transformed by the same matrix.
            base.transformBy(m);

            if (texture != null)
                texture.transformBy(m);
        }

        // 行列を変換
        public override void transformBy(Ge2dMatrix m)
        {
            // レンダリング用のキャッシュ情報を削除
            deleteRenderingCache();

            // Clears the rendering cache and moves the texture; base.transformBy is not called for
            // the 2D matrix.
            if (texture != null)
                texture.transformBy(m);
        }

        // 指定マトリクスでパラメトリック変更を行う。
        public override bool parametric(GbParametricParam param)
        {
            // If the base rejects the parameters, the texture is left unmoved.
            if (!base.parametric(param))
                return false;

            // テクスチャ
            if (texture!=null)
                param.parametricPoint(ref texture.position.t);

            return true;
        }

        // 対象のオブジェクトIDを変更
        public override void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            // Only IDs present as keys are remapped; other references stay as they are.
            base.changeReferenceID(changeMap);

            // マテリアル
            if (m_material != null)
                m_material.changeReferenceID(changeMap);

            // マスターサーフェス
            if (m_masterSurfaceId != null && changeMap.ContainsKey(m_masterSurfaceId))
                m_masterSurfaceId = changeMap[m_masterSurfaceId];
        }

        // 読み書きを行います。
        public override void writeObject(ObjectWriter writer)
        {
            // Base fields come first, and readObject mirrors this exact order.
            base.writeObject(writer);

            // Format version 2; readObject uses it to skip tag and master-surface fields absent
            // from version 0 and 1 streams.
            writer.write7BitEncodedInt(2);

            // ペン
            if (m_pen != null)
            {
                writer.write(true);
                // Each optional part is a presence flag followed by the value only when true.
                writer.write(m_pen);
            }
            else
            {
                writer.write(false);
            }

            // ブラシ
            if (m_brush != null)
            {
                writer.write(true);
                writer.write(m_brush);
            }
            else
            {
                writer.write(false);
            }

            // マテリアル
            if (m_material != null)
            {
                writer.write(true);
                writer.write(m_material, m_material.texture == null);
            }
            else
            {
                writer.write(false);
            }

            // パラメトリック属性
            writer.write((byte)m_parametricType);
            // The type is narrowed to one byte, and readObject casts it back.
            writer.write(m_parametricFlag);

            // パターンの厚み
            {
                // The flag is true only for a non-zero thickness, because zero is stored as null.
                byte flag = m_parametricPatternThick != null ? (byte)1 : (byte)0;
                writer.write(flag != 0);
                if (m_parametricPatternThick != null)
                    writer.write((double)m_parametricPatternThick);
            }

            // 地区ID
            writer.write(m_tagID);

            // 地区NO
            writer.write(m_tagNO);

            // 地区内管理番号
            writer.write(m_tagFlag);

            // マスターサーフェス
            if (masterSurface != null)
            {
                writer.write(true);
                // The master-surface object itself is written, not its ID number; reading it back
                // runs the property setter.
                writer.write(masterSurface, true);
            }
            else
            {
                writer.write(false);
            }
        }

        // 読み書きを行います。
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            // The version written by writeObject decides which trailing fields exist.
            int version = reader.read7BitEncodedInt();

            // ペン
            if (reader.readBoolean())
                m_pen = reader.read<GraphicsPen>();

            // ブラシ
            if (reader.readBoolean())
                m_brush = reader.read<GbBrush>();

            // マテリアル
            if (reader.readBoolean())
                m_material = reader.read<GbMaterial>();

            // パラメトリック属性
            m_parametricType = (ParametricType)reader.readByte();
            m_parametricFlag = reader.readByte();

            // パターンの厚み
            if (reader.readBoolean())
                m_parametricPatternThick = reader.readDouble();

            // 地区ID
            if (version > 0)
            {
                // Tag bytes exist from version 1 on; older streams leave the constructor's zeros.
                m_tagID = reader.readByte();

                // 地区NO
                m_tagNO = reader.readByte();

                // 地区内管理番号
                m_tagFlag = reader.readByte();
            }

            // マスターサーフェス
            if (version > 1)
            {
                // From version 2 on. Assigning through masterSurface stores the object's ID and
                // calls updateAppearance.
                if (reader.readBoolean())
                    masterSurface = reader.read<GbMasterSurface>();
            }
        }

        // 読み書きを行います。
        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);

            // The 96-byte size is only an initial capacity; the stream grows as needed.
            using (MemoryStream buffer = new MemoryStream(96))
            using (BinaryWriter w = new BinaryWriter(buffer, StSystem.Encoding))
            {
                // ペン
                if (m_pen != null)
                {
                    w.Write(true);
                    m_pen.writeToSpeed(w);
                }
                else
                {
                    w.Write(false);
                }

                // ブラシ
                if (m_brush != null)
                {
                    w.Write(true);
                    m_brush.writeToSpeed(w);
                }
                else
                {
                    w.Write(false);
                }

                // マテリアル
                if (m_material != null)
                {
                    w.Write(true);
                    m_material.writeToSpeed(w);
                }
                else
                {
                    w.Write(false);
                }

                // マスターサーフェス
                if (m_masterSurfaceId != null)
                {
                    w.Write(true);
                    // Only the object number is stored; readFromSpeed rebuilds the ID through the
                    // model.
                    int n = m_masterSurfaceId.m_number;
                    StObject.Write7BitEncodedInt(w, n);
                }
                else
                {
                    w.Write(false);
                }

                // The block is length-prefixed: readFromSpeed reads a 7-bit count and then exactly
                // that many bytes.
                StObject.WriteToBlock(w, writer);
            }
        }

        // 読み書きを行います。
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            // The compact format carries only pen, brush, material and the master-surface number,
            // not the parametric or tag fields.
            base.readFromSpeed(reader, model);

            // The whole block is read up front, so the outer stream ends up past it even if the
            // inner parse stops early.
            int count = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream buffer = new MemoryStream(reader.ReadBytes(count)))
            using (BinaryReader r = new BinaryReader(buffer, StSystem.Encoding))
            {
                // A shorter block ends in EndOfStreamException, which is caught; fields not yet
                // reached keep their current values.
                try
                {
                    // ペン
                    if (r.ReadBoolean())
                    {
                        // Each object is assigned before it is filled, so a partial read still
                        // leaves it in place.
                        GraphicsPen p = new GraphicsPen();
                        m_pen = p;
                        p.readFromSpeed(r, model);
                    }

                    // ブラシ
                    if (r.ReadBoolean())
                    {
                        GbBrush b = new GbBrush();
                        m_brush = b;
                        b.readFromSpeed(r, model);
                    }

                    // マテリアル
                    if (r.ReadBoolean())
                    {
                        GbMaterial m = new GbMaterial();
                        m_material = m;
                        m.readFromSpeed(r, model);
                    }

                    // マスターサーフェス
                    if (r.ReadBoolean())
                    {
                        int n = StObject.Read7BitEncodedInt(r);
                        // A number of -1 or a null model leaves the existing master-surface ID
                        // unchanged.
                        if (n != -1 && model != null)
                            m_masterSurfaceId = model.newObjectID(n);
                    }
                }
                catch (EndOfStreamException) { }
            }
        }

        // ペン色を描画用に計算して取得します。
        protected override Color drawingPenColor(GbAbstractContext rc)
        {
            // When bit 3 or bit 5 of m_state is set, the color from system variable 8193 is
            // returned at the end, with no other checks.
            if ((m_state & ((1 << 3) | (1 << 5))) == 0)
            {
                // Selection wins over the context modes: system variable 8210, or 8192 for the
                // last selected object.
                if (isSelected())
                {
                    // 最後に選択されたオブジェクトに対しての色の設定
                    Color selectColor = Color.FromArgb(GbSystemVariable.GetInt32(8210));
                    if (isLastSelected())
                        selectColor = Color.FromArgb(GbSystemVariable.GetInt32(8192));

                    // 選択中は選択色に強制
                    return selectColor;
                }

                // Gray mode is checked before highlight mode, so gray wins when both are set.
                if (rc != null)
                {
                    if (rc.grayMode)
                        return Color.FromArgb(GbSystemVariable.GetInt32(8193));
                    if (rc.highlightMode)
                        return Color.FromArgb(GbSystemVariable.GetInt32(8192));
                }

                // 描画用のペン色を作る
                Color color = _drawingPenColor(rc);

                return color;
            }

            return Color.FromArgb(GbSystemVariable.GetInt32(8193));
        }

        // ブラシ色を描画用に計算して取得します。
        protected override Color drawingBrushColor(GbAbstractContext rc)
        {
            // The same m_state bits give a transparent brush, and drawingBrush then returns null.
            if ((m_state & ((1 << 3) | (1 << 5))) == 0)
            {
                // グレーの場合は除外
                if (rc != null && rc.grayMode)
                    return Color.Transparent;

                // 描画用のブラシ色を作る
                Color color = _drawingBrushColor(rc);

                return color;
            }

            return Color.Transparent;
        }

        // ペン幅を描画用に計算して取得します。
        protected override int drawingPenWeight(GbAbstractContext rc)
        {
            // With no context the pixel density is 0, so any millimetre width rounds to 0 and is
            // raised to 1 pixel.
            if (rc == null)
                return _drawingPenWeight(0);

            return _drawingPenWeight(rc.projection.m_pixels.x);
        }

        // 線のスタイルを描画用に計算して取得します。
        protected override void drawingDash(out PenStyle dashStyle, out float[] dashPattern)
        {
            // Style value -1 refers to the layer and -2 to the class. An unresolved reference
            // becomes solid with no dash pattern.
            dashStyle = m_pen.dashStyle;
            dashPattern = m_pen.dashPattern;

            // ペンのスタイルがレイヤ参照である場合
            if ((int)dashStyle == -1)
            {
                GbComposite l = layer();
                if (l != null)
                {
                    dashStyle = l.m_pen.dashStyle;
                    dashPattern = l.m_pen.dashPattern;
                }
            }
            // ペンのスタイルがクラス参照である場合
            else if ((int)dashStyle == -2)
            {
                GbClass cl = _class;

                if (cl != null)
                {
                    dashStyle = cl.m_pen.dashStyle;
                    dashPattern = cl.m_pen.dashPattern;
                }
            }

            // レイヤまたはクラスからも取得できなかった場合
            if ((int)dashStyle == -1 || (int)dashStyle == -2)
            {
                // 標準設定
                dashStyle = PenStyle.Solid;
                dashPattern = null;
            }
        }

        // ペン色を描画用に計算して取得します。
        protected Color _drawingPenColor(GbAbstractContext rc)
        {
            // Layer or class color references are resolved once, and a reference still left
            // becomes black.
            GbColor c = m_pen.color;

            // ペンの色がレイヤ参照であるなら、親の色を見る
            if (c.isByLayer())
            {
                GbComposite l = layer();
                if (l != null)
                    c = l.m_pen.color;
            }
            // ペンの色がクラス参照であるなら、親の色を見る
            else if (c.isByClass())
            {
                GbClass cl = _class;
                if (cl != null)
                    c = cl.m_pen.color;
            }

            // レイヤまたはクラスからも取得できなかった場合
            if (c.isByLayer() || c.isByClass())
            {
                // 標準設定
                c = new GbColor(Color.Black);
            }

            // 背景色を無効色（紙色）に設定
            if (rc != null && c.isBackground())
            {
                // A background color stands for the paper color of the context.
                return rc.backgroundColor;
            }

            Color r = c.ToColor();

            // 背景と同色の場合は見えるように変える
            if (rc != null)
            {
                // A color equal to the background is changed to stay visible: black and white
                // swap, and any other color is darkened.
                Color bc = rc.backgroundColor;
                if (r.Equals(bc))
                {
                    if (r.ToArgb() == Color.Black.ToArgb())
                        return Color.White;
                    if (r.ToArgb() == Color.White.ToArgb())
                        return Color.Black;

                    // 明度を下げる
                    Double h = 0, s = 0, v = 0;
                    GbColor.RGBtoHSV(r, ref h, ref s, ref v);
                    // RGBtoHSV gives the hue in degrees, so it is divided by 360. Example: pure
                    // red on a red background keeps hue and saturation, and its value goes from
                    // 1.0 to 0.9.
                    r = GbColor.HSBtoRGB(h / 360.0, s, v * 0.9);
                }
            }

            return r;
        }

        // ブラシ色を描画用に計算して取得します。
        protected Color _drawingBrushColor(GbAbstractContext rc)
        {
            // Same resolution as the pen color, except that an unresolved reference becomes the
            // background color, so with a context it draws as paper.
            GbColor c = m_brush.color;

            // ブラシの色がレイヤ参照であるなら、親の色を見る
            if (c.isByLayer())
            {
                GbComposite l = layer();
                if (l != null)
                    c = l.m_brush.color;
            }
            // ブラシの色がクラス参照であるなら、親の色を見る
            else if (c.isByClass())
            {
                GbClass cl = _class;
                if (cl != null)
                    c = cl.m_brush.color;
            }

            // レイヤまたはクラスからも取得できなかった場合
            if (c.isByLayer() || c.isByClass())
            {
                // 標準設定
                c = GbColor.Background;
            }

            // 背景色を無効色（紙色）に設定
            if (rc != null && c.isBackground())
            {
                return rc.backgroundColor;
            }

            Color r = c.ToColor();

            // 背景と同色の場合は見えるように変える
            if (rc != null)
            {
                Color bc = rc.backgroundColor;
                if (r.Equals(bc))
                {
                    if (r.ToArgb() == Color.Black.ToArgb())
                        return Color.White;
                    if (r.ToArgb() == Color.White.ToArgb())
                        return Color.Black;

                    // 明度を下げる
                    Double h = 0, s = 0, v = 0;
                    GbColor.RGBtoHSV(r, ref h, ref s, ref v);
                    return GbColor.HSBtoRGB(h / 360.0, s, v * 0.9);
                }
            }

            return r;
        }

        // ペン幅を描画用に計算して取得します。
        protected int _drawingPenWeight(double pixelPerMm)
        {
            // Width -1 refers to the layer and -2 to the class; a missing layer, class or resolved
            // value becomes -100.
            int w = m_pen.width;

            // レイヤから取得
            if (w == -1)
            {
                GbComposite lo = layer();
                if (lo != null)
                    w = lo.m_pen.width;
                else
                    w = -100;
            }
            // クラスから取得
            else if (w == -2)
            {
                var cl = _class;
                if (cl != null)
                    w = cl.m_pen.width;
                else
                    w = -100;
            }

            // 取得できなかった場合
            if (w == -1 || w == -2)
                w = -100;

            // ペン幅の変換
            // -100 以下はピクセル数指定（-100 で 1 ピクセル）
            if (w < -99)
                w = -99 - w;
            // それ以外は 1/100mm 単位として画面のピクセル数に変換
            else
                w = (int)(w * 0.01 * pixelPerMm + 0.5 + 0.000001);

            // Widths of -100 and below are pixel counts: -100 gives 1 and -103 gives 4. Others are
            // in 1/100 mm: 35 at 4 px/mm is 1.4 + 0.5, truncated to 1. Results below 1, including
            // 0 or negative widths, are raised to 1.
            return w >= 1 ? w : 1;
        }


        protected bool _parametric(GbParametricParam param)
        {
            // Bit 2 and bit 8 of parametricFlag both read p[0], so those branches need at least
            // one grip point.
            Ge3dPoint[] p = getGripPoints();
            // 先頭点の移動量で平行移動
            if ((parametricFlag & 2) != 0)
            {
                Ge3dPoint s = p[0];
                Ge3dPoint q = s;
                if (!param.parametricPoint(ref q))
                    return false;
                // q becomes the displacement of the first grip point, and the whole entity is
                // translated by it.
                q.sub(ref s);
                translateBy(ref q);
            }
            // 移動対象の場合のみ平行移動
            else if ((parametricFlag & 8) != 0)
            {
                // 移動時は開始ポイントのみ対象
                if (param.isMovementPoints(p))
                {
                    Ge3dPoint s = p[0];
                    Ge3dPoint q = s;
                    // In the move-only mode a point that cannot be mapped is skipped silently, and
                    // the method still returns true.
                    if (param.parametricPoint(ref q))
                    {
                        q.sub(ref s);
                        translateBy(ref q);
                    }
                }
            }
            else
            {
                // グリップポイントを変更
                // 一部が見つからなかった場合は終了
                for (int i = 0; i < p.Length; i++)
                {
                    // Returns before setGripPoints, so an unmapped point leaves every grip point
                    // unchanged.
                    if (!param.parametricPoint(ref p[i]))
                        return false;
                }

                // グリップポイントの設定
                setGripPoints(p, null);
            }

            return true;
        }
    }
}
