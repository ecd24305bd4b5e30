/*
 * Keeps a linked list of arbitrary objects and, when disposed, calls Dispose on each one that
 * implements IDisposable; the virtual Dispose2 hook lets subclasses add their own cleanup.
 */
using System;
using System.Collections.Generic;

internal class DisposableResourceList : IDisposable
{
	internal readonly LinkedList<object> trackedObjects = new LinkedList<object>();

	private void DisposeTrackedObjects()
	{
		foreach (object obj in this.trackedObjects)
		{
			IDisposable disposable = obj as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
	}

	protected virtual void Dispose2(bool disposing)
	{
		if (disposing)
		{
			this.DisposeTrackedObjects();
		}
	}

	public void Dispose()
	{
		this.Dispose2(true);
		GC.SuppressFinalize(this);
	}

	public class Marker2
	{
	}
}
