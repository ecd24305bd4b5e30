/*
 * Base for 2D dimension entities: it stores world control points, a plane frame (m_ics), a
 * horizontal reference frame, packed style flags and a text unit, and rebuilds the drawn curves
 * from them. A rebuild clears m_geomList, projects the control points onto the ICS plane, converts
 * them into a local frame held by a new GbDimWork, lets overridable hooks build geometry there,
 * and maps geometry and text back to world coordinates. Transforms, grip edits and text moves all
 * end in such a rebuild. Bits 0x20 and 0x40 of m_style record overridden and moved text and
 * survive style assignments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Dramelia.StPL;

namespace Dramelia;

/**
纯虚类:2d尺寸标注
*/
public abstract partial class GbDimension : GbEntity
{
	/// <summary>
	/// Flag byte: bit 0x20 marks overridden text (Text_Edit), bit 0x40 moved text (Text_Move), bit
	/// 4 the forceLineInside option.
	/// </summary>
	private DimStyle m_style;

	private DimAlignV m_alignV;

	private DimAlignH m_alignH;

	private DimFit m_fitMeans;

	private DimMove m_movementMeans;

	private byte m_textInclination;

	private DimLineSuppress m_suppressLine;

	/// <summary>
	/// World-space control points; null until control or _control_ assigns them, while every
	/// rebuild, grip and serialization path reads its Length, so it must be set first.
	/// </summary>
	private Ge3dPoint[] m_control_wcs;

	/// <summary>
	/// Plane frame: w is the plane normal and t a point on it; control points and moved text are
	/// projected onto this plane.
	/// </summary>
	private Ge3dMatrix m_ics;

	/// <summary>
	/// Reference frame for horizontal text; reset compares its w with m_ics.w to decide whether
	/// inclined text is kept.
	/// </summary>
	private Ge3dMatrix m_horizontalMatrix;

	/// <summary>
	/// Curves produced by the last rebuild, in world coordinates once transformDimens has run;
	/// emptied by deleteLine.
	/// </summary>
	protected List<GeCurve> m_geomList;

	protected GbDimTextUnit m_text;

	/// <summary>
	/// Raised by textLocation only around its movementPoint call, so that hook can tell a pure text
	/// move apart; also settable through textMoveOnly.
	/// </summary>
	protected bool m_textMove_Only;

	protected bool m_isGapPile;

	public abstract DimType dimType { get; }

	/// <summary>
	/// Receives the target point already projected onto the ICS plane, with m_textMove_Only true
	/// and the Text_Move bit set.
	/// </summary>
	protected abstract void movementPoint(Ge3dPoint pt);

	protected abstract short arrowFlagCount();

	public GbDimension CreateCopy()
	{
		return (GbDimension)Clone();
	}

	/// <summary>
	/// Shallow copy: the control array, text unit and curve list are the same objects as in this
	/// instance until postCopy replaces them.
	/// </summary>
	public GbDimension clone()
	{
		return (GbDimension)MemberwiseClone();
	}

	/**
	 * 构造和析构
	 */
	protected GbDimension()
	{
		// If any initializer throws, the finally block disposes the half-built object before the
		// exception leaves the constructor.
		bool isSuccess = false;
		try
		{
			m_style = DimStyle.ForceLineInside;
			fitMeans = DimFit.BestFit;
			movementMeans = DimMove.MoveTextNoLeader;
			suppressLine = DimLineSuppress.Null;
			m_textInclination = 0;
			m_textMove_Only = false;
			m_isGapPile = false;
			m_control_wcs = null;
			m_ics = Ge3dMatrix.Unity;
			m_horizontalMatrix = Ge3dMatrix.Unity;
			m_text = GbDimTextUnit.New(this);
			alignV = DimAlignV.Above;
			alignH = DimAlignH.HorzCentered;
			m_geomList = new List<GeCurve>();
			isSuccess = true;
		}
		finally
		{
			if (!isSuccess)
			{
				Dispose(true);
			}
		}
	}

	/**
	 * 几何计算
	 * 
	 * @param pt
	 * @return
	 */
	public static Ge3dMatrix ComputeMatrix(Ge3dPoint pt, Ge3dPoint u, Ge3dPoint v)
	{
		// Starts from a frame at the origin spanned by u and v, then moves its origin by pt minus
		// the point projectionOf gives for pt on that frame's plane, so only the part of pt off
		// the plane ends up in the translation.
		Ge3dPoint val = default(Ge3dPoint);
		Ge3dMatrix val2 = Ge3dMatrix.FromVector(ref val, ref u, ref v);
		Ge3dPlane val3 = new Ge3dPlane(val2);
		Ge3dPoint val4 = pt;
		val3.projectionOf(ref val4);
		Ge3dPoint val5 = pt - val4;
		val2.t.translateBy(ref val5);
		return val2;
	}

	/**
	 * 设置
	 * 
	 * @param points
	 */
	protected void _control_(Ge3dPoint[] points)
	{
		// Stores the array as given, without the plane projection the control setter performs.
		m_control_wcs = points;
	}

	/**
	 * 标注
	 * 
	 * @return
	 */
	public override bool isDimension()
	{
		return true;
	}

	/**
	 * 公用API:接口
	 */
	public override GbMaterial material
	{
		// Dimensions ignore material and texture assignments.
		set
		{
		}
	}

	public override GbTexture texture
	{
		set
		{
		}
	}

	/**
	 * 属性接口:展开零
	 */
	public Dim0Suppress zeroSuppress
	{
		get
		{
			return m_text.zeroSuppress;
		}
		set
		{
			m_text.zeroSuppress = value;
		}
	}

	public bool isTrailingZeros
	{
		get
		{
			// True only when both low bits are set; a value of 3 reads true, while 1 or 2 alone
			// read false.
			return ((byte)m_text.zeroSuppress & 3) == 3;
		}
		set
		{
			if (value)
			{
				// Setting ORs in TrailingZeros; clearing masks with 252, which removes both low
				// bits at once.
				Dim0Suppress val = m_text.zeroSuppress | Dim0Suppress.TrailingZeros;
				m_text.zeroSuppress = val;
			}
			else
			{
				Dim0Suppress val2 = m_text.zeroSuppress & (Dim0Suppress)252;
				m_text.zeroSuppress = val2;
			}
		}
	}

	/**
	 * 属性接口:几何控制点
	 */
	public virtual Ge3dPoint[] control
	{
		get
		{
			return m_control_wcs;
		}
		set
		{
			Ge3dMatrix ics = m_ics;
			Ge3dPoint normal = ics.w;
			// Plane equation n·p + d = 0 with d = -n·t; e.g. n (0,0,1) and t (0,0,5) give d = -5,
			// so a point at z 3 is off the plane by |3 - 5| = 2.
			double num = -normal.dotProduct(ref ics.t);
			int num2 = 0;
			// An empty array passes straight through; a null value fails at Length.
			if (0 < value.Length)
			{
				while (true)
				{
					double num3 = value[num2].y * normal.y + value[num2].x * normal.x + value[num2].z * normal.z + num;
					double num4 = ((!(num3 < 0.0)) ? num3 : (0.0 - num3));
					if (num4 > 1E-06)
					{
						// Line from the point along the normal, intersected with the ICS plane; if
						// no intersection is reported the point is left as it was.
						Ge3dPoint val = value[num2] + normal;
						Ge3dLine val2 = new Ge3dLine(ref value[num2], ref val);
						Ge3dPlane val3 = new Ge3dPlane(ics);
						Ge3dPoint val4 = default(Ge3dPoint);
						if (val3.intersectWithLineSegment(val2, ref val4))
						{
							// Writes into the caller's own array, so the array passed in is
							// modified and then kept as m_control_wcs.
							ref Ge3dPoint reference = ref value[num2];
							reference = val4;
						}
					}
					num2++;
					if (num2 >= value.Length)
					{
						break;
					}
				}
			}
			m_control_wcs = value;
		}
	}

	/**
	 * 属性接口:ICS矩阵
	 */
	public Ge3dMatrix ocs
	{
		get
		{
			return m_ics;
		}
		set
		{
			// Keeps the assigned frame but rescales u, v and w to unit length; t stays as given
			// and the axes are not made perpendicular to each other.
			m_ics = value;
			Ge3dPoint val = value.u.unitVector();
			m_ics.u = val;
			val = m_ics.v.unitVector();
			m_ics.v = val;
			val = m_ics.w.unitVector();
			m_ics.w = val;
		}
	}

	/**
	 * 属性接口:水平矩阵
	 */
	public Ge3dMatrix horizontalMatrix
	{
		get
		{
			return m_horizontalMatrix;
		}
		set
		{
			// Same axis normalization as ocs.
			m_horizontalMatrix = value;
			Ge3dPoint val = value.u.unitVector();
			m_horizontalMatrix.u = val;
			val = m_horizontalMatrix.v.unitVector();
			m_horizontalMatrix.v = val;
			val = m_horizontalMatrix.w.unitVector();
			m_horizontalMatrix.w = val;
		}
	}

