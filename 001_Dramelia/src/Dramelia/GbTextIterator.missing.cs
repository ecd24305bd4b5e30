namespace Dramelia
{
    public partial class GbTextIterator
    {
        /// <summary>
        /// Puts the caret at the start of the current row according to the row's alignment:
        /// Left at 0, Center at half and Right at all of the room left by the longest row
        /// (pText.width). Horizontal text moves along +x, vertical text along -y. Past the last
        /// row nothing changes. Example: rows 10 and 6 wide, second row centred: x = 2.
        /// </summary>
        private void c()
        {
            if (this.pText == null || this.m_pos.Y < 0 || this.m_pos.Y >= this.pText.rows.Count) return;
            GbRow row = this.pText.rows[this.m_pos.Y];
            double room = this.pText.width - row.calcWidth();
            if (room < 0) room = 0;
            double offset = 0.0;
            TextAlign h = row.rowAlign & TextAlign.HolzMask;
            if (h == TextAlign.Center) offset = room * 0.5;
            else if (h == TextAlign.Right) offset = room;
            if (this.pText.isVertical()) this.m_topleft.y = -offset;
            else this.m_topleft.x = offset;
        }
    }
}
