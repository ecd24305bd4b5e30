/*
 * Declares the numeric codes the rest of the program shares: setting keys, drawing and dimension
 * styles, object kinds, snap modes, units, renderer options and undo kinds. Nothing here runs.
 * Each enum fixes the int or byte that stands for a choice, so editing a value changes which
 * member any existing number maps to. Several enums are bit sets whose members are single powers
 * of two and can be combined with OR, while others are plain lists counted from 0. TextAlign mixes
 * both, packing two fields into one byte behind masks.
 */
using System;
using Dramelia.StPL;
namespace Dramelia
{
	//---------------------------------------
	//VReg列挙子  設定情報のレジストリキー
	//---------------------------------------
	public enum VReg : int
	{
		//---------------------------------------
		//色設定
		//---------------------------------------
		HighlightColor = 0x2000,
		/// <summary>
		/// VReg keys run one by one with no gap from 0x2000 (HighlightColor) to 0x2068
		/// (ZAxisDirection3DS). That range lies apart from VDoc's 0x1000 block, so a key's number
		/// alone tells which of the two enums it belongs to.
		/// </summary>
		GrayColor = 0x2001,
		CursorColor = 0x2002,
		GridColor = 0x2003,
		GridColor2 = 0x2004,
		XAxisColor = 0x2005,
		YAxisColor = 0x2006,
		HandleColor = 0x2007,
		RenderEdgeColor = 0x2008,
		//---------------------------------------
		//数値設定
		//---------------------------------------
		ObjectSnap = 0x2009,
		SnapBoxSize = 0x200A,
		HandleSize = 0x200B,
		MaxUndoTrans = 0x200C,
		CircleDiv = 0x200D,
		CircleDiv3D = 0x200E,
		NumberOfIsoparams = 0x200F,
		NumberOfMainGrid = 0x2010,
		PickingMode = 0x2011,
		//---------------------------------------
		//ハイライト用設定
		//---------------------------------------
		HighlightColor2 = 0x2012,
		HighlightLineWidth = 0x2013,
		//---------------------------------------
		//DELETE定義
		//---------------------------------------
		_DELETE3 = 0x2014,
		/// <summary>
		/// The placeholder names hold 0x2014 to 0x2019 here and 0x2020 to 0x2026 further down, so
		/// no live key uses those numbers. The names can repeat VDoc's _DELETE3 because each enum
		/// has its own scope.
		/// </summary>
		_DELETE4 = 0x2015,
		_DELETE5 = 0x2016,
		_DELETE6 = 0x2017,
		_DELETE7 = 0x2018,
		_DELETE8 = 0x2019,
		//---------------------------------------
		//描画モード
		//---------------------------------------
		DrawMode = 0x201A,
		DrawMinText = 0x201B,
		//---------------------------------------
		//カーソルの長さ（スナップ地点ハイライト用）
		//---------------------------------------
		CursorLen = 0x201C,
		//---------------------------------------
		//絶対誤差
		//---------------------------------------
		AbsoluteTolerance = 0x201D,
		RenderLineWeight = 0x201E,
		RenderSmoothAngle = 0x201F,
		//---------------------------------------
		//DELETE定義
		//---------------------------------------
		_DELETE9 = 0x2020,
		_DELETE10 = 0x2021,
		_DELETE11 = 0x2022,
		_DELETE12 = 0x2023,
		_DELETE13 = 0x2024,
		_DELETE14 = 0x2025,
		_DELETE15 = 0x2026,
		EnableWrappimgTrianglesEnlarging = 0x2027,
		IsDisplayIlluminant = 0x2028,
		RenderAccelerated = 0x2029,
		GridSnap = 0x202A,
		//---------------------------------------
		//設定情報をつけたし
		//----------------------------------------
		PrintMono = 0x202B,
		EnableBackfaceMaterial = 0x202C,
		BackfaceMaterialColor = 0x202D,
		BackgroundColor = 0x202E,
		//---------------------------------------
		//単位
		//----------------------------------------
		LengthUnit = 0x202F,
		AngleUnit = 0x2030,
		AreaUnit = 0x2031,
		DimStyle = 0x2032,
		DimFontStyle = 0x2033,
		DimFit = 0x2034,
		DimTextMovement = 0x2035,
		DimToleranceDisplay = 0x2036,
		DimVerticalTextPosition = 0x2037,
		DimHorizontalTextPosition = 0x2038,
		DimTextInclination = 0x2039,
		DimToleranceJustification = 0x203A,
		DimSuppressLine = 0x203B,
		DimSArrowStyle = 0x203C,
		DimEArrowStyle = 0x203D,
		DimUnitsDisplay = 0x203E,
		DimComma = 0x203F,
		DimCenterMark = 0x2040,
		DimAxis = 0x2041,
		DimUnitsPrecision = 0x2042,
		DimToleranceUnitsPrecision = 0x2043,
		DimSuppressZeros = 0x2044,
		DimToleranceSuppressZeros = 0x2045,
		DimArrowSize = 0x2046,
		DimExExtension = 0x2047,
		DimExOffset = 0x2048,
		DimTextGap = 0x2049,
		DimTextHight = 0x204A,
		DimScaleFactor = 0x204B,
		DimLinearScaleFactor = 0x204C,
		DimToleranceHeightScale = 0x204D,
		DimToleranceLowerLimit = 0x204E,
		DimToleranceUpperLimit = 0x204F,
		DimFontName = 0x2050,
		DimDecimalSeparator = 0x2051,
		DimPrefix = 0x2052,
		DimSuffix = 0x2053,
		TextAlign = 0x2054,
		TextRowAlign = 0x2055,
		TextFontName = 0x2056,
		TextFontStyle = 0x2057,
		TextRowSpace = 0x2058,
		TextCharSpace = 0x2059,
		TextCharWidth = 0x205A,
		TextHeight = 0x205B,
		TextPenColor = 0x205C,
		TextBrushColor = 0x205D,
		DisplayGrid = 0x205E,
		RenderBackColor = 0x205F,
		BitmapSaveMode = 0x2060,
		RenderEnableBackdrop = 0x2061,
		DynamicGridSnap = 0x2062,
		Enable3dFaceSnap = 0x2063,
		SG_EnableGLAntialias = 0x2064,
		SG_GLAntialiasLevel = 0x2065,
		XAxisDirection3DS = 0x2066,
		YAxisDirection3DS = 0x2067,
		ZAxisDirection3DS = 0x2068
	}

