/*
 * Walks the characters of a GbText row by row and keeps a running top-left position in text-local
 * coordinates. The position is advanced or rewound by the metrics each row and character returns,
 * so next, prev and seek depend on those metrics being current. m_pos holds the character and row
 * indexes, and done() decides from them whether the iterator still points at a character; the
 * object getters and style queries return null or false once it does not. first and seek rebuild
 * the position from the start, while next and prev move it one step at a time.
 */
using System.Diagnostics;

namespace Dramelia
{
    /// <summary>
    /// GbTextに格納された文字への反復子
    /// </summary>
    /// <remarks>
    /// コンストラクトしたとき、反復子は最初のGbCharの先頭を指す。
    /// </remarks>
    public partial class GbTextIterator : Dramelia.StPL.StObject
    {
        #region メンバ変数
        /// <summary>
        /// 参照先のGbText
        /// </summary>
        private GbText pText;

        /// <summary>
        /// 反復制御用インデックス
        /// </summary>
        private System.Drawing.Point m_pos;

        /// <summary>
        /// 現在の文字の左上座標
        /// </summary>
        private Ge3dPoint m_topleft;
        #endregion
        #region コンストラクタ
        /// <summary>
        /// コンストラクタで参照先のGbTextを受け取る
        /// </summary>
        /// <param name="pText">参照先GbText。NULL非許可</param>
        public GbTextIterator(GbText pText)
        {
            // Only a debug assertion guards against null, so a null pText can still be stored, and
            // the other members check for it.
            Debug.Assert(pText != null);
            this.pText = pText;
        }
        #endregion
        #region メンバ関数
        /// <summary>
        /// 反復子を最初のGbCharの先頭を指すように初期化する
        /// </summary>
        public void first()
        {
            // m_pos.X is the character index and m_pos.Y the row index. m_topleft is in text-local
            // coordinates. Horizontal text advances characters along +x and rows along −y.
            // Vertical text advances characters along −y and rows along −x, starting from pText.height.
            this.m_pos = new System.Drawing.Point(0, 0);
            double topLeftX;
            if (this.pText.isVertical())
               topLeftX = this.pText.height;
            else
               topLeftX = 0.0;
            this.m_topleft = new Ge3dPoint(topLeftX, 0.0, 0.0);
            // c is called only when there is a current character, so for a text with no rows the
            // iterator starts out done.
            if (this.pText != null && !this.done())
               c();
        }

        /// <summary>
        /// 反復子を最後のGbCharの先頭を指すように初期化する
        /// </summary>
        public void last()
        {
            GbText parentText = this.pText;
            // A text without rows has no last character: the same as first(), already done.
            if (parentText != null && parentText.rows.Count == 0) first();
            else if (parentText != null)
            {
                // seek adds up the offsets of the rows and characters before the last one.
                int rowindex = parentText.rows.Count - 1;
                // Max keeps the index at 0 when the last row is empty, since charCount − 1 would
                // be −1.
                int charindex = System.Math.Max(0, parentText.rows[rowindex].charCount() - 1);
                this.seek(rowindex, charindex);
            }
        }

        /// <summary>
        /// 反復子を1つ先にずらす
        /// </summary>
        public void next()
        {
            if (this.pText != null && !done())
            {
                // At the last character of a row the iterator moves to character 0 of the next
                // row. Stepping past the last row this way leaves it done.
                if (this.m_pos.X + 1 >= objectRow().charCount())
                {
                    double objRowY;
                    if (this.pText.isVertical())
                    {
                        // The row step uses the row's height plus spacing as returned, while the
                        // character step below uses the MM getters.
                        double objectRowH1 = objectRow().calcHeight() + objectRow().calcSpace();
                        this.m_topleft.x -= objectRowH1;
                    }
                    else
                    {
                        objRowY = objectRow().calcHeight() + objectRow().calcSpace();
                        this.m_topleft.y -= objRowY;
                    }
                    this.m_pos = new System.Drawing.Point(0, this.m_pos.Y + 1);
                    // c runs on every row change, as it does in first and seek.
                    c();
                }
                else
                {
                    double objCharWidthMM;
                    if (this.pText.isVertical())
                    {
                        // Example, horizontal: a character with widthCache 20 and spaceCache 0
                        // moves x forward by about 7.056.
                        double objectCharWidthMM1 = objectChar().calcWidthMM() + objectChar().calcSpaceMM();
                        this.m_topleft.y -= objectCharWidthMM1;
                    }
                    else
                    {
                        objCharWidthMM = objectChar().calcWidthMM() + objectChar().calcSpaceMM();
                        this.m_topleft.x += objCharWidthMM;
                    }
                    int num = this.m_pos.X + 1;
                    this.m_pos.X = num;
                }
            }
        }

