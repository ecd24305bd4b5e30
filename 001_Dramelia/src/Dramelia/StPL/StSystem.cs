/*
 * Holds the shared text encoding used by StObject's text and binary helpers, UTF-8 until a caller
 * sets another.
 */
using System.Data.Common;
using System.Text;
namespace Dramelia.StPL
{
	public class StSystem
	{
		private static Encoding encoding;

		private StSystem()
		{
		}

		public static Encoding Encoding
		{
			get
			{
				return StSystem.encoding;
			}
			set
			{
				StSystem.encoding = value;
			}
		}

		static StSystem()
		{
			StSystem.encoding = System.Text.Encoding.UTF8;
		}
	}
}
