/*
 * A composite that shows only one of its members, the one at index m_which. It forwards display,
 * text and edge rendering, bounding-box and object-snap calls to that member after testing its
 * visibility for the current projection. The status from testShowing decides whether the member is
 * skipped, drawn plainly or drawn gray, and lock rules apply while picking. Outside picking, the
 * grayMode flag on the graphics or rendering context is set just before the forwarded call. Only
 * m_which is persisted, both in the versioned object stream and in the length-prefixed block
 * format.
 */
using System.Text;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using Dramelia.Lisp;
using Dramelia.StPL;

namespace Dramelia
{
    [DefaultMember("Item")]
    public class GbSwitchEffector : GbLinkedComposite
    {
        #region protected property
        //スイッチインデックス
        protected int m_which;
        //スイッチインデックスの初期値(リドロー用)
        protected int m_defaultValue;
        #endregion
        //コピー。
        public GbSwitchEffector copy()
        {
            return (GbSwitchEffector)Clone();
        }
        //複製。
        public GbSwitchEffector clone()
        {
            return (GbSwitchEffector)MemberwiseClone();
        }

        //Constructor。
        public GbSwitchEffector(int which)
        {
            try
            {
                // Both fields start with the same index. m_which can later be changed through the
                // which property, while defaultValue keeps the initial choice.
                m_which = which;
                m_defaultValue = which;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// Leaves both indices at 0 until readObject or readFromSpeed sets m_which.
        /// </summary>
        public GbSwitchEffector() { }

        //Equal。
        public override bool isSwitchEffector() { return true; }
        public override ObjectType objectType { get { return ObjectType.SwitchEffector; } }
        public override bool isParametric() { return true; }

        //Get/Set。
        public int which
        {
            get { return m_which; }
            set { m_which = value; }
        }
        public int defaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }
        //Query。
        //表示処理。
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            // The member is looked up on every call, so a new which value takes effect on the next
            // redraw. A null lookup draws nothing.
            GbObject ent = this[m_which];
            if (ent != null)
            {
                DrawStatus drawFlag = ent.testShowing(gc.projection);
                // While picking, a Visible member is drawn plainly. A Lock member is drawn only
                // when gc.lockFlag is positive and the lock bit is set: bit 5 of m_state on the
                // member's layer when lockFlag is 1, or on its _class for any other positive
                // value. Example: m_state 0x20 gives (0x20 >> 5) & 1 = 1, so the member is drawn.
                if (gc.isPicking)
                {
                    if (drawFlag == DrawStatus.Visible)
                    {
                        ent.displayOn(gc, buffer);
                    }
                    else if (drawFlag == DrawStatus.Lock)
                    {
                        if (gc.lockFlag > 0)
                        {
                            if (gc.lockFlag == 1)
                            {
                                if (ent.layer() != null && (ent.layer().m_state >> 5 & 1) != 0)
                                    ent.displayOn(gc, buffer);
                                else
                                    gc.grayMode = false;
                            }
                            else
                            {
                                if (ent._class != null && (ent._class.m_state >> 5 & 1) != 0)
                                    ent.displayOn(gc, buffer);
                                else
                                    gc.grayMode = false;
                            }
                        }
                    }
                }
                else
                {
                    if (drawFlag != DrawStatus.Invisible)
                    {
                        // Statuses that come after Visible in DrawStatus draw the member gray.
                        gc.grayMode = drawFlag > DrawStatus.Visible;
                        ent.displayOn(gc, buffer);
                    }
                }
                // Reset after the call so the gray state does not carry over to objects drawn
                // next.
                gc.grayMode = false;
            }
        }
        //文字表示処理。
        public override void displayText(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            // Same visibility, lock and gray rules as displayOn, applied to text output instead of
            // geometry.
            GbObject ent = this[m_which];
            if (ent != null)
            {
                DrawStatus drawFlag = ent.testShowing(gc.projection);
                if (gc.isPicking)
                {
                    if (drawFlag == DrawStatus.Visible)
                    {
                        ent.displayText(gc, buffer);
                    }
                    else if (drawFlag == DrawStatus.Lock)
                    {
                        if (gc.lockFlag > 0)
                        {
                            if (gc.lockFlag == 1)
                            {
                                if (ent.layer() != null && (ent.layer().m_state >> 5 & 1) != 0)
                                    ent.displayText(gc, buffer);
                                else
                                    gc.grayMode = false;
                            }
                            else
                            {
                                if (ent._class != null && (ent._class.m_state >> 5 & 1) != 0)
                                    ent.displayText(gc, buffer);
                                else
                                    gc.grayMode = false;
                            }
                        }
                    }
                }
                else
                {
                    if (drawFlag != DrawStatus.Invisible)
                    {
                        gc.grayMode = drawFlag > DrawStatus.Visible;
                        ent.displayText(gc, buffer);
                    }
                }
                gc.grayMode = false;
            }
        }
        public override void renderText(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            GbObject ent = this[m_which];
            if (ent != null)
            {
                DrawStatus drawFlag = ent.testShowing(rc.projection);
                if (drawFlag != DrawStatus.Invisible)
                {
                    // Rendering has no picking branch: any status other than Invisible renders,
                    // and statuses above Visible render gray.
                    rc.grayMode = drawFlag > DrawStatus.Visible;
                    ent.renderText(rc, buffer);
                }
                rc.grayMode = false;
            }
        }
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
        {
            // Both renderEdge overloads forward to the member for any status other than Invisible,
            // with rc.grayMode set from that status.
            GbObject ent = this[m_which];
            if (ent != null)
            {
                DrawStatus drawFlag = ent.testShowing(rc.projection);
                if (drawFlag != DrawStatus.Invisible)
                {
                    rc.grayMode = drawFlag > DrawStatus.Visible;
                    ent.renderEdge(rc, buffer, pen, enableBreak);
                }
            }
        }
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, bool enableBreak)
        {
            GbObject ent = this[m_which];
            if (ent != null)
            {
                DrawStatus drawFlag = ent.testShowing(rc.projection);
                if (drawFlag != DrawStatus.Invisible)
                {
                    rc.grayMode = drawFlag > DrawStatus.Visible;
                    ent.renderEdge(rc, buffer, enableBreak);
                }
            }
        }
        //境界ボックス定義処理。
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            bool isShiftPerspective = false;
            if (projection != null)
            {
                // ShiftPerspective is switched to plain Perspective while the member computes its
                // box, then switched back. The member thus sees a Perspective projection, and the
                // caller's projection type ends as it began.
                isShiftPerspective = projection.m_projectionType == ProjectionType.ShiftPerspective;
                if (isShiftPerspective)
                    projection.projectionType = ProjectionType.Perspective;
            }
            GbObject ent = this[m_which];
            // Uses isShowing rather than testShowing, so only a member the projection counts as
            // showing adds to the box. A null projection is passed through unchanged.
            if (ent != null && ent.isShowing(projection))
            {
                ent.boundingBox(box, projection);
            }
            if (isShiftPerspective)
                projection.projectionType = ProjectionType.ShiftPerspective;
        }
        //オブジェクトスナップ処理。
        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            GbObject ent = this[m_which];
            if (ent != null)
            {
                DrawStatus drawFlag = ent.testShowing(view.projection);
                if (drawFlag != DrawStatus.Invisible)
                {
                    // System variable 0 is read as flags. Bit value 2 skips the member when it is
                    // selected, and bit value 4 skips it when its status is above Visible.
                    // Example: a value of 6 skips both cases.
                    if ((GbSystemVariable.GetInt32(0) & 2) != 0 && view.model.selection.isSelected(ent))
                    {
                    }
                    else if ((GbSystemVariable.GetInt32(0) & 4) != 0 && drawFlag > DrawStatus.Visible)
                    {
                    }
                    else
                    {
                        if (ent.oSnap(view, point, ref snapPoint))
                        {
                            OSnap oSnapCode = view.oSnapCode;
                        }
                    }
                }
            }
            // The result comes from view.oSnapCode, not from the member's return value. It is true
            // whenever the view holds any snap code other than Null.
            return view.oSnapCode != OSnap.Null;
        }
        //File入出力処理。
        public override void writeObject(ObjectWriter writer)
        { 
            //親クラスのオブジェクトを書き込み
            base.writeObject(writer);
            //バージョン番号を書き込み
            writer.write7BitEncodedInt(0);
            //スイッチインデックスの書き込み
            writer.write7BitEncodedInt(m_which);
        }
        //ファイル入力処理。
        public override void readObject(ObjectReader reader)
        { 
            //親クラスのオブジェクトを読み込み
            base.readObject(reader);
            //バージョン番号を読み込み
            int version = reader.read7BitEncodedInt();
            //スイッチインデックスの読み込み
            m_which = reader.read7BitEncodedInt();
        }
        //MemberのデータをBlockに書き込む
        public override void writeToSpeed(System.IO.BinaryWriter writer)
        {
            
            base.writeToSpeed(writer);

            // Only m_which is written, as a 7-bit encoded int; neither format stores
            // m_defaultValue.
            using (MemoryStream ms = new MemoryStream(8))
            {
                using (BinaryWriter bw = new BinaryWriter(ms, StSystem.Encoding))
                {
                    //スイッチインデックスの書き込み
                    StObject.Write7BitEncodedInt(bw, m_which);
                    StObject.WriteToBlock(bw, writer);
                }
            }
        }

        //Blockのデータを読んで、Memberにセットする
        public override void readFromSpeed(System.IO.BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            int length = StObject.Read7BitEncodedInt(reader);
            // The block is read whole by its length prefix. If it ends before m_which, the
            // EndOfStreamException is swallowed and m_which keeps its previous value.
            using (MemoryStream ms = new MemoryStream(reader.ReadBytes(length)))
            {
                using (BinaryReader br = new BinaryReader(ms, StSystem.Encoding))
                {
                    try
                    {
                        m_which = StObject.Read7BitEncodedInt(br);
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }

        #region all.
        public static bool IsDoAllMember = false;
        #endregion
    }
}