	/// <summary>
	/// Document keys run without gaps from 0x1000 to 0x1019. The three _DELETE names hold 0x1003,
	/// 0x100C and 0x100E.
	/// </summary>
	public enum VDoc : int
	{
		GridDiv = 0x1000,
		SG_HeadLightColor = 0x1001,
		SG_SubLightColor = 0x1002,
		_DELETE1 = 0x1003,
		GridSpanX = 0x1004,
		GridSpanY = 0x1005,
		GridRangeX = 0x1006,
		GridRangeY = 0x1007,
		ScaleValue = 0x1008,
		LTSCALE = 0x1009,
		SG_HeadLightIntensity = 0x100A,
		SG_SubLightIntensity = 0x100B,
		_DELETE2 = 0x100C,
		UseLTSCALE = 0x100D,
		_DELETE3 = 0x100E,
		SG_EnableSubLight = 0x100F,
		SG_EnableHeadLight = 0x1010,
		ReportFontName = 0x1011,
		ReportFontSize = 0x1012,
		LeftMargin = 0x1013,
		TopMargin = 0x1014,
		RightMargin = 0x1015,
		BottomMargin = 0x1016,
		PaperOrient = 0x1017,
		PaperWidth = 0x1018,
		PaperHeight = 0x1019
	}

	public enum ArchiveType : byte
	{
		Document = 0,
		Parts = 1,
		Selection = 2,
		MasterSurface = 3,
		Block = 4
	}

