using System.Runtime.InteropServices;

// The native C++ object types that the wrappers and Module1 point at; NativeMethods lays out their contents.

[StructLayout(LayoutKind.Sequential, Size = 128)]
internal struct gridFitter { }

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct RPSPointFitter { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct arcPathFinder { }

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct calGridEvaluator
{
    internal struct calGridParams { }
}

[StructLayout(LayoutKind.Sequential, Size = 256)]
internal struct bestFitPlaneFitter { }

[StructLayout(LayoutKind.Sequential, Size = 56)]
internal struct headPlanner { }

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct RPSPoint { }

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct sphereFitter { }

internal struct zoomFitter { }

internal struct piecewiseLinearFitterNative { }
