/*
 * Supports loading and unloading a mixed managed and native module, and declares the native
 * fitting routines the managed side calls. initializeModule stores a failure message in a
 * GC-handle slot and counts the domain under a constrained region, then runs language-support
 * setup. On failure it unwinds through cleanupAfterLoadFailure and throws with whichever message
 * the failing step last stored. domainUnload and processExit later run the exit callbacks and
 * clear the progress and state fields declared here. The remaining helpers read and write native
 * objects at fixed byte offsets, with 4-byte pointers, to manage word vectors, 80-byte RPSPoint
 * elements and small row-major matrices of doubles.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using Velvovex.GlobalTypes;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType gives each of these statics one fixed address that native code can
	/// keep a pointer to; the Progress fields are set back to NotStarted by the matching reset
	/// methods further down.
	/// </summary>
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress vtablesProgress;

	/// <summary>
	/// Acts as a one-shot flag: domainUnload swaps it from 0 to 1 with Interlocked.Exchange, so
	/// only the first caller runs the unload work; resetUninitialized puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress nativeProgress;

	/// <summary>
	/// While this stays 0, domainUnload does nothing at all; resetInitialized clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress perProcessProgress;

	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress perAppDomainProgress;

	/// <summary>
	/// The app-domain exit list holds entries from begin up to this end pointer;
	/// _initatexit_app_domain sets end equal to begin, so the list starts empty.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Holds the raw value of a GC handle for the shared lock; getLock returns null while it is
	/// null, and setLock clears it before constructLock runs.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;

	/// <summary>
	/// Counts the addLockReference calls that have not yet been released; releaseLockReference
	/// destroys the lock when the count falls back to zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockCount;

	/// <summary>
	/// Capacity of the app-domain exit list in entries; the value 32 matches the 128-byte block at
	/// 4 bytes per entry.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// Returns false when the stored reason is 0 or 1 and true for any other value, including
		// values that were never set to a known reason.
		uint result = __scrt_native_dllmain_reason;
		if ((result != 0) && (result != 1))
		{
			return true;
		}
		return false;
	}

	[SecuritySafeCritical]
	internal unsafe static string getHandleString(gcroot* root)
	{
		// The slot's first four bytes hold the GC handle value as a 32-bit int, so this works only
		// while handle values fit in 32 bits; the target must be a string or the cast throws.
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gCHandle = GCHandle.FromIntPtr(handle);
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static gcroot* setHandleString(gcroot* root, string t)
	{
		// Replaces the handle's target in place, so the slot keeps the same handle value and later
		// getHandleString calls see the new string.
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gCHandle = GCHandle.FromIntPtr(handle);
		gCHandle.Target = t;
		return root;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void freeHandle(gcroot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gCHandle = GCHandle.FromIntPtr(handle);
		// Zeroing the slot after Free marks it as released, so a later read does not resolve a
		// handle that has already been freed.
		gCHandle.Free();
		*(int*)root = 0;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static gcroot* allocateHandle(gcroot* root)
	{
		// The handle starts with a null target; setHandleString fills it in later, and freeHandle
		// must release it.
		IntPtr value = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)root = (int)value.ToPointer();
		return root;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType getLock()
	{
		// A null lockHandle means no lock has been set up yet, so there is nothing to wrap.
		if (lockHandle != null)
		{
			IntPtr handle = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(handle);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void setLock(object value)
	{
		// Clearing the stored handle first means constructLock always starts from an empty slot,
		// even if an earlier lock existed.
		lockHandle = null;
		constructLock(value);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	[SecurityCritical]
	internal unsafe static bool hasLock()
	{
		return getLockObject() != null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void addLockReference()
	{
		// The first reference creates the lock and resets the count, so the increment below leaves
		// it at 1; each further call only increments, for example to 2 or 3.
		if (!hasLock())
		{
			setLock(new object());
			lockCount = 0;
		}
		lockCount++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void releaseLockReference()
	{
		// When the count reaches 0, the lock is destroyed, so every addLockReference needs exactly
		// one matching release.
		lockCount--;
		if (lockCount == 0)
		{
			destructLock();
		}
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	[SecurityCritical]
	internal static bool initializeLock()
	{
		// Takes a reference even if the lock already existed, then reports whether a lock is now
		// present; callers that get true still owe a releaseLock.
		addLockReference();
		return hasLock();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void releaseLock()
	{
		releaseLockReference();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		// The list is set up only when the lock is available; otherwise the method returns 0 and
		// the list pointers stay untouched.
		if (initializeLock())
		{
			// A 128-byte block holds 32 entries of 4 bytes each, which is why the size is set to
			// 32. The block address is stored only in encoded form, so it must go through
			// DecodePointer before use.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			void* value = EncodePointer(intPtr.ToPointer());
			__onexitbegin_m = (delegate*<void>*)value;
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		// Same setup as _initatexit_m for the app-domain list, but this method returns 1 even when
		// the lock could not be initialized and the list was not created.
		if (initializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			void* value = EncodePointer(intPtr.ToPointer());
			__onexitbegin_app_domain = (delegate*<void>*)value;
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle getThisModuleHandle()
	{
		// Resolves through the module that defines ThisModule, so the metadata tokens passed to
		// resolveMethod must belong to that module.
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> resolveMethod(delegate*<void*> methodToken)
	{
		// The pointer value is really a metadata token: it is cast to int, resolved to a method
		// handle in this module, and replaced by that method's callable entry address.
		IntPtr value = getThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken).GetFunctionPointer();
		return (delegate*<void*>)value.ToPointer();
	}

	/// <summary>
	/// Win32 pointer-encoding pair; this code stores the exit-list block addresses in encoded form.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int evaluateCalGrid(calGridEvaluator* p0, double* p1, double* p2, double* p3, double* p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void setCalGridParams(calGridEvaluator* p0, calGridEvaluator.calGridParams* p1);

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void fitRPSPoints(RPSPointFitter* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* allocateArray(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe gridFitter* constructGridFitter(gridFitter* p0, int p1, int p2, int p3, int p4, int p5);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void gridFitterImageOperation1(gridFitter* p0, byte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void gridFitterImageOperation2(gridFitter* p0, byte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void gridFitterImageOperation3(gridFitter* p0, byte* p1);

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow(void* p0);

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe headPlanner* constructHeadPlanner(headPlanner* p0, int p1, double* p2, double* p3, double p4, double p5);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void setArcPathFinderValue(arcPathFinder* p0, double p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void runArcPathFinder(arcPathFinder* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void getArcPathFinderResult(arcPathFinder* p0, double* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void addZoomFitterData(zoomFitter* p0, double* p1, double p2, double p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void fitZoom(zoomFitter* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void getZoomFitterResult(zoomFitter* p0, double* p1, double* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sphereFitter* constructSphereFitter(sphereFitter* p0, double* p1, double p2, int p3, double* p4);

	[DllImport("GalroVan.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void reportError(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe bestFitPlaneFitter* constructBestFitPlaneFitter(bestFitPlaneFitter* p0, int p1, double* p2, int p3, double* p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe double getBestFitPlaneValue(bestFitPlaneFitter* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unsafe piecewiseLinearFitterNative* constructPiecewiseLinearFitter(piecewiseLinearFitterNative* p0, int p1, double* p2, double* p3, double p4, double p5, int p6);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unsafe void evaluatePiecewiseLinearFitter(piecewiseLinearFitterNative* p0, double* p1, double p2, double p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern unsafe void getPiecewiseLinearSegments(piecewiseLinearFitterNative* p0, int p1, double* p2, double* p3, double* p4);

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void freeMemory(void* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void freeMemory(void* p0);

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void** __current_exception_context();

	[SuppressUnmanagedCodeSecurity]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void terminate();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal static extern unsafe void** __current_exception();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();

	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	internal unsafe static void getGridFitterParams(gridFitter* c, double* n1, double* n2, double* p1, double* p2)
	{
		*n1 = *(double*)((nint)c + 24);
		*n2 = *(double*)((nint)c + 32);
		*p1 = Math.Atan2(*(double*)((nint)c + 72), *(double*)((nint)c + 64));
		*p2 = Math.Atan2(*(double*)((nint)c + 88), *(double*)((nint)c + 80));
	}

	internal unsafe static void releaseStorage(TooN.w* c)
	{
		// Frees only the pointer held at offset 4; the object that holds it is not released here.
		freeMemory(*(void**)((nint)c + 4));
	}

	internal unsafe static void releaseStorage(TooN.af* c)
	{
		freeMemory(*(void**)((nint)c + 4));
	}

	internal unsafe static void destroyArcPathFinder(arcPathFinder* c)
	{
		// The pointer at offset 16 may be null, in which case there is nothing to release;
		// otherwise the vector's contents are released first and then its 12-byte holder is
		// deleted.
		std.ah* owner = *(std.ah**)((nint)c + 16);
		if (owner != null)
		{
			releaseVector(owner);
			delete(owner, 12u);
		}
	}

	internal unsafe static void releaseStorage(TooN.ai* c)
	{
		// Here the storage pointer sits at offset 0, unlike the overloads that read offset 4 or 8.
		freeMemory(*(void**)c);
	}

	internal unsafe static void releaseStorage(TooN.ak* c)
	{
		freeMemory(*(void**)((nint)c + 8));
	}

	internal unsafe static void releaseStorage(TooN.al* c)
	{
		freeMemory(*(void**)((nint)c + 8));
	}

	internal unsafe static void getBestFitPlaneValues(bestFitPlaneFitter* c, double* values)
	{
		*values = *(double*)((nint)c + 104);
		values[1] = *(double*)((nint)c + 112);
		values[2] = *(double*)((nint)c + 120);
	}

	internal unsafe static void releaseStorage(TooN.am* c)
	{
		freeMemory(*(void**)((nint)c + 4));
	}

	internal unsafe static void destroyRPSPoint(RPSPoint* c)
	{
		// Each RPSPoint owns a vector-shaped block at offset 64; releasing that block is the only
		// cleanup an element needs in this code.
		std.NativeString* nativeString = (std.NativeString*)((nint)c + 64);
		releaseVector((std.UIntVector*)nativeString);
	}

	internal unsafe static void pushBackRPSPoint(std.RPSPointVector* c, RPSPoint* d)
	{
		// The vector keeps first, last and end pointers at offsets 0, 4 and 8. When last differs
		// from end there is spare capacity, so the point is copied in place and last moves forward
		// by one 80-byte element.
		RPSPoint** last = (RPSPoint**)((nint)c + 4);
		uint num = (uint)*last;
		if (num != *(uint*)((nint)c + 8))
		{
			copyRPSPoint(*last, d);
			*last = (RPSPoint*)((nint)(*last) + 80);
		}
		else
		{
			// When the vector is full, growAndPushBack reallocates, passing the old last pointer
			// as the insertion position.
			growAndPushBack(c, num, d);
		}
	}

	internal unsafe static void destroyRPSPointVector(std.RPSPointVector* c)
	{
		releaseVector(c);
	}

	internal unsafe static void destroyNativeString(std.NativeString* c)
	{
		releaseVector((std.UIntVector*)c);
	}

	internal unsafe static TooN.au* getRow(TooN.Internal.ag* c, TooN.au* d, int r)
	{
		*(int*)d = r * 16 + *(int*)((nint)c + 4);
		return d;
	}

	internal unsafe static TooN.Matrix3x3* copyMatrix3x3(TooN.Matrix3x3* c, TooN.Matrix3x3* from)
	{
		*(double*)c = *(double*)from;
		*(double*)((nint)c + 8) = *(double*)((nint)from + 8);
		*(double*)((nint)c + 16) = *(double*)((nint)from + 16);
		*(double*)((nint)c + 24) = *(double*)((nint)from + 24);
		*(double*)((nint)c + 32) = *(double*)((nint)from + 32);
		*(double*)((nint)c + 40) = *(double*)((nint)from + 40);
		*(double*)((nint)c + 48) = *(double*)((nint)from + 48);
		*(double*)((nint)c + 56) = *(double*)((nint)from + 56);
		*(double*)((nint)c + 64) = *(double*)((nint)from + 64);
		return c;
	}

	/// <summary>
	/// Marks the int at offset 192 as -1 before zeroing the values; size has no effect on the
	/// layout written here.
	/// </summary>
	internal unsafe static TooN.av* constructWithSize(TooN.av* c, int size)
	{
		*(int*)((nint)c + 192) = -1;
		zeroValues(c);
		return c;
	}

	internal unsafe static TooN.aw* getRow(TooN.Internal.ad* c, TooN.aw* d, int r)
	{
		*(int*)d = r * 8 + *(int*)((nint)c + 4);
		return d;
	}

	internal unsafe static double* elementAt(TooN.Internal.bc* c, int i)
	{
		// Returns the address of the i-th double with no bounds check, so i must lie inside the
		// object.
		return (double*)(i * 8 + (nint)c);
	}

	internal unsafe static TooN.RowMajor.ac* constructStorage(TooN.RowMajor.ac* c, int rows, int cols)
	{
		*(int*)c = rows;
		// Allocates rows × 2 doubles. When that count is above 536870911, 8 times it would
		// overflow 32 bits, so uint.MaxValue is requested instead and allocateArray sees the
		// oversized request. For example, rows = 4 gives 8 elements and 64 bytes.
		uint num = (uint)(rows << 1);
		uint num2 = ((num > 536870911) ? uint.MaxValue : (num << 3));
		double* data = (double*)allocateArray(num2);
		*(double**)((nint)c + 4) = data;
		return c;
	}

	internal unsafe static TooN.RowMajor.ab* constructStorage(TooN.RowMajor.ab* c, int rows, int cols)
	{
		*(int*)c = rows;
		// Same pattern for 4-byte elements: counts above 1073741823 would overflow when multiplied
		// by 4, so the request becomes uint.MaxValue. For example, rows = 5 gives 10 ints and 40
		// bytes.
		uint num = (uint)(rows << 1);
		uint num2 = ((num > 1073741823) ? uint.MaxValue : (num << 2));
		int* data = (int*)allocateArray(num2);
		*(int**)((nint)c + 4) = data;
		return c;
	}

	internal unsafe static void destroyRange(std.RPSPointVector* c, RPSPoint* _First, RPSPoint* _Last)
	{
		RPSPoint* ptr = _First;
		// Walks the half-open range in 80-byte steps, so _Last must be exactly reachable from
		// _First by whole elements; an empty range does nothing.
		if (ptr != _Last)
		{
			do
			{
				std.NativeString* nativeString = (std.NativeString*)((nint)ptr + 64);
				releaseVector((std.UIntVector*)nativeString);
				ptr = (RPSPoint*)((nint)ptr + 80);
			}
			while (ptr != _Last);
		}
	}

	internal unsafe static void destroyBuffer(std.UIntVector* c)
	{
		releaseVector(c);
	}

	internal unsafe static std.UIntVector* moveConstruct(std.UIntVector* c, std.UIntVector* _Right)
	{
		// Takes all three words (first, last, end) from _Right and zeros them, so the source is
		// left as an empty vector whose later destruction has nothing to own.
		uint num = *(uint*)((nint)_Right + 8);
		*(uint*)((nint)_Right + 8) = 0u;
		uint num2 = *(uint*)((nint)_Right + 4);
		*(uint*)((nint)_Right + 4) = 0u;
		uint num3 = *(uint*)_Right;
		*(uint*)_Right = 0u;
		*(uint*)c = num3;
		*(uint*)((nint)c + 4) = num2;
		*(uint*)((nint)c + 8) = num;
		return c;
	}

	internal unsafe static std.UIntVector* constructEmpty(std.UIntVector* c)
	{
		*(uint*)c = 0u;
		*(uint*)((nint)c + 4) = 0u;
		*(uint*)((nint)c + 8) = 0u;
		return c;
	}

	internal unsafe static void addToDiagonal(TooN.av* c, double val)
	{
		*(double*)c += val;
		*(double*)((nint)c + 32) += val;
		*(double*)((nint)c + 64) += val;
	}

	internal unsafe static void destroyIfAllocated(std.bl* c)
	{
		// A zero first word means nothing was allocated, so there is nothing to free.
		uint num = *(uint*)c;
		if (num != 0)
		{
			freeAddress(num);
		}
	}

	internal unsafe static std.UIntAllocator* getAllocator(std.UIntVector* c)
	{
		return (std.UIntAllocator*)c;
	}

	internal unsafe static void allocateBuffer(std.UIntVector* c, uint _Newcapacity)
	{
		// Sets first and last to the new block and end to capacity × 4 bytes past it, so the
		// buffer starts empty with room for _Newcapacity words.
		uint* ptr = allocateUInts((std.UIntAllocator*)c, _Newcapacity);
		*(uint**)c = ptr;
		*(uint**)((nint)c + 4) = ptr;
		*(uint**)((nint)c + 8) = (uint*)((int)_Newcapacity * 4 + (nint)ptr);
	}

	internal unsafe static TooN.Internal.ax* constructStorage(TooN.Internal.ax* d, int r, int c)
	{
		*(int*)d = r;
		// Uses the same overflow guard as the int storage above; the pointer goes straight into
		// offset 4 without a typed local.
		uint num = (uint)(r << 1);
		uint num2 = ((num > 1073741823) ? uint.MaxValue : (num << 2));
		*(void**)((nint)d + 4) = allocateArray(num2);
		return d;
	}

	internal unsafe static std.BitIterator* advance(std.BitIterator* c, int _Off)
	{
		// The iterator keeps a word pointer at offset 0 and a bit index from 0 to 31 at offset 4.
		// This branch handles a negative step that moves before the current word.
		if (_Off < 0)
		{
			uint num = *(uint*)((nint)c + 4);
			if (num < (uint)(-_Off))
			{
				// num2 is the negative bit position relative to the current word. For example, bit
				// 2 with _Off = -5 gives num2 = -3: the pointer moves back (-1 - (-3)) >> 5 = 0
				// extra words plus the fixed 4 bytes, and the bit becomes -3 & 31 = 29.
				int num2 = _Off + (int)num;
				*(int*)c += -4 - (int)((uint)(-1 - num2) >> 5 << 2);
				*(int*)((nint)c + 4) = num2 & 0x1F;
				return c;
			}
		}
		// In this path num3 is never negative, because negative steps that stay inside the word
		// land here. For example, bit 30 with _Off = 5 gives num3 = 35, which moves the pointer
		// one word (4 bytes) and sets bit 35 & 31 = 3.
		int num3 = _Off + *(int*)((nint)c + 4);
		*(int*)c += (int)((uint)num3 >> 5 << 2);
		*(int*)((nint)c + 4) = num3 & 0x1F;
		return c;
	}

	internal unsafe static void destroyUIntRange(std.UIntVector* c, uint* _First, uint* _Last)
	{
	}

	internal unsafe static uint* allocateUInts(std.UIntAllocator* c, uint _Count)
	{
		// 1073741823 is the largest count whose byte size (× 4) still fits in 32 bits; larger
		// counts throw before any multiplication.
		if (_Count > 1073741823)
		{
			throwVectorTooLong();
		}
		uint num = _Count * 4;
		void* result;
		// Blocks of 4096 bytes or more go through allocateAligned, smaller non-empty ones through
		// new, and a count of zero returns null without allocating. For example, 1024 uints gives
		// 4096 bytes, which takes the aligned path.
		if (num >= 4096)
		{
			result = allocateAligned(num);
		}
		else if (num != 0)
		{
			result = @new(num);
		}
		else
		{
			result = null;
		}
		return (uint*)result;
	}

	internal unsafe static void resize(std.UIntVector* c, uint _Newsize, uint* _Val)
	{
		int last = *(int*)((nint)c + 4);
		int first = *(int*)c;
		// The current size is (last − first) / 4. Shrinking only moves last back, equal sizes
		// change nothing, and growing either fills spare capacity or reallocates.
		uint num = (uint)(last - first >> 2);
		if (_Newsize < num)
		{
			*(int*)((nint)c + 4) = (int)_Newsize * 4 + first;
		}
		else if (_Newsize > num)
		{
			// Capacity is (end − first) / 4; if the new size fits, the extra elements are filled
			// with *_Val starting at the old last, and last moves to the end of the filled part.
			if (_Newsize <= (uint)(*(int*)((nint)c + 8) - first >> 2))
			{
				uint* second = (uint*)last;
				*(int*)((nint)c + 4) = (int)fillUInts(second, _Newsize - num, _Val, (std.UIntAllocator*)c);
			}
			else
			{
				growAndResize(c, _Newsize, _Val);
			}
		}
	}

	internal unsafe static uint calculateGrowth(std.RPSPointVector* c, uint _Newsize)
	{
		// Capacity in elements is the byte span from first to end divided by the 80-byte element
		// size.
		uint num = (uint)((*(int*)((nint)c + 8) - *(int*)c) / 80);
		uint num2 = num >> 1;
		// Growth adds half the current capacity, capped at 53687091, the largest count whose
		// 80-byte total still fits in 32 bits. For example, capacity 10 grows to 15, but a request
		// for 20 returns 20 because it is larger.
		if (num > 53687091 - num2)
		{
			return 53687091u;
		}
		uint num3 = num2 + num;
		return (num3 >= _Newsize) ? num3 : _Newsize;
	}

	internal unsafe static RPSPoint* allocateRPSPoints(std.RPSPointAllocator* c, uint _Count)
	{
		// Same allocation scheme as allocateUInts, with 80-byte elements and a cap of 53687091.
		if (_Count > 53687091)
		{
			throwVectorTooLong();
		}
		uint num = _Count * 80;
		void* result;
		if (num >= 4096)
		{
			result = allocateAligned(num);
		}
		else if (num != 0)
		{
			result = @new(num);
		}
		else
		{
			result = null;
		}
		return (RPSPoint*)result;
	}

	internal unsafe static int* elementAt(TooN.Internal.bv* c, int i)
	{
		return (int*)(i * 4 + (nint)c);
	}

	internal unsafe static void decomposeLU(TooN.LU3* c)
	{
		// Factorises the 3×3 row-major matrix in place, one column m at a time. For each row i
		// from m to 2, value is the entry minus the sum of products with earlier results. The
		// input's upper triangle is never read, only overwritten, so the input is treated as
		// symmetric and described by its diagonal and lower part.
		double* elements = (double*)c;
		int m = 0;
		for (int r = 0; r < 9; r += 3)
		{
			double scale = 1.0;
			for (int i = m; i < 3; i++)
			{
				double value = elements[i * 3 + m];
				for (int k = 0; k < m; k++)
				{
					value -= elements[i * 3 + k] * elements[k * 3 + m];
				}
				if (i == m)
				{
					// The diagonal keeps the unscaled pivot. An exactly zero pivot stops the loop
					// and records its index at offset 80, so 0, 1 or 2 means the factorisation is
					// incomplete.
					elements[i * 3 + m] = value;
					if (value == 0.0)
					{
						*(int*)((nint)c + 80) = i;
						return;
					}
					scale = 1.0 / value;
				}
				else
				{
					// Below the diagonal, the unscaled value is mirrored into row m (elements[r +
					// i] with r = 3m), and the entry in column m is divided by the pivot. Later
					// columns read both forms.
					elements[r + i] = value;
					elements[i * 3 + m] = value * scale;
				}
			}
			m++;
		}
		*(int*)((nint)c + 80) = 3;
	}

	internal unsafe static void copyMatrix2x2(TooN.u* c, TooN.Matrix2x2* m)
	{
		*(double*)m = *(double*)c;
		*(double*)((nint)m + 8) = *(double*)((nint)c + 8);
		*(double*)((nint)m + 16) = *(double*)((nint)c + 16);
		*(double*)((nint)m + 24) = *(double*)((nint)c + 24);
	}

	internal unsafe static TooN.VectorSlice* slice(TooN.Internal.bc* c, TooN.VectorSlice* d, int start, int length)
	{
		// checkVectorSlice has an empty body, so no range check happens; only the source pointer
		// is stored, and start is not applied as an offset here.
		checkVectorSlice(3, start, length);
		*(TooN.Internal.bc**)d = c;
		return d;
	}

	internal unsafe static double dot3(TooN.Vector3* v1, TooN.Vector3* v2)
	{
		// Sums the products in y, x, z order; changing the order can change the last bit of the
		// rounded result.
		return *(double*)((nint)v1 + 8) * *(double*)((nint)v2 + 8) + *(double*)v1 * *(double*)v2 + *(double*)((nint)v1 + 16) * *(double*)((nint)v2 + 16);
	}

	internal unsafe static void zeroMatrix3x3(TooN.q* c, TooN.Matrix3x3* m)
	{
		*(double*)m = 0.0;
		*(double*)((nint)m + 8) = 0.0;
		*(double*)((nint)m + 16) = 0.0;
		*(double*)((nint)m + 24) = 0.0;
		*(double*)((nint)m + 32) = 0.0;
		*(double*)((nint)m + 40) = 0.0;
		*(double*)((nint)m + 48) = 0.0;
		*(double*)((nint)m + 56) = 0.0;
		*(double*)((nint)m + 64) = 0.0;
	}

	internal unsafe static uint* moveUInts(uint* _First, uint* _Last, uint* _Dest, std.UIntAllocator* _Al)
	{
		// memmove allows the source and destination ranges to overlap. The returned end is _Dest
		// plus the whole number of 4-byte words copied.
		int num = (int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, (uint)num);
		return (uint*)((num >> 2) * 4 + (nint)_Dest);
	}

	internal unsafe static void* allocateAligned(uint _Bytes)
	{
		// Requests 35 extra bytes: up to 31 for rounding up to a 32-byte boundary and 4 for the
		// stored original pointer. If the addition wraps, num is not larger than _Bytes and the
		// method throws.
		uint num = _Bytes + 35;
		if (num <= _Bytes)
		{
			throwVectorTooLong();
		}
		uint num2 = (uint)@new(num);
		if (num2 != 0)
		{
			// Rounds up to a 32-byte boundary and stores the raw address in the 4 bytes just
			// before it. For example, raw 0x1004 gives 0x1004 + 35 = 0x1027, masked to 0x1020,
			// with 0x1004 stored at 0x101C; the gap is always between 4 and 35 bytes.
			void* ptr = (void*)(num2 + 35 & 0xFFFFFFE0u);
			*(int*)((nint)ptr - 4) = (int)num2;
			return ptr;
		}
		// A failed new reaches the invalid-parameter handler, which does not return; the null
		// result is never reached in practice.
		_invalid_parameter_noinfo_noreturn();
		return null;
	}

	internal unsafe static void destroyRPSPointElements(std.bw* c)
	{
		// Destroys every element from the pointer at offset 0 up to the one at offset 4, in
		// 80-byte steps, with the same per-element release as destroyRange.
		RPSPoint* second = *(RPSPoint**)((nint)c + 4);
		RPSPoint* ptr = *(RPSPoint**)c;
		if (ptr != second)
		{
			do
			{
				std.NativeString* nativeString = (std.NativeString*)((nint)ptr + 64);
				releaseVector((std.UIntVector*)nativeString);
				ptr = (RPSPoint*)((nint)ptr + 80);
			}
			while (ptr != second);
		}
	}

	internal unsafe static void destroyTrivial(std.bz* c)
	{
	}

	internal static void checkRowSlice(int size, int start, int length)
	{
	}

	internal static void checkColumnSlice(int size, int start, int length)
	{
	}

	internal static void checkVectorSlice(int size, int start, int length)
	{
	}

	internal unsafe static uint calculateGrowth(std.UIntVector* c, uint _Newsize)
	{
		// Same growth rule as the RPSPoint overload, for 4-byte elements with a cap of 1073741823.
		// For example, capacity 8 gives 12, or _Newsize if that is larger.
		uint num = (uint)(*(int*)((nint)c + 8) - *(int*)c >> 2);
		uint num2 = num >> 1;
		if (num > 1073741823 - num2)
		{
			return 1073741823u;
		}
		uint num3 = num2 + num;
		return (num3 >= _Newsize) ? num3 : _Newsize;
	}

	internal unsafe static uint* copyUInts(uint* _First, uint* _Last, uint* _Dest, std.UIntAllocator* _Al)
	{
		// Same operation as moveUInts; since it uses memmove, overlapping ranges are also allowed
		// here.
		int num = (int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, (uint)num);
		return (uint*)((num >> 2) * 4 + (nint)_Dest);
	}

	internal unsafe static TooN.Internal.bd* constructFromOperator(TooN.Internal.bd* c, TooN.bt* op)
	{
		return c;
	}

	internal unsafe static TooN.Internal.bd* constructFromOperator(TooN.Internal.bd* c, TooN.bs* op)
	{
		return c;
	}

	internal unsafe static TooN.Internal.bd* constructFromOperator(TooN.Internal.bd* c, TooN.br* op)
	{
		return c;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
	internal unsafe static int terminateFilter(_EXCEPTION_POINTERS* pExPtrs)
	{
		// The first field of the exception pointers is the exception record. Only records whose
		// first int equals the constant below are handled; any other record returns 0 and is
		// passed on.
		EHExceptionRecord* ptr = *(EHExceptionRecord**)pExPtrs;
		if (*(int*)ptr != -529697949)
		{
			return 0;
		}
		// Publishes the record and its context (the second 4-byte field) as the runtime's current
		// exception before calling terminate, so the terminate handler can see what was thrown.
		void** ptr2 = __current_exception();
		*ptr2 = ptr;
		int value = *(int*)((nint)pExPtrs + 4);
		void** ptr3 = __current_exception_context();
		*ptr3 = (void*)value;
		terminate();
		return 0;
	}

	internal static void throwNestedLoadException(Exception innerException, Exception nestedException)
	{
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void throwModuleLoadException(string errorMessage)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}

	internal static void throwModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}

	internal static void registerModuleUninitializer(EventHandler handler)
	{
		// Adds the handler to the module uninitializer's list; registerUnloadEvents passes
		// domainUnload through here.
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal unsafe static Guid toGuid(_GUID* guid)
	{
		// Reads the 16 native bytes as one 32-bit field, two 16-bit fields and eight single bytes,
		// in the machine's byte order.
		return new Guid(*(uint*)guid, *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
	}

	[SecuritySafeCritical]
	internal unsafe static int domainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool shouldInitializeNative()
	{
		// Native setup is needed if per-process work is present but not done, or if native work is
		// present, not done, and the native startup state is still uninitialized.
		return (hasPerProcess() && !initializedPerProcess) || (hasNative() && !initializedNative && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool isProcessInitialized()
	{
		return initializedVtables;
	}

	internal static void resetInitialized()
	{
		initialized = 0;
	}

	internal static void resetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void resetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void resetPerAppDomainProgress()
	{
		perAppDomainProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void resetPerProcessProgress()
	{
		perProcessProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void resetVtablesProgress()
	{
		vtablesProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void resetNativeProgress()
	{
		nativeProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal unsafe static void initializeDefaultDomain(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		// The message is stored before the step runs, so if initializeExitList throws,
		// initializeModule reports this text through getHandleString.
		setHandleString((gcroot*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		initializeExitList();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void registerUnloadEvents(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		// As in initializeDefaultDomain, this message identifies the failing step if registration
		// throws.
		setHandleString((gcroot*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
		registerModuleUninitializer(domainUnload);
	}

	[SecurityCritical]
	internal static void runAppExitCallbacks()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int processExit(void* cookie)
	{
		// Exit callbacks run first, then the flags are cleared so a later initialization can start
		// over.
		_exit_callback();
		initializedPerProcess = false;
		// _cexit runs, and the native startup state is reset, only when native setup was done from
		// the static constructor path.
		if (initializedNativeFromCCtor)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			initializedNativeFromCCtor = false;
		}
		initializedNative = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void domainUnload(object sender, EventArgs e)
	{
		// The unload work runs only after initialization, and only for the first caller to swap
		// uninitialized to 1, so repeated or concurrent unload events do nothing extra.
		if ((initialized != 0) && (Interlocked.Exchange(ref uninitialized, 1) == 0))
		{
			// The domain that brings the count to zero also tears down the default domain. For
			// example, with two domains loaded, the first unload leaves 1 and the second reaches 0
			// and tears down.
			bool lastDomain = Interlocked.Decrement(ref initializedDomains) == 0;
			runAppExitCallbacks();
			if (lastDomain)
			{
				uninitializeDefaultDomain();
			}
		}
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void cleanupAfterLoadFailure(CrtImplementationDetails.LanguageSupport* languageSupport, Exception innerException)
	{
		try
		{
			// Undoes the domain count taken in initializeModule and runs the same teardown as a
			// normal unload.
			bool lastDomain = Interlocked.Decrement(ref initializedDomains) == 0;
			runAppExitCallbacks();
			if (lastDomain)
			{
				uninitializeDefaultDomain();
			}
		}
		catch (Exception nestedException)
		{
			throwNestedLoadException(innerException, nestedException);
		}
		catch
		{
			throwNestedLoadException(innerException, null);
		}
	}

	[SecurityCritical]
	internal unsafe static CrtImplementationDetails.LanguageSupport* constructLanguageSupport(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		// The first four bytes of languageSupport hold a GC handle to the current failure message;
		// destroyLanguageSupport must free it.
		allocateHandle((gcroot*)languageSupport);
		return languageSupport;
	}

	[SecurityCritical]
	internal unsafe static void destroyLanguageSupport(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		freeHandle((gcroot*)languageSupport);
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void initializeModule(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		bool domainCounted = false;
		// The increment sits in the finally of an empty try inside a constrained region, so it is
		// not cut off partway. domainCounted then records whether cleanup has a count to undo.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			setHandleString((gcroot*)languageSupport, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref initializedDomains);
				domainCounted = true;
			}
			// Each step inside stores its own message in the handle, so a failure reports the
			// message of the last step that started.
			initializeLanguageSupport(languageSupport);
		}
		catch (Exception ex)
		{
			if (domainCounted)
			{
				cleanupAfterLoadFailure(languageSupport, ex);
			}
			// Cleanup runs only if the domain was counted; the load exception always carries the
			// stored message and the original exception.
			throwModuleLoadException(getHandleString((gcroot*)languageSupport), ex);
		}
		catch
		{
			// Same handling for throws that are not Exception objects, which have no inner
			// exception to pass on.
			if (domainCounted)
			{
				cleanupAfterLoadFailure(languageSupport, null);
			}
			throwModuleLoadException(getHandleString((gcroot*)languageSupport), null);
		}
	}
}