        /// <summary>
        /// 反復子を1つ前にずらす
        /// </summary>
        public void prev()
        {
            if (this.pText != null)
            {
                // At the first character of the first row prev does nothing.
                if (this.m_pos.X != 0 || this.m_pos.Y != 0)
                {
                    // Within a row it steps back by the width and spacing of the character before
                    // the current one, returning the position to where next had put it.
                    if (this.m_pos.X > 0)
                    {
                        double objChWdMM;
                        if (this.pText.isVertical())
                        {
                            double objChWdMM1 = objectRow().objectChar(this.m_pos.X - 1).calcWidthMM() + objectRow().objectChar(this.m_pos.X - 1).calcSpaceMM();
                            this.m_topleft.y += objChWdMM1;
                        }
                        else
                        {
                            objChWdMM = objectRow().objectChar(this.m_pos.X - 1).calcWidthMM() + objectRow().objectChar(this.m_pos.X - 1).calcSpaceMM();
                            this.m_topleft.x -= objChWdMM;
                        }
                        int num = this.m_pos.X - 1;
                        this.m_pos.X = num;
                    }
                    else
                    {
                        double objRowH;
                        double objRowH2;
                        // At the start of a row, prev moves to character 0 of the previous row and
                        // adds back that row's height and spacing.
                        if (this.pText.isVertical())
                        {
                            objRowH2 = this.pText.rows[this.m_pos.Y - 1].calcHeight() + this.pText.rows[this.m_pos.Y - 1].calcSpace();
                            this.m_topleft.x += objRowH2;
                        }
                        else
                        {
                            objRowH = this.pText.rows[this.m_pos.Y - 1].calcHeight() + this.pText.rows[this.m_pos.Y - 1].calcSpace();
                            this.m_topleft.y += objRowH;
                        }
                        this.m_pos = new System.Drawing.Point(0, this.m_pos.Y - 1);
                        c();
                    }
                }
            }
        }

        /// <summary>
        /// 反復子が指す「GbText内に格納された現在のRow」を返す
        /// </summary>
        /// <returns>反復子が指す「GbText内に格納された現在のRow」を返す</returns>
        public GbRow objectRow()
        {
            if (this.pText == null)
            {
                return null;
            }
            if (this.done())
            {
                return null;
            }
            // done() being false guarantees that Y indexes an existing row.
            return this.pText.rows[this.m_pos.Y];
        }

        /// <summary>
        /// 反復子が指す「GbText内に格納された現在の文字表現」を返す
        /// </summary>
        /// <returns>反復子が指す「GbText内に格納された現在の文字表現」を返す</returns>
        public GbChar objectChar()
        {
            if (this.pText == null)
            {
                return null;
            }
            if (this.done())
            {
                return null;
            }
            // For rows before the last, done() does not check X, so X must be a valid character
            // index there.
            return this.objectRow().objectChar(this.m_pos.X);
        }

        /// <summary>
        /// 反復子が現在指している文字の左上の座標を返す
        /// </summary>
        /// <returns>反復子が現在指している文字の左上の座標を返す</returns>
        public Ge3dPoint topleft()
        {
            return this.m_topleft;
        }

        /// <summary>
        /// 反復子が現在指している文字の外接矩形の左上の座標を返す
        /// </summary>
        /// <returns>反復子が現在指している文字の外接矩形の左上の座標を返す</returns>
        /// <remarks>
        /// 文字からの高さは外接矩形左上に合わせる。
        /// </remarks>
        public Ge3dPoint charTopleft()
        {
            if (this.pText == null)
            {
                return this.m_topleft;
            }
            if (this.done())
            {
                return this.m_topleft;
            }
            // The row baseline is used as stored, while the character baseline uses the MM getter.
            // Example, horizontal: topleft y 0, row baseline 5 and character baseline MM 3 give y
            // = 0 − 5 + 3 = −2. Vertical text applies the same shift to x.
            double objectRowBl = this.objectRow().calcBaseline();
            double objectCharBl = this.objectRow().objectChar(this.m_pos.X).calcBaselineMM();
            if (this.pText.isVertical())
            {
                Ge3dPoint ptBaselineLocal = new Ge3dPoint(this.m_topleft.x - objectRowBl + objectCharBl, this.m_topleft.y, this.m_topleft.z);
                return ptBaselineLocal;
            }
            else
            {
                Ge3dPoint ptBaselineLocal = new Ge3dPoint(this.m_topleft.x, this.m_topleft.y - objectRowBl + objectCharBl, this.m_topleft.z);
                return ptBaselineLocal;
            }
        }

        /// <summary>
        /// 反復子が現在指しているRowのベースラインの座標を返す
        /// </summary>
        /// <returns>反復子が現在指しているRowのベースラインの座標を返す</returns>
        public Ge3dPoint baseline()
        {
            if (this.pText == null)
            {
                return this.m_topleft;
            }
            if (this.done())
            {
                return this.m_topleft;
            }
            // The row baseline is subtracted on the row axis, which is y for horizontal text and x
            // for vertical text.
            double objectRowBl = this.objectRow().calcBaseline();
            if (this.pText.isVertical())
            {
                Ge3dPoint ptBaselineLocal = new Ge3dPoint(this.m_topleft.x - objectRowBl, this.m_topleft.y, this.m_topleft.z);
                return ptBaselineLocal;
            }
            else
            {
                Ge3dPoint ptBaselineLocal = new Ge3dPoint(this.m_topleft.x, this.m_topleft.y - objectRowBl, this.m_topleft.z);
                return ptBaselineLocal;
            }
        }