	/// <summary>
	/// Non-negative values pick a fill kind. ByLayer (-1) and ByClass (-2) have the same numbers in
	/// ColorType, LineWeight and PenStyle, while -3 means Custom in PenStyle but Background in
	/// ColorType.
	/// </summary>
	public enum BrushStyle : int
	{
		Solid = 0,
		Null = 1,
		Texture = 2,
		Hatching = 3,
		ByLayer = -1,
		ByClass = -2
	}

	public enum ColorType : int
	{
		Normal = 0,
		ByLayer = -1,
		ByClass = -2,
		Background = -3
	}

	/// <summary>
	/// Values 0 to 26 are the program's own cursors. From 32512 up, the numbers match the Win32
	/// IDC_ system cursor identifiers of the same names, for example Arrow 32512 and Help 32651.
	/// </summary>
	public enum CursorID : int
	{
		Null = 0,
		Hand = 1,
		Infinity = 2,
		Magnify = 3,
		Reduce = 4,
		Question = 5,
		CrossHair = 6,
		Dot = 7,
		Endpoint = 8,
		Midpoint = 9,
		Center = 10,
		Quadrant = 11,
		Intersection = 12,
		Perpendicular = 13,
		Tangent = 14,
		Nearest = 15,
		Nearest0 = 16,
		Nearest30 = 17,
		Nearest45 = 18,
		Nearest90 = 19,
		NearestGrid = 20,
		Angle0 = 21,
		Angle30 = 22,
		Angle45 = 23,
		Angle90 = 24,
		Ok = 25,
		PickMove = 26,
		Arrow = 32512,
		Ibeam = 32513,
		Wait = 32514,
		Cross = 32515,
		UpArrow = 32516,
		Size = 32640,
		Icon = 32641,
		SizeNwse = 32642,
		SizeNesw = 32643,
		SizeWe = 32644,
		SizeNs = 32645,
		SizeAll = 32646,
		No = 32648,
		AppStarting = 32650,
		Help = 32651
	}

	/// <summary>
	/// TrailingZeros (3) and LeadingZeros (4) share no bit, so both can be set at once as 7.
	/// </summary>
	public enum Dim0Suppress : byte
	{
		Null = 0,
		TrailingZeros = 3,
		LeadingZeros = 4
	}

	public enum DimAlignH : byte
	{
		HorzCentered = 0,
		FirstExtLine = 1,
		SecondExtLine = 2,
		OverFirstExtLine = 3,
		OverSecondExtLine = 4
	}

	public enum DimAlignV : byte
	{
		VertCentered = 0,
		Above = 1,
		Outside = 2,
		JIS = 3
	}

	public enum DimArrowStyle : byte
	{
		None = 0,
		DotSmall = 1,
		DotBlack = 2,
		DotBlank = 3,
		DotWhite = 4,
		Open30 = 5,
		Triangle = 6,
		TriangleBlank = 7,
		TriangleClose = 8,
		Tick = 9
	}

	public enum DimFit : byte
	{
		TextAndArrow = 0,
		TextFitOnly = 1,
		ArrowFitOnly = 2,
		BestFit = 3,
		OutsideFit = 4,
		None = 5
	}

	/// <summary>
	/// Each member is one bit, so they combine: Line0Suppress | ExtLine1Suppress = 1 | 8 = 9 marks
	/// the first line and the second extension line together.
	/// </summary>
	public enum DimLineSuppress : byte
	{
		Null = 0,
		Line0Suppress = 1,
		Line1Suppress = 2,
		ExtLine0Suppress = 4,
		ExtLine1Suppress = 8
	}

	public enum DimMove : byte
	{
		LineWithText = 0,
		MoveTextAddLeader = 1,
		MoveTextNoLeader = 2
	}

	/// <summary>
	/// The seven members after Null are single bits up to 64. All of them together give 127, which
	/// fits the byte type.
	/// </summary>
	public enum DimStyle : byte
	{
		Null = 0,
		TextInsideAlign = 1,
		TextOutsideAlign = 2,
		ForceLineInside = 4,
		LineInside = 8,
		TextInside = 16,
		Text_Edit = 32,
		Text_Move = 64
	}

