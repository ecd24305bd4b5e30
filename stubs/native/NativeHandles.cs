// Stand-in for the native handle slots of the C++/CLI module: each holds one 64-bit value,
// a GCHandle (list handles) or an opaque kernel pointer (PointHandle).
internal struct IntListHandle { internal long value; }
internal struct PointListHandle { internal long value; }
internal struct PointHandle { internal long value; }
