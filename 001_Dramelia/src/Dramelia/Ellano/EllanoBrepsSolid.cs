/*
 * Wraps a native solid pointer in a disposable managed object and forwards shell lookups,
 * application-data access and vertex, edge and face adjacency queries to Module1 calls on that
 * pointer. Copies made through clone or postCopy keep the same pointer and share one counter
 * array. ReleaseHandle counts down on that array and makes the Module1 call on the pointer only
 * for the last owner. Queries need a live pointer, so they must come before Dispose, which nulls
 * it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Dramelia.StPL;

namespace Dramelia.Ellano
{
	public partial class EllanoBrepsSolid : StObject, IDisposable
	{
		private unsafe SolidHandle* handle;

		/// <summary>
		/// The count lives in a one-element array so that MemberwiseClone copies the array
		/// reference rather than the number, and every copy then updates the same slot; it starts
		/// at 1 for the creating object.
		/// </summary>
		private int[] shareCount = new int[] { 1 };

		/// <summary>Copy this object.</summary>
		public new EllanoBrepsSolid Duplicate()
		{
			return (EllanoBrepsSolid)this.Clone();
		}

		/// <summary>Clone this object.</summary>
		public new EllanoBrepsSolid clone()
		{
			// The copy holds the same handle pointer and shares the owner count, so the native
			// solid is released only when the last object wrapping it is disposed.
			EllanoBrepsSolid copy = (EllanoBrepsSolid)this.MemberwiseClone();
			Interlocked.Increment(ref copy.shareCount[0]);
			return copy;
		}

		/// <summary>A copy made through Clone or Duplicate wraps the same handle, so it is one more owner.</summary>
		public override StObject postCopy()
		{
			Interlocked.Increment(ref this.shareCount[0]);
			return base.postCopy();
		}

		public unsafe EllanoBrepsSolid(SolidHandle* solid)
		{
			this.handle = solid;
		}

		private EllanoBrepsSolid()
		{
		}

		private unsafe void ReleaseHandle()
		{
			SolidHandle* ptr = this.handle;
			bool flag = ptr != null;
			if (flag)
			{
				// Example: an original plus one clone gives a count of 2, so the first release
				// leaves 1 and skips the call, and the second reaches 0 and makes it.
				if (Interlocked.Decrement(ref this.shareCount[0]) == 0)
				{
					Module1.a(ptr);
				}
				// Nulling the field makes a repeated Dispose on this object skip the decrement, so
				// it cannot lower a count that other copies still hold.
				this.handle = null;
			}
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Goes through the private constructor, so the count starts at 1 and the pointer comes
		/// from Module1.ae.
		/// </summary>
		public static unsafe EllanoBrepsSolid New()
		{
			EllanoBrepsSolid ellanoBrepsSolid = new EllanoBrepsSolid();
			ellanoBrepsSolid.handle = Module1.ae();
			return ellanoBrepsSolid;
		}

		public static unsafe void FreeExtRep(IntPtr extRep)
		{
			Module1.a((ExtRepHandle*)extRep.ToPointer());
		}

		public unsafe int countShells()
		{
			return Module1.c(this.handle);
		}

		public unsafe EllanoBrepsShell nextShell(EllanoBrepsShell o)
		{
			// A null pointer from the native call becomes a null shell instead of a wrapper around
			// a null pointer.
			ShellHandle* ptr = Module1.a(this.handle, o.handle);
			EllanoBrepsShell result;
			bool flag = ptr != null;
			if (flag)
			{
				result = new EllanoBrepsShell(ptr);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public unsafe EllanoBrepsShell getShell(int i)
		{
			ShellHandle* ptr = Module1.a(this.handle, i);
			EllanoBrepsShell result;
			bool flag = ptr != null;
			if (flag)
			{
				result = new EllanoBrepsShell(ptr);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public unsafe void setApplData(IntPtr ptr)
		{
			Module1.a(this.handle, ptr.ToPointer());
		}

		public unsafe IntPtr getApplData()
		{
			return new IntPtr(Module1.d(this.handle));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool VertexOnFaceShell(EllanoBrepsVertex v, EllanoBrepsFace f, EllanoBrepsShell s)
		{
			// Each adjacency query maps a native result of 0 to true and any other value to false;
			// the bool is marshalled as one byte.
			return Module1.a(this.handle, v.handle, f.handle, s.handle) == 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool EdgeTouchesVertex(EllanoBrepsEdge e, EllanoBrepsVertex v)
		{
			return Module1.a(this.handle, e.handle, v.handle) == 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool EdgeTouchesVertexAlt(EllanoBrepsEdge e, EllanoBrepsVertex v)
		{
			return Module1.b(this.handle, e.handle, v.handle) == 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool VertexOnEdge(EllanoBrepsVertex v, EllanoBrepsEdge e)
		{
			return Module1.a(this.handle, v.handle, e.handle) == 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool EdgeOnFace(EllanoBrepsEdge e, EllanoBrepsFace f)
		{
			return Module1.a(this.handle, e.handle, f.handle) == 0;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			bool flag = disposing;
			// Only the disposing path releases the pointer; with false, nothing is freed.
			if (flag)
			{
				this.ReleaseHandle();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