	public enum DimTol_Direction : byte
	{
		Bottom = 0,
		Middle = 1,
		Top = 2
	}

	public enum DimTol_Flag : byte
	{
		None = 0,
		Symmetrical = 1,
		Deviation = 2,
		Limits = 3,
		Basic = 4
	}

	/// <summary>
	/// DimType counts from 0, unlike ObjectType's dimension entries (Linear is 0 here, DimLinear is
	/// 804 there), so a cast between the two enums does not map names onto names.
	/// </summary>
	public enum DimType : byte
	{
		Linear = 0,
		Aligned = 1,
		Ordinate = 2,
		Angular = 3,
		Radius = 4,
		Diameter = 5,
		Leader = 6,
		ArcLength = 7
	}

	/// <summary>
	/// Nine one-bit flags from 1 to 256; all together make 511. The name also appears as
	/// VReg.DrawMode, which is a separate member of another enum.
	/// </summary>
	public enum DrawMode : int
	{
		Text = 1,
		Dim = 2,
		Paint = 4,
		Hatch = 8,
		Grid = 16,
		BasePoint = 32,
		Marker = 64,
		Image = 128,
		Axis = 256
	}

	/// <summary>
	/// This is a list, not a bit set: Lock (3) equals Visible | Gray numerically, so testing single
	/// bits would mistake Lock for both.
	/// </summary>
	public enum DrawStatus : int
	{
		Invisible = 0,
		Visible = 1,
		Gray = 2,
		Lock = 3
	}

	public enum EFirstBounceMode : int
	{
		firstBounce_mode_irradMap = 0,
		firstBounce_mode_photonMap = 1,
		firstBounce_mode_direct = 2,
		firstBounce_mode_lightMap = 3
	}

	public enum EInterpolationType : int
	{
		interp_type_weightedAverage = 0,
		interp_type_leastSquaresFit = 1,
		interp_type_delone = 2,
		interp_type_leastSquaresFitWithVoronoiWeights = 3
	}

	public enum EIrradMapDetailScale : int
	{
		irradMap_detailScale_screen = 0,
		irradMap_detailScale_world = 1
	}

	public enum EIrradMapMode : int
	{
		irradMap_mode_new = 0,
		irradMap_mode_newIncremental = 1,
		irradMap_mode_fromFile = 2,
		irradMap_mode_add = 3,
		irradMap_mode_addIncremental = 4,
		irradMap_mode_bucket = 5,
		irradMap_mode_animPrepass = 6,
		irradMap_mode_animRender = 7
	}

	public enum ELightMapFilterType : int
	{
		lightMap_filterType_none = 0,
		lightMap_filterType_nearest = 1,
		lightMap_filterType_fixedWidth = 2
	}

	public enum ELightMapMode : int
	{
		lightMap_mode_singleFrame = 0,
		lightMap_mode_flyThrough = 1,
		lightMap_mode_fromFile = 2,
		lightMap_mode_pathTracing = 3
	}

	public enum ELightMapScale : int
	{
		lightmapScale_screen = 0,
		lightmapScale_world = 1
	}

	public enum ESampleLookupType : int
	{
		lookup_type_nearest = 0,
		lookup_type_nearestBalanced = 1,
		lookup_type_overlapping = 2,
		lookup_type_nearestDensity = 3,
		lookup_type_fixed = 4
	}

	public enum ESamplerType : int
	{
		kFixedSampler = 0,
		kAdaptiveDMCSampler = 1,
		kAdaptiveSubdivisionSampler = 2
	}

	/// <summary>
	/// The first- and second-bounce enums share numbers for photonMap (1), direct (2) and lightMap
	/// (3). The value 0 means irradMap in the first enum and none in the second.
	/// </summary>
	public enum ESecondBounceMode : int
	{
		secondBounce_mode_none = 0,
		secondBounce_mode_photonMap = 1,
		secondBounce_mode_direct = 2,
		secondBounce_mode_lightMap = 3
	}

	/// <summary>
	/// Regular is 0, meaning no style bit is set; the other styles are single bits, so Bold |
	/// Italic is 3.
	/// </summary>
	public enum FontType : byte
	{
		Regular = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		Strikeout = 8
	}

