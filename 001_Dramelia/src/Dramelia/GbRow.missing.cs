using System.Globalization;

namespace Dramelia
{
	public partial class GbRow
	{
		/// <summary>
		/// Inserts one character per text element of the string at index (-1 or past the end
		/// appends) with the parent text's current attributes, and returns the position of the
		/// last one inserted (-1 for an empty string). insertChar("ab", 0) puts a at 0, b at 1.
		/// </summary>
		public int insertChar(string @string, int index)
		{
			if (string.IsNullOrEmpty(@string)) {
			    return (-1);
			}
			TextElementEnumerator e = StringInfo.GetTextElementEnumerator(@string);
			int at = index;
			while (e.MoveNext()) {
			    GbChar realChar = GbChar.CreateWithString(m_parentText, (string) e.Current);
			    at = insertRealChar(realChar, at);
			    at = at + 1;
			}
			return (at - 1);
		}
	}
}
