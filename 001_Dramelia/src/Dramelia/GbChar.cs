/*
 * Holds one run of text with its font attributes inside a parent GbText: name, style bits, height,
 * width ratio, scale, character spacing and color. It also produces underline and strike-out
 * segments for that run. The internal factories build instances from the parent's current
 * attributes, and setters that affect layout clear the calculated flag; the metric caches are only
 * read here, never filled. The MM getters scale those caches by one fixed factor, and the drawing
 * methods use them to place line ends before the parent's position transform maps them into the
 * buffer. Binary save and restore write the attributes in a fixed order and rebuild the code from
 * the string on load, while two private helpers append outline vertices and skip near-duplicates
 * through the static Module1.pf point.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dramelia
{
    /// <summary>
    /// 文字定義
    /// </summary>
    public partial class GbChar : GbObject
    {
        #region メンバ変数

        /// <summary>
        /// 文字データ
        /// </summary>
        protected ushort m_code;

        /// <summary>
        /// フォントスタイル
        /// </summary>
        protected FontType m_style;

        /// <summary>
        /// フォント高さ
        /// </summary>
        protected double m_fontHeight;

        /// <summary>
        /// フォント幅(比率)
        /// </summary>
        protected double m_fontWidth;

        /// <summary>
        /// [w]文字の大きさの倍数 
        /// </summary>
        protected double m_scale;

        /// <summary>
        /// 文字間スペース
        /// </summary>
        protected double m_charSpace;

        /// <summary>
        /// フォント色
        /// </summary>
        protected GbColor m_color;

        /// <summary>
        /// フォント名
        /// </summary>
        protected string m_fontName;
        
        /// <summary>
        ///　文字列 
        /// </summary>
        protected string m_string;

        /// <summary>
        /// マーカー文字(反転文字)
        /// </summary>
        private bool m_bHighlight;

        /// <summary>
        /// 改行・改頁・空白の場合 true
        /// </summary>
        private bool m_bIsSpace;

        /// <summary>
        /// 文字コード変換時のフラグ
        /// </summary>
        private bool m_bStrokeFlag;

        /// <summary>
        /// 計算処理有りの場合true
        /// </summary>
        internal bool calculated;

        /// <summary>
        /// 計算幅
        /// </summary>
        internal double widthCache;

        /// <summary>
        /// 計算高さ
        /// </summary>
        internal double heightCache;

        /// <summary>
        /// 計算ベースライン
        /// </summary>
        internal double baselineCache;

        /// <summary>
        /// 計算取り消し線
        /// </summary>
        internal double strikelineCache;

        /// <summary>
        /// 計算線の太さ
        /// </summary>
        internal double lineweightCache;

        /// <summary>
        /// 計算文字間スペース
        /// </summary>
        internal double spaceCache;

        /// <summary>
        /// 平均文字幅
        /// </summary>
        internal double avewidthCache;

        /// <summary>
        /// 親
        /// </summary>
        internal GbText parentTextRef;
        #endregion
        #region その他メソッド

        /// <summary>
        /// オブジェクトのコピー
        /// </summary>
        /// <returns>オブジェクトの実体</returns>
        public GbChar copy()
        {
            // Goes through the inherited Clone rather than MemberwiseClone, so the result depends
            // on how the base class clones.
            return (GbChar)Clone();
        }

        /// <summary>
        /// オブジェクトのクローン
        /// </summary>
        /// <returns>オブジェクトの実体</returns>
        public new GbChar clone()
        {
            // MemberwiseClone copies every field as it stands, including the calculated flag, all
            // caches and parentTextRef, so the clone refers to the same parent text.
            return (GbChar)base.MemberwiseClone();
        }
        #endregion

        #region コンストラクタ
        public GbChar() : base()
        {
            // Every field gets its default from Initialize, and the parent stays null until
            // parentText is set.
            Initialize();
        }

        /// <summary>
        /// 親により属性を初期化するコンストラクタ
        /// </summary>
        /// <param name="pText">親</param>
        internal GbChar(GbText pText) : base()
        {
            // Defaults are applied first, so a null pText still leaves a fully initialized
            // character with no parent.
            Initialize();
            if (pText != null)
            {
                this.m_code = 0xffff;
                // Each attribute is read from the parent through a getter called with -1 and -2. A
                // new character therefore takes the parent's attributes instead of the Initialize
                // defaults.
                this.m_style = pText.getFontStyle(-1, -2);
                double charSpace = pText.getCharSpace(-1, -2);
                this.m_charSpace = charSpace;
                double fontHeight = pText.getFontSize(-1, -2);
                this.m_fontHeight = fontHeight;
                double fontWidth = pText.getFontWidth(-1, -2);
                this.m_fontWidth = fontWidth;
                string fontName = pText.getFontName(-1, -2);
                this.m_fontName = fontName;
                this.m_string = "";
                // The color comes from the parent's pen, not from a font getter.
                GbColor color = pText.pen.color;
                this.m_color = color;
                this.parentTextRef = pText;
            }
        }
        #endregion

        #region スタティック メソッド

        /// <summary>
        /// 指定した属性をコピーしてGbCharを作る
        /// </summary>
        /// <param name="pText">親</param>
        /// <param name="fontAttr">属性</param>
        /// <returns>GbChar</returns>
        internal static GbChar CopyWithText(GbText pText, GbChar fontAttr)
        {
            // Clone carries every attribute of fontAttr into the copy, and only the copy is
            // re-pointed at pText, so fontAttr keeps its own parent.
            GbChar font = (GbChar)fontAttr.Clone();
            font.parentTextRef = pText;
            return font;
        }

        /// <summary>
        /// 指定した文字列からGbChar
        /// </summary>
        /// <param name="pText">親</param>
        /// <param name="text">文字列</param>
        /// <returns>GbChar</returns>
        internal static GbChar CreateWithString(GbText pText, string text)
        {
            // The constructor already copies pText's attributes. Assigning innerString afterwards
            // also derives m_code from the text and clears calculated.
            GbChar font = new GbChar(pText);
            font.parentTextRef = pText;
            font.innerString = text;
            return font;
        }

        /// <summary>
        /// 親によりGbCharを作る
        /// </summary>
        /// <param name="pText">親</param>
        /// <returns>GbChar</returns>
        internal static GbChar Create(GbText pText)
        {
            GbChar font = new GbChar(pText);
            font.parentTextRef = pText;
            return font;
        }

        /// <summary>
        /// 親と空による初期化
        /// </summary>
        /// <param name="pText">親</param>
        /// <returns>GbChar</returns>
        internal static GbChar CreateBlank(GbText pText)
        {
            GbChar font = new GbChar(pText);
            font.parentTextRef = pText;
            // m_bIsSpace is set to true only here in this class, so isBlankChar is true only for
            // characters made by CreateBlank or copied from one.
            font.m_bIsSpace = true;
            return font;
        }
        #endregion

        #region メンバ関数

        /// <summary>
        /// Resets every field to its default. The code becomes 0xffff, the style regular, height
        /// and spacing zero, width ratio and scale 1, color black, the font the default name and
        /// the string empty. There is no parent, all flags are false and all caches zero. The
        /// GbChar(GbText) constructor calls this before copying the parent's attributes.
        /// </summary>
        internal void Initialize()
        {
            this.m_code = 0xffff;
            this.m_style = FontType.Regular;
            this.m_fontHeight = 0.0;
            this.m_fontWidth = 1.0;
            this.m_scale = 1.0;
            this.m_charSpace = 0.0;
            System.Drawing.Color black = System.Drawing.Color.Black;
            GbColor color = new GbColor(black);
            this.m_color = color;
            this.m_fontName = "ＭＳ 明朝";
            this.m_string = "";
            this.parentTextRef = null;
            #region 非公開データメンバの初期化
            /// <summary>
            /// 改行・改頁・空白の場合 true
            /// </summary>
            this.m_bIsSpace = false;

            /// <summary>
            /// 計算処理有りの場合true
            /// </summary>
            this.calculated = false;

            /// <summary>
            /// マーカー文字(反転文字)
            /// </summary>
            this.m_bHighlight = false;

            /// <summary>
            /// 文字コード変換時のフラグ
            /// </summary>
            this.m_bStrokeFlag = false;

            /// <summary>
            /// 計算幅
            /// </summary>
            this.widthCache = 0.0;

            /// <summary>
            /// 計算高さ
            /// </summary>
            this.heightCache = 0.0;

            /// <summary>
            /// 計算ベースライン
            /// </summary>
            this.baselineCache = 0.0;

            /// <summary>
            /// 計算取り消し線
            /// </summary>
            this.strikelineCache = 0.0;

            /// <summary>
            /// 計算線の太さ
            /// </summary>
            this.lineweightCache = 0.0;

            /// <summary>
            /// 計算文字間スペース
            /// </summary>
            this.spaceCache = 0.0;

            /// <summary>
            /// 平均文字幅
            /// </summary>
            this.avewidthCache = 0.0;
            #endregion
        }

        /// <summary>
        /// オブジェクト型取得
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                // Lets callers holding a GbObject tell this object apart as a character.
                return ObjectType.Char;
            }
        }

        /// <summary>
        /// 親を取得
        /// </summary>
        public GbText parentText
        {
            set
            {
                // Setting the parent does not clear calculated, although the drawing methods read
                // the parent's vertical flag and position transform through this reference.
                this.parentTextRef = value;
            }
            get
            {
                return this.parentTextRef;
            }
        }

        /// <summary>
        /// 属性の比較
        /// </summary>
        /// <param name="aChar">属性</param>
        /// <returns>同じ場合 true</returns>
        public bool equalAttribute(GbChar aChar)
        {
            // Null never matches. Only color, font name, height, style, width ratio and character
            // spacing are compared; scale, string, code and highlight are ignored. Two characters
            // with different text but the same font attributes therefore compare equal.
            if (aChar == null)
                return false;
            {
                GbColor color = aChar.m_color;
                if(m_color != color) 
                    return false;
            }
            {
                string fontName = aChar.m_fontName;
                if (m_fontName != fontName)
                    return false;
            }
            if (m_fontHeight != aChar.m_fontHeight)
                return false;
            if (m_style != aChar.m_style)
                return false;
            if (m_fontWidth != aChar.m_fontWidth)
                return false;
            if (m_charSpace != aChar.m_charSpace)
                return false;
            return true;
        }

        /// <summary>
        /// 空白文字の判定
        /// </summary>
        /// <returns>改行・改頁・空白の場合 true</returns> 
        public bool isBlankChar()
        {
            return this.m_bIsSpace;
        }

        /// <summary>
        /// 文字列の取得/設定
        /// </summary>
        public string innerString
        {
            get
            {
                return m_string;
            }
            set
            {
                // A null value keeps the old string and code but still clears calculated.
                // Otherwise StrokeCode derives m_code from the new text and may update
                // m_bStrokeFlag through the ref argument.
                if (value != null)
                {
                    this.m_string = value;
                    this.m_code = Dramelia.GbText.StrokeCode(value, ref this.m_bStrokeFlag);
                }
                this.calculated = false;
            }
        }

        /// <summary>
        /// 色の取得/設定
        /// </summary>
        public GbColor color
        {
            // Unlike the font setters, this setter leaves calculated unchanged, and so does
            // highlight.
            set { this.m_color = value; }

            get { return m_color; }
        }

        /// <summary>
        /// フォント名の取得/設定
        /// </summary>
        public string fontName
        {
            set 
            {
                this.m_fontName = value;
                // Each setter that changes a layout attribute clears calculated, which marks the
                // cached metrics as stale.
                this.calculated = false;
            }
            get { return m_fontName; }
        }

        /// <summary>
        /// フォントスタイルの取得/設定
        /// </summary>
        public FontType fontStyle
        {
            get { return m_style; }
            set
            {
                this.m_style = value;
                this.calculated = false;
            }

        }

        /// <summary>
        /// アンダーラインの取得
        /// </summary>
        /// <returns>下線 true</returns>
        public bool isUnderline
        {
            get
            {
                // Tests bit 2 of the style byte (value 4). For example, a style of 12 has both
                // this bit and the strike-out bit 3 (value 8) set.
                return (byte)((byte)m_style >> 2 & 1) != 0;
            }
        }

        /// <summary>
        /// 取り消し線の取得
        /// </summary>
        /// <returns>取り消し線 true</returns>
        public bool isStrikeout
        {
            // Tests bit 3 (value 8), the same bit displayStrikeout checks with a mask.
            get { return (byte)((byte)m_style >> 3 & 1) != 0; }
        }

        /// <summary>
        /// 文字間スペースの取得/設定
        /// </summary>
        public double charSpace
        {
            get { return m_charSpace; }
            set 
            {
                this.m_charSpace = value;
                this.calculated = false;
            }
        }

        /// <summary>
        /// 文字の幅(比率)の取得/設定
        /// </summary>
        public double fontWidth
        {
            get { return m_fontWidth; }
            set
            {
                this.m_fontWidth = value;
                this.calculated = false;
            }
        }

        /// <summary>
        /// 文字の大きさの取得/設定
        /// </summary>
        public double fontSize
        {
            get { return m_fontHeight; }
            set
            {
                this.m_fontHeight = value;
                this.calculated = false;
            }
        }

        /// <summary>
        /// 文字データの取得
        /// </summary>
        public ushort GetCode()
        {
            return this.m_code;
        }

        /// <summary>
        /// 文字データの設定
        /// </summary>
        /// <param name="code"></param>
        public void code_(ushort code)
        {
            // Sets the code directly without updating m_string or m_bStrokeFlag, so the two can
            // disagree until innerString is assigned again.
            this.m_code = code;
            this.calculated = false;
        }

        /// <summary>
        /// 文字の大きさの倍数
        /// </summary>
        public double scale
        {
            get { return m_scale; }
            set
            {
                this.m_scale = value;
                this.calculated = false;
            }
        }

        /// <summary>
        /// マーカー文字の取得/設定
        /// </summary>
        public bool highlight
        {
            get
            {
                return this.m_bHighlight;
            }
            set
            {
                this.m_bHighlight = value;
            }
        }

        /// <summary>
        /// 文字列から色を取得
        /// </summary>
        /// <param name="rc">描画参照</param>
        /// <returns>色</returns>
        public System.Drawing.Color charPenColor(GbAbstractContext rc)
        {
            // Delegates to drawingPenColor with the same context.
            return drawingPenColor(rc);
        }

        /// <summary>
        /// 取り消し線の表示
        /// </summary>
        /// <param name="point">取り消し線の位置</param>
        /// <param name="buffer">バッファ－(GL)</param>
        public void displayStrikeout(Ge3dPoint point, GbGraphicsWork buffer)
        {
            // Draws only when bit 3 (value 8) of the style is set; otherwise nothing is added to
            // buffer.
            if ((byte)((byte)m_style & 8) != 0)
            {
                // Both global locks are taken, GlobalLocker first and GlobalLocker2 second, and
                // the using blocks release them in reverse order.
                using (Dramelia.StPL.Lock Lock = new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker))
                {
                    using (Dramelia.StPL.Lock Lock2 = new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker2))
                    {

                        // A parent is required here. Its vertical flag picks the axis and its
                        // position transform maps the points.
                        GbText parentText = this.parentTextRef;
                        {
                            Ge3dPoint point1 = point;
                            Ge3dPoint ptEnd = point;
                            // Vertical text shifts both ends across the column by the strike-line
                            // offset and runs the line along −y for the character width.
                            // Horizontal text shifts both ends along y and runs along +x. Example,
                            // horizontal, point (0,0), strikelineCache 10, widthCache 20: start
                            // (0, 3.528) and end (7.056, 3.528) before the transform.
                            if (parentText.isVertical())
                            {
                                point1.x = this.calcStrikelineMM() + point1.x;
                                ptEnd.x = this.calcStrikelineMM() + ptEnd.x;
                                ptEnd.y -= this.calcWidthMM();
                            }
                            else
                            {
                                point1.y = this.calcStrikelineMM() + point1.y;
                                ptEnd.y = this.calcStrikelineMM() + ptEnd.y; 
                                ptEnd.x += this.calcWidthMM();
                            }
                            // Both ends are mapped by the parent's position before being stored,
                            // so buffer receives the transformed coordinates.
                            parentText.position.applyToPoint(ref point1);
                            parentText.position.applyToPoint(ref ptEnd);
                            // The start is added as Normal and the end as Break, giving two
                            // vertices per call.
                            buffer.addPoint(ref point1, VertexType.Normal);
                            buffer.addPoint(ref ptEnd, VertexType.Break);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// アンダーラインの表示
        /// </summary>
        /// <param name="point">アンダーラインの位置</param>
        /// <param name="buffer">バッファ－(GL)</param>
        public void displayUnderline(Ge3dPoint point, GbGraphicsWork buffer)
        {
            // Draws only when bit 2 (value 4) of the style is set.
            if ((byte)((byte)m_style & 4) != 0)
            {
                using (Dramelia.StPL.Lock Lock = new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker))
                {
                    using (Dramelia.StPL.Lock Lock2 = new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker2))
                    {
                        GbText parentText = this.parentTextRef;
                        {
                            Ge3dPoint point1 = point;
                            Ge3dPoint ptEnd = point;
                            // The offset is baseline minus height in the MM scale. With
                            // baselineCache 8 and heightCache 10 it is (8 − 10) × 0.35278 ≈
                            // −0.706, which moves the line that far along x for vertical text or
                            // along y for horizontal text.
                            if (parentText.isVertical())
                            {
                                double dUnderline = this.calcBaselineMM() - this.calcHeightMM();
                                point1.x = point1.x + dUnderline;
                                double dUnderline1 = this.calcBaselineMM() - this.calcHeightMM();
                                ptEnd.x = ptEnd.x + dUnderline1;
                                ptEnd.y = ptEnd.y - this.calcWidthMM();
                            }
                            else
                            {
                                double dUnderline = this.calcBaselineMM() - this.calcHeightMM();
                                point1.y = point1.y + dUnderline;
                                double dUnderline1 = this.calcBaselineMM() - this.calcHeightMM();
                                ptEnd.y = ptEnd.y + dUnderline1;
                                ptEnd.x += this.calcWidthMM();
                            }
                            parentText.position.applyToPoint(ref point1);
                            parentText.position.applyToPoint(ref ptEnd);
                            buffer.addPoint(ref point1, VertexType.Normal);
                            buffer.addPoint(ref ptEnd, VertexType.Break);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 計算処理有りか判定
        /// </summary>
        /// <returns></returns>
        public bool isCalculate()
        {
            // Nothing in this class sets calculated to true; the setters here only clear it.
            return this.calculated;
        }

        /// <summary>
        /// 文字幅を取得
        /// </summary>
        /// <returns>文字幅</returns>
        public double calcWidth()
        {
            // These getters return the caches as stored and never compute them, so they read 0
            // after Initialize until the caches are filled.
            return this.widthCache;
        }

        /// <summary>
        /// 文字高さを取得
        /// </summary>
        /// <returns>文字高さ</returns>
        public double calcHeight()
        {
            return this.heightCache;
        }

        /// <summary>
        /// ベースラインを取得
        /// </summary>
        /// <returns>ベースライン</returns>
        public double calcBaseline()
        {
            return this.baselineCache;
        }

        /// <summary>
        /// 取り消し線を取得
        /// </summary>
        /// <returns>取り消し線</returns>
        public double calcStrikeline()
        {
            return this.strikelineCache;
        }

        /// <summary>
        /// 線の太さを取得
        /// </summary>
        /// <returns>線の太さ</returns>
        public double calcLineweight()
        {
            return this.lineweightCache;
        }

        /// <summary>
        /// 文字間スペースを取得
        /// </summary>
        /// <returns>文字間スペース</returns>
        public double calcSpace()
        {
            return this.spaceCache;
        }

        /// <summary>
        /// 平均文字幅を取得
        /// </summary>
        /// <returns>平均文字幅</returns>
        public double calcAvewidth()
        {
            return this.avewidthCache;
        }

        /// <summary>
        /// mm換算用のの文字幅を取得
        /// </summary>
        /// <returns>文字幅</returns>
        public double calcWidthMM()
        {
            // Scales the cached width by 0.35277777777777775, so a cached width of 20 gives about
            // 7.056. Every MM getter below uses this same factor on its own cache.
            return this.widthCache * 0.35277777777777775;
        }

        /// <summary>
        /// mm換算用のの文字高さを取得
        /// </summary>
        /// <returns>文字高さ</returns>
        public double calcHeightMM()
        {
            return this.heightCache * 0.35277777777777775;
        }

        /// <summary>
        /// mm換算用のベースラインを取得
        /// </summary>
        /// <returns>ベースライン</returns>
        public double calcBaselineMM()
        {
            return this.baselineCache * 0.35277777777777775;
        }

        /// <summary>
        /// mm換算用の取り消し線を取得
        /// </summary>
        /// <returns>取り消し線</returns>
        public double calcStrikelineMM()
        {
            return this.strikelineCache * 0.35277777777777775;
        }

        /// <summary>
        /// mm換算用の線の太さを取得
        /// </summary>
        /// <returns>線の太さ</returns>
        public double calcLineweightMM()
        {
            return this.lineweightCache * 0.35277777777777775;
        }

        /// <summary>
        /// mm換算用の文字間スペースを取得
        /// </summary>
        /// <returns>文字間スペース</returns>
        public double calcSpaceMM()
        {
            return this.spaceCache * 0.35277777777777775;
        }

        /// <summary>
        /// mm換算用の平均文字幅を取得
        /// </summary>
        /// <returns>平均文字幅</returns>
        public double calcAvewidthMM()
        {
            return this.avewidthCache * 0.35277777777777775;
        }
        #endregion

        #region 抽象メソッドの実装

        /// <summary>
        /// 内容の保存
        /// </summary>
        /// <param name="writer">書き込み</param>
        public override void writeTo(System.IO.BinaryWriter writer)
        {
            // Version 0 goes first, and the fields must follow in exactly this order: style byte,
            // height, width ratio, scale, spacing, font name, string, color. The code, the flags,
            // the parent and the caches are not written.
            Dramelia.StPL.StObject.WriteVersionNumber(writer, 0);
            writer.Write((byte)this.m_style);
            writer.Write(this.m_fontHeight);
            writer.Write(this.m_fontWidth);
            writer.Write(this.m_scale);
            writer.Write(this.m_charSpace);
            writer.Write(this.m_fontName);
            writer.Write(this.m_string);
            this.m_color.writeTo(writer);
        }

        /// <summary>
        /// 内容の復元
        /// </summary>
        /// <param name="reader">読込み</param>
        public override void readFrom(System.IO.BinaryReader reader)
        {
            // Reads the fields back in the order writeTo wrote them, into this existing object and
            // its existing m_color.
            Dramelia.StPL.StObject.ReadVersionNumber(reader);
            this.m_style = (FontType)reader.ReadByte();
            this.m_fontHeight = reader.ReadDouble();
            this.m_fontWidth = reader.ReadDouble();
            this.m_scale = reader.ReadDouble();
            this.m_charSpace = reader.ReadDouble();
            this.m_fontName = reader.ReadString();
            this.m_string = reader.ReadString();
            this.m_color.readFrom(reader);
            // m_code is not stored, so it is rebuilt from the restored string in the same way as
            // in innerString.
            this.m_code = Dramelia.GbText.StrokeCode(this.m_string, ref this.m_bStrokeFlag);
        }
        #endregion

        /// <summary>
        /// 頂点を追加する(直前の点・先頭の点と一致する場合は追加しない)
        /// </summary>
        /// <param name="bFlush">フラッシュ フラグ</param>
        /// <param name="pts">頂点座標</param>
        /// <param name="pt">座標</param>
        /// <param name="vType">頂点タイプ</param>
        private void AddVertex([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bFlush, List<Vertex2> pts, Ge2dPoint pt, VertexType vType)
        {
            // A flush empties the list and then always adds pt, skipping the duplicate checks.
            if (bFlush)
                pts.Clear();
            else
            {
                // Otherwise pt is dropped when it lies within Tolerance2.Tol on both axes of
                // Module1.pf, the last point added by any call, or of the list's first point. A
                // point kept must differ by more than Tol in x or in y from each of the two.
                Ge2dPoint ge2dPoint1 = pt - Module1.pf;
                bool flag1 = Math.Abs(ge2dPoint1.x) > Tolerance2.Tol || Math.Abs(ge2dPoint1.y) > Tolerance2.Tol;
                bool flag2 = true;
                if (pts.Count > 0)
                {
                    Ge2dPoint ge2dPoint2 = pt - pts[0].Position;
                    flag2 = Math.Abs(ge2dPoint2.x) > Tolerance2.Tol || Math.Abs(ge2dPoint2.y) > Tolerance2.Tol;
                }
                if (!flag1 || !flag2)
                    return;
            }
            pts.Add(new Vertex2(pt, vType));
            // Module1.pf belongs to the type, not to this instance, and it changes only when a
            // point is actually added, so the next call compares against it.
            Module1.pf = pt;
        }

        /// <summary>
        /// 制御点を補間して頂点を追加する
        /// </summary>
        /// <param name="pts">頂点座標</param>
        /// <param name="ptWork">制御点</param>
        /// <param name="num">補間の分割数</param>
        /// <param name="pfont">フォント変換</param>
        /// <param name="center">中心位置</param>
        private unsafe void AddInterpolatedVertices(List<Vertex2> pts, Ge2dPoint[] ptWork, int num, Transform3d* pfont, Ge3dPoint center)
        {
            // Turns three control points into four. The ends are ptWork[0] and ptWork[2], and each
            // middle point idx blends ptWork[idx−1] by idx/(num−1) with ptWork[idx] by the
            // remainder.
            Ge2dPoint[] ge2dPointArray = new Ge2dPoint[4];
            double divisor = num - 1;
            ge2dPointArray[0] = ptWork[0];
            ge2dPointArray[3] = ptWork[2];
            for (int idx = 1; idx < 3; ++idx)
            {
                // With num = 4 the divisor is 3. Point 1 = ⅓·ptWork[0] + ⅔·ptWork[1] and point 2 =
                // ⅔·ptWork[1] + ⅓·ptWork[2], which are the cubic Bezier control points of the
                // quadratic curve on those three points.
                double ratio = idx / divisor;
                double num1 = 1.0 - ratio;
                Ge2dPoint gE2dPoint = default(Ge2dPoint);
                gE2dPoint.x = ptWork[idx - 1].x * ratio + ptWork[idx].x * num1;
                gE2dPoint.y = ptWork[idx - 1].y * ratio + ptWork[idx].y * num1;
                ge2dPointArray[idx] = gE2dPoint;
            }
            // Each point goes through c with pfont and center before AddVertex. The ends are
            // Normal and the two middle points Bezier, and AddVertex may drop any of them as a
            // near-duplicate.
            Ge2dPoint gE2dPoint1 = this.c(ge2dPointArray[0], pfont, center);
            this.AddVertex(false, pts, gE2dPoint1, VertexType.Normal);
            Ge2dPoint gE2dPoint2 = this.c(ge2dPointArray[1], pfont, center);
            this.AddVertex(false, pts, gE2dPoint2, VertexType.Bezier);
            Ge2dPoint gE2dPoint3 = this.c(ge2dPointArray[2], pfont, center);
            this.AddVertex(false, pts, gE2dPoint3, VertexType.Bezier);
            Ge2dPoint gE2dPoint4 = this.c(ge2dPointArray[3], pfont, center);
            this.AddVertex(false, pts, gE2dPoint4, VertexType.Normal);
        }
    }


}