	/**
	 * 属性接口: 标注样式
	 */
	public DimStyle style
	{
		get
		{
			return m_style;
		}
		set
		{
			// Bits in 0x60 (Text_Edit, Text_Move) keep their current values and every other bit
			// comes from value; e.g. m_style 0x64 and value 0x01 give ((0x65 & 0x60) ^ 0x01) =
			// 0x61. setDimStyle below replaces all bits.
			m_style = (m_style ^ value) & (DimStyle)96 ^ value;
		}
	}

	public void setDimStyle(DimStyle style)
	{
		m_style = style;
	}

	/**
	 * 属性接口: DIMFIT可选范围
	 */
	public bool forceLineInside
	{
		get
		{
			// Bit 4 of m_style; the setter goes through style, so the 0x60 bits are unaffected.
			return ((byte)m_style & 4) >>> 2 != 0;
		}
		set
		{
			if (value)
			{
				style = (DimStyle)((byte)m_style | 4);
			}
			else
			{
				style = (DimStyle)((byte)m_style & 0xFBu);
			}
		}
	}

	/**
	 * 属性接口:文本垂直位置垂直与对齐
	 */
	public DimAlignV alignV
	{
		get
		{
			return m_alignV;
		}
		set
		{
			m_alignV = value;
		}
	}

	/**
	 * 属性接口:文本可水平对齐
	 */
	public DimAlignH alignH
	{
		get
		{
			return m_alignH;
		}
		set
		{
			m_alignH = value;
		}
	}

	/**
	 * 属性接口:文本和标注线(右侧)间距
	 */
	public double gap
	{
		get
		{
			return m_text.gap;
		}
		set
		{
			m_text.gap = value;
		}
	}

	public bool isGapPile
	{
		get
		{
			return m_isGapPile;
		}
		set
		{
			m_isGapPile = value;
		}
	}

	/**
	 * 属性接口:文本字体大小
	 */
	public double fontSize
	{
		get
		{
			return m_text.fontSize;
		}
		set
		{
			m_text.fontSize = value;
		}
	}

	/**
	 * 属性接口：字体类型
	 */
	public FontType fontStyle
	{
		get
		{
			return m_text.fontStyle;
		}
		set
		{
			m_text.fontStyle = value;
		}
	}

	/**
	 * 文本字体
	 */
	public string fontName
	{
		get
		{
			return m_text.fontName;
		}
		set
		{
			m_text.fontName = value;
		}
	}

	/**
	 * 属性接口:是否显示标注线
	 */
	public DimLineSuppress suppressLine
	{
		get
		{
			return m_suppressLine;
		}
		set
		{
			m_suppressLine = value;
		}
	}

	public bool isExtLineSuppress
	{
		get
		{
			DimLineSuppress fsuppressLine = m_suppressLine;
			// True only when both bits 4 and 8 are set; one of them alone reads false.
			if (((uint)fsuppressLine & 4u) != 0 && ((uint)fsuppressLine & 8u) != 0)
			{
				return true;
			}
			return false;
		}
		set
		{
			if (value)
			{
				this.suppressLine = this.suppressLine | DimLineSuppress.ExtLine0Suppress | DimLineSuppress.ExtLine1Suppress;
			}
			else
			{
				// Mask 243 clears bits 4 and 8 together (0x0C) and keeps the others.
				this.suppressLine = this.suppressLine & (DimLineSuppress)243;
			}
		}
	}

	/**
	 * 修改尺寸样式
	 */
	public DimMove movementMeans
	{
		get
		{
			return m_movementMeans;
		}
		set
		{
			m_movementMeans = value;
		}
	}

	/**
	 * 文本倾斜角度
	 */
	public byte textInclination
	{
		get
		{
			return m_textInclination;
		}
		set
		{
			m_textInclination = value;
		}
	}

	/**
	 * 测量数值
	 * 
	 * @return
	 */
	public double measure => m_text.measure;

	/**
	 * 几何对象接口
	 */
	public List<GeCurve> geometry => m_geomList;

	/**
	 * 定义箭头
	 * 
	 * @return
	 */
	public virtual List<GbDimArrow> arrowList()
	{
		// No arrows in the base; explode skips its arrow pass when this is null.
		return null;
	}

	/**
	 * 尺寸文字
	 * 
	 * @return
	 */
	public List<GbText> text()
	{
		return m_text.text();
	}

	/**
	 * 箭头样式:获取属性接口
	 * 
	 * @param startStyle
	 * @param endStyle
	 * @return
	 */
	public virtual double arrowStyle(ref DimArrowStyle startStyle, ref DimArrowStyle endStyle)
	{
		// The base reports no arrow styles and size 0.
		startStyle = DimArrowStyle.None;
		endStyle = DimArrowStyle.None;
		return 0.0;
	}

	/**
	 * 箭头样式:修改属性接口
	 * 
	 * @param size
	 * @param startStyle
	 * @param endStyle
	 */
	public virtual void arrowStyle_(DimArrowStyle startStyle, DimArrowStyle endStyle, double size)
	{
	}

	/**
	 * 前后缀:获取属性接口
	 * 
	 * @param strPrefix
	 * @param strSuffix
	 * @return
	 */
	public string prefixSuffix(ref string strPrefix, ref string strSuffix)
	{
		// Fills both out strings from the text unit and returns the current text string.
		strPrefix = m_text.prefix;
		strSuffix = m_text.suffix;
		return m_text.stringText;
	}

	/**
	 * 前后缀:修改属性接口
	 * 
	 * @param strPrefix
	 * @param strSuffix
	 */
	public void prefixSuffix_(string strPrefix, string strSuffix)
	{
		// Goes through the prefix and suffix setters, so empty strings are stored as null.
		prefix = strPrefix;
		suffix = strSuffix;
	}

	/**
	 * 前缀:属性接口
	 */
	public string prefix
	{
		get
		{
			return m_text.prefix;
		}
		set
		{
			object prefix;
			// Null and empty input both store null on the text unit.
			if (string.IsNullOrEmpty(value))
			{
				prefix = null;
			}
			else
			{
				string text = value;
				prefix = text;
			}
			m_text.prefix = (string)prefix;
		}
	}

	/**
	 * 后缀:属性接口
	 */
	public string suffix
	{
		get
		{
			return m_text.suffix;
		}
		set
		{
			object suffix;
			if (string.IsNullOrEmpty(value))
			{
				suffix = null;
			}
			else
			{
				string text = value;
				suffix = text;
			}
			m_text.suffix = (string)suffix;
		}
	}

	/**
	 * 属性接口:文本
	 * 
	 * @param text
	 */
	public string stringText
	{
		get
		{
			return m_text.stringText;
		}
		set
		{
			object overrideString;
			if (string.IsNullOrEmpty(value))
			{
				overrideString = null;
			}
			else
			{
				string text = value;
				overrideString = text;
			}
			m_text.overrideString = (string)overrideString;
			// After storing (or clearing) the override, the Text_Edit bit follows
			// m_text.isOverride: mask 223 removes 0x20 when no override remains.
			if (!m_text.isOverride())
			{
				m_style &= (DimStyle)223;
			}
			else
			{
				m_style |= DimStyle.Text_Edit;
			}
		}
	}

	/**
	 * 属性接口: 尺寸测量精度
	 */
	public byte unit
	{
		get
		{
			// Angular dimensions keep their format in angleFormat, all other types in unitsFormat;
			// the byte is cast to whichever enum applies, so the same number means different
			// things per type.
			if (dimType == DimType.Angular)
			{
				return (byte)m_text.angleFormat;
			}
			return (byte)m_text.unitsFormat;
		}
		set
		{
			if (dimType == DimType.Angular)
			{
				m_text.angleFormat = (UNIT_Angle)value;
			}
			else
			{
				m_text.unitsFormat = (UNIT_Length)value;
			}
		}
	}

	/**
	 * 属性接口: 主部件是否带单位
	 * 
	 */
	public bool displayUnitString
	{
		get
		{
			return m_text.displayUnitString;
		}
		set
		{
			m_text.displayUnitString = value;
		}
	}

	/**
	 * 属性接口: 精度
	 */
	public byte unitsPrecision
	{
		get
		{
			return m_text.precision;
		}
		set
		{
			m_text.precision = value;
		}
	}

	/**
	 * 属性接口:线性标注缩放比例（线性比例因子）
	 */
	public double linearScaleFactor
	{
		get
		{
			return m_text.scaleFactor;
		}
		set
		{
			m_text.scaleFactor = value;
		}
	}

