/*
 * Describes a fill as a brush style plus a color, with properties that build common solid brushes,
 * value equality on style and packed ARGB color, and two binary formats. The
 * ObjectWriter/ObjectReader pair writes a version number, then the style byte, then the color, and
 * reads them back in that order. The speed pair puts style and color inside a length-prefixed
 * block. Its reader takes the whole block from the stream first, so the outer position lands after
 * the block even when the inner parse stops early.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;
using Dramelia.StPL;

namespace Dramelia {
    public class GbBrush : StObject {
        protected BrushStyle m_brushStyle;
        protected GbColor m_color;

        //--------------------------------------
        #region Member Functions
        //--------------------------------------
        public GbBrush Duplicate() { return (GbBrush)Clone(); }

        /// <summary>
        /// Shallow field-by-field copy made by MemberwiseClone, whereas Duplicate goes through
        /// Clone and casts the result.
        /// </summary>
        public GbBrush clone() { return (GbBrush)MemberwiseClone(); }
        #endregion // Member Functions

        //--------------------------------------
        #region Static Members
        //--------------------------------------
        public static GbBrush White {
            // Each color property builds a new brush on every get, so changing the style or color
            // of a returned brush does not affect later reads of the same property.
            get {
                Color color = Color.White;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Black {
            get {
                Color color = Color.Black;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Gray {
            get {
                Color color = Color.Gray;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush LightGray {
            get {
                Color color = Color.LightGray;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }

        public static GbBrush Green {
            get {
                Color color = Color.Green;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush LightGreen {
            get {
                Color color = Color.LightGreen;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Yellow {
            get {
                Color color = Color.Yellow;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush LightYellow {
            get {
                Color color = Color.LightYellow;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush DarkGray {
            get {
                Color color = Color.DarkGray;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Red {
            get {
                Color color = Color.Red;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Brown {
            get {
                Color color = Color.Brown;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Khaki {
            get {
                Color color = Color.Khaki;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Selection {
            get {
                // The color is the integer stored under the highlight system variable, taken as a
                // packed 32-bit ARGB value. It is read on each access, so the brush follows the
                // current setting.
                Color color = Color.FromArgb(GbSystemVariable.GetInt32((int)VReg.HighlightColor));
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Selection2 {
            get {
                // Same as Selection but reads the second highlight variable.
                Color color = Color.FromArgb(GbSystemVariable.GetInt32((int)VReg.HighlightColor2));
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        public static GbBrush Transparent {
            get {
                // Solid style with a transparent color, which is the same pair the parameterless
                // constructor produces, so the two compare equal under ==.
                Color color = Color.Transparent;
                return new GbBrush(BrushStyle.Solid, color);
            }
        }
        #endregion // Static Members

        //--------------------------------------
        #region Constructors
        //--------------------------------------
        public GbBrush(BrushStyle style, GbColor color) {
            m_brushStyle = style; m_color = color;
        }
        public GbBrush(BrushStyle style, Color color) {
            m_brushStyle = style;
            // A System.Drawing color is wrapped in a GbColor so the brush always stores the
            // GbColor form.
            GbColor tmpVar = new GbColor(color);
            m_color = tmpVar;
        }
        public GbBrush(GbColor color) {
            m_brushStyle = BrushStyle.Solid; m_color = color;
        }
        public GbBrush(Color color) {
            m_brushStyle = BrushStyle.Solid;
            GbColor tmpVar = new GbColor(color);
            m_color = tmpVar;
        }
        public GbBrush() {
            m_brushStyle = BrushStyle.Solid;
            GbColor tmpVar;
            Color tmpVar2 = Color.Transparent;
            tmpVar = new GbColor(tmpVar2);
            m_color = tmpVar;
        }
        #endregion // Constructors

        //--------------------------------------
        #region Properties
        //--------------------------------------
        public BrushStyle brushStyle {
            get {
                return m_brushStyle;
            }
            set {
                m_brushStyle = value;
            }
        }
        public GbColor color {
            get {
                return m_color;
            }
            set {
                m_color = value;
            }
        }
        #endregion // Properties

        //--------------------------------------
        #region Operator
        //--------------------------------------
        public static bool operator ==(GbBrush o1, GbBrush o2) {
            // Same reference (including both null) gives true; exactly one null gives false.
            // Otherwise style and color are compared by value.
            if (Object.ReferenceEquals(o1, o2)) {
                return true;
            }
            if (Object.ReferenceEquals(o1, null) || Object.ReferenceEquals(o2, null)) {
                return false;
            }
            // Colors are compared through ToArgb, so two separately built White brushes are equal
            // although they are different objects.
            return (o1.m_brushStyle == o2.m_brushStyle && o1.m_color.ToArgb() == o2.m_color.ToArgb());
        }
        public static bool operator !=(GbBrush o1, GbBrush o2) {
            // Negates ==, so the null rules above hold here too.
            return (!(o1 == o2));
        }
        public override bool Equals(Object o) {
            // The as cast yields null for null or any non-GbBrush argument, which returns false
            // before == is reached.
            GbBrush o2 = o as GbBrush;
            if (Object.ReferenceEquals(o2, null)) {
                return false;
            }
            return (this == o2);
        }
        #endregion // Operator

        //--------------------------------------
        #region Serialize/Deserialize
        //--------------------------------------
        public override void writeObject(ObjectWriter writer) {
            // Version 0 is written first. readObject reads it back only to stay aligned with the
            // stream and does not branch on it.
            writer.write7BitEncodedInt(0); // バージョン
                                           // m_brushStyle
            writer.write((Byte)m_brushStyle);
            // m_color
            m_color.writeTo(writer.writer);
        }

        public override void readObject(ObjectReader reader) {
            // Consumed to move past the version field; the value is discarded.
            Int32 _ = reader.read7BitEncodedInt();
            // m_brushStyle
            m_brushStyle = (BrushStyle)reader.readSByte();
            // m_color
            m_color.readFrom(reader.reader);
        }
        //--------------------------------------
        // ブロック単位 高速型
        //--------------------------------------
        public virtual void writeToSpeed(BinaryWriter writer) {
            // Style and color are first written to a temporary stream so the record can be passed
            // to WriteToBlock as one unit. The 8 is only the initial capacity; the stream grows as
            // needed.
            using (MemoryStream temp = new MemoryStream(8)) {
                using (BinaryWriter tWriter = new BinaryWriter(temp, StSystem.Encoding)) {
                    tWriter.Write((Byte)m_brushStyle);
                    m_color.writeToSpeed(tWriter);
                    StObject.WriteToBlock(tWriter, writer);
                }
            }
        }
        public virtual void readFromSpeed(BinaryReader reader, GbModel model) {
            // The block length is read first, and ReadBytes takes exactly that many bytes. Inner
            // parsing therefore works on a private copy, and the outer reader is left just past
            // the block.
            int blockSize = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream temp = new MemoryStream(reader.ReadBytes(blockSize))) {
                using (BinaryReader tReader = new BinaryReader(temp, StSystem.Encoding)) {
                    try {
                        m_brushStyle = (BrushStyle)tReader.ReadSByte();
                        m_color.readFromSpeed(tReader, model);
                    } catch (EndOfStreamException) {
                    }
                }
            }
        }
        #endregion // Serialize/Deserialize
    }
}
