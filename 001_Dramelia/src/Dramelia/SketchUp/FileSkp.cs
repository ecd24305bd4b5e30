/*
 * Loads the named file into the given composite through a fresh ReadSkp and returns its success
 * flag.
 */
using System.Runtime.InteropServices;

namespace Dramelia.SketchUp
{
	public class FileSkp
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Load(string fileName, GbComposite objects)
		{
			ReadSkp readSkp = new ReadSkp();
			return readSkp.read(fileName, objects);
		}
	}
}
