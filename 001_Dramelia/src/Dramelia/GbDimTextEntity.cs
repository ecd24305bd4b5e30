/*
 * Holds the measured value and formatting settings of a dimension's text, and the GbText object
 * that shows it. Most drawing, transform, font and geometry members hand their work to that text
 * object. Several of them use it without a check, so it must exist first; the font setters create
 * one on demand. update builds the text: an override string wins, otherwise f or e runs, and when
 * unit display is on a unit suffix or an R or Φ prefix is added according to the dimension type.
 * writeObject and readObject store the settings in a fixed order after the base class data, under
 * a version number, and postCopy gives a copy its own text object.
 */
using System;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
   public abstract partial class GbDimTextEntity : GbEntity
   {
      #region 内部变量
      /// <summary>
      /// Angular values are read as radians: formatAngleMeasure converts this value to degrees
      /// before formatting it.
      /// </summary>
      internal double measureValue; // 半径、角度等测量值
      internal double scaleValue; // 缩放比
      internal double gapValue; // 间隙（引出线与标记间的间隙）
      /// <summary>
      /// Number of decimals passed to GbText.NumberFormat when the angle string is formatted.
      /// </summary>
      internal byte precisionValue; // 精度
      /// <summary>
      /// Only the two low bits matter in formatAngleMeasure, which sets its tolerance argument when
      /// both are set.
      /// </summary>
      internal Dim0Suppress zeroSuppressValue; // 零抑制
      /// <summary>
      /// Picks the path in update and updateString: Angular goes its own way, and the unit
      /// decoration added depends on this type.
      /// </summary>
      internal DimType dimTypeValue; // 标注类型
      internal UNIT_Length unitsFormatValue; // 长度单位量纲
      internal UNIT_Angle angleFormatValue; // 角度单位量纲
      internal bool displayUnitFlag;  // 显示测量单位。
      internal bool commaFlag; // 每隔3位数字添加一个逗号
      /// <summary>
      /// When non-null, update copies this string into the text as it is and skips measurement
      /// formatting and unit decoration.
      /// </summary>
      internal string overrideText; // 替换文本，为空时则我们自己获取测量字符串
      /// <summary>
      /// May be null, and initialize leaves it null. stringText, position, location, isEmpty and
      /// the display and transform methods use it without a check.
      /// </summary>
      internal GbText textObject; // 文本对象
      /// <summary>
      /// Set by the constructor that takes a dimension object; null after initialize.
      /// </summary>
      internal GbObject parentObjectValue; // 母体实体，例如某个标注实体
      #endregion

      #region 公开属性
      /// <summary>
      /// 实体的测量值
      /// </summary>
      public double measure
      {
         set { this.measureValue = value; }
         get {return this.measureValue; }
      }
      /// <summary>
      /// 缩放比
      /// </summary>
      public double scaleFactor
      {
         set { this.scaleValue = value; }
         get { return this.scaleValue; }
      }
      /// <summary>
      /// 箭头（指示器）指向界限与引出线之间的偏移间隙
      /// </summary>
      public double gap
      {
         set { gapValue = value; }
         get { return this.gapValue; }
      }
      /// <summary>
      /// 精度信息
      /// </summary>
      public byte precision
      {
         set { precisionValue = value; }
         get { return precisionValue; }
      }
      /// <summary>
      /// 零抑制设置
      /// </summary>
      public Dim0Suppress zeroSuppress
      {
         set { zeroSuppressValue = value; }
         get { return zeroSuppressValue; }
      }
      /// <summary>
      /// 标注类型属性
      /// </summary>
      public DimType dimType
      {
         set { dimTypeValue = value; }
         get { return dimTypeValue; }
      }
      /// <summary>
      /// 长度测量单位
      /// </summary>
      public UNIT_Length unitsFormat
      {
         set { this.unitsFormatValue = value; }
         get { return this.unitsFormatValue; }
      }
      /// <summary>
      /// 角度测量单位
      /// </summary>
      /// <remarks>
      /// 对角度标注
      /// 使用这个角度格式进行标注。在UNIT_ANGLE中定义了所有的
      /// 角度表示形式。
      /// </remarks>
      public UNIT_Angle angleFormat
      {
         set { this.angleFormatValue = value; }
         get { return this.angleFormatValue; }
      }
      /// <summary>
      /// 是否添加标注测量单位
      /// </summary>
      public bool displayUnitString
      {
         set { this.displayUnitFlag = value; }
         get { return this.displayUnitFlag; }
      }
      /// <summary>
      /// 是否每隔3位数字添加一个逗号
      /// </summary>
      public bool comma
      {
         set { this.commaFlag = value; }
         get { return this.commaFlag; }
      }
      /// <summary>
      /// 标注对象文本
      /// </summary>
      public GbText objectText
      {
         set { this.textObject = value; }
         get { return this.textObject; }
      }
      /// <summary>
      /// 替换文本
      /// </summary>
      public virtual string overrideString
      {
         // Null clears the override so that update falls back to f or e; any other string replaces
         // it.
         set
         {
            if(value != null)
            {
               this.overrideText = value;
            }
            else
            {
               this.overrideText = null;
            }
         }
         get
         {
            if (this.overrideText != null)
            {
               return this.overrideText;
            }
            return null;
         }
      }
      /// <summary>
      /// 母体实体
      /// </summary>
      /// <remarks>
      /// 比如某个标注实体
      /// </remarks>
      public GbObject parentObject
      {
         set { this.parentObjectValue = value; }
         get { return this.parentObjectValue; }
      }
      #endregion

      #region ObjectDim 中的实现
      /// <summary>
      /// 是否含有标注文本
      /// </summary>
      public bool hasText()
      {
         // This is the check to make before calling members that use the text object directly,
         // such as isEmpty.
         return this.textObject != null;
      }
      /// <summary>
      /// 判断是否是空文本
      /// </summary>
      public bool isEmpty()
      {
         // Passes -1 to charCount, as height and width do; a count of zero or less counts as
         // empty.
         return this.textObject.charCount(-1) <= 0;
      }
      /// <summary>
      /// 判断标注文本是否是替换文本
      /// </summary>
      public bool isOverride()
      {
         return this.overrideText != null;
      }
      /// <summary>
      /// 字符串属性
      /// </summary>
      public virtual string stringText
      {
         get { return this.textObject.stringText; }
         set { this.textObject.stringText = value; }
      }
      /// <summary>
      /// 字体高度
      /// </summary>
      public virtual double fontSize
      {
         // With no text object the getter reports 0.0 and does not create one.
         get { return this.textObject == null ? 0.0 : this.textObject.getFontSize(-1, -2); }
         set
         {
            // The setter creates a text object with GbText.New when none exists, so setting a font
            // property is one way to give the entity text.
            if (this.textObject == null)
            {
               this.textObject = GbText.New();
            }
            this.textObject.setFontSize(value, -1, -2);
         }
      }
      /// <summary>
      /// 字体
      /// </summary>
      public virtual string fontName
      {
         get
         {
            // Returns null with no text object; the setter creates one the same way fontSize does.
            return this.textObject == null ? null : this.textObject.getFontName(-1, -2);
         }
         set
         {
            if (this.textObject == null)
            {
               this.textObject = GbText.New();
            }
            this.textObject.setFontName(value, -1, -2);
         }
      }
      /// <summary>
      /// 字体样式
      /// </summary>
      public virtual FontType fontStyle
      {
         get
         {
            // Regular is reported when no text object exists.
            return this.textObject == null ? FontType.Regular: this.textObject.getFontStyle(-1, -2);
         }
         set
         {
            if (this.textObject == null)
            {
               this.textObject = GbText.New();
            }
            this.textObject.setFontStyle(value, -1, -2);
         }
      }
      /// <summary>
      /// 位置矩阵设置
      /// </summary>
      public virtual Ge3dMatrix position
      {
         set
         {
            // Replaces the text object's matrix; location reads and writes the t member of this
            // same matrix.
            this.textObject.position = value;
         }
         get { return this.textObject.position; }
      }
      /// <summary>
      /// 文本插入位置设置
      /// </summary>
      /// <remarks>
      /// 对尺寸来说，表示尺寸文本的插入点
      /// </remarks>
      public virtual Ge3dPoint location
      {
         // Changing t moves only the insertion point; the rest of the position matrix is kept.
         set { this.textObject.position.t = value; }
         get { return this.textObject.position.t; }
      }
      /// <summary>
      /// 平面矩阵设置
      /// </summary>
      public virtual Ge3dMatrix planeMatrix
      {
         set
         {
            // With no text object the value is dropped, and there is no getter to read it back.
            if (this.textObject != null)
            {
               this.textObject.planeMatrix = value;
            }
         }
      }
      #endregion
      #region ObjectDimText 实现
      /// <summary>
      /// 按照测量单位转换格式，通常是厘米(cm)、毫米(mm)、英尺(feet)和英寸(inch)
      /// </summary>
      public virtual unsafe bool asUnitsFormatValue(double value, double* newValue)
      {
         *newValue = value;
         // The factors treat the input as millimetres: cm divides by 10, m by 1000, km by a
         // million, inch by 25.4 and feet by 304.8. For example 254 with Length_inch gives 10.
         // Length_mm and any other unit leave the value unchanged, and every path returns true.
         switch (this.unitsFormatValue)
         {
            case UNIT_Length.Length_cm:
               *newValue = value * 0.1;
               return true;
            case UNIT_Length.Length_m:
               *newValue = value * 0.001;
               return true;
            case UNIT_Length.Length_km:
               *newValue = value * 0.000001;
               return true;
            case UNIT_Length.Length_inch:
               *newValue = value / 25.4;
               return true;
            case UNIT_Length.Length_feet:
               *newValue = value / 304.8;
               return true;
            default:
               break;
         }
         return true;
      }

      /// <summary>
      /// 将double测量值转换为度、分、秒
      /// </summary>
      public virtual unsafe bool asAngleFormatValue(double value, double* degree, double* minute, double* second)
      {
         *second = 0.0;
         *minute = 0.0;
         *degree = 0.0;
         double pSeconds;
         double pMinutes;
         double pDegrees;
         double pTenMinutes;
         double pTenDegrees;
         double angle;
         angle = Module1.a(value, degree);
         // pTenMinutes is angle times the value returned by Module1.a(10d, 1). It is then cut
         // toward zero, Ceiling for negatives and Floor otherwise, so -12.7 becomes -12 and 12.7
         // becomes 12.
         pTenMinutes = Module1.a(10d, 1) * angle;
         if (angle < 0.0)
            pTenDegrees = System.Math.Ceiling(pTenMinutes);
         else
            pTenDegrees = System.Math.Floor(pTenMinutes);
         // pDegrees multiplies the truncated value by the value of Module1.a(10d, -1). The minute
         // output then starts at pDegrees times 60.
         var tenthFactor = Module1.a(10d, -1);
         pDegrees = tenthFactor * pTenDegrees;
         *minute = pDegrees * 60;
         // What remains of angle beyond pDegrees becomes seconds at 3600 per unit. For example,
         // angle 2.5 with pDegrees 2 gives 1800 seconds.
         pSeconds = (angle - pDegrees) * 3600;
         *second = pSeconds;
         // After one pass, % 60 leaves seconds of magnitude below 60, so the condition fails and
         // the body runs only once. C# % keeps the dividend's sign, so negative seconds stay
         // negative and the minutes added keep the same sign.
         do
         {
            // Whole minutes are moved out of the seconds by truncation: 1800 seconds add 30 to
            // minute and leave 0, and 150 seconds add 2 and leave 30.
            pMinutes = pSeconds / 60;
            *minute = (int)pMinutes + *minute;
            pSeconds = (pSeconds) % 60;
         }
         while (pSeconds > 60);
         *second = pSeconds;
         // Returns true on every path.
         return true;
      }

      /// <summary>
      /// 根据是否启用 替换测量字符串文本
      /// </summary>
      public virtual void update()
      {
         if (this.overrideText != null)
         {
            stringText = this.overrideText;
         }
         else
         {
            // Angular dimensions go through f and all other types through e, before any unit
            // decoration.
            if (dimTypeValue == DimType.Angular)
            {
               f();
            }
            else
            {
               e();
            }
            // Decoration runs only when displayUnitFlag is set and only for the listed types;
            // other types get no suffix or prefix.
            if (this.displayUnitFlag)
            {
               // Linear, aligned and arc-length dimensions get a length suffix, radius a leading R
               // and diameter a leading Φ; angular uses addAngleFormatString.
               switch (dimTypeValue)
               {
                  case DimType.Linear:
                  case DimType.Aligned:
                  case DimType.ArcLength:
                     addUnitsFormatString();
                     break;
                  case DimType.Angular:
                     addAngleFormatString();
                     break;
                  case DimType.Radius:
                     addRadiusFormatString();
                     break;
                  case DimType.Diameter:
                     addDiameterFormatString();
                     break;
                  default:
                     break;
               }
            }
         }
      }
      /// <summary>
      /// 更新测量文本
      /// </summary>
      public string updateString()
      {
         // Returns the string and leaves the text object as it is: angular values go through
         // formatAngleMeasure, other types through d.
         return dimTypeValue == DimType.Angular ? formatAngleMeasure() : d();
      }
      /// <summary>
      /// 添加真实距离的长度测量单位(厘米cm、毫米mm、英尺feet和英寸inch)
      /// </summary>
      /// <remarks>
      /// 如果添加完单位字符串，则文本比我们设置的要长！
      /// 所以，只要添加合适的字符即可
      /// </remarks>
      public bool addUnitsFormatString()
      {
         // Returns false and changes nothing when there is no text object or the unit has no
         // suffix here. Otherwise the suffix is appended, so "25.4" with Length_inch gains a
         // trailing double quote.
         if (this.textObject == null)
         {
            return false;
         }
         string p;
         switch (this.unitsFormatValue)
         {
            case UNIT_Length.Length_mm:
               p = "mm";
               break;
            case UNIT_Length.Length_cm:
               p = "cm";
               break;
            case UNIT_Length.Length_m:
               p = "m";
               break;
            case UNIT_Length.Length_km:
               p = "km";
               break;
            case UNIT_Length.Length_inch:
               // Inches use a double quote and feet a single quote.
               p = "\"";
               break;
            case UNIT_Length.Length_feet:
               p = "'";
               break;
            default:
               return false;
         }
         var s = this.textObject.stringText + p;
         this.textObject.stringText = s;
         return true;
      }
      /// <summary>
      /// 添加R半径
      /// </summary>
      public bool addRadiusFormatString()
      {
         var p = this.textObject;
         if (p == null)
         {
            return false;
         }
         // For example "12.5" becomes "R12.5"; each call adds one more R in front.
         string s = "R" + p.stringText;
         this.textObject.stringText = s;
         return true;
      }
      /// <summary>
      /// 添加直径单位Φ
      /// </summary>
      public bool addDiameterFormatString()
      {
         var p = this.textObject;
         if (p == null)
         {
            return false;
         }
         // Same pattern as the radius prefix, with Φ in front: "20" becomes "Φ20".
         string s = "Φ" + p.stringText;
         this.textObject.stringText = s;
         return true;
      }
      /// <summary>
      /// 钢笔
      /// </summary>
      public override GraphicsPen pen
      {
         // Without a text object the getter returns null and the setter does nothing; brush works
         // the same way.
         get { return this.textObject == null ? null : this.textObject.pen; }
         set
         {
            if (this.textObject != null)
            {
               this.textObject.pen = value;
            }
         }
      }

      /// <summary>
      /// 笔刷
      /// </summary>
      public override GbBrush brush
      {
         get { return this.textObject == null ? null : this.textObject.brush; }
         set
         {
            if (this.textObject != null)
            {
               this.textObject.brush = value;
            }
         }
      }
      /// <summary>
      /// 测量字符串原始高度
      /// </summary>
      public virtual double height
      {
         get
         {
            var text = this.textObject;
            // Returns 0.0 when there is no text object, when bit 2 of its m_state is set, or when
            // it has no characters. For example, m_state 4 gives (4 >> 2) & 1 = 1 and so 0.0.
            if (text != null && ((text.m_state >> 2) & 1) == 0 && text.charCount(-1) > 0)
            {
               return this.textObject.height;
            }
            else
            {
               return 0.0;
            }
         }
      }
      /// <summary>
      /// 测量字符串原始宽度
      /// </summary>
      public virtual double width
      {
         get
         {
            var text = this.textObject;
            // Uses the same three tests as height.
            if (text != null && ((text.m_state >> 2) & 1) == 0 && text.charCount(-1) > 0)
            {
               return this.textObject.width;
            }
            else { return 0.0; }
         }
      }
      #endregion
      #region 副本操作
      /// <summary>
      /// 副本操作
      /// </summary>
      public GbDimTextEntity CreateCopy()
      {
         // Goes through the inherited Clone. clone below uses MemberwiseClone instead, a shallow
         // copy whose textObject and parent are the same instances as the original's until
         // postCopy runs on it.
         return (GbDimTextEntity)Clone();
      }
      /// <summary>
      /// 克隆操作
      /// </summary>
      public GbDimTextEntity clone()
      {
         return (GbDimTextEntity)MemberwiseClone();
      }
      /// <summary>
      /// 副本修正
      /// </summary>
      public override StObject postCopy()
      {
         // Gives the copy its own text object so that edits to the copy do not show in the
         // original. A copy with no text object keeps none.
         base.postCopy();
         // Runs on the copy after base.postCopy, swapping the shared text object for a clone of
         // it.
         var p = this.textObject;
         if (p != null)
         {
            var o = (GbText)p.Clone();
            this.textObject = o;
         }
         return this;
      }
      #endregion
      #region 拷贝构造函数
      /// <summary>
      /// If initialize, the cast or the dimType read throws, flag stays false and the finally block
      /// disposes the base object before the exception propagates. An obj that is not a GbDimension
      /// throws InvalidCastException, and a null obj fails on objectDim.dimType.
      /// </summary>
      internal GbDimTextEntity(GbObject obj)
      {
         bool flag = false;
         try
         {
            initialize();
            GbDimension objectDim = (GbDimension)obj;
            // The type comes from the dimension, replacing the Linear set by initialize.
            dimTypeValue = objectDim.dimType;
            parentObjectValue = obj;
            flag = true;
         }
         finally
         {
            if (!flag)
            {
               base.Dispose(true);
            }
         }
      }
      /// <summary>
      /// Same dispose-on-failure pattern, without a parent.
      /// </summary>
      internal GbDimTextEntity()
      {
         bool flag = false;
         try
         {
            initialize();
            flag = true;
         }
         finally
         {
            if (!flag)
            {
               base.Dispose(true);
            }
         }
      }

      /// <summary>
      /// 初始化
      /// </summary>
      protected void initialize()
      {
         // Defaults are scale 1, gap and precision 0, trailing zeros suppressed, and Linear in mm
         // with Angle_Mark_10. There is no unit display, no commas, no override, no text object
         // and no parent.
         this.measureValue = 0.0;
         this.scaleValue = 1.0;
         gapValue = 0.0;
         precisionValue = 0;
         zeroSuppressValue = Dim0Suppress.TrailingZeros;
         dimTypeValue = DimType.Linear;
         this.displayUnitFlag = false;
         this.commaFlag = false;
         this.textObject = null;
         this.unitsFormatValue = UNIT_Length.Length_mm;
         this.angleFormatValue = UNIT_Angle.Angle_Mark_10;
         this.overrideText = null;
         this.parentObjectValue = null;
      }

      #endregion
      #region 下列函数被派生类覆盖会更好（多态）

      /// <summary>
      /// 显示在指定的缓冲区
      /// </summary>
      public virtual void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer
         ,GraphicsPen pen, GbBrush brush)
      {
         // Passes the given pen and brush to the text object; the two-argument overload leaves the
         // choice to the text object.
         this.textObject.displayOn(gc, buffer, pen, brush);
      }
      /// <summary>
      /// 显示在指定的缓冲区
      /// </summary>
      /// <remarks>
      /// 使用当前笔、刷显示
      /// </remarks>
      public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
      {
         this.textObject.displayOn(gc, buffer);
      }


      /// <summary>
      /// 渲染
      /// </summary>
      public override void renderEdge(GlRenderingContext rc,
         GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)]bool enableBreak)
      {
         this.textObject.renderEdge(rc, buffer, pen, enableBreak);
      }

      /// <summary>
      /// 变换操作
      /// </summary>
      public override void transformBy(Ge2dMatrix m)
      {
         // The transform, translate and scale calls act only on the text object; measure and the
         // other settings stay as they are.
         this.textObject.transformBy(m);
      }
      /// <summary>
      /// 变换
      /// </summary>
      public override void transformBy(Ge3dMatrix m)
      {
         this.textObject.transformBy(m);
      }
      /// <summary>
      /// 平移矢量
      /// </summary>
      public override void translateBy(ref Ge2dPoint v)
      {
         this.textObject.translateBy(ref v);
      }

      /// <summary>
      /// 平移矢量
      /// </summary>
      public override void translateBy(ref Ge3dPoint v)
      {
         this.textObject.translateBy(ref v);
      }

      /// <summary>
      /// 缩放矢量
      /// </summary>
      public override void scaleBy(ref Ge3dPoint p)
      {
         this.textObject.scaleBy(ref p);
      }
      public override void scaleBy(ref Ge2dPoint p)
      {
         this.textObject.scaleBy(ref p);
      }
      #endregion
      #region 对象读写执行函数
      /// <summary>
      /// 写入对象
      /// </summary>
      public override void writeObject(ObjectWriter writer)
      {
         // Base data comes first, then format version 1; readObject relies on this exact field
         // order.
         base.writeObject(writer);
         writer.write7BitEncodedInt(1);
         writer.write(this.measureValue);
         writer.write(this.scaleValue);
         writer.write(gapValue);
         writer.write(precisionValue);
         // Enums are written as single bytes, so their values must fit in a byte to read back the
         // same.
         writer.write((byte)zeroSuppressValue);
         writer.write((byte)dimTypeValue);
         writer.write((byte)this.unitsFormatValue);
         writer.write((byte)this.angleFormatValue);
         writer.write(this.displayUnitFlag);
         writer.write(this.commaFlag);
         bool hasOverride;
         if (this.overrideText != null)
         {
            hasOverride = true;
         }
         else
         { hasOverride = false; }
         // A presence flag comes before the override string and before the text object, so
         // readObject knows whether to read them. A null value writes only the false flag.
         writer.write(hasOverride);
         if (this.overrideText != null)
         {
            writer.writeString(this.overrideText);
         }
         bool textPresent;
         if (this.textObject != null)
         {
            textPresent = true;
         }
         else
         {
            textPresent = false;
         }
         writer.write(textPresent);
         if (this.textObject != null)
         {
            writer.write(this.textObject);
         }
      }
      /// <summary>
      /// 读取对象
      /// </summary>
      public override void readObject(ObjectReader reader)
      {
         GbText pText = null;
         base.readObject(reader);
         // Version 0 is the older layout; any other version number is read with the layout
         // writeObject produces.
         int ver = reader.read7BitEncodedInt();
         if (ver == 0)
         {
            var pTextCopying = new GbText();
            try
            {
               pText = pTextCopying;
               // The old layout's int, byte and two booleans are read only to advance the stream
               // and are discarded.
               reader.readInt32();
               reader.readByte();
               reader.readBoolean();
               reader.readBoolean();
               // Old text data goes into the existing text object when there is one. Otherwise it
               // is read into a temporary GbText that the finally block disposes, so the data is
               // consumed but not kept.
               if (this.textObject != null)
               {
                  this.textObject.readObject(reader);
               }
               else
               {
                  pText.readObject(reader);
               }
            }
            finally
            {
               ((IDisposable)pText).Dispose();
            }
         }
         else
         {
            // Reads fields in the same order and widths as writeObject; measure and the other
            // settings change only in this branch.
            this.measureValue = reader.readDouble();
            this.scaleValue = reader.readDouble();
            gapValue = reader.readDouble();
            precisionValue = reader.readByte();
            zeroSuppressValue = (Dim0Suppress)reader.readByte();
            dimTypeValue = (DimType)reader.readByte();
            this.unitsFormatValue = (UNIT_Length)reader.readByte();
            this.angleFormatValue = (UNIT_Angle)reader.readByte();
            this.displayUnitFlag = reader.readBoolean();
            this.commaFlag = reader.readBoolean();
            if (reader.readBoolean())
            {
               this.overrideText = reader.readString();
            }
            if (reader.readBoolean())
            {
               // reader.read returns the stored object, which is cast to GbText.
               this.textObject = (GbText)reader.read();
            }
         }
      }
      #endregion
      #region 设置打印缓冲区
      /// <summary>
      /// 设置打印缓冲区
      /// </summary>
      internal override unsafe bool setSGLines(
         GlRenderingContext rc, GbGraphicsWork buffer)
      {
         GbText pText = this.textObject;
         if (pText != null)
         {
            // Hands buffer setup to the text object; returns false and does nothing when there is
            // none.
            pText.setSGLines(rc, buffer);
            return true;
         }
         return false;
      }
      #endregion
      #region 产生测量单位字符串
      /// <summary>
      /// 产生测量单位字符串
      /// </summary>
      private string formatAngleMeasure()
      {
         // Radians become degrees before formatting, so π/2 becomes 90.
         double MeasurementValue = GeAngle.RadiansToDegrees(this.measureValue);
         // fTolerance is true only when both low bits are set: a value of 3 or 7 gives true, and 1
         // or 2 gives false.
         bool fTolerance = ((int)zeroSuppressValue & 3) == 3;
         // The result is the text of the GbText that NumberFormat returns; the last argument is
         // always false here.
         var p = GbText.NumberFormat(MeasurementValue, this.commaFlag, fTolerance, precisionValue, false);
         return p.stringText;
      }
      #endregion
   }
}
