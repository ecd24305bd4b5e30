using System;

namespace Dramelia
{
   public abstract partial class GbDimTextEntity
   {
      /// <summary>
      /// Length text of the measure: scaled by scaleFactor, converted to the length unit,
      /// rounded to the dimension text's round distance, then written with the precision,
      /// zero suppression, thousands comma and decimal symbol. 1234.5 mm in m, precision 2,
      /// gives "1.23"; with trailing zeros suppressed 1500 mm in m gives "1.5".
      /// </summary>
      internal unsafe string d()
      {
         double value = this.measureValue * this.scaleValue;
         double converted;
         asUnitsFormatValue(value, &converted);
         GbDimText dimText = this as GbDimText;
         if (dimText != null && dimText.roundDistance > 1E-12)
            converted = Math.Round(converted / dimText.roundDistance) * dimText.roundDistance;
         bool trailing = ((int)zeroSuppressValue & 3) == 3;
         bool leading = ((int)zeroSuppressValue & 4) != 0;
         string s = GbText.NumberFormat(converted, this.commaFlag, trailing, precisionValue, leading).stringText;
         if (dimText != null && dimText.decimalSeparator != ".")
         {
            // A comma decimal symbol turns the thousands commas into points, as in "1.234,5".
            if (this.commaFlag) s = s.Replace(",", "\u0001");
            s = s.Replace(".", dimText.decimalSeparator).Replace("\u0001", ".");
         }
         return s;
      }

      /// <summary>Sets the length text (no unit mark yet; update adds it when asked).</summary>
      internal void e()
      {
         if (this.textObject == null) this.textObject = GbText.New();
         stringText = d();
      }

      /// <summary>
      /// Sets the angle text. Decimal formats give the degrees as a number; the degree-minute-
      /// second formats give 30°15'0" (Angle_Mark) or 30度15分0秒 (Angle_Japanese), the seconds
      /// written with the precision.
      /// </summary>
      internal unsafe void f()
      {
         if (this.textObject == null) this.textObject = GbText.New();
         if (angleFormatValue == UNIT_Angle.Angle_Mark_10 || angleFormatValue == UNIT_Angle.Angle_Japanese_10)
         {
            stringText = formatAngleMeasure();
            return;
         }
         double degrees = GeAngle.RadiansToDegrees(this.measureValue);
         double deg, min, sec;
         asAngleFormatValue(degrees, &deg, &min, &sec);
         bool trailing = ((int)zeroSuppressValue & 3) == 3;
         // Seconds are rounded first and carried, so 30°14'59.9999" shows as 30°15'0".
         double seconds = Math.Round(Math.Abs(sec), precisionValue, MidpointRounding.AwayFromZero);
         long minutes = (long)Math.Abs(min);
         double whole = Math.Abs(deg);
         if (seconds >= 60.0) { seconds -= 60.0; minutes++; }
         if (minutes >= 60) { minutes -= 60; whole += 1.0; }
         string secText = GbText.NumberFormat(seconds, false, trailing, precisionValue, false).stringText;
         string degText = ((degrees < 0) ? "-" : "") + ((long)whole).ToString();
         if (angleFormatValue == UNIT_Angle.Angle_Japanese)
            stringText = degText + "度" + minutes + "分" + secText + "秒";
         else
            stringText = degText + "°" + minutes + "'" + secText + "\"";
      }

      /// <summary>
      /// Adds the degree mark to a decimal angle ("°", or "度" for Angle_Japanese_10). The
      /// degree-minute-second texts already carry their marks, so they are left as they are.
      /// </summary>
      public bool addAngleFormatString()
      {
         if (this.textObject == null) return false;
         string mark;
         switch (this.angleFormatValue)
         {
            case UNIT_Angle.Angle_Mark_10: mark = "°"; break;
            case UNIT_Angle.Angle_Japanese_10: mark = "度"; break;
            default: return false;
         }
         this.textObject.stringText = this.textObject.stringText + mark;
         return true;
      }
   }
}
