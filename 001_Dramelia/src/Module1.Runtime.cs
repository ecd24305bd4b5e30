/*
 * Gathers static helpers for the geometry code and for loading the mixed module, with DEBUG and
 * TRACE defined so the Debug.Assert and Trace calls here are compiled in. ConvertPolylinesTo3d
 * gives the 2D text outlines one winding, attaches each contained outline as a hole of its
 * smallest container using IsInsidePolyline and CompareByArea, and moves the rest to 3D at the
 * text's position. Object IDs are stored as a presence flag followed by a 7-bit encoded number.
 * The progress callbacks forward to DoWrap delegates and ask for a stop once DoWrap.IsQuit is set.
 * The loader helpers keep a stage message in a GCHandle so that a failure in EnsureModuleLoaded
 * can report it, and they count loads in rf, which OnDomainUnload and HandleUnloadException
 * decrement.
 */
#define DEBUG
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Dramelia;
using Dramelia.StPL;
using Dramelia.Quadarel;
using ta;

internal partial class Module1
{
	/// <summary>
	/// Returns null, not an empty list, when outlines is empty, and it changes the given polylines:
	/// outlines with negative area are reversed in place, and contained ones are reversed again and
	/// attached as holes.
	/// </summary>
	internal static List<Ge3dPolyline> ConvertPolylinesTo3d(List<Ge2dPolyline> outlines, GbText text)
	{
		int num = outlines.Count;
		List<Ge3dPolyline> result;
		if (num > 0)
		{
			PolylinePair[] array = new PolylinePair[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = new PolylinePair();
				array[i].StartPolyline = outlines[i];
				array[i].EndPolyline = null;
				array[i].Weight = outlines[i].Area();
				// A negative signed area marks the opposite winding; reversing such an outline and
				// negating its weight leaves every outline with one winding and a positive area.
				if (array[i].Weight < 0.0)
				{
					outlines[i].reversed();
					array[i].Weight *= -1.0;
				}
			}
			List<Ge3dPolyline> list = new List<Ge3dPolyline>(num);
			if (num == 1)
			{
				// A single outline cannot contain another, so it skips sorting and nesting.
				Ge3dPolyline ge3dPolyline = new Ge3dPolyline(outlines[0]);
				ge3dPolyline.transformBy(text.position);
				list.Add(ge3dPolyline);
				result = list;
			}
			else
			{
				// With areas in ascending order, the inner loop tests smaller candidates first, so
				// the first container it finds is the smallest outline that holds the current one.
				Array.Sort<PolylinePair>(array, new Comparison<PolylinePair>(Module1.CompareByArea));
				for (int i = 0; i < num; i++)
				{
					if (array[i].StartPolyline != null)
					{
						for (int j = 0; j < num; j++)
						{
							if (i != j)
							{
								Ge2dPolyline ge2dPolyline = array[j].StartPolyline;
								if (ge2dPolyline != null && Module1.IsInsidePolyline(ge2dPolyline, array[i].StartPolyline))
								{
									array[i].EndPolyline = array[j].StartPolyline;
									break;
								}
							}
						}
					}
				}
				for (int i = 0; i < num; i++)
				{
					PolylinePair pair = array[i];
					if (pair.EndPolyline != null)
					{
						// For an O with an outer area of 10 and an inner area of 4, the sort gives
						// [4, 10]; the inner ring lies inside the outer one, so it is reversed to
						// the opposite winding, added as a hole of the outer ring, and cleared so
						// the last loop emits only the outer ring.
						pair.StartPolyline.reversed();
						pair = array[i];
						pair.EndPolyline.addHole(pair.StartPolyline);
						array[i].StartPolyline = null;
					}
				}
				List<Ge3dPolyline> list2 = new List<Ge3dPolyline>(num);
				for (int i = 0; i < num; i++)
				{
					// Only outlines not absorbed as holes remain here; each one becomes a 3D
					// polyline moved by the text's position transform.
					Ge2dPolyline ge2dPolyline2 = array[i].StartPolyline;
					if (ge2dPolyline2 != null)
					{
						Ge3dPolyline ge3dPolyline2 = new Ge3dPolyline(ge2dPolyline2);
						ge3dPolyline2.transformBy(text.position);
						list2.Add(ge3dPolyline2);
					}
				}
				result = list2;
			}
		}
		else
		{
			result = null;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInsidePolyline(Ge2dPolyline outer, Ge2dPolyline inner)
	{
		// Only vertices flagged Normal are tested, and each must get exactly 1 from
		// Ge2dInside.Test, or the polyline is not inside; an inner polyline with no points counts
		// as inside.
		Ge2dPoint[] points = inner.points;
		VertexType[] flags = inner.flags;
		for (int i = 0; i < points.Length; i++)
		{
			if (flags[i] == VertexType.Normal && Ge2dInside.Test(points[i], outer) != 1)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Comparison for Array.Sort: null entries sort after all others and non-null ones ascend by
	/// Weight, e.g. 4.0 before 10.0; equal weights compare as 0, so their order after the sort is
	/// not fixed.
	/// </summary>
	internal static int CompareByArea(PolylinePair first, PolylinePair second)
	{
		int result;
		if (first == null)
		{
			if (second != null)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
		}
		else if (second == null)
		{
			result = -1;
		}
		else
		{
			double c = first.Weight;
			double c2 = second.Weight;
			if (c > c2)
			{
				result = 1;
			}
			else if (c < c2)
			{
				result = -1;
			}
			else
			{
				result = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Trace.Assert(false) always fails, so each call writes the message and the following text and
	/// then reports an assertion failure to the trace listeners.
	/// </summary>
	internal unsafe static void TraceFailure(string message)
	{
		uint lastError = Module1.y();
		Trace.Write(message);
		Trace.WriteLine(new string(Module1.d((int)lastError)));
		Trace.Assert(false);
	}

	/// <summary>
	/// Reads the first 8 bytes of the block as a long and passes that value on.
	/// </summary>
	internal unsafe static void FreeNativeHandle(LayoutBlock8C* block)
	{
		Module1.e(*(long*)block);
	}

	internal unsafe static void ForwardNativeCall(LayoutBlock16A* block)
	{
		Module1.a((LayoutBlock16B*)block);
	}

	/// <summary>
	/// The layout is a boolean presence flag, followed by the ID number as a 7-bit encoded int only
	/// when an ID is present; ReadObjectId consumes the same layout.
	/// </summary>
	internal static void WriteObjectId(ObjectWriter writer, GbObjectID id)
	{
		if (id != null)
		{
			writer.write(true);
			writer.write7BitEncodedInt(id.m_number);
		}
		else
		{
			writer.write(false);
		}
	}

	internal static void WriteObjectIdToBinary(System.IO.BinaryWriter writer, GbObjectID id)
	{
		if (id != null)
		{
			writer.Write(true);
			StObject.Write7BitEncodedInt(writer, id.m_number);
		}
		else
		{
			writer.Write(false);
		}
	}

	internal static GbObjectID ReadObjectId(ObjectReader reader)
	{
		GbObjectID result;
		if (reader.readBoolean())
		{
			int num = reader.read7BitEncodedInt();
			// A stored -1, or a reader with no model, gives a GbObjectID from its parameterless
			// constructor rather than null; only a false flag yields null.
			if (num != -1 && reader.model != null)
			{
				result = ((GbModel)reader.model).newObjectID(num);
			}
			else
			{
				result = new GbObjectID();
			}
		}
		else
		{
			result = null;
		}
		return result;
	}

	internal static GbObjectID ReadObjectIdFromBinary(System.IO.BinaryReader reader, GbModel model)
	{
		GbObjectID result;
		if (reader.ReadBoolean())
		{
			int num = StObject.Read7BitEncodedInt(reader);
			// Unlike ReadObjectId, a stored -1 or a null model returns null here, the same as a
			// false flag.
			if (num != -1 && model != null)
			{
				result = model.newObjectID(num);
				return result;
			}
		}
		result = null;
		return result;
	}

	internal static void CollectMaterials(GbEntity entity, List<GbMaterial> materials)
	{
		// Repeated or motioned entities are skipped together with all their children, and
		// materials are appended without removing duplicates; every child of a composite must be a
		// GbEntity, or the cast throws.
		if (!entity.isRepeated() && !entity.isMotioned())
		{
			if (entity.material != null)
			{
				materials.Add(entity.material);
			}
			if (entity.isComposite())
			{
				using (IEnumerator<GbObject> enumerator = ((GbComposite)entity).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Module1.CollectMaterials((GbEntity)enumerator.Current, materials);
					}
				}
			}
		}
	}

	internal static int CountEntities(GbObject obj)
	{
		// Counts the object itself plus all its descendants, but a repeated or motioned object
		// counts as 1 without descending; a composite holding two plain leaves gives 3.
		int num = 1;
		if (!obj.isRepeated() && !obj.isMotioned())
		{
			if (obj.isComposite())
			{
				using (IEnumerator<GbObject> enumerator = ((GbComposite)obj).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						GbObject child = enumerator.Current;
						num += Module1.CountEntities(child);
					}
				}
			}
			return num;
		}
		return 1;
	}

	internal unsafe static int CompareDoubles(void* left, void* right)
	{
		// Differences within 1e-06 compare as equal: 1.0000005 against 1.0 gives 0, while 1.00001
		// against 1.0 gives 1.
		double num = *(double*)left - *(double*)right;
		int result;
		if (num > 1E-06)
		{
			result = 1;
		}
		else if (num < -1E-06)
		{
			result = -1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	[SpecialName]
	internal unsafe static LayoutBlock24B* ApplyOperatorAssign(LayoutBlock24B* target, LayoutBlock24B* source)
	{
		Module1.a((MemoryRecord*)target, (MemoryRecord*)source);
		return target;
	}

	internal unsafe static void* InitializeWithFlags(LayoutBlock24B* block, uint flags)
	{
		Module1.agn(block);
		void* result;
		// Only the lowest bit of flags triggers the extra call; the block pointer is returned
		// either way.
		if ((flags & 1U) != 0U)
		{
			Module1.c((void*)block, 24UL);
			result = (void*)block;
		}
		else
		{
			result = (void*)block;
		}
		return result;
	}

	internal unsafe static LayoutBlock24B* ApplyNativeVector(LayoutBlock24B* target, LayoutBlock24B* source)
	{
		Module1.aej((MemoryRecord*)target, (MemoryRecord*)source);
		return target;
	}

	internal unsafe static void ReleaseIfNotNull(void* pointer)
	{
		if (pointer != null)
		{
			Module1.c(pointer);
		}
	}

	/// <summary>
	/// With no delegate registered it returns Continue without reading DoWrap.IsQuit; otherwise
	/// IsQuit is read after progress is reported, and when it is set the status byte is written and
	/// Stop is returned.
	/// </summary>
	internal unsafe static j InvokeThickTrianglesCallback(double progress, void* status)
	{
		if (DoWrap.CreatSetOfThickTrianglesCallback != null)
		{
			DoWrap.CreatSetOfThickTrianglesCallback(progress, DoWrap.CallbackMode);
			if (DoWrap.IsQuit)
			{
				*(sbyte*)status = 22;
				return j.Stop;
			}
		}
		return j.Continue;
	}

	/// <summary>
	/// Same pattern as InvokeThickTrianglesCallback, here for DoWrap.ConvertOctreeCallback.
	/// </summary>
	internal unsafe static j InvokeOctreeCallback(double progress, void* status)
	{
		if (DoWrap.ConvertOctreeCallback != null)
		{
			DoWrap.ConvertOctreeCallback(progress, DoWrap.CallbackMode);
			if (DoWrap.IsQuit)
			{
				*(sbyte*)status = 22;
				return j.Stop;
			}
		}
		return j.Continue;
	}

	/// <summary>
	/// Same pattern as InvokeThickTrianglesCallback, here for DoWrap.WrappingTrianglesCallback.
	/// </summary>
	internal unsafe static j InvokeWrappingCallback(double progress, void* status)
	{
		if (DoWrap.WrappingTrianglesCallback != null)
		{
			DoWrap.WrappingTrianglesCallback(progress, DoWrap.CallbackMode);
			if (DoWrap.IsQuit)
			{
				*(sbyte*)status = 22;
				return j.Stop;
			}
		}
		return j.Continue;
	}

	internal unsafe static void HandleUnusedCallback(int index, LayoutBlock88* block, void* context)
	{
	}

	internal unsafe static fg* CreateFaceSetPointer(List<Gb3dIndexedFaceSet> faceSets, [MarshalAs(UnmanagedType.U1)] bool firstOption, [MarshalAs(UnmanagedType.U1)] bool secondOption)
	{
		fg* ptr = (fg*)an();
		int count = faceSets.Count;
		for (int i = 0; i < count; i++)
		{
			Gb3dIndexedFaceSet gb3dIndexedFaceSet = faceSets[i];
			bool flag;
			if (gb3dIndexedFaceSet != null)
			{
				flag = true;
			}
			else
			{
				flag = false;
			}
			// Because DEBUG is defined at the top of the file, a null entry reports an assertion
			// failure here.
			Debug.Assert(flag);
			Module1.a(gb3dIndexedFaceSet, ptr, firstOption, secondOption);
		}
		return ptr;
	}

	internal unsafe static m EvaluateThreshold(LayoutBlock56* block, int index, double value, PointHandle* point, void* context)
	{
		m result;
		// Only value decides the result: 1.0 itself is within the limit, while 1.000001 exceeds
		// it.
		if (value > 1.0)
		{
			result = m.Exceeded;
		}
		else
		{
			result = m.WithinLimit;
		}
		return result;
	}

	internal static void ThrowNestedLoadFailure(Exception primary, Exception nested)
	{
		// Always throws, keeping primary as the first cause and nested as the exception raised
		// while handling it.
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", primary, nested);
	}

	internal static void ThrowLoadFailure(string message)
	{
		throw new ModuleLoadException(message);
	}

	internal static void ThrowLoadFailureWithCause(string message, Exception inner)
	{
		throw new ModuleLoadException(message, inner);
	}

	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		ShutdownHandlerStack.Instance.PushSafely(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsStateAboveOne()
	{
		int num;
		if (Module1.s4 > 1U)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return num != 0;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepAliveAndReturnZero(void* unused)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[SecuritySafeCritical]
	internal static bool IsDomainUnloading()
	{
		int num;
		if ((Module1.bp() && !Module1.re) || (Module1.bo() && !Module1.rk && Module1.s0 == 0))
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLoaderActive()
	{
		return Module1.rc;
	}

	internal static void ResetRegistrationCount()
	{
		Module1.rg = 0;
	}

	internal static void ResetUnloadFlag()
	{
		Module1.q5 = 0;
	}

	internal static void ClearPendingFlag()
	{
		Module1.ri = false;
	}

	internal static void ResetRegisteredHandle()
	{
		Module1.rj = default(nu);
	}

	internal static void ResetCachedHandle()
	{
		Module1.q7 = default(nu);
	}

	internal static void ResetPendingHandle()
	{
		Module1.rl = default(nu);
	}

	internal static void ResetLoadedHandle()
	{
		Module1.rb = default(nu);
	}

	[SecuritySafeCritical]
	internal unsafe static void OnAppDomainInitFailed(LayoutBlock8G* handle)
	{
		// The string written into the handle's GCHandle is what EnsureModuleLoaded's catch reads
		// back, so a failure caught there after this write reports this message.
		Module1.WriteHandleString((LayoutBlock8H*)handle, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		Module1.bl();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(LayoutBlock8G* handle)
	{
		// Stores this stage's message before OnDomainUnload is registered, for the same failure
		// reporting.
		Module1.WriteHandleString((LayoutBlock8H*)handle, "The C++ module failed to load during registration for the unload events.\n");
		Module1.RegisterUnloadHandler(new EventHandler(Module1.OnDomainUnload));
	}

	[SecurityCritical]
	internal static void FlushPendingUnload()
	{
		Module1.aw();
	}

	[SecurityCritical]
	internal unsafe static int CleanupAndReset(void* unused)
	{
		Module1.az();
		Module1.re = false;
		// g runs and s0 is cleared only while rh is set, and lowering rh makes a later call skip
		// this block; re and rk are lowered on every call.
		if (Module1.rh)
		{
			Module1.g();
			Module1.s0 = default(ns);
			Module1.rh = false;
		}
		Module1.rk = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[PrePrepareMethod]
	internal static void OnDomainUnload(object sender, EventArgs e)
	{
		// Returns at once while rg is zero, as it is after ResetRegistrationCount.
		if (Module1.rg == 0)
		{
			return;
		}
		// The exchange lets only one call pass while q5 is 0: that call swaps in 1 and proceeds,
		// and later calls see 1 and return, until ResetUnloadFlag writes 0 again.
		if (Interlocked.Exchange(ref Module1.q5, 1) == 0)
		{
			// rf counts the loads raised in EnsureModuleLoaded; bc runs only when this decrement
			// brings it to zero, e.g. from 1 to 0, and always after FlushPendingUnload.
			bool isLast = Interlocked.Decrement(ref Module1.rf) == 0;
			Module1.FlushPendingUnload();
			if (isLast)
			{
				Module1.bc();
				return;
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void HandleUnloadException(LayoutBlock8G* handle, Exception primary)
	{
		try
		{
			// Undoes EnsureModuleLoaded's increment of rf when loading fails; an exception thrown
			// here is wrapped together with primary into a ModuleLoadExceptionHandlerException.
			bool isLast = Interlocked.Decrement(ref Module1.rf) == 0;
			Module1.FlushPendingUnload();
			if (isLast)
			{
				Module1.bc();
			}
		}
		catch (Exception exception)
		{
			Module1.ThrowNestedLoadFailure(primary, exception);
		}
		catch
		{
			Module1.ThrowNestedLoadFailure(primary, null);
		}
	}

	[SecurityCritical]
	internal unsafe static LayoutBlock8G* AllocateHandle(LayoutBlock8G* handle)
	{
		Module1.AllocGcHandle((LayoutBlock8H*)handle);
		return handle;
	}

	[SecurityCritical]
	internal unsafe static void FreeHandle(LayoutBlock8G* handle)
	{
		Module1.FreeGcHandle((LayoutBlock8H*)handle);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void EnsureModuleLoaded(LayoutBlock8G* handle)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			Module1.WriteHandleString((LayoutBlock8H*)handle, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment and the setting of flag sit in a finally block within a
				// constrained region, so a thread abort cannot separate them; flag then tells the
				// catch whether rf must be decremented.
				Interlocked.Increment(ref Module1.rf);
				flag = true;
			}
			Module1.d(handle);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				Module1.HandleUnloadException(handle, ex);
			}
			// The message last written into the handle becomes the ModuleLoadException's text,
			// with the caught exception as its cause.
			Module1.ThrowLoadFailureWithCause(Module1.ReadHandleString((LayoutBlock8H*)handle), ex);
		}
		catch
		{
			if (flag)
			{
				Module1.HandleUnloadException(handle, null);
			}
			Module1.ThrowLoadFailureWithCause(Module1.ReadHandleString((LayoutBlock8H*)handle), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string ReadHandleString(LayoutBlock8H* handle)
	{
		// The handle memory holds the GCHandle's IntPtr as a 64-bit value; casting the target to
		// string throws InvalidCastException if the target is some other type.
		IntPtr intPtr = new IntPtr(*(long*)handle);
		GCHandle gchandle = (GCHandle)intPtr;
		return (string)gchandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static LayoutBlock8H* WriteHandleString(LayoutBlock8H* handle, string value)
	{
		IntPtr intPtr = new IntPtr(*(long*)handle);
		GCHandle gchandle = (GCHandle)intPtr;
		gchandle.Target = value;
		return handle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeGcHandle(LayoutBlock8H* handle)
	{
		IntPtr intPtr = new IntPtr(*(long*)handle);
		GCHandle gchandle = (GCHandle)intPtr;
		// Zeroing the slot after Free keeps the freed handle value from being read back.
		gchandle.Free();
		*(long*)handle = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static LayoutBlock8H* AllocGcHandle(LayoutBlock8H* handle)
	{
		// Allocates a normal handle with no target, and the slot owns it until FreeGcHandle
		// releases it.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)handle = (long)intPtr.ToPointer();
		return handle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetStoredHandleValue()
	{
		// A zero r5 means no handle is stored and yields null; otherwise the GCHandle is rebuilt
		// from r5 and boxed.
		if (Module1.r5 != 0L)
		{
			IntPtr intPtr = new IntPtr(Module1.r5);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void SetStoredHandle(object value)
	{
		Module1.r5 = 0L;
		Module1.a(value);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static bool IsSyncObjectNull()
	{
		int num;
		// Returns true when ba() yields an object and false when it yields null.
		if (Module1.ba() == null)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		return num != 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void IncrementLockDepth()
	{
		// When ba() yields null, a new object is stored through SetStoredHandle and the depth
		// restarts at 0 before it is raised to 1.
		if (!Module1.IsSyncObjectNull())
		{
			Module1.SetStoredHandle(new object());
			Module1.r6 = 0;
		}
		Module1.r6++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void DecrementLockDepth()
	{
		Module1.r6--;
		// a9 runs when the depth reaches zero, which takes one decrement for each
		// IncrementLockDepth.
		if (Module1.r6 == 0)
		{
			Module1.a9();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterSyncLock()
	{
		// TryEnterSyncLock checks ba() before calling this, because Monitor.Enter throws
		// ArgumentNullException on null.
		Monitor.Enter(Module1.ba());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitSyncLock()
	{
		Monitor.Exit(Module1.ba());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterSyncLock()
	{
		// Returns true only when the monitor was actually entered.
		bool result = false;
		if (Module1.IsSyncObjectNull())
		{
			Module1.EnterSyncLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitSyncLock()
	{
		bool result = false;
		if (Module1.IsSyncObjectNull())
		{
			Module1.ExitSyncLock();
			result = true;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static bool BeginLockScope()
	{
		// Raises the depth first, which creates the sync object if needed, then reports whether
		// one exists.
		Module1.IncrementLockDepth();
		return Module1.IsSyncObjectNull();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EndLockScope()
	{
		Module1.DecrementLockDepth();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int InitializeFunctionTableA()
	{
		bool flag = true;
		int result = 0;
		if (Module1.BeginLockScope() == flag)
		{
			// Takes 256 bytes of unmanaged memory from AllocHGlobal and keeps the pointer, in both
			// r2 and r7, only in the form EncodePointer returns; 1 is returned only on this path.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			Module1.r2 = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
			Module1.r7 = Module1.r2;
			Module1.r3 = 32UL;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int InitializeFunctionTableB()
	{
		bool flag = true;
		// Unlike InitializeFunctionTableA, this returns 1 even when BeginLockScope reports false
		// and nothing is allocated.
		if (Module1.BeginLockScope() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			Module1.r9 = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
			Module1.r4 = Module1.r9;
			Module1.r8 = 32UL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetNativeModuleHandle()
	{
		return typeof(n5).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> token)
	{
		ModuleHandle moduleHandle = Module1.GetNativeModuleHandle();
		// The pointer's value is narrowed to int and used as a metadata token in the module that
		// defines n5; the resolved method's native entry point is returned.
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)((nint)token));
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
