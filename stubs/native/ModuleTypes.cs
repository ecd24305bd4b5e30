// Stand-in for small types of the C++/CLI module: the progress answers of the wrapping library (j),
// the threshold answer (m), and the start-up state types (nu, ns, n5) of the mixed-mode loader.

/// <summary>Answer of a progress callback to the native library.</summary>
internal enum j
{
    Continue = 0,
    Stop = 1,
}

/// <summary>Answer of a threshold test.</summary>
internal enum m
{
    WithinLimit = 0,
    Exceeded = 1,
}

/// <summary>A native handle value kept by the loader.</summary>
internal struct nu { internal long value; }

/// <summary>Native start-up state of the loader (0 = not started).</summary>
internal enum ns
{
    Uninitialized = 0,
    Initializing = 1,
    Initialized = 2,
}

/// <summary>Marker type: its module is the one whose metadata tokens the loader resolves.</summary>
internal sealed class n5 { }