	public enum FrameBufferMode : byte
	{
		Display = 0,
		Primary = 1,
		Secondary = 2
	}

	public enum GbCommandState : int
	{
		Cancel = -1,
		End = -2
	}

	public enum GbCommandType : int
	{
		Single = 0,
		Interrupt = 1,
		Continue = 2
	}

	/// <summary>
	/// Codes are grouped by hundreds: curves 0 to 11, swept shapes in the 100s, surfaces in the
	/// 200s, and meshes and solids in the 300s. Among the curves the low bit separates 2D (even)
	/// from 3D (odd), for example Circle2D 4 and Circle3D 5.
	/// </summary>
	public enum GeometryType : int
	{
		Null = -1,
		Line2D = 0,
		Line3D = 1,
		Polyline2D = 2,
		Polyline3D = 3,
		Circle2D = 4,
		Circle3D = 5,
		Ellipse2D = 6,
		Ellipse3D = 7,
		NurbsCurve2D = 8,
		NurbsCurve3D = 9,
		BezierCurve2D = 10,
		BezierCurve3D = 11,
		Extrude = 100,
		Revolve = 101,
		Skinning = 102,
		Plane = 200,
		NurbsSurface = 201,
		TrimmedSurface = 202,
		IndexedFaceSet = 300,
		Mesh = 301,
		OccSolid = 302,
		GhlSolid = 303,
		Triangles = 304
	}

	/// <summary>
	/// Inner is 1 here but -1 in TestOnType, and Outer is 0 in both, so the two enums must not be
	/// cast into each other.
	/// </summary>
	public enum InsideType : byte
	{
		Outer = 0,
		Inner = 1,
		OnLine = 2
	}

	/// <summary>
	/// Positive members rise with the width their names give, from 10 to 90. The negatives are
	/// special codes: ByLayer and ByClass as in BrushStyle, then Cosmetic and the Dot1 to Dot4
	/// series from -99 to -103.
	/// </summary>
	public enum LineWeight : int
	{
		Mm01 = 10,
		Mm018 = 18,
		Mm02 = 20,
		Mm03 = 30,
		Mm05 = 50,
		Mm07 = 70,
		Mm09 = 90,
		ByLayer = -1,
		ByClass = -2,
		Cosmetic = -99,
		Dot1 = -100,
		Dot2 = -101,
		Dot3 = -102,
		Dot4 = -103
	}

	/// <summary>
	/// Members are single bits, so for example Cross | Circle = 2 | 16 = 18. No member is 0, so
	/// default(Marker) has no name.
	/// </summary>
	public enum Marker : byte
	{
		Dot = 1,
		Cross = 2,
		X = 4,
		I = 8,
		Circle = 16,
		Square = 32
	}

	public enum Motion : byte
	{
		Slide = 0,
		Rotate = 1,
		Bend = 2
	}

	/// <summary>
	/// Snap kinds are one bit each and can be combined: EndPoint | MidPoint | Center = 2 | 4 | 16 =
	/// 22. Off sits alone at bit 0x8000, apart from all snap bits.
	/// </summary>
	public enum OSnap : int
	{
		Null = 0,
		Nearest = 1,
		EndPoint = 2,
		MidPoint = 4,
		Intersection = 8,
		Center = 16,
		Quadrant = 32,
		Perpendicular = 128,
		Angle = 256,
		Grid = 512,
		Off = 32768
	}

	/// <summary>
	/// Three one-bit flags. There is no zero member, so an empty set has no name.
	/// </summary>
	public enum OSnapFlag : byte
	{
		Selection = 1,
		NotSelection = 2,
		NotGray = 4
	}

	/// <summary>
	/// Max (10) equals the number of lists before it, which are numbered 0 to 9.
	/// </summary>
	public enum ObjectList : byte
	{
		View = 0,
		Bitmap = 1,
		Light = 2,
		Parts = 3,
		Block = 4,
		Layer = 5,
		Class = 6,
		RegistView = 7,
		MasterSurface = 8,
		Animate = 9,
		Max = 10
	}

