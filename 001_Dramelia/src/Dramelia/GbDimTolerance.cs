/*
 * Holds the tolerance settings for a dimension's text and turns them into the tolerance text shown
 * next to the measurement. Both constructors load defaults through initialize. The properties and
 * fields carry the limits, the height scale, the font size, the display mode and the
 * justification. update() combines these with the measured value, precision, comma and
 * zero-suppression settings from the base class to build one or two text rows. writeObject and
 * readObject store the fields behind a version number and must keep the same field order.
 */
namespace Dramelia
{
    public class GbDimTolerance : GbDimTextEntity
    {
        /// <summary>
        /// Offset added to the measured value in Limits mode, and the number shown after "+" or "±"
        /// in the other modes.
        /// </summary>
        internal double UpperLimitValue;
        /// <summary>
        /// Subtracted from the measured value in Limits mode, so a positive value lies below the
        /// measurement; in Deviation mode it is shown after "-".
        /// </summary>
        internal double LowerLimitValue;
        /// <summary>
        /// Multiplier on fontSize that gives the tolerance text height; it defaults to 1.0, which
        /// keeps the full font size.
        /// </summary>
        internal double HeightScaleValue;
        internal double FontSizeValue;
        internal DimTol_Flag DisplayFlag;
        internal DimTol_Direction JustificationValue;

        public GbDimTolerance CreateCopy()
        {
            return (GbDimTolerance)this.Clone();
        }

