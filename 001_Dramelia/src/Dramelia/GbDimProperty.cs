/*
 * A plain bag of public dimension-style fields with no logic of its own; copy duplicates the whole
 * bundle at once.
 */
namespace Dramelia
{
    /// <summary>
    /// Style bundle of a dimension or leader (font, text placement, units, tolerance, arrows,
    /// lines, centre mark), read and applied through dimProperty.
    /// </summary>
    public class GbDimProperty
    {
        public string fontName;
        public double textHeight;
        public FontType fontStyle;
        public string prefix;
        public string suffix;
        public string overrideString;
        public DimStyle style;
        public DimAlignV alignV;
        public DimAlignH alignH;
        public byte textInclination;
        public bool comma;
        public bool unitsDisplay;
        public DimFit fitMeans;
        public DimMove movementMeans;
        public byte unitsPrecision;
        /// <summary>
        /// Starts at 1.0, like toleranceHeightScale. Every other field starts at its type's
        /// default: zero, false or null.
        /// </summary>
        public double linearScaleFactor = 1.0;
        public Dim0Suppress suppressZero;
        public double gap;
        public double measure;
        public double toleranceUpperLimit;
        public double toleranceLowerLimit;
        public double toleranceHeightScale = 1.0;
        public DimTol_Flag toleranceDisplay;
        public DimTol_Direction toleranceJustification;
        public byte tolerancePrecision;
        public Dim0Suppress toleranceZeroSuppress;
        public double arrowSize;
        public DimArrowStyle arrowStyleS;
        public DimArrowStyle arrowStyleE;
        public double offset;
        public double extension;
        public DimLineSuppress suppressLine;
        public UNIT_Length unitsFormat;
        public UNIT_Angle angleFormat;
        public bool centerMark;
        public Marker markerStyle;
        public int markerSize;
        public byte axis;

        public GbDimProperty() { }

        /// <summary>
        /// The copy is memberwise, so reference-typed fields such as the strings are shared with
        /// the copy, not duplicated; strings cannot be changed in place.
        /// </summary>
        public GbDimProperty copy() { return (GbDimProperty)MemberwiseClone(); }
    }
}
