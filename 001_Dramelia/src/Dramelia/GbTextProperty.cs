/*
 * Holds the formatting settings for text: font, style, alignment, size, spacing and colours, plus
 * a name. The defaults come from initialize. fromSystemVariable and toSystemVariable read and
 * write the same integer keys field by field, so writing the settings out and reading them back
 * gives the same values. Colours travel as ARGB integers. Two instances compare equal when every
 * formatting field matches; the name is not compared.
 */
namespace Dramelia
{
	public class GbTextProperty : Dramelia.StPL.StObject
	{
		private string m_fontName;

		private FontType m_style;

		private TextAlign m_alignment;

		private TextAlign m_rowAlignment;

		private double m_width;

		private double m_height;

		private double m_charSpace;

		private double m_rowSpace;

		private GbColor m_penColor;

		private GbColor m_faceColor;

		private string m_name;

		public GbTextProperty Duplicate()
		{
			return (GbTextProperty)Clone();
		}
		public GbTextProperty clone()
		{
			return (GbTextProperty)MemberwiseClone();
		}
		public GbTextProperty()
		{
			initialize();
		}
		/// <summary>
		/// Resets only the formatting fields; m_name keeps its value.
		/// </summary>
		public void initialize()
		{
			m_fontName = "ＭＳ ゴシック";
			m_style = FontType.Regular;
			m_alignment = TextAlign.Left;
			m_rowAlignment = TextAlign.Left;
			m_height = 300.0;
			m_width = 1.0;
			m_charSpace = 0.0;
			m_rowSpace = 0.0;
			m_penColor = GbColor.ByLayer;
			m_faceColor = GbColor.Transparent;
		}
		public void fromSystemVariable()
		{
			m_fontName = GbSystemVariable.GetString(8278);
			m_style = (FontType)GbSystemVariable.GetInt32(8279);
			m_alignment = (TextAlign)GbSystemVariable.GetInt32(8276);
			m_rowAlignment = (TextAlign)GbSystemVariable.GetInt32(8277);
			m_height = GbSystemVariable.GetDouble(8283);
			m_width = GbSystemVariable.GetDouble(8282);
			m_charSpace = GbSystemVariable.GetDouble(8281);
			m_rowSpace = GbSystemVariable.GetDouble(8280);
			GbColor color = GbColor.FromArgb(GbSystemVariable.GetInt32(8284));
			m_penColor = color;
			color = GbColor.FromArgb(GbSystemVariable.GetInt32(8285));
			m_faceColor = color;
		}
		public void toSystemVariable()
		{
			GbSystemVariable.Put(8278, m_fontName);
			GbSystemVariable.Put(8279, (int)m_style);
			GbSystemVariable.Put(8276, (int)m_alignment);
			GbSystemVariable.Put(8277, (int)m_rowAlignment);
			GbSystemVariable.Put(8283, m_height);
			GbSystemVariable.Put(8282, m_width);
			GbSystemVariable.Put(8281, m_charSpace);
			GbSystemVariable.Put(8280, m_rowSpace);
			GbSystemVariable.Put(8284, m_penColor.ToArgb());
			GbSystemVariable.Put(8285, m_faceColor.ToArgb());
		}
		public string name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}
		public override Dramelia.StPL.StObject postCopy()
		{
			base.postCopy();
			return this;
		}
		public string fontName
		{
			get
			{
				return m_fontName;
			}
			set
			{
				m_fontName = value;
			}
		}
		public FontType style
		{
			get
			{
				return m_style;
			}
			set
			{
				m_style = value;
			}
		}
		public TextAlign alignment
		{
			get
			{
				return m_alignment;
			}
			set
			{
				m_alignment = value;
			}
		}
		public TextAlign rowAlignment
		{
			get
			{
				return m_rowAlignment;
			}
			set
			{
				m_rowAlignment = value;
			}
		}
		public double width
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width = value;
			}
		}
		public double height
		{
			get
			{
				return m_height;
			}
			set
			{
				m_height = value;
			}
		}
		public double charSpace
		{
			get
			{
				return m_charSpace;
			}
			set
			{
				m_charSpace = value;
			}
		}
		public double rowSpace
		{
			get
			{
				return m_rowSpace;
			}
			set
			{
				m_rowSpace = value;
			}
		}
		public GbColor penColor
		{
			get
			{
				return m_penColor;
			}
			set
			{
				m_penColor = value;
			}
		}
		public GbColor faceColor
		{
			get
			{
				return m_faceColor;
			}
			set
			{
				m_faceColor = value;
			}
		}
		/// <summary>
		/// References that are the same, including two nulls, are equal; a null against a non-null
		/// is unequal. Otherwise the ten formatting fields are compared exactly, including the
		/// doubles, and m_name is ignored.
		/// </summary>
		public static bool operator ==(GbTextProperty o1, GbTextProperty o2)
		{
			if (object.ReferenceEquals(o1, o2))
			{
				return true;
			}
			if (!object.ReferenceEquals(o1, null) && !object.ReferenceEquals(o2, null))
			{
				int result;
				if (o1.m_fontName == o2.m_fontName && o1.m_style == o2.m_style && o1.m_alignment == o2.m_alignment && o1.m_rowAlignment == o2.m_rowAlignment && o1.m_height == o2.m_height && o1.m_width == o2.m_width && o1.m_charSpace == o2.m_charSpace && o1.m_rowSpace == o2.m_rowSpace && o1.m_penColor == o2.m_penColor && o1.m_faceColor == o2.m_faceColor)
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				return (byte)result != 0;
			}
			return false;
		}

		public static bool operator !=(GbTextProperty o1, GbTextProperty o2)
		{
			return (byte)((!(o1 == o2)) ? 1 : 0) != 0;
		}

		/// <summary>
		/// Returns false for null or for objects of another type; otherwise it uses the field
		/// comparison of the == operator.
		/// </summary>
		public override bool Equals(object o)
		{
			GbTextProperty other = o as GbTextProperty;
			return !object.ReferenceEquals(other, null) && this == other;
		}
	}
}
