// Stand-ins for what GalroVan.cs (Module1) takes from the C++/CLI runtime, the MSVC C++ library,
// TooN and Windows. In the original module these came from a mixed-mode C++/CLI build; here they
// only let Module1 compile. Module1 does not load on a managed-only runtime, so none of this runs.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static bool initializedPerProcess, initializedNative, initializedVtables, initializedNativeFromCCtor;
	internal static int initializedDomains;
	internal static unsafe delegate*<void>* __onexitbegin_m;
	internal static unsafe delegate*<void>* __onexitend_m;
	internal static uint __exit_list_size;

	internal unsafe static void constructLock(object value)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	internal unsafe static object getLockObject()
	{
		return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
	}

	internal unsafe static void destructLock()
	{
		GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
		lockHandle = null;
	}

	internal static bool hasPerProcess() { return false; }

	internal static bool hasNative() { return false; }

	internal static void initializeExitList()
	{
		_initatexit_m();
	}

	internal unsafe static void initializeLanguageSupport(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		initializeDefaultDomain(languageSupport);
		registerUnloadEvents(languageSupport);
	}

	internal unsafe static void _exit_callback()
	{
		runExitList(__onexitbegin_m, __onexitend_m);
	}

	internal unsafe static void _app_exit_callback()
	{
		runExitList(__onexitbegin_app_domain, __onexitend_app_domain);
	}

	unsafe static void runExitList(delegate*<void>* begin, delegate*<void>* end)
	{
		if (begin == null)
		{
			return;
		}
		begin = (delegate*<void>*)DecodePointer(begin);
		end = (delegate*<void>*)DecodePointer(end);
		while (end > begin)
		{
			(*--end)();
		}
	}

	internal static void uninitializeDefaultDomain()
	{
		_exit_callback();
	}

	internal unsafe static void releaseVector(std.ah* c)
	{
		releaseVector((std.UIntVector*)c);
	}

	internal unsafe static void releaseVector(std.UIntVector* c)
	{
		uint first = *(uint*)c;
		if (first != 0)
		{
			freeAddress(first);
			constructEmpty(c);
		}
	}

	internal unsafe static void releaseVector(std.RPSPointVector* c)
	{
		destroyRange(c, (RPSPoint*)*(uint*)c, (RPSPoint*)*(uint*)((nint)c + 4));
		releaseVector((std.UIntVector*)c);
	}

	internal unsafe static void freeAddress(uint address)
	{
		freeMemory((void*)address);
	}

	internal unsafe static void copyRPSPoint(RPSPoint* to, RPSPoint* from)
	{
		Buffer.MemoryCopy(from, to, 64, 64);
		std.UIntVector* buffer = constructEmpty((std.UIntVector*)((nint)to + 64));
		uint* first = (uint*)*(uint*)((nint)from + 64);
		uint* last = (uint*)*(uint*)((nint)from + 68);
		if (first != last)
		{
			allocateBuffer(buffer, (uint)(last - first));
			*(uint*)((nint)buffer + 4) = (uint)copyUInts(first, last, (uint*)*(uint*)buffer, (std.UIntAllocator*)buffer);
		}
	}

	internal unsafe static void growAndPushBack(std.RPSPointVector* c, uint where, RPSPoint* val)
	{
		uint first = *(uint*)c;
		uint size = (where - first) / 80 + 1;
		uint capacity = calculateGrowth(c, size);
		RPSPoint* points = allocateRPSPoints((std.RPSPointAllocator*)c, capacity);
		memmove(points, (void*)first, where - first);
		copyRPSPoint((RPSPoint*)((nint)points + (where - first)), val);
		if (first != 0)
		{
			freeAddress(first);
		}
		*(uint*)c = (uint)points;
		*(uint*)((nint)c + 4) = (uint)points + size * 80;
		*(uint*)((nint)c + 8) = (uint)points + capacity * 80;
	}

	internal unsafe static void growAndResize(std.UIntVector* c, uint _Newsize, uint* _Val)
	{
		uint* first = (uint*)*(uint*)c;
		uint* last = (uint*)*(uint*)((nint)c + 4);
		uint capacity = calculateGrowth(c, _Newsize);
		uint* data = allocateUInts((std.UIntAllocator*)c, capacity);
		uint* end = moveUInts(first, last, data, (std.UIntAllocator*)c);
		fillUInts(end, _Newsize - (uint)(last - first), _Val, (std.UIntAllocator*)c);
		if (first != null)
		{
			freeAddress((uint)first);
		}
		*(uint*)c = (uint)data;
		*(uint*)((nint)c + 4) = (uint)(data + _Newsize);
		*(uint*)((nint)c + 8) = (uint)(data + capacity);
	}

	internal unsafe static uint* fillUInts(uint* _Dest, uint _Count, uint* _Val, std.UIntAllocator* _Al)
	{
		for (uint i = 0; i < _Count; i++)
		{
			*_Dest++ = *_Val;
		}
		return _Dest;
	}

	internal unsafe static void zeroValues(TooN.av* c)
	{
		zeroMatrix3x3(null, (TooN.Matrix3x3*)c);
	}

	/// <summary>
	/// This stub throws InvalidOperationException, whereas MSVC's std::vector reports exceeding its
	/// maximum size by throwing std::length_error with the same message.
	/// </summary>
	internal static void throwVectorTooLong()
	{
		throw new InvalidOperationException("vector too long");
	}
}

namespace CrtImplementationDetails
{
	internal enum Progress { NotStarted }

	internal class ThisModule { }

	internal class ModuleLoadException : Exception
	{
		public ModuleLoadException(string message) : base(message) { }

		public ModuleLoadException(string message, Exception inner) : base(message, inner) { }
	}

	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public Exception NestedException;

		public ModuleLoadExceptionHandlerException(string message, Exception inner, Exception nested) : base(message, inner)
		{
			NestedException = nested;
		}
	}

	internal class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal void AddHandler(EventHandler handler)
		{
			AppDomain.CurrentDomain.ProcessExit += handler;
		}
	}

	// holds the module's GCHandle as an int
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct LanguageSupport { }
}

// holds a GCHandle as an int
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct gcroot { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID { }

internal struct _EXCEPTION_POINTERS { }
internal struct EHExceptionRecord { }
internal struct _s__ThrowInfo { }
internal struct __std_exception_data { }

internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

namespace std
{
	internal struct ah { } internal struct NativeString { } internal struct RPSPointVector { } internal struct RPSPointAllocator { }
	internal struct UIntVector { } internal struct bl { } internal struct UIntAllocator { } internal struct bw { } internal struct bz { }
	internal struct BitIterator { }
}

namespace TooN
{
	internal struct w { } internal struct af { } internal struct ai { } internal struct ak { } internal struct al { }
	internal struct am { } internal struct Matrix3x3 { } internal struct au { } internal struct av { } internal struct aw { }
	internal struct Vector3 { } internal struct q { } internal struct u { } internal struct Matrix2x2 { } internal struct LU3 { }
	internal struct VectorSlice { } internal struct bs { } internal struct bt { } internal struct br { }
}

namespace TooN.Internal
{
	internal struct ag { } internal struct ad { } internal struct bc { } internal struct bd { } internal struct ax { } internal struct bv { }
}

namespace TooN.RowMajor
{
	internal struct ac { } internal struct ab { }
}