	/// <summary>
	/// Every member from Null to Triangles has the same name and number as in GeometryType, so a
	/// GeometryType value cast to ObjectType lands on the same-named member. The further groups are
	/// composites and joints in the 400s, lights in the 500s, document objects in the 600s, text in
	/// the 700s and dimensions in the 800s.
	/// </summary>
	public enum ObjectType : int
	{
		Null = -1,
		Line2D = 0,
		Line3D = 1,
		Polyline2D = 2,
		Polyline3D = 3,
		Circle2D = 4,
		Circle3D = 5,
		Ellipse2D = 6,
		Ellipse3D = 7,
		NurbsCurve2D = 8,
		NurbsCurve3D = 9,
		BezierCurve2D = 10,
		BezierCurve3D = 11,
		Extrude = 100,
		Revolve = 101,
		Skinning = 102,
		Plane = 200,
		NurbsSurface = 201,
		TrimmedSurface = 202,
		IndexedFaceSet = 300,
		Mesh = 301,
		OccSolid = 302,
		GhlSolid = 303,
		Triangles = 304,
		LinkedComposite = 400,
		ArrayedComposite = 401,
		LinkedLayer = 402,
		ArrayedLayer = 403,
		Group = 404,
		SlideJoint = 405,
		RotateJoint = 406,
		ScaleJoint = 407,
		UniScaleJoint = 408,
		BillboardJoint = 409,
		PathReplicator = 410,
		PathReplicated = 411,
		SwitchEffector = 412,
		LightEffector = 413,
		Block = 414,
		BlockRef = 415,
		Symbol = 416,
		Parts = 417,
		Repeat = 418,
		Repeated = 419,
		Motion = 420,
		Motioned = 421,
		Animate = 422,
		PointLight = 500,
		SpotLight = 501,
		AmbientLight = 502,
		ParallelLight = 503,
		SkyLight = 504,
		Illuminant = 505,
		Class = 600,
		Bitmap = 601,
		Image = 602,
		MasterMaterial = 603,
		View = 604,
		Marker = 605,
		Report = 606,
		Text = 700,
		Row = 701,
		Char = 702,
		Leader = 703,
		DimAligned = 800,
		DimAngular = 801,
		DimDiameter = 802,
		DimRadius = 803,
		DimLinear = 804,
		DimOrdinate = 805,
		DimArrow = 806,
		DimTextUnit = 807,
		DimText = 808,
		DimTolerance = 809,
		SGNode = 900
	}

	public enum OperationType : byte
	{
		TwoDimension = 0,
		ThreeDimension = 1
	}

	/// <summary>
	/// The four flags after Null are single bits, so NoTurn | NoParametric = 4 | 8 = 12.
	/// </summary>
	public enum ParametricFlag : byte
	{
		Null = 0,
		Equal = 1,
		Proportional = 2,
		NoTurn = 4,
		NoParametric = 8
	}

	/// <summary>
	/// Axes are single bits, so all three together are X | Y | Z = 7.
	/// </summary>
	public enum ParametricSize : byte
	{
		Null = 0,
		X = 1,
		Y = 2,
		Z = 4
	}

	/// <summary>
	/// X, Y and Z are numbered 1, 2 and 3 here but 1, 2 and 4 in ParametricSize, so values are not
	/// interchangeable between the two enums.
	/// </summary>
	public enum ParametricType : byte
	{
		Null = 0,
		X = 1,
		Y = 2,
		Z = 3,
		FrontPoly = 4,
		OpeningPoly = 5,
		Indoor = 6,
		Outdoor = 7,
		Join = 8,
		Snap = 9,
		Pic = 10,
		Pattern = 11,
		KutaiSnap = 12,
		FukashiSnap = 13,
		DannetuSnap = 14
	}

	public enum PenStyle : int
	{
		Solid = 0,
		Dash = 1,
		Dot = 2,
		DashDot = 3,
		DashDotDot = 4,
		Dash2 = 5,
		Dot2 = 6,
		DashDot2 = 7,
		DashDotDot2 = 8,
		ByLayer = -1,
		ByClass = -2,
		Custom = -3
	}