        public GbDimTolerance()
        {
            // If initialize throws, the base resources are released and the exception is rethrown,
            // so a half-built object is not left holding them.
            try
            {
                initialize();
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public GbDimTolerance(GbObject pDim)
            : base(pDim)
        {
            try
            {
                initialize();
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// MemberwiseClone gives a shallow copy, so reference-typed members inherited from the base
        /// are shared with the source object.
        /// </summary>
        public GbDimTolerance clone()
        {
            return (GbDimTolerance)this.MemberwiseClone();
        }

        public static GbDimTolerance New(GbObject pDim)
        {
            return new GbDimTolerance(pDim);
        }

        /// <summary>
        /// Defaults give no tolerance display, zero limits, a font size of 300 at scale 1.0, and
        /// bottom justification.
        /// </summary>
        public void initialize()
        {
            //:GDimTolerance
            UpperLimitValue = 0.0;
            LowerLimitValue = 0.0;
            HeightScaleValue = 1.0;
            FontSizeValue = 300;
            DisplayFlag = DimTol_Flag.None;
            JustificationValue = DimTol_Direction.Bottom;
        }


        public override ObjectType objectType
        {
            get
            {
                return ObjectType.DimTolerance;
            }
        }

        public override double fontSize
        {
            get
            {
                return FontSizeValue;
            }
            set
            {
                FontSizeValue = value;
            }
        }

        public double upperLimit
        {
            get
            {
                return UpperLimitValue;
            }
            set
            {
                UpperLimitValue = value;
            }
        }

        public double lowerLimit
        {
            get
            {
                return LowerLimitValue;
            }
            set
            {
                LowerLimitValue = value;
            }
        }

        public double heightScale
        {
            get
            {
                return HeightScaleValue;
            }
            set
            {
                HeightScaleValue = value;
            }
        }

        public DimTol_Flag display
        {
            get
            {
                return DisplayFlag;
            }
            set
            {
                DisplayFlag = value;
            }
        }

        public bool isDisplay()
        {
            // Returns true for any flag other than None, including Basic, even though update
            // builds no text for Basic.
            return DisplayFlag == DimTol_Flag.None ? false : true;
        }


        public DimTol_Direction justification
        {
            get
            {
                return JustificationValue;
            }
            set
            {
                JustificationValue = value;
            }
        }

        //:virtual
        public override void update()
        {
            // The text object is created before the override and flag checks, so those checks can
            // still clear it to null afterwards.
            if (textObject == null)
                textObject = GbText.New();

            if (isOverride())
            {
                textObject = null;
                return;
            }

            // None and Basic produce no tolerance text, so textObject is left null.
            if (DisplayFlag == DimTol_Flag.None || DisplayFlag == DimTol_Flag.Basic)
            {
                textObject = null;
                return;
            }

            //:strings
            GbText pTextU = GbText.New();
            GbText pTextL = GbText.New();

            //:fontSize
            double dimTolFontHeight = fontSize * HeightScaleValue;
            textObject.setFontSize(dimTolFontHeight, -1, -2);

            //:measurement
            double measurement = measureValue;
            double measurement2 = measurement;
            // This is true only when both low bits are set: a value of 3 or 7 gives true, while 1
            // or 2 gives false.
            bool isFraction = (((byte)(zeroSuppressValue) & 3) == 3);
            DimTol_Flag displayFlag = DisplayFlag;

            string offs;
            GbText numberU;

            GbText numberL;
            string numberStrU;
            string numberStrL;

            switch (displayFlag)
            {
                // Gives a single row, for example "±" followed by the formatted upper limit 0.1.
                case DimTol_Flag.Symmetrical:
                    numberU = GbText.NumberFormat(UpperLimitValue, commaFlag, isFraction, precisionValue, false);
                    offs = "±" + numberU.stringText;
                    textObject.stringText = offs;
                    break;
                // Gives two rows, "+upper" on top and "-lower" below, with each limit formatted on
                // its own.
                case DimTol_Flag.Deviation:
                    numberU = GbText.NumberFormat(UpperLimitValue, commaFlag, isFraction, precisionValue, false);

                    numberL = GbText.NumberFormat(LowerLimitValue, commaFlag, isFraction, precisionValue, false);
                    numberStrU = "+" + numberU.stringText;
                    numberStrL = "-" + numberL.stringText;
                    textObject.stringText = numberStrU;
                    textObject.insertRow(numberStrL, -1);
                    break;
                case DimTol_Flag.Limits:
                    // Angular measures are converted from radians to degrees before the limits are
                    // applied, so the limits are in degrees.
                    if (dimTypeValue == DimType.Angular)
                        measurement2 = GeAngle.RadiansToDegrees(measurement);
                    // With a measure of 50, an upper limit of 0.2 and a lower limit of 0.1, the
                    // rows read 50.2 and 49.9.
                    pTextU = GbText.NumberFormat(UpperLimitValue + measurement2, commaFlag, isFraction, precisionValue, false);

                    GbText pTextOff = GbText.NumberFormat(measurement2 - LowerLimitValue, commaFlag, isFraction, precisionValue, false);
                    textObject.stringText = pTextU.stringText;
                    string pTextOffStr = pTextOff.stringText;
                    textObject.insertRow(pTextOffStr, -1);
                    break;
            }
        }

        public override void writeObject(StPL.ObjectWriter writer)
        {
            // The base data is written first and a version of 1 follows, which readObject uses to
            // choose the layout.
            base.writeObject(writer);
            writer.write7BitEncodedInt(1); //:version
            writer.write(UpperLimitValue);
            writer.write(LowerLimitValue);
            writer.write(HeightScaleValue);
            writer.write(FontSizeValue);
            // The enums are stored as single bytes, so their values must fit in 0 to 255.
            writer.write((byte)DisplayFlag);
            writer.write((byte)JustificationValue);
        }

        public override void readObject(StPL.ObjectReader reader)
        {
            base.readObject(reader);
            int version = reader.read7BitEncodedInt();
            // Version 0 data is read and discarded to move past it, so the fields keep the values
            // they already had.
            if (version == 0)
            {
                //:version0
                reader.readDouble(); //:tolScale
                reader.readDouble(); //:lVert
                reader.readDouble(); //:rVert
                reader.readByte(); //:colorIdx
                reader.readByte(); //:dimTolFixFactor
            }
            else
            {
                UpperLimitValue = reader.readDouble();
                LowerLimitValue = reader.readDouble();
                HeightScaleValue = reader.readDouble();
                FontSizeValue = reader.readDouble();
                DisplayFlag = (DimTol_Flag)reader.readByte();
                JustificationValue = (DimTol_Direction)reader.readByte();
            }
        }

    }


}
