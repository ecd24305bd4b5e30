/*
 * Represents one row of text as an ordered list of GbChar objects, plus row height, row spacing
 * and alignment, and binds each char to an owning GbText. Per-char style setters take a single
 * index or -2 for every char, while the getters go through objectChar. For an empty row,
 * objectChar(0) builds a default char from the parent text's current settings. calculate and
 * recalculate sum char widths and take the tallest char's height and baseline into the m_calc
 * fields, which calcHeight, calcWidth, calcSpace and calcBaseline return. writeTo and readFrom use
 * the same field order.
 */
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
	public partial class GbRow : GbObject
	{
	    protected double m_rowHeight;
	    protected double m_rowSpace;
	    protected TextAlign m_rowAlign;
	    protected uint m_count;
	    protected System.Collections.Generic.List<GbChar> m_chars;
	    /// <summary>
	    /// Cached results of calculate/recalculate; they stay at zero until one of those runs.
	    /// </summary>
	    double m_calcHeight;
	    double m_calcWidth;
	    double m_calcSpace;
	    double m_calcBaseline;
	    GbText m_parentText;
	    /// <summary>
	    /// Lazily created by objectChar(0) on an empty row and refreshed from the parent text on
	    /// each such call; copyChars drops it.
	    /// </summary>
	    GbChar m_defaultChar;
	    public GbRow copy()
	    {
		return ((GbRow) Clone());
	    }
	    public GbRow clone()
	    {
		// MemberwiseClone is shallow, so the returned row shares this row's m_chars list and
		// GbChar instances.
		return ((GbRow) MemberwiseClone());
	    }
	    public GbRow()
	    {
		// If initialize or the list allocation throws, the finally block disposes the base object
		// before the exception leaves the constructor.
		bool not_released = true;
		try {
		    initialize();
		    // Must follow initialize, which sets m_chars to null.
		    m_chars = new System.Collections.Generic.List<GbChar>();
		    not_released = false;
		} finally {
		    if (not_released) {
			base.Dispose(true);
		    }
		}
	    }
	    internal GbRow(GbText parent)
	    {
		bool not_released = true;
		try {
		    initialize();
		    m_chars = new System.Collections.Generic.List<GbChar>();
		    // Row defaults come from the parent with index -1. Assigning parentText walks m_chars,
		    // so the list must already exist.
		    if (parent != null) {
			double hei = parent.getRowHeight(-1);
			m_rowHeight = hei;
			double spc = parent.getRowSpace(-1);
			m_rowSpace = spc;
			TextAlign align = parent.getRowAlign(-1);
			m_rowAlign = align;
			m_count = 0;
			parentText = parent;
		    }
		    not_released = false;
		} finally {
		    if (not_released) {
			base.Dispose(true);
		    }
		}
	    }
	    internal void initialize()
	    {
		m_rowHeight = 0;
		m_rowSpace = 0;
		m_rowAlign = TextAlign.Left;
		m_count = 0;
		m_chars = null;
		m_parentText = null;
		m_defaultChar = null;
		m_calcHeight = 0;
		m_calcWidth = 0;
		m_calcSpace = 0;
		m_calcBaseline = 0;
	    }
	    /// <summary>
	    /// The source row is cloned and the clone is rebound to the given parent through the
	    /// parentText setter.
	    /// </summary>
	    internal static GbRow copyWithText(GbText parent, GbRow row)
	    {
		GbRow realRow = ((GbRow) row.Clone());
		realRow.parentText = parent;
		return realRow;
	    }
	    internal static GbRow createWithText(GbText parent)
	    {
		GbRow realRow = new GbRow(parent);
		realRow.parentText = parent;
		return realRow;
	    }
	    /// <summary>
	    /// Replaces the list with per-char copies bound to m_parentText, so this row no longer
	    /// shares GbChar instances with the row it was copied from.
	    /// </summary>
	    internal void copyChars()
	    {
		int count = m_chars.Count;
		System.Collections.Generic.List<GbChar> charList = new System.Collections.Generic.List<GbChar>(
			count);
		int i;
		for (i = 0; i < count; i++) {
		    charList.Add(GbChar.CopyWithText(m_parentText, m_chars[i]));
		}
		m_chars = charList;
		// Cleared so the next objectChar(0) on an empty row builds a fresh default char for this
		// row.
		m_defaultChar = null;
	    }
	    public override ObjectType objectType
	    {
		get {
		    return (ObjectType.Row);
		}
	    }
	    public override StObject postCopy()
	    {
		base.postCopy();
		// Chars are copied before recalculating, so the totals are computed from this row's own
		// chars.
		copyChars();
		// Recalculation is skipped without a parent, because an empty row's fallback in
		// recalculate reads settings from the parent text.
		if (m_parentText != null) {
		    recalculate((-2), false);
		}
		return this;
	    }
	    public GbText parentText
	    {
		get {
		    return m_parentText;
		}
		// Rebinds every char, and the default char if present, so all of them resolve settings
		// through the same text.
		set {
		    m_parentText = value;
		    int count = m_chars.Count;
		    int i;
		    for (i = 0; i < count; i++) {
			GbChar aChar = m_chars[i];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.parentText = value;
		    }
		    GbChar tmpChar = m_defaultChar;
		    if (tmpChar != null) {
			tmpChar.parentText = value;
		    }
		}
	    }
	    public string innerString
	    {
		get {
		    int i;
		    // An empty row yields an empty string.
		    string outString = "";
		    int count = m_chars.Count;
		    for (i = 0; i < count; i++) {
			GbChar aChar = m_chars[i];
			System.Diagnostics.Debug.Assert(aChar != null);
			outString = (outString + aChar.innerString);
		    }
		    return outString;
		}
	    }
	    public bool stringChar_(string charactor, int index)
	    {
		return true;
	    }

	    public int addChar(GbChar aChar)
	    {
		return insertChar(aChar, (-1));
	    }
	    public int addChar(string @string)
	    {
		return insertChar(@string, (-1));
	    }
	    public int insertChar(GbChar aChar, int index)
	    {
		// The caller's char is copied and bound to this row's parent, so the caller's instance is
		// never placed in the row.
		GbChar realChar = GbChar.CopyWithText(m_parentText, aChar);
		return insertRealChar(realChar, index);
	    }

	    public string stringChar(int index)
	    {
		// An out-of-range index yields an empty string rather than an exception.
		string outString = "";
		if (index >= 0 && m_chars.Count > index) {
		    GbChar aChar = m_chars[index];
		    System.Diagnostics.Debug.Assert(aChar != null);
		    return aChar.innerString;
		}
		return (outString);
	    }
	    public void removeString()
	    {
		m_chars.Clear();
	    }
	    public void removeStringChar(int index)
	    {
		// Out-of-range indexes are ignored.
		if (index >= 0 && m_chars.Count > index) {
		    m_chars.RemoveAt(index);
		}
	    }
	    public GbChar objectChar(int index)
	    {
		if (index >= 0 && m_chars.Count > index) {
		    return (m_chars[index]);
		} else if (index == 0) {
		    if (m_defaultChar == null) {
			m_defaultChar = GbChar.CreateBlank(m_parentText);
		    }
		    string fontname = m_parentText.getFontName((-1), (-2));
		    m_defaultChar.fontName = fontname;
		    FontType fontstyle = m_parentText.getFontStyle((-1), (-2));
		    m_defaultChar.fontStyle = fontstyle;
		    double charspace = m_parentText.getCharSpace((-1), (-2));
		    m_defaultChar.charSpace = charspace;
		    double fontwidth = m_parentText.getFontWidth((-1), (-2));
		    m_defaultChar.fontWidth = fontwidth;
		    double fontsize = m_parentText.getFontSize((-1), (-2));
		    m_defaultChar.fontSize = fontsize;
		    // Scale 0 matches the scale recalculate uses.
		    m_defaultChar.calculate(0);
		    return m_defaultChar;
		}
		// Any other out-of-range index gives null, and each getter below then falls back to a
		// fixed default.
		return null;
	    }
	    public int charCount()
	    {
		return m_chars.Count;
	    }
	    public double rowHeight
	    {
		get {
		    return m_rowHeight;
		}
		set {
		    m_rowHeight = value;
		}
	    }
	    public TextAlign rowAlign
	    {
		get {
		    return m_rowAlign;
		}
		set {
		    m_rowAlign = value;
		}
	    }
	    public double rowSpace
	    {
		get {
		    return m_rowSpace;
		}
		set {
		    m_rowSpace = value;
		}
	    }
	    public void fontName_(string fontname, int index)
	    {
		int endPos;
		int beginPos = index;
		// -2 means every char: for Count 4 the loop covers 0..3. A non-negative index touches only
		// that char, other negatives return, and an empty row or an index past the end changes
		// nothing. The four setters that follow use the same scheme.
		if (index == (-2)) {
		    index = 0;
		    beginPos = (m_chars.Count - 1);
		} else if (index < 0) {
		    return;
		}
		if (m_chars.Count > index) {
		    for (endPos = index; endPos <= beginPos; endPos++) {
			GbChar aChar = m_chars[endPos];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.fontName = fontname;
		    }
		}
	    }
	    public string fontName(int index)
	    {
		GbChar aChar = objectChar(index);
		if (aChar == null) {
		    // No char means no font name. Getters below fall back to Regular, 0.0, 1.0, 0.0 and
		    // Transparent.
		    return null;
		}
		return aChar.fontName;
	    }
	    public void fontStyle_(FontType style, int index)
	    {
		int endPos;
		int beginPos = index;
		if (index == (-2)) {
		    index = 0;
		    beginPos = (m_chars.Count - 1);
		} else if (index < 0) {
		    return;
		}
		if (m_chars.Count > index) {
		    for (endPos = index; endPos <= beginPos; endPos++) {
			GbChar aChar = m_chars[endPos];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.fontStyle = style;
		    }
		}
	    }
	    public FontType fontStyle(int index)
	    {
		GbChar aChar = objectChar(index);
		if (aChar == null) {
		    return FontType.Regular;
		}
		return aChar.fontStyle;
	    }
	    public void charSpace_(double space, int index)
	    {
		int endPos;
		int beginPos = index;
		if (index == (-2)) {
		    index = 0;
		    beginPos = (m_chars.Count - 1);
		} else if (index < 0) {
		    return;
		}
		if (m_chars.Count > index) {
		    for (endPos = index; endPos <= beginPos; endPos++) {
			GbChar aChar = m_chars[endPos];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.charSpace = space;
		    }
		}
	    }
	    public double charSpace(int index)
	    {
		GbChar aChar = objectChar(index);
		if (aChar == null) {
		    return 0.0;
		}
		return aChar.charSpace;
	    }
	    public void fontWidth_(double width, int index)
	    {
		int endPos;
		int beginPos = index;
		if (index == (-2)) {
		    index = 0;
		    beginPos = (m_chars.Count - 1);
		} else if (index < 0) {
		    return;
		}
		if (m_chars.Count > index) {
		    for (endPos = index; endPos <= beginPos; endPos++) {
			GbChar aChar = m_chars[endPos];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.fontWidth = width;
		    }
		}
	    }
	    public double fontWidth(int index)
	    {
		GbChar aChar = objectChar(index);
		if (aChar == null) {
		    return 1.0;
		}
		return aChar.fontWidth;
	    }
	    public void fontSize_(double size, int index)
	    {
		int endPos;
		int beginPos = index;
		if (index == (-2)) {
		    index = 0;
		    beginPos = (m_chars.Count - 1);
		} else if (index < 0) {
		    return;
		}
		if (m_chars.Count > index) {
		    for (endPos = index; endPos <= beginPos; endPos++) {
			GbChar aChar = m_chars[endPos];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.fontSize = size;
		    }
		}
	    }
	    public double fontSize(int index)
	    {
		GbChar aChar = objectChar(index);
		if (aChar == null) {
		    return 0.0;
		}
		return aChar.fontSize;
	    }
	    public void charColor_(GbColor color, int index)
	    {
		int endPos;
		int beginPos = index;
		if (index == (-2)) {
		    index = 0;
		    beginPos = (m_chars.Count - 1);
		} else if (index < 0) {
		    return;
		}
		if (m_chars.Count > index) {
		    for (endPos = index; endPos <= beginPos; endPos++) {
			GbChar aChar = m_chars[endPos];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.color = color;
		    }
		}
	    }
	    public GbColor charColor(int index)
	    {
		GbChar aChar = objectChar(index);
		if (aChar == null) {
		    return (GbColor.Transparent);
		}
		return (aChar.color);
	    }
	    public void highlightRange_(int st, int ed, bool isHighlight)
	    {
		// The range is half-open [st, ed), so ed may equal Count. When st >= ed, nothing changes.
		if (st >= 0 && m_chars.Count >= st && ed >= 0 && m_chars.Count >= ed) {
		    int i;
		    for (i = st; i < ed; i++) {
			GbChar aChar = m_chars[i];
			System.Diagnostics.Debug.Assert(aChar != null);
			aChar.highlight = isHighlight;
		    }
		}
	    }
	    /// <summary>
	    /// Rebuilds the row totals from scratch and returns true if any char's calculate reported a
	    /// change. The default char is always forced to recompute.
	    /// </summary>
	    public bool calculate(double scale)
	    {
		int i;
		bool changed = false;
		m_calcHeight = 0;
		m_calcWidth = 0;
		m_calcBaseline = 0;
		double spc = m_rowSpace;
		// A negative row space is negated and scaled. For example, -10 becomes 3.5277…, while
		// positive values are used as given.
		if (spc < 0) {
		    m_calcSpace = ((spc * 0.35277777777777775) * (-1));
		} else {
		    m_calcSpace = spc;
		}
		int count = m_chars.Count;
		for (i = 0; i < count; i++) {
		    GbChar aChar = m_chars[i];
		    System.Diagnostics.Debug.Assert(aChar != null);
		    if (aChar.calculate(scale)) {
			changed = true;
		    }
		    // Row width is the sum of each char's width plus its char spacing.
		    m_calcWidth = m_calcWidth + (aChar.calcWidthMM() + aChar.calcSpaceMM());
		    // The strict comparison keeps the baseline of the first char with the greatest height
		    // when heights tie.
		    if (m_calcHeight < aChar.calcHeightMM()) {
			m_calcHeight = (aChar.calcHeightMM());
			m_calcBaseline = (aChar.calcBaselineMM());
		    }
		}
		GbChar tmpChar = m_defaultChar;
		if (tmpChar != null) {
		    tmpChar.calculated = false;
		    if (m_defaultChar.calculate(scale)) {
			changed = true;
		    }
		}
		// If no char gave a height, the row takes objectChar(0)'s metrics. For an empty row that
		// is the default char, so an empty line still has the parent text's height.
		if (m_calcHeight == 0 && m_parentText != null) {
		    GbChar aChar = objectChar(0);
		    System.Diagnostics.Debug.Assert(aChar != null);
		    aChar.calculate(scale);
		    m_calcWidth = m_calcWidth + (aChar.calcWidthMM() + aChar.calcSpaceMM());
		    if (m_calcHeight < aChar.calcHeightMM()) {
			m_calcHeight = (aChar.calcHeightMM());
			m_calcBaseline = (aChar.calcBaselineMM());
		    }
		}
		return changed;
	    }
	    /// <summary>
	    /// index -1 or -2 means all chars; otherwise only that char is recomputed. Indexes below -2
	    /// or at or past Count return false. isMastCalc clears each char's calculated flag first so
	    /// calculate runs again. Row totals are rebuilt only when something changed or the row has
	    /// no height yet.
	    /// </summary>
	    public bool recalculate(int index, bool isMastCalc)
	    {
		if (index >= (-2) && m_chars.Count > index) {
		    int endPos = index;
		    // On an empty row, endPos becomes -1, so the loop is skipped and only the default char
		    // and the zero-height fallback are handled.
		    if (index == (-2) || index == (-1)) {
			index = 0;
			endPos = (m_chars.Count - 1);
		    }
		    bool changed = false;
		    int i;
		    for (i = index; i <= endPos; i++) {
			GbChar aChar = m_chars[i];
			System.Diagnostics.Debug.Assert(aChar != null);
			if (isMastCalc) {
			    aChar.calculated = false;
			}
			if (aChar.calculate(0)) {
			    changed = true;
			}
		    }
		    GbChar tmpChar = m_defaultChar;
		    if (tmpChar != null) {
			if (isMastCalc) {
			    tmpChar.calculated = false;
			}
			if (m_defaultChar.calculate(0)) {
			    changed = true;
			}
		    } 
		    // The totals pass covers every char, not only the recomputed range, because any single
		    // char can change the row's width, height and baseline.
		    if (changed || (m_calcHeight == 0 && m_parentText != null)) {
			m_calcHeight = 0;
			m_calcWidth = 0;
			m_calcBaseline = 0;
			double spc = m_rowSpace;
			if (spc < 0) {
			    m_calcSpace = ((spc * 0.35277777777777775) * (-1));
			} else {
			    m_calcSpace = spc;
			}
			int count = m_chars.Count;
			for (i = 0; i < count; i++) {
			    GbChar aChar = m_chars[i];
			    System.Diagnostics.Debug.Assert(aChar != null);
			    double colWidth;
			    colWidth = aChar.calcWidthMM() + aChar.calcSpaceMM();
			    m_calcWidth = m_calcWidth + colWidth;
			    if (m_calcHeight < aChar.calcHeightMM()) {
				m_calcHeight = (aChar.calcHeightMM());
				m_calcBaseline = (aChar.calcBaselineMM());
			    }
			}
			if (m_calcHeight == 0 && m_parentText != null) {
			    GbChar aChar = objectChar(0);
			    System.Diagnostics.Debug.Assert(aChar != null);
			    aChar.calculate(0);
			    double colWidth;
			    colWidth = aChar.calcWidthMM() + aChar.calcSpaceMM();
			    m_calcWidth = m_calcWidth + colWidth;
			    if (m_calcHeight < aChar.calcHeightMM()) {
				m_calcHeight = (aChar.calcHeightMM());
				m_calcBaseline = (aChar.calcBaselineMM());
			    }
			}
		    }
		    return changed;
		}
		return false;
	    }
	    public double calcHeight()
	    {
		return m_calcHeight;
	    }
	    public double calcWidth()
	    {
		return m_calcWidth;
	    }
	    public double calcSpace()
	    {
		return m_calcSpace;
	    }
	    public double calcBaseline()
	    {
		return m_calcBaseline;
	    }
	    public override void writeTo(BinaryWriter writer)
	    {
 		// The layout is a version number, alignment as one byte, row space, row height, an Int32
 		// char count, then each char. readFrom expects exactly this order.
 		StObject.WriteVersionNumber(writer, 0);
		int i;
		int count = m_chars.Count;
		writer.Write((byte ) m_rowAlign);
		writer.Write(m_rowSpace);
		writer.Write(m_rowHeight);
		writer.Write(count);
		for (i = 0; i < count; i++) {
		    (m_chars[i]).writeTo(writer);
		}
	    }
	    public override void readFrom(BinaryReader reader)
	    {
		StObject.ReadVersionNumber(reader);
		m_rowAlign = (TextAlign) reader.ReadByte();
		m_rowSpace = reader.ReadDouble();
		m_rowHeight = reader.ReadDouble();
		int i;
		int count = reader.ReadInt32();
		// Reading replaces the existing chars instead of appending to them.
		m_chars.Clear();
		if (0 < count) {
		    for (i = count; i > 0; i--) {
			// Chars read here are not bound to a parent text. Assigning parentText afterwards
			// rebinds them.
			GbChar aChar = new GbChar();
			aChar.readFrom(reader);
			m_chars.Add(aChar);
		    }
		}
	    }
	    int insertRealChar(GbChar aChar, int index)
	    {
		// An index of -1 or at or past Count appends. The returned value is the actual position:
		// with Count 3 and index 5, the char is appended at 3.
		if (index != (-1) && m_chars.Count > index) {
		    m_chars.Insert(index, aChar);
		} else {
		    m_chars.Add(aChar);
		    index = (m_chars.Count - 1);
		}
		return index;
	    }
	}
}