	public enum PresentationType : byte
	{
		Wireframe = 0,
		SolidRendering = 1,
		WireSolidRendering = 2,
		PaintRendering = 3,
		MonochromeRendering = 4,
		HiddenlineRendering = 5,
		RadiosityRendering = 6,
		LightMapRendering = 7,
		ShadowMapRendering = 8,
		ToonRendering = 9,
		EdgeSolidRendering = 10,
		BlurRendering = 11
	}

	public enum ProjectionType : byte
	{
		Parallel2D = 0,
		Parallel3D = 1,
		Perspective = 2,
		ShiftPerspective = 3
	}

	public enum RenderingMode : int
	{
		NORMAL_DRAW = 0,
		WALKTHROU_DRAW = 1
	}

	/// <summary>
	/// Correct and NotRotate are separate bits, so both together are 3.
	/// </summary>
	public enum RepeatFlag : byte
	{
		Null = 0,
		Correct = 1,
		NotRotate = 2
	}

	public enum RepeatMode : byte
	{
		Dist = 0,
		Num = 1
	}

	public enum SetOperationType : byte
	{
		NotOverlap = 0,
		Overlap = 1,
		IncludedA = 2,
		IncludedB = 3,
		Equal = 4,
		Bounding = 5
	}

	public enum SideOfType : byte
	{
		OnEntity = 0,
		Right = 1,
		Left = 2
	}

	public enum TestOnType : int
	{
		Outer = 0,
		StartPoint = 1,
		EndPoint = 2,
		Inner = -1
	}

	/// <summary>
	/// Bits 0 to 1 hold the horizontal part (mask HolzMask = 3), bits 2 to 4 hold the vertical part
	/// (mask VertMask = 28), and Horizontal is the separate bit 32. Example: Middle_Bottom is 9; 9
	/// &amp; 3 = 1 gives Center and 9 &amp; 28 = 8 gives Bottom. Because Left, Top and Left_Top all
	/// equal 0, converting 0 to a name may return any of them.
	/// </summary>
	public enum TextAlign : byte
	{
		Left = 0,
		Center = 1,
		Right = 2,
		HolzMask = 3,
		Top = 0,
		Middle = 4,
		Bottom = 8,
		VertMask = 28,
		Horizontal = 32,
		// Corner names: horizontal part, then vertical part, naming the point's edge on the text
		// (Middle_Bottom: the text stands centred above its point; GbDimTextUnit.corner).
		Left_Top = 0, Middle_Top = 1, Right_Top = 2,
		Left_Middle = 4, Middle_Middle = 5, Right_Middle = 6,
		Left_Bottom = 8, Middle_Bottom = 9, Right_Bottom = 10
	}

	/// <summary>
	/// Here vertical positions are bits 1, 2 and 4 and horizontal ones are 16, 32 and 64, a layout
	/// different from TextAlign's. Converting between the two needs a mapping, not a cast.
	/// </summary>
	public enum TextAlignment : byte
	{
		Top = 1,
		Middle = 2,
		Bottom = 4,
		Left = 16,
		Center = 32,
		Right = 64
	}

	public enum TextKind : byte
	{
		Point = 0,
		ExactSize = 1
	}

	public enum UNIT_Angle : byte
	{
		Angle_Japanese = 0,
		Angle_Mark = 1,
		Angle_Japanese_10 = 2,
		Angle_Mark_10 = 3
	}

	public enum UNIT_Area : byte
	{
		Area_mm2 = 0,
		Area_cm2 = 1,
		Area_m2 = 2,
		Area_km2 = 3
	}

	public enum UNIT_Length : byte
	{
		Length_mm = 0,
		Length_cm = 1,
		Length_m = 2,
		Length_km = 3,
		Length_inch = 4,
		Length_feet = 5
	}

	public enum UndoType : int
	{
		Add = 0,
		Del = 1,
		Link = 2,
		Edit = 3,
		Material = 4
	}
}