        /// <summary>
        /// 反復子を指定した行・文字位置へ移動する
        /// </summary>
        /// <param name="row">行</param>
        /// <param name="index">文字位置</param>
        public void seek(int row, int index)
        {
            int rowindex;
            if (this.pText != null)
            {
                // A row past the end clamps to the last row, and a character index past a row
                // clamps to charCount, one past its last character. For example, seek(0, 10) on a
                // 3-character row gives X = 3.
                if (row >= this.pText.rows.Count)
                    rowindex = this.pText.rows.Count - 1;
                else
                    rowindex = row;
            
                int charindex;
                if (index >= this.pText.rows[rowindex].charCount())
                    charindex = this.pText.rows[rowindex].charCount();
                else
                    charindex = index;

                // The position is rebuilt from first() rather than from the current state. The
                // heights and spacings of all rows before rowindex are then subtracted.
                this.first();
                this.m_pos.Y = rowindex;
                this.m_pos.X = charindex;
                int slabidx = 0;
                if (0 < rowindex)
                {
                    do
                    {
                        GbRow k = this.pText.rows[slabidx];
                        if (this.pText.isVertical())
                        {
                            double objectRowH = k.calcHeight() + k.calcSpace();
                            this.m_topleft.x -= objectRowH;
                        }
                        else
                        {
                            double objectRowH = k.calcHeight() + k.calcSpace();
                            this.m_topleft.y -= objectRowH;
                        }
                        slabidx = slabidx + 1;
                    } while (slabidx < rowindex);
                }
                // c runs once for the target row, before the character offsets are added.
                this.c();
                GbRow pRow = this.pText.rows[rowindex];
                int charidx = 0;
                // Example, horizontal: rows 0 and 1 have height plus spacing of 12 and 10, and
                // character 0 of row 2 has widthCache 20 and spaceCache 0. seek(2, 1) then ends at
                // x ≈ 7.056, y = −22.
                if (0 < charindex)
                {
                    do
                    {
                        if (this.pText.isVertical())
                        {
                            double objectCharMMLd = pRow.objectChar(charidx).calcWidthMM() + pRow.objectChar(charidx).calcSpaceMM();
                            this.m_topleft.y -= objectCharMMLd;
                        }
                        else
                        {
                            double objectCharMMLd1 = pRow.objectChar(charidx).calcWidthMM() + pRow.objectChar(charidx).calcSpaceMM();
                            this.m_topleft.x += objectCharMMLd1;
                        }
                        charidx = charidx + 1;
                    } while (charidx < charindex);
                    return;
                }
            }
        }

        public System.Drawing.Point pos()
        {
            // X is the character index and Y the row index.
            return this.m_pos;
        }

        public bool done()
        {
            if (this.pText == null)
            {
                return true;
            }
            // A row before the last is never done, whatever X is; on the last row, only 0 ≤ X <
            // charCount counts as not done. Example: on a last row with 3 characters, X = 2 is not
            // done and X = 3 is. A text with no rows, or a negative Y, is always done.
            if (this.m_pos.Y >= 0 && this.pText.rows.Count > this.m_pos.Y)
            {
                int num;
                int count = this.pText.rows.Count - 1;
                if (this.m_pos.Y < count)
                {
                    return false;
                }
                GbRow k = this.pText.rows[this.m_pos.Y];
                if (0 <= this.m_pos.X && this.m_pos.X < k.charCount())
                {
                    num = 0;
                }
                else
                {
                    num = 1;
                }
                return (byte)num != 0;
            }
            return true;
        }

        public bool isHighlight()
        {
            if (this.pText == null)
            {
                return false;
            }
            if (this.done())
            {
                return false;
            }
            // A missing parent or a finished iterator gives false instead of reading a null
            // character.
            return this.objectChar().highlight;
        }

        public bool isStrikeout()
        {
            if (this.pText == null)
            {
                return false;
            }
            if (this.done())
            {
                return false;
            }
            // This is the same bit 3 test as GbChar.isStrikeout, applied to the current
            // character's style.
            return (byte)((byte)this.objectChar().fontStyle >> 3 & 1) != 0;
        }

        public bool isUnderline()
        {
            if (this.pText == null)
            {
                return false;
            }
            if (this.done())
            {
                return false;
            }
            // This is the bit 2 test of GbChar.isUnderline, applied to the current character's
            // style.
            return (byte)((byte)this.objectChar().fontStyle >> 2 & 1) != 0;
        }


        #endregion
    }
}