	/**
	 * 属性接口: 标注文字太差显示值减去移除
	 */
	public double toleranceUpperLimit
	{
		get
		{
			return m_text.upperLimit;
		}
		set
		{
			m_text.upperLimit = value;
		}
	}

	/**
	 * 属性接口: 标差文字公差显示的要素
	 */
	public double toleranceLowerLimit
	{
		get
		{
			return m_text.lowerLimit;
		}
		set
		{
			m_text.lowerLimit = value;
		}
	}

	/**
	 * 属性接口:标注文字公差的尺寸
	 * 是测量的增量值
	 */
	public double toleranceHeightScale
	{
		get
		{
			return m_text.heightScale;
		}
		set
		{
			m_text.heightScale = value;
		}
	}

	/**
	 * 属性接口:公差显示
	 */
	public DimTol_Flag toleranceDisplay
	{
		get
		{
			return m_text.display;
		}
		set
		{
			m_text.display = value;
		}
	}

	/**
	 * 属性接口:标注文字公差静止
	 */
	public DimTol_Direction toleranceJustification
	{
		get
		{
			return m_text.justification;
		}
		set
		{
			m_text.justification = value;
		}
	}

	/**
	 * 属性接口:表格精度
	 */
	public byte tolerancePrecision
	{
		get
		{
			return m_text.tolPrecision;
		}
		set
		{
			m_text.tolPrecision = value;
		}
	}

	/**
	 * 属性接口:公差尺寸前导和尾数为零的抑制
	 */
	public Dim0Suppress toleranceZeroSuppress
	{
		get
		{
			return m_text.tolZeroSuppress;
		}
		set
		{
			m_text.tolZeroSuppress = value;
		}
	}

	public bool isTolTrailingZeros
	{
		get
		{
			return ((byte)m_text.tolZeroSuppress & 3) == 3;
		}
		set
		{
			if (value)
			{
				Dim0Suppress val = m_text.tolZeroSuppress | Dim0Suppress.TrailingZeros;
				m_text.tolZeroSuppress = val;
			}
			else
			{
				Dim0Suppress val2 = m_text.tolZeroSuppress & (Dim0Suppress)252;
				m_text.tolZeroSuppress = val2;
			}
		}
	}

	/**
	 * 属性接口:用分隔符编码
	 */
	public bool comma
	{
		get
		{
			return m_text.comma;
		}
		set
		{
			m_text.comma = value;
		}
	}

	/**
	 * 中心标记
	 */
	public virtual bool markerDisplay
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	/**
	 * 偏置距离
	 */
	public virtual double offset
	{
		get
		{
			return 0.0;
		}
		set
		{
		}
	}

	/**
	 * 延伸长度
	 */
	public virtual double extension
	{
		get
		{
			return 0.0;
		}
		set
		{
		}
	}

	/**
	 * 文本
	 */
	public DimFit fitMeans
	{
		get
		{
			return m_fitMeans;
		}
		set
		{
			m_fitMeans = value;
		}
	}

	/**
	 * 属性接口
	 * 
	 * @return
	 */
	public virtual GbDimProperty dimProperty
	{
		get
		{
			// Builds a fresh snapshot on every read; later changes to the dimension do not reach a
			// property object already returned.
			GbDimProperty val = new GbDimProperty();
			val.fontName = m_text.fontName;
			val.textHeight = m_text.fontSize;
			val.fontStyle = m_text.fontStyle;
			val.prefix = m_text.prefix;
			val.suffix = m_text.suffix;
			// overrideString is copied only while the text is overridden; otherwise it keeps the
			// value a new GbDimProperty starts with.
			if (m_text.isOverride())
			{
				val.overrideString = m_text.stringText;
			}
			val.style = m_style;
			val.alignV = m_alignV;
			val.alignH = m_alignH;
			val.textInclination = m_textInclination;
			val.comma = m_text.comma;
			val.unitsDisplay = m_text.displayUnitString;
			val.fitMeans = m_fitMeans;
			val.movementMeans = m_movementMeans;
			val.unitsPrecision = m_text.precision;
			val.linearScaleFactor = m_text.scaleFactor;
			val.suppressZero = m_text.zeroSuppress;
			val.gap = m_text.gap;
			val.measure = m_text.measure;
			val.toleranceUpperLimit = m_text.upperLimit;
			val.toleranceLowerLimit = m_text.lowerLimit;
			val.toleranceHeightScale = m_text.heightScale;
			val.toleranceDisplay = m_text.display;
			val.toleranceJustification = m_text.justification;
			val.tolerancePrecision = m_text.tolPrecision;
			val.toleranceZeroSuppress = m_text.tolZeroSuppress;
			return val;
		}
		set
		{
			string fontName = value.fontName;
			m_text.fontName = fontName;
			double textHeight = value.textHeight;
			m_text.fontSize = textHeight;
			FontType fontStyle = value.fontStyle;
			m_text.fontStyle = fontStyle;
			prefixSuffix_(value.prefix, value.suffix);
			// stringText runs before the style merge, so the Text_Edit bit is first set from the
			// override state and then kept by the merge below.
			stringText = value.overrideString;
			DimStyle style = value.style;
			// The current 0x60 bits are ORed in, and the style setter keeps m_style's 0x60 bits
			// anyway, so edit and move state survive; only the other bits come from value.style.
			this.style = (DimStyle)(byte)(((byte)m_style & 0x60) | (byte)style);
			m_fitMeans = value.fitMeans;
			m_movementMeans = value.movementMeans;
			m_alignV = value.alignV;
			m_alignH = value.alignH;
			m_textInclination = value.textInclination;
			bool comma = value.comma;
			m_text.comma = comma;
			bool displayUnitString = value.unitsDisplay;
			m_text.displayUnitString = displayUnitString;
			byte unitsPrecision = value.unitsPrecision;
			m_text.precision = unitsPrecision;
			double linearScaleFactor = value.linearScaleFactor;
			m_text.scaleFactor = linearScaleFactor;
			Dim0Suppress suppressZero = value.suppressZero;
			m_text.zeroSuppress = suppressZero;
			double gap = value.gap;
			m_text.gap = gap;
			double toleranceUpperLimit = value.toleranceUpperLimit;
			m_text.upperLimit = toleranceUpperLimit;
			double toleranceLowerLimit = value.toleranceLowerLimit;
			m_text.lowerLimit = toleranceLowerLimit;
			double toleranceHeightScale = value.toleranceHeightScale;
			m_text.heightScale = toleranceHeightScale;
			DimTol_Flag toleranceDisplay = value.toleranceDisplay;
			m_text.display = toleranceDisplay;
			DimTol_Direction toleranceJustification = value.toleranceJustification;
			m_text.justification = toleranceJustification;
			byte tolerancePrecision = value.tolerancePrecision;
			m_text.tolPrecision = tolerancePrecision;
			Dim0Suppress toleranceZeroSuppress = value.toleranceZeroSuppress;
			m_text.tolZeroSuppress = toleranceZeroSuppress;
		}
	}

	/**
	 * 文字单元接口
	 */
	public GbDimTextUnit objectTextUnit
	{
		get
		{
			return m_text;
		}
		set
		{
			m_text = value;
		}
	}

	/**
	 * 插入对象
	 * 
	 * @param obj
	 */
	public void insertObject(GeCurve obj)
	{
		// Null curves are ignored; the list is recreated if it was set to null.
		if (obj != null)
		{
			if (m_geomList == null)
			{
				m_geomList = new List<GeCurve>();
			}
			m_geomList.Add(obj);
		}
	}

	/**
	 * 移动文本位置
	 * 
	 * @param pt
	 */
	public void textMove(Ge3dPoint pt)
	{
		// The offset is relative: it is added to the current text location before the absolute
		// move.
		Ge3dPoint pt2 = m_text.textLocation + pt;
		textLocation(pt2);
	}

