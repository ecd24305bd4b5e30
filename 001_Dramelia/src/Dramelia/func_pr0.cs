/*
 * Callback delegate types: a closure from GbObject to object, path callbacks for reading and for
 * writing (writing may change its byte type by ref), an undo-record callback and parameterless
 * notifications.
 */
using System.Collections.Generic;
using Dramelia.StPL;
namespace Dramelia
{
	public delegate object DelegateClosure(GbObject obj);

	public delegate string DelegateReadFilePath(string filePath, byte readType);

	public delegate string DelegateWriteFilePath(string fullPath, ref byte writeType);

	public delegate void GbUndoCallback(List<GbUndoCallbackRecord> args);

	public delegate void GbUndoLayoutUpdate();

	public delegate void GbViewRedraw();

	public delegate void InitializeDelegate();

	public delegate void OnPostDrawDelegate();
}
