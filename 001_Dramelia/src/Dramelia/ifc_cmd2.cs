/*
 * Callback types a GbCommand uses to pass a point by ref, show messages with a display time, and
 * report the prompt step and input text.
 */
using Dramelia.StPL;
namespace Dramelia
{
	public delegate void GbCommandCoordUpdate(GbCommand cmd, ref Ge3dPoint pt);

	public delegate void GbCommandInformation(GbCommand cmd, string message, int displayTime, int mode);

	public delegate void GbCommandPromptUpdate(GbCommand cmd, int step, int inputCount);

	public delegate void GbCommandUpdatePromptInput(string inputString);
}