	/**
	 * 修改的文本位置
	 * 
	 * @param pt
	 */
	public void textLocation(Ge3dPoint pt)
	{
		m_textMove_Only = true;
		Ge3dMatrix ics = m_ics;
		Ge3dPoint normal = ics.w;
		double num = -normal.dotProduct(ref ics.t);
		// Same plane test as the control setter: a point farther than 1e-6 from the ICS plane is
		// moved along the normal onto it.
		double num2 = normal.y * pt.y + normal.x * pt.x + normal.z * pt.z + num;
		double num3 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num3 > 1E-06)
		{
			Ge3dPoint val = pt + normal;
			Ge3dLine val2 = new Ge3dLine(ref pt, ref val);
			Ge3dPlane val3 = new Ge3dPlane(m_ics);
			Ge3dPoint val4 = default(Ge3dPoint);
			if (val3.intersectWithLineSegment(val2, ref val4))
			{
				pt = val4;
			}
		}
		// Marks the text as moved before the hook runs, so getGripPoints, reset and
		// setDimTextVector treat it as placed by hand.
		m_style |= DimStyle.Text_Move;
		movementPoint(pt);
		m_textMove_Only = false;
	}

	/**
	 * 修改的文本位置
	 * 
	 * @param pt
	 */
	public void textLocationEx(Ge3dPoint pt)
	{
		// Alignment, center and location are captured before the move; if the move changes the
		// alignment, postTextLocationEx (empty here) receives the old values.
		TextAlign align = m_text.align;
		Ge3dPoint center = m_text.center;
		Ge3dPoint oldLocation = m_text.textLocation;
		textLocation(pt);
		if (align != m_text.align)
		{
			postTextLocationEx(align, oldLocation, center);
		}
	}

	/**
	 * 重置:文本编辑
	 */
	public void resetTextEdit()
	{
		// Clears Text_Edit (mask 223 removes 0x20) and the override, then rebuilds.
		m_style &= (DimStyle)223;
		m_text.overrideString = null;
		reset();
	}

	/**
	 * 重置:文本移动
	 */
	public void resetTextMove()
	{
		// Mask 191 removes only Text_Move (0x40), so the next rebuild places the text itself.
		m_style &= (DimStyle)191;
		reset();
	}

	/**
	 * 重置
	 */
	public virtual void reset()
	{
		Ge3dMatrix horizontalMatrix = m_horizontalMatrix;
		// When the dimension plane is not parallel to the horizontal frame, inclination is
		// switched off and align bit 0x20 is cleared.
		if (!m_ics.w.isParallel(ref horizontalMatrix.w))
		{
			m_textInclination = 0;
			TextAlign align = m_text.align & (TextAlign)223;
			m_text.align = align;
		}
		m_isGapPile = false;
		// Reassigning through the setter re-projects the stored points onto the current ICS plane;
		// it needs a non-null array.
		control = m_control_wcs;
		// Old curves must go before makingDimens appends the new ones.
		deleteLine();
		// Without the Text_Move bit the text position returns to identity so it is placed from
		// scratch; a moved text keeps its position.
		if (((uint)m_style & 0x40u) == 0)
		{
			m_text.position = Ge3dMatrix.Unity;
		}
		makingDimens();
	}

	/**
	 * 重置:全部
	 */
	public virtual void resetAll()
	{
		// Mask 159 clears both 0x20 and 0x40 at once.
		m_style &= (DimStyle)159;
		reset();
	}

	/**
	 * 制作标注
	 */
	public virtual void makingDimens()
	{
		Ge3dMatrix val;
		// Non-ordinate types use the ICS origin t as local origin; ordinate types use the world
		// origin with the ICS axes, so their local coordinates stay measured from world zero.
		if (dimType != DimType.Ordinate)
		{
			Ge3dMatrix ics = m_ics;
			Ge3dPoint val2 = ics.t;
			ics = m_ics;
			Ge3dPoint u = ics.u;
			ics = m_ics;
			val = Ge3dMatrix.FromVector(ref val2, ref u, ref ics.v);
		}
		else
		{
			Ge3dMatrix ics2 = m_ics;
			Ge3dPoint y = Ge3dPoint.Zero;
			Ge3dPoint u = ics2.u;
			ics2 = m_ics;
			Ge3dPoint v = ics2.v;
			val = Ge3dMatrix.FromVector(ref y, ref u, ref v);
		}
		// The transpose is stored as m_icsMatrix and used to bring world points in;
		// GbDimWork.wcsMatrix transposes it back for the return trip.
		val.transpose();
		GbDimWork val3 = new GbDimWork();
		val3.m_icsMatrix = val;
		// Order matters: local control points first, then construction in local space, then
		// everything mapped back to world in transformDimens.
		transformDimPoint(ref val3.m_control, val);
		dimConstruction(val3);
		transformDimens(val3);
	}

	/**
	 * aTextPolygon 参考中心(右下角坐标)
	 * 
	 * @param aTextPolygon
	 */
	public virtual void resetEx(Ge3dPolyline aTextPolygon)
	{
		// Same preparation as reset, except the text position is not reset here.
		Ge3dMatrix horizontalMatrix = m_horizontalMatrix;
		if (!m_ics.w.isParallel(ref horizontalMatrix.w))
		{
			m_textInclination = 0;
			TextAlign align = m_text.align & (TextAlign)223;
			m_text.align = align;
		}
		m_isGapPile = false;
		control = m_control_wcs;
		deleteLine();
		GbDimWork val = new GbDimWork();
		// With a polygon set, setDimTextVector returns early, so the text is not realigned or
		// repositioned during this rebuild.
		val.textPolygon = aTextPolygon;
		Ge3dMatrix val2;
		if (dimType != DimType.Ordinate)
		{
			Ge3dMatrix ics = m_ics;
			Ge3dMatrix ics2 = ics;
			Ge3dPoint t = ics.t;
			ics2 = m_ics;
			Ge3dPoint u = ics2.u;
			ics2 = m_ics;
			Ge3dPoint v = ics2.v;
			val2 = Ge3dMatrix.FromVector(ref t, ref u, ref v);
		}
		else
		{
			Ge3dMatrix ics3 = m_ics;
			Ge3dMatrix ics4 = ics3;
			Ge3dPoint zero = Ge3dPoint.Zero;
			Ge3dPoint u2 = ics4.u;
			ics3 = m_ics;
			Ge3dPoint v2 = ics3.v;
			val2 = Ge3dMatrix.FromVector(ref zero, ref u2, ref v2);
		}
		val2.transpose();
		val.m_icsMatrix = val2;
		// Polygon and text are brought into the local frame here (makingDimens does not move the
		// text), so transformDimens can map the text back; the polygon is returned to world
		// coordinates at the end. aTextPolygon must not be null.
		aTextPolygon.transformBy(val2);
		transformDimPoint(ref val.m_control, val.m_icsMatrix);
		m_text.transformBy(val.m_icsMatrix);
		dimConstruction(val);
		transformDimens(val);
		aTextPolygon.transformBy(val.wcsMatrix);
	}

	/**
	 * 文本编辑状态
	 * 
	 * @return
	 */
	public bool isTextEdit()
	{
		// Bit 0x20 of m_style, kept in step with the override by stringText.
		return ((byte)m_style & 0x20u) >>> 5 != 0;
	}

	/**
	 * 文本移动状态
	 * 
	 * @return
	 */
	public bool isTextMove()
	{
		// Bit 0x40, set by textLocation and cleared by resetTextMove and resetAll.
		return ((byte)m_style & 0x40u) >>> 6 != 0;
	}

	/**
	 * 属性接口:夹点编辑:只移动文本,只移动位置不重置显示
	 */
	public bool textMoveOnly
	{
		get
		{
			return m_textMove_Only;
		}
		set
		{
			m_textMove_Only = value;
		}
	}

	/**
	 * 位置:文本插入点
	 * 
	 * @return
	 */
	public Ge3dPoint location
	{
		get
		{
			return m_text.textLocation;
		}
		set
		{
			m_text.textLocation = value;
		}
	}

	/**
	 * 属性接口:位置(文本方向坐标)
	 * 
	 * @return
	 */
	public Ge3dMatrix position
	{
		get
		{
			return m_text.position;
		}
		set
		{
			m_text.position = value;
		}
	}

	/**
	 * 中心点:文本中心位置(平面视图)
	 * 
	 * @return
	 */
	public Ge3dPoint textCenter
	{
		get
		{
			return m_text.center;
		}
		set
		{
			m_text.center = value;
		}
	}

	/**
	 * 获取文本范围
	 * 
	 * @return
	 */
	public Ge3dPoint[] extentPoints()
	{
		return m_text.extent();
	}

	/**
	 * 标注尺寸界线长度(宽度)
	 * 
	 * @return
	 */
	public double width => m_text.width;

	/**
	 * 标注尺寸界线间隔(高度)
	 * 
	 * @return
	 */
	public double height => m_text.height;

	/**
	 * 角度规整
	 * 
	 * @param angle
	 * @return
	 */
	public double regulateAngle(double angle)
	{
		// Wraps into [0, 2π) by whole turns; e.g. -π/2 becomes 3π/2 and 7π becomes π. NaN passes
		// through unchanged, since both comparisons are false.
		if (angle < 0.0)
		{
			do
			{
				angle += Math.PI * 2.0;
			}
			while (angle < 0.0);
		}
		if (angle >= Math.PI * 2.0)
		{
			do
			{
				angle -= Math.PI * 2.0;
			}
			while (angle >= Math.PI * 2.0);
		}
		return angle;
	}

	/**
	 * 三维 动态输入 角度规整 用在各种DIMENSION的计算中
	 * 
	 * @param pt0
	 * @param pt1
	 * @return
	 */
	public GeAngle regulateAngle(Ge3dPoint pt0, Ge3dPoint pt1)
	{
		double num = 0.0;
		// Direction from pt0 to pt1 in the xy plane only (z is ignored), wrapped to [0, 2π); e.g.
		// pt0 at origin and pt1 (0,-1,0) give Atan2(-1, 0) = -π/2, returned as 3π/2.
		Ge3dPoint val = pt1 - pt0;
		Ge3dPoint val2 = val.unitVector();
		double num2 = val2.x;
		if (num2 != 1E-06 || val2.y != 1E-06)
		{
			num = regulateAngle(Math.Atan2(val2.y, num2));
		}
		return GeAngle.FromRad(num);
	}

	/**
	 * 
	 * @param pt
	 * @param angle
	 * @param size
	 */
	public void poler(ref Ge3dPoint pt, GeAngle angle, double size)
	{
		// Moves pt in x and y only by size along angle; e.g. angle 0 and size 2 add 2 to x.
		double x = angle.Cos() * size;
		pt.x += x;
		double y = angle.Sin() * size;
		pt.y += y;
	}

	/**
	 * 删除添加的草图
	 */
	public virtual void deleteLine()
	{
		// A null list is tolerated; otherwise the curves are removed in place.
		List<GeCurve> mGeomList = m_geomList;
		if (mGeomList != null)
		{
			mGeomList.Clear();
		}
	}

	/**
	 * 文本对齐方式
	 */
	public TextAlign textAlign
	{
		get
		{
			return m_text.align;
		}
		set
		{
			m_text.align = value;
		}
	}

	/**
	 * 属性接口
	 */
	public override GraphicsPen pen
	{
		set
		{
			// Pen and brush are also pushed to the text unit so it draws with the dimension's
			// settings.
			m_pen = value;
			m_text.pen = value;
		}
	}

	public override GbBrush brush
	{
		set
		{
			m_brush = value;
			m_text.brush = value;
		}
	}

	/**
	 * 成员对象复制
	 * 
	 * @param ptrNew
	 * @return
	 */
	public override StObject postCopy()
	{
		// Meant for an object already copied member by member: each shared reference is replaced
		// by its own clone, and the cloned text unit is re-parented to this copy.
		base.postCopy();
		Ge3dPoint[] control_wcs = m_control_wcs;
		if (control_wcs != null)
		{
			m_control_wcs = (Ge3dPoint[])control_wcs.Clone();
		}
		Ge3dMatrix val = (Ge3dMatrix)m_ics.Clone();
		m_ics = val;
		Ge3dMatrix val2 = (Ge3dMatrix)m_horizontalMatrix.Clone();
		m_horizontalMatrix = val2;
		GbDimTextUnit val3 = (GbDimTextUnit)m_text.Clone();
		m_text = val3;
		val3.parentObject = this;
		if (m_geomList != null)
		{
			List<GeCurve> val4 = new List<GeCurve>();
			int num = 0;
			if (0 < m_geomList.Count)
			{
				while (true)
				{
					// Each curve is cloned, so edits to the copy's geometry leave the original
					// alone.
					GeCurve val5 = (GeCurve)m_geomList[num].Clone();
					val4.Add(val5);
					num++;
					if (num >= m_geomList.Count)
					{
						break;
					}
				}
			}
			m_geomList = val4;
		}
		return this;
	}

	/**
	 * 分解对象
	 * 
	 * @param c
	 */
	public override List<GbObject> explode()
	{
		List<GbObject> list = new List<GbObject>();
		foreach (GeCurve m_geom in m_geomList)
		{
			GbEntity val = null;
			// Circles become Gb3dCircle, lines and polylines Gb3dPolyline; any other curve trips
			// Debug.Assert in debug builds and is skipped.
			if (m_geom.isCircle())
			{
				val = new Gb3dCircle((Ge3dCircle)m_geom.Clone());
			}
			else if (m_geom.isPolyline() || m_geom.isLine())
			{
				val = new Gb3dPolyline(((Ge3dCurve)(GeCurve)m_geom.Clone()).asPolyline());
			}
			else
			{
				Debug.Assert(condition: false);
			}
			if (val == null)
			{
				continue;
			}
			// Each piece gets its own clone of the dimension's pen and brush.
			GraphicsPen val2 = (GraphicsPen)pen.Clone();
			((GbEntity)val).pen = val2;
			GbBrush val3 = (GbBrush)brush.Clone();
			((GbEntity)val).brush = val3;
			list.Add((GbObject)(object)val);
		}
		// Arrow pieces are added after the curves and before the text.
		List<GbDimArrow> list2 = arrowList();
		if (list2 != null && list2.Count > 0)
		{
			foreach (GbDimArrow item in list2)
			{
				foreach (GbEntity item2 in item.explode())
				{
					if (item2 == null)
					{
						continue;
					}
					GraphicsPen val4 = (GraphicsPen)pen.Clone();
					item2.pen = val4;
					// Arrow styles 1, 2 and 6 are filled with the pen colour; all others get a
					// transparent brush.
					switch ((byte)item.style)
					{
					case 1:
					case 2:
					case 6:
					{
						GbColor color = pen.color;
						item2.brush = new GbBrush(color);
						break;
					}
					default:
						item2.brush = new GbBrush(GbColor.Transparent);
						break;
					}
					list.Add((GbObject)(object)item2);
				}
			}
		}
		list.AddRange((IEnumerable<GbObject>)m_text.explode());
		// An empty result is returned as null.
		return (list.Count != 0) ? list : null;
	}

	/**
	 * 计算包围盒
	 */
	public override void boundingBox(Ge3dBox box, GbProjection projection)
	{
		// Text extent first, then each curve's 3D form is added into the same box.
		m_text.boundingBox(box, projection);
		int num = 0;
		if (0 < m_geomList.Count)
		{
			while (true)
			{
				m_geomList[num].as3dCurve().boundingBox(box, projection);
				num++;
				if (num >= m_geomList.Count)
				{
					break;
				}
			}
		}
	}

	public virtual void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
	{
		GbSystemVariable.GetInt32(8218);
		// Draws only when bit 2 of system variable 8218 is set and the entity shows in this
		// projection; when system variable 2 equals 1 the geometry is rebuilt before every draw.
		if ((GbSystemVariable.GetInt32(8218) & 2) != 0 && isShowing(gc.projection))
		{
			if (GbSystemVariable.GetInt32(2) == 1)
			{
				reset();
			}
			if (gc.isPicking)
			{
				int number = m_objectID.m_number;
				// Negative object numbers get no picking id.
				if (number >= 0)
				{
					gc.setPickingId(number);
				}
			}
			int num = 0;
			if (0 < m_geomList.Count)
			{
				while (true)
				{
					m_geomList[num].displayOn(gc, buffer, pen, brush);
					num++;
					if (num >= m_geomList.Count)
					{
						break;
					}
				}
			}
			// Curves are drawn before the text.
			m_text.displayOn(gc, buffer, pen, brush);
		}
	}

	public virtual void displayOn(GbModel model, GraphicsPen pen, GbBrush brush)
	{
		foreach (GbObject item in model.viewList)
		{
			GbView val = (GbView)(object)item;
			// Only views whose window handle and context handle are both nonzero are drawn; the
			// model's graphicsWork buffer is passed to each.
			if (val.hDC != IntPtr.Zero && val.graphicsContext.hDC != IntPtr.Zero)
			{
				displayOn(val.graphicsContext, model.graphicsWork, pen, brush);
			}
		}
	}

	public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
	{
		// Resolves the pen and brush for this context, then uses the four-argument overload.
		GraphicsPen pen = drawingPen((GbAbstractContext)gc);
		GbBrush brush = drawingBrush((GbAbstractContext)gc);
		displayOn(gc, buffer, pen, brush);
	}

	public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
	{
		GbSystemVariable.GetInt32(8218);
		// Same gating and optional rebuild as displayOn, without picking.
		if ((GbSystemVariable.GetInt32(8218) & 2) != 0 && isShowing(rc.projection))
		{
			if (GbSystemVariable.GetInt32(2) == 1)
			{
				reset();
			}
			int num = 0;
			if (0 < m_geomList.Count)
			{
				while (true)
				{
					m_geomList[num].renderEdge(rc, buffer, pen, enableBreak);
					num++;
					if (num >= m_geomList.Count)
					{
						break;
					}
				}
			}
			m_text.renderEdge(rc, buffer, pen, enableBreak);
		}
	}

	public override void createSGLines(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen)
	{
		// The line buffer size is zeroed before setSGLines collects lines; in this class
		// setSGLines returns true, so a mesh is requested and added only when non-null.
		SGSceneGraph.SetLineBufferSize(0uL);
		if (setSGLines(rc, buffer))
		{
			unsafe
			{
				SgMesh* ptr = rc.sceneGraph.CreateSGLines(pen);
				if (ptr != null)
				{
					rc.sceneGraph.AddLine(this, ptr);
				}
			}
		}
	}

	public override void transformBy(Ge2dMatrix m)
	{
		transformBy(new Ge3dMatrix(m));
	}

	public override void transformBy(Ge3dMatrix m)
	{
		// The ICS frame, control points and text are all transformed before reset, because reset
		// re-projects the points onto the new plane and rebuilds from them.
		m_ics.product(m);
		Ge3dPoint[] control_wcs = m_control_wcs;
		int num = 0;
		Ge3dPoint[] array = control_wcs;
		if (0 < array.Length)
		{
			while (true)
			{
				control_wcs[num].transformBy(m);
				num++;
				array = m_control_wcs;
				if (num >= array.Length)
				{
					break;
				}
			}
		}
		m_text.transformBy(m);
		reset();
	}

	public override void translateBy(ref Ge2dPoint v)
	{
		// 2D offsets are lifted to 3D and then go through the general transform path.
		Ge3dPoint v2 = v.as3dPoint();
		translateBy(ref v2);
	}

	public override void translateBy(ref Ge3dPoint v)
	{
		Ge3dMatrix m = Ge3dMatrix.Translate(ref v);
		transformBy(m);
	}

	public override void scaleBy(Ge3dMatrix m)
	{
		// Unlike transformBy, m_ics is left unchanged; control points and text are transformed,
		// and reset then projects the points onto the unchanged plane.
		Ge3dPoint[] control_wcs = m_control_wcs;
		int num = 0;
		Ge3dPoint[] array = control_wcs;
		if (0 < array.Length)
		{
			while (true)
			{
				control_wcs[num].transformBy(m);
				num++;
				array = m_control_wcs;
				if (num >= array.Length)
				{
					break;
				}
			}
		}
		m_text.transformBy(m);
		// Writing the current string back through stringText re-runs the override check and
		// updates the Text_Edit bit before the rebuild.
		stringText = m_text.stringText;
		reset();
	}

	public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
	{
		int num = 0;
		if (0 < m_geomList.Count)
		{
			while (true)
			{
				// The first curve that snaps wins; the text is tried only when no curve does.
				if (m_geomList[num].oSnap(view, point, ref snapPoint))
				{
					return true;
				}
				num++;
				if (num >= m_geomList.Count)
				{
					break;
				}
			}
		}
		return m_text.oSnap(view, point, ref snapPoint);
	}

	public override Ge3dPoint[] getGripPoints()
	{
		// Grips are the control points, plus the text center as last entry when the text has been
		// moved; e.g. 3 control points and a moved text give 4 grips.
		int num = m_control_wcs.Length;
		List<Ge3dPoint> list = new List<Ge3dPoint>(num);
		int num2 = 0;
		if (0 < num)
		{
			while (true)
			{
				list.Add(m_control_wcs[num2]);
				num2++;
				if (num2 >= num)
				{
					break;
				}
			}
		}
		if (((uint)m_style & 0x40u) != 0)
		{
			Ge3dPoint center = m_text.center;
			list.Add(center);
		}
		return list.ToArray();
	}

	public override void setGripPoints(Ge3dPoint[] points, int[] flags)
	{
		// Reads the array in the layout getGripPoints returns: with Text_Move set, the last point
		// is the text center and the rest become control points.
		if (((uint)m_style & 0x40u) != 0)
		{
			int num = points.Length - 1;
			Ge3dPoint[] array = new Ge3dPoint[num];
			Array.Copy(points, array, num);
			Ge3dPoint center = points[num];
			m_text.center = center;
			control = array;
			// Re-applying the current location re-projects it, keeps the Text_Move bit and calls
			// movementPoint with the new control points in place.
			Ge3dPoint currentLocation = m_text.textLocation;
			textLocation(currentLocation);
		}
		else
		{
			// Without a moved text all points are control points; the control setter projects them
			// in place, so the caller's array changes too.
			control = points;
			reset();
		}
	}

	public override bool parametric(GbParametricParam param)
	{
		// _parametric runs only if the base accepts param.
		if (!base.parametric(param))
		{
			return false;
		}
		return _parametric(param);
	}

	public override void writeObject(ObjectWriter writer)
	{
		base.writeObject(writer);
		// Layout version 2; readObject's last branch reads the fields in exactly this order, so
		// both must change together.
		writer.write7BitEncodedInt(2);
		writer.write((byte)m_style);
		writer.write((byte)m_alignV);
		writer.write((byte)m_alignH);
		writer.write((byte)m_fitMeans);
		writer.write((byte)m_movementMeans);
		writer.write(m_textInclination);
		writer.write((byte)m_suppressLine);
		m_ics.writeTo(writer.writer);
		m_horizontalMatrix.writeTo(writer.writer);
		writer.write(m_textMove_Only);
		writer.write(m_isGapPile);
		// The point count is written as an int before the points, matching readControlPoints.
		int num = m_control_wcs.Length;
		writer.write(num);
		int num2 = 0;
		if (0 < num)
		{
			while (true)
			{
				m_control_wcs[num2].writeTo(writer.writer);
				num2++;
				if (num2 >= num)
				{
					break;
				}
			}
		}
		m_text.writeObject(writer);
	}

	public override void readObject(ObjectReader reader)
	{
		base.readObject(reader);
		int num2;
		// Version 0 layout: most values are read only to advance the stream, keeping just the
		// inclination (boolean mapped to 1 or 0) and m_ics; an old GbDimText is read into a
		// temporary that is disposed, and a trailing point is discarded.
		if ((num2 = reader.read7BitEncodedInt()) == 0)
		{
			GbDimText val = new GbDimText();
			try
			{
				Ge3dPoint y = default(Ge3dPoint);
				reader.readBoolean();
				reader.readDouble();
				reader.readDouble();
				reader.readBoolean();
				reader.readBoolean();
				reader.readByte();
				reader.readBoolean();
				reader.readByte();
				m_textInclination = (byte)(reader.readBoolean() ? 1 : 0);
				reader.readByte();
				m_ics.readFrom(reader.reader);
				reader.readDouble();
				val.readObject(reader);
				y.readFrom(reader.reader);
				m_text.parentObject = this;
			}
			finally
			{
				((IDisposable)val).Dispose();
			}
		}
		else if (num2 == 1)
		{
			// Version 1 has one extra leading byte, discarded, before the same fields as version
			// 2.
			reader.readByte();
			m_style = (DimStyle)reader.readByte();
			m_alignV = (DimAlignV)reader.readByte();
			m_alignH = (DimAlignH)reader.readByte();
			m_fitMeans = (DimFit)reader.readByte();
			m_movementMeans = (DimMove)reader.readByte();
			m_textInclination = reader.readByte();
			m_suppressLine = (DimLineSuppress)reader.readByte();
			m_ics.readFrom(reader.reader);
			m_horizontalMatrix.readFrom(reader.reader);
			m_textMove_Only = reader.readBoolean();
			m_isGapPile = reader.readBoolean();
			// m_ics is read before the control points because the control setter projects them
			// onto that plane.
			Ge3dPoint[] array = readControlPoints(reader);
			control = array;
			m_text.readObject(reader);
			m_text.parentObject = this;
		}
		else
		{
			// Version 2 and any higher number use the current layout.
			m_style = (DimStyle)reader.readByte();
			m_alignV = (DimAlignV)reader.readByte();
			m_alignH = (DimAlignH)reader.readByte();
			m_fitMeans = (DimFit)reader.readByte();
			m_movementMeans = (DimMove)reader.readByte();
			m_textInclination = reader.readByte();
			m_suppressLine = (DimLineSuppress)reader.readByte();
			m_ics.readFrom(reader.reader);
			m_horizontalMatrix.readFrom(reader.reader);
			m_textMove_Only = reader.readBoolean();
			m_isGapPile = reader.readBoolean();
			Ge3dPoint[] array2 = readControlPoints(reader);
			control = array2;
			m_text.readObject(reader);
			m_text.parentObject = this;
		}
	}

	private static Ge3dPoint[] readControlPoints(ObjectReader reader)
	{
		int count = reader.readInt32();
		// Negative counts are rejected; zero yields an empty array.
		if (count < 0)
		{
			throw new InvalidDataException("Invalid dimension control point count.");
		}
		List<Ge3dPoint> points = new List<Ge3dPoint>();
		for (int i = 0; i < count; i++)
		{
			Ge3dPoint pt = default(Ge3dPoint);
			pt.readFrom(reader.reader);
			points.Add(pt);
		}
		return points.ToArray();
	}

	internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
	{
		// Each curve, then the text, adds its lines; the result is always true.
		int num = 0;
		if (0 < m_geomList.Count)
		{
			while (true)
			{
				m_geomList[num].setSGLines(rc, buffer);
				num++;
				if (num >= m_geomList.Count)
				{
					break;
				}
			}
		}
		m_text.setSGLines(rc, buffer);
		return true;
	}

	/**
	 * 转换参考点
	 * 
	 * @param points
	 * @param mWL
	 */
	protected virtual void transformDimPoint(ref Ge3dPoint[] points, Ge3dMatrix mWL)
	{
		// points is resized to the control count through ref, so the caller's variable may receive
		// a new array, and each world point is multiplied by mWL.
		int num = m_control_wcs.Length;
		Array.Resize(ref points, num);
		int num2 = 0;
		if (0 < num)
		{
			while (true)
			{
				Ge3dPoint val = m_control_wcs[num2] * mWL;
				ref Ge3dPoint reference = ref points[num2];
				reference = val;
				num2++;
				if (num2 >= num)
				{
					break;
				}
			}
		}
	}

	/**
	 * 构造中心
	 * 
	 * @param work
	 */
	protected virtual void dimConstruction(GbDimWork work)
	{
		// Hooks run in this order: work setup, point derivation, then line building; the base
		// versions of the first and last do nothing.
		upDateDimWork(work);
		upDateDimPoints(work);
		makeDimline(work);
	}

	/**
	 * 制作标注线
	 * 
	 * @param work
	 */
	protected virtual void makeDimline(GbDimWork work)
	{
	}

	/**
	 * 更新标注工作
	 * 
	 * @param work
	 */
	protected virtual void upDateDimWork(GbDimWork work)
	{
	}

	/**
	 * 更新标注点
	 * 
	 * @param work
	 */
	protected virtual void upDateDimPoints(GbDimWork work)
	{
		// The base derives the working points as an element-by-element copy of the local control
		// points into a new array.
		int num = work.m_control.Length;
		work.m_points = new Ge3dPoint[num];
		int num2 = 0;
		if (0 < num)
		{
			while (true)
			{
				work.m_points[num2] = work.m_control[num2];
				num2++;
				if (num2 >= num)
				{
					break;
				}
			}
		}
	}

	/**
	 * 转换标注
	 * 
	 * @param work
	 */
	protected virtual void transformDimens(GbDimWork work)
	{
		int num = 0;
		if (0 < m_geomList.Count)
		{
			while (true)
			{
				// wcsMatrix is recomputed from m_icsMatrix on each access; every curve and then
				// the text go from local back to world coordinates.
				m_geomList[num].transformBy(work.wcsMatrix);
				num++;
				if (num >= m_geomList.Count)
				{
					break;
				}
			}
		}
		m_text.transformBy(work.wcsMatrix);
	}

	/**
	 * ALIGN对齐
	 * 
	 * @param work
	 */
	protected virtual void setDimAlign(GbDimWork work)
	{
		// Inclined text: Outside uses the angle-based alignment plus Horizontal; Above gives
		// Middle_Bottom only when the dimension direction is parallel to the horizontal u axis
		// brought into the local frame, else Middle_Middle; any other vertical mode gives
		// Middle_Middle.
		if (m_textInclination != 0)
		{
			if (m_alignV == DimAlignV.Outside)
			{
				TextAlign align = getDimTextAlign(work) | TextAlign.Horizontal;
				m_text.align = align;
				return;
			}

			if (m_alignV == DimAlignV.Above)
			{
				Ge3dPoint u = m_horizontalMatrix.u;
				work.m_icsMatrix.applyToVector(ref u);
				if (work.m_vectorX.isParallel(ref u))
				{
					m_text.align = TextAlign.Middle_Bottom;
				}
				else
				{
					m_text.align = TextAlign.Middle_Middle;
				}
			}
			else
			{
				m_text.align = TextAlign.Middle_Middle;
			}
			return;
		}

		// Upright text: Outside takes the angle-based alignment with bits 0x23 cleared (mask 220)
		// and Center added; JIS and every other mode give Middle_Bottom.
		if (m_alignV == DimAlignV.Outside)
		{
			TextAlign align2 = getDimTextAlign(work) & (TextAlign)220 | TextAlign.Center;
			m_text.align = align2;
		}
		else if (m_alignV == DimAlignV.JIS)
		{
			m_text.align = TextAlign.Middle_Bottom;
		}
		else
		{
			m_text.align = TextAlign.Middle_Bottom;
		}
	}

	/**
	 * 标注文本角度对齐方式
	 * 
	 * @param angleY
	 * 
	 * @return
	 */
	protected TextAlign getDimTextAlign(double angleX, double angleY)
	{
		TextAlign result;
		// angleX near 0: Middle_Bottom when angleY < π, else Center.
		if (angleX < 1E-06)
		{
			result = ((!(angleY < Math.PI)) ? TextAlign.Center : TextAlign.Middle_Bottom);
		}
		else
		{
			double num = angleX - Math.PI;
			double num2 = ((!(num < 0.0)) ? num : (0.0 - num));
			// angleX near π: Middle_Bottom when angleY ≤ π, else Center.
			if (num2 < 1E-06)
			{
				result = ((!(angleY > Math.PI)) ? TextAlign.Middle_Bottom : TextAlign.Center);
			}
			else
			{
				double num3 = angleX - Math.PI / 2.0;
				double num4 = ((!(num3 < 0.0)) ? num3 : (0.0 - num3));
				// num is angleX - π, so these two tests catch angleX near π/2 or 3π/2 and send it
				// to the last assignment.
				if (!(num4 < 1E-06))
				{
					double num5 = num - Math.PI / 2.0;
					double num6 = ((!(num5 < 0.0)) ? num5 : (0.0 - num5));
					if (!(num6 < 1E-06))
					{
						// Other angleX values pick by quadrant (4.712… is 3π/2, 6.283… is 2π)
						// between two alignments by angleY; e.g. angleX π/4 with angleY 3π/4 gives
						// Right_Bottom, with angleY 0 gives Left. An angleX matching no range
						// gives Center.
						if (angleX > Tolerance2.ATol && angleX < Math.PI / 2.0)
						{
							result = ((!(angleY > Tolerance2.ATol + Math.PI / 2.0) || !(angleY < Math.PI)) ? TextAlign.Left : TextAlign.Right_Bottom);
						}
						else if (angleX > Tolerance2.ATol + Math.PI / 2.0 && angleX < Math.PI)
						{
							result = ((!(angleY > Tolerance2.ATol) || !(angleY < Math.PI / 2.0)) ? TextAlign.Right : TextAlign.Bottom);
						}
						else if (angleX > Tolerance2.ATol + Math.PI / 2.0 && angleX < 4.71238898038469)
						{
							result = ((!(angleY > Tolerance2.ATol + 4.71238898038469) || !(angleY < 6.283185307179586)) ? TextAlign.Right_Bottom : TextAlign.Left);
						}
						else if (angleX > Tolerance2.ATol + 4.71238898038469 && angleX < 6.283185307179586)
						{
							result = ((!(angleY > Tolerance2.ATol + Math.PI) || !(angleY < 4.71238898038469)) ? TextAlign.Bottom : TextAlign.Right);
						}
						else
						{
							result = TextAlign.Center;
						}
						return result;
					}
				}
				// Near-vertical angleX: angleY near 0 gives Middle when inclined, else Center;
				// otherwise Right_Middle when inclined, else Middle_Bottom.
				result = ((!(angleY < 1E-06)) ? ((m_textInclination != 0) ? TextAlign.Right_Middle : TextAlign.Middle_Bottom) : ((m_textInclination != 0) ? TextAlign.Middle : TextAlign.Center));
			}
		}
		return result;
	}

	/**
	 * 确定标注文本对齐对方式
	 * 
	 * @param work
	 * @return
	 */
	protected TextAlign getDimTextAlign(GbDimWork work)
	{
		// Both work vectors go from local to world, then into the horizontal frame through its
		// transpose, so the angles are measured in that frame's xy plane.
		Ge3dPoint vectorX = work.m_vectorX;
		work.wcsMatrix.applyToVector(ref vectorX);
		Ge3dPoint vectorY = work.m_vectorY;
		work.wcsMatrix.applyToVector(ref vectorY);
		Ge3dMatrix val = m_horizontalMatrix.transposedCopy();
		val.applyToVector(ref vectorX);
		val.applyToVector(ref vectorY);
		Ge3dPoint val2 = default(Ge3dPoint);
		GeAngle val3 = regulateAngle(val2, vectorX);
		GeAngle val4 = regulateAngle(val2, vectorY);
		double angleX = regulateAngle(val3.GetRadians());
		double angleY = regulateAngle(val4.GetRadians());
		return getDimTextAlign(angleX, angleY);
	}

	/**
	 * 文本位置
	 * 
	 * @param work
	 * @param location
	 */
	protected virtual void setDimTextVector(GbDimWork work, Ge3dPoint location)
	{
		// When a text polygon is set (resetEx), alignment and position are left untouched.
		if (work.hasTextPolygon())
		{
			return;
		}
		setDimAlign(work);
		if (m_textInclination != 0)
		{
			// Inclined text takes its axes from a clone of the horizontal frame mapped into the
			// local frame, so m_horizontalMatrix keeps its own axes.
			Ge3dMatrix val = (Ge3dMatrix)m_horizontalMatrix.Clone();
			work.m_icsMatrix.applyToVector(ref val.u);
			work.m_icsMatrix.applyToVector(ref val.v);
			// A moved text keeps its stored location (converted to local) as origin; otherwise the
			// location argument is used.
			if (((uint)m_style & 0x40u) != 0)
			{
				Ge3dPoint textLocation = m_text.textLocation;
				textLocation.transformBy(work.m_icsMatrix);
				m_text.position = Ge3dMatrix.FromVector(ref textLocation, ref val.u, ref val.v);
			}
			else
			{
				m_text.position = Ge3dMatrix.FromVector(ref location, ref val.u, ref val.v);
			}
			return;
		}

		Ge3dPoint val2 = default(Ge3dPoint);
		Ge3dPoint val3 = default(Ge3dPoint);
		Ge3dPoint val4 = default(Ge3dPoint);
		val3 = work.m_vectorX;
		val2 = val3;
		// With parallel planes the direction is judged in the horizontal frame (local to world to
		// horizontal); otherwise in local coordinates as is.
		if (m_ics.w.isParallel(ref m_horizontalMatrix.w))
		{
			work.wcsMatrix.applyToVector(ref val2);
			m_horizontalMatrix.transposedCopy().applyToVector(ref val2);
		}
		double num = val2.x;
		double num2 = ((!(num < 0.0)) ? num : (0.0 - num));
		// The text direction is flipped so it runs rightward or upward: with x near 0 it is
		// flipped unless y > 1e-6, otherwise unless x > 1e-6; e.g. a test vector (-1,0,0) flips
		// it.
		if (num2 < 1E-06)
		{
			if (!(1E-06 < val2.y))
			{
				val3 *= -1.0;
			}
		}
		else if (!(1E-06 < val2.x))
		{
			val3 *= -1.0;
		}
		val4 = val3;
		Ge3dPoint val5 = default(Ge3dPoint);
		// Rotation axis: the horizontal normal when the planes are parallel, else the ICS normal,
		// each taken into local coordinates and normalized.
		if (m_ics.w.isParallel(ref m_horizontalMatrix.w))
		{
			val5 = m_horizontalMatrix.w;
			work.m_icsMatrix.applyToVector(ref val5);
			val5 = val5.unitVector();
		}
		else
		{
			val5 = m_ics.w;
			work.m_icsMatrix.applyToVector(ref val5);
			val5 = val5.unitVector();
		}
		// The text's second axis is the first one rotated by 90° about that axis through the local
		// origin t.
		Ge3dMatrix val6 = Ge3dMatrix.Rotate(ref work.m_icsMatrix.t, ref val5, GeAngle.DegreesToRadians(90.0));
		val6.applyToVector(ref val4);
		if (((uint)m_style & 0x40u) != 0)
		{
			Ge3dPoint textLocation2 = m_text.textLocation;
			textLocation2.transformBy(work.m_icsMatrix);
			m_text.position = Ge3dMatrix.FromVector(ref textLocation2, ref val3, ref val4);
		}
		else
		{
			m_text.position = Ge3dMatrix.FromVector(ref location, ref val3, ref val4);
		}
	}

	/**
	 * 延伸和偏置尺寸线
	 * 
	 * @param p0
	 * @param p1
	 */
	protected void extendSuppressPoints(Ge3dPoint p0, Ge3dPoint p1)
	{
		// Works on copies: the end is pushed past p1 by extension, the start is shifted along the
		// end-to-start direction by -offset, and the pair is added as a two-point polyline.
		Ge3dPoint p2 = p0;
		Ge3dPoint p3 = p1;
		extendLine(ref p2, ref p3, extension);
		extendLine(ref p3, ref p2, 0.0 - offset);
		Ge3dPoint[] val = new Ge3dPoint[1];
		val[0] = p3;
		Ge3dPolyline val2 = new Ge3dPolyline(p2, val);
		insertObject((GeCurve)(object)val2);
	}

	protected virtual void postTextLocationEx(TextAlign align, Ge3dPoint location, Ge3dPoint center)
	{
	}

	/// <summary>
	/// Only stores the measured value on the text unit.
	/// </summary>
	protected virtual void setDimText(double value)
	{
		m_text.measure = value;
	}

	/**
	 * 偏置文字点
	 * 
	 * @param pa
	 * @param size
	 */
	protected void offsetDimTextPoint(ref Ge3dPoint[] pa, double size)
	{
		// pa needs at least four corners; each edge pair (0-1, 2-3, 0-3, 1-2) is lengthened at
		// both ends by size, and later steps use the corners already moved.
		extendLine(ref pa[0], ref pa[1], size);
		extendLine(ref pa[1], ref pa[0], size);
		extendLine(ref pa[2], ref pa[3], size);
		extendLine(ref pa[3], ref pa[2], size);
		extendLine(ref pa[0], ref pa[3], size);
		extendLine(ref pa[3], ref pa[0], size);
		extendLine(ref pa[1], ref pa[2], size);
		extendLine(ref pa[2], ref pa[1], size);
	}

	protected void extendLine(ref Ge3dPoint pt0, ref Ge3dPoint pt1, double size)
	{
		// Only pt1 moves: the pt0→pt1 vector, after setLength(size), is added to it; pt0 stays
		// unchanged.
		Ge3dPoint val = pt1 - pt0;
		val.setLength(size);
		Ge3dPoint val2 = pt1 + val;
		pt1 = val2;
	}

	protected short getAnglePosition(Ge3dPoint v)
	{
		// Classifies the xy direction of v: 0 at angle 0, 1 to 8 within 1e-6 of kπ/4 (k = 1..8), 9
		// to 16 for the open sectors between, -1 otherwise; e.g. (1,1,0) gives 1 and (1,2,0),
		// about 1.107 rad, gives 10.
		Ge3dPoint pt = new Ge3dPoint(0.0, 0.0, 0.0);
		GeAngle val = regulateAngle(pt, v);
		double num = val.GetRadians();
		double num2;
		if (num < 1E-06)
		{
			return 0;
		}
		num2 = num - Math.PI / 4.0;
		double num3 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num3 < 1E-06)
		{
			return 1;
		}
		num2 = num - Math.PI / 2.0;
		double num4 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num4 < 1E-06)
		{
			return 2;
		}
		num2 = num - 3.0 * Math.PI / 4.0;
		double num5 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num5 < 1E-06)
		{
			return 3;
		}
		num2 = num - Math.PI;
		double num6 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num6 < 1E-06)
		{
			return 4;
		}
		num2 = num - 5.0 * Math.PI / 4.0;
		double num7 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num7 < 1E-06)
		{
			return 5;
		}
		num2 = num - 1.5 * Math.PI;
		double num8 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num8 < 1E-06)
		{
			return 6;
		}
		num2 = num - 7.0 * Math.PI / 4.0;
		double num9 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num9 < 1E-06)
		{
			return 7;
		}
		// The angle is already wrapped below 2π, so 8 comes only from values within 1e-6 under 2π.
		num2 = num - Math.PI * 2.0;
		double num10 = ((!(num2 < 0.0)) ? num2 : (0.0 - num2));
		if (num10 < 1E-06)
		{
			return 8;
		}
		if (num > Tolerance2.ATol && num < Math.PI / 4.0)
		{
			return 9;
		}
		if (num > Math.PI / 4.0 && num < Math.PI / 2.0)
		{
			return 10;
		}
		// Sector limits here are 3π/4, 5π/4, 3π/2 and 7π/4 written as decimals.
		if (num > Math.PI / 2.0 && num < 2.356194490192345)
		{
			return 11;
		}
		if (num > 2.356194490192345 && num < Math.PI)
		{
			return 12;
		}
		if (num > Math.PI && num < 3.9269908169872414)
		{
			return 13;
		}
		if (num > 3.9269908169872414 && num < 4.71238898038469)
		{
			return 14;
		}
		if (num > 4.71238898038469 && num < 5.497787143782138)
		{
			return 15;
		}
		if (num > 5.497787143782138 && num < Math.PI * 2.0)
		{
			return 16;
		}
		return -1;
	}
}
