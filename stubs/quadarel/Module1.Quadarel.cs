// Stand-in for the QUADAREL mesh-wrapping library (native, behind Module1): a voxel wrap.
// Triangles are made thick (cells whose centre lies within max(thickness/2, half a cell
// diagonal) of a triangle), the enclosed cells are filled from outside, holes are cut, shells
// added, and the boundary faces of the resulting cells come out as triangles. Failures answer
// as the library does: a null block or false, with the WrapStatus code in *status when known
// (20 = out of memory); a progress callback that answers Stop has already written 22 there.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia;

internal partial class Module1
{
    private const long QuadarelMaxCells = 1L << 26;

    private sealed class QuadarelTriangles
    {
        internal readonly List<double> corners = new List<double>();
    }

    private sealed class QuadarelVoxel
    {
        internal double pixel, ox, oy, oz;
        internal int nx, ny, nz;
        internal bool[][] layers;
    }

    private sealed class QuadarelRegion
    {
        internal QuadarelVoxel grid;
        internal bool[] cells;
        internal List<double> triangles;
    }

    private static long QuadarelNewHandle(object target)
    {
        return GCHandle.ToIntPtr(GCHandle.Alloc(target)).ToInt64();
    }

    private static T QuadarelTarget<T>(long handle) where T : class
    {
        return handle != 0L ? GCHandle.FromIntPtr(new IntPtr(handle)).Target as T : null;
    }

    private static void QuadarelFreeHandle(long handle)
    {
        if (handle != 0L) GCHandle.FromIntPtr(new IntPtr(handle)).Free();
    }

    /// <summary>Creates an empty set of triangles.</summary>
    internal unsafe static void* an()
    {
        fg* set = (fg*)c((ulong)sizeof(fg));
        set->handle = QuadarelNewHandle(new QuadarelTriangles());
        return set;
    }

    /// <summary>
    /// Adds the faces of a face set to a set of triangles (polygons as fans). The options (texture,
    /// shell) change nothing in a voxel wrap.
    /// </summary>
    internal unsafe static void a(Gb3dIndexedFaceSet faceSet, fg* set, [MarshalAs(UnmanagedType.U1)] bool firstOption, [MarshalAs(UnmanagedType.U1)] bool secondOption)
    {
        QuadarelTriangles triangles = QuadarelTarget<QuadarelTriangles>(set->handle);
        Ge3dIndexedFaceSet geometry = faceSet != null ? faceSet.geometry as Ge3dIndexedFaceSet : null;
        if (triangles == null || geometry == null || geometry.points == null || geometry.indexPoints == null) return;
        Ge3dPoint[] points = geometry.points;
        foreach (int[] face in geometry.indexPoints)
        {
            for (int i = 1; i + 1 < face.Length; i++)
            {
                foreach (int k in new int[] { face[0], face[i], face[i + 1] })
                {
                    triangles.corners.Add(points[k].x);
                    triangles.corners.Add(points[k].y);
                    triangles.corners.Add(points[k].z);
                }
            }
        }
    }

    internal unsafe static void release_Quadarel_Triangles(fg* set)
    {
        if (set == null) return;
        QuadarelFreeHandle(set->handle);
        c(set);
    }

    /// <summary>
    /// Builds one voxel grid over all given sets (layer 0 body, 1 shells, 2 holes; shells and holes
    /// may be null). Null when the body has no triangles, the pixel width is not positive, the grid
    /// is too large, or the progress callback stops the run.
    /// </summary>
    internal unsafe static LayoutBlock136* create_Quadarel_TrianglesVoxel(fg* body, fg* shells, fg* holes, double pixelWidth, double thickness, delegate*<double, void*, j> progress, void* status)
    {
        QuadarelTriangles[] sets = new QuadarelTriangles[3];
        sets[0] = body != null ? QuadarelTarget<QuadarelTriangles>(body->handle) : null;
        sets[1] = shells != null ? QuadarelTarget<QuadarelTriangles>(shells->handle) : null;
        sets[2] = holes != null ? QuadarelTarget<QuadarelTriangles>(holes->handle) : null;
        if (sets[0] == null || sets[0].corners.Count == 0 || !(pixelWidth > 0.0)) return null;
        double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
        double[] max = { double.MinValue, double.MinValue, double.MinValue };
        int total = 0;
        foreach (QuadarelTriangles set in sets)
        {
            if (set == null) continue;
            total += set.corners.Count / 9;
            for (int i = 0; i < set.corners.Count; i++)
            {
                min[i % 3] = Math.Min(min[i % 3], set.corners[i]);
                max[i % 3] = Math.Max(max[i % 3], set.corners[i]);
            }
        }
        double radius = Math.Max(thickness * 0.5, pixelWidth * 0.8660254037844386);
        double margin = radius + pixelWidth;
        QuadarelVoxel grid = new QuadarelVoxel();
        grid.pixel = pixelWidth;
        grid.ox = min[0] - margin;
        grid.oy = min[1] - margin;
        grid.oz = min[2] - margin;
        double sx = Math.Ceiling((max[0] - min[0] + 2 * margin) / pixelWidth) + 1;
        double sy = Math.Ceiling((max[1] - min[1] + 2 * margin) / pixelWidth) + 1;
        double sz = Math.Ceiling((max[2] - min[2] + 2 * margin) / pixelWidth) + 1;
        if (!(sx * sy * sz <= QuadarelMaxCells))
        {
            *(sbyte*)status = 20;
            return null;
        }
        grid.nx = (int)sx;
        grid.ny = (int)sy;
        grid.nz = (int)sz;
        grid.layers = new bool[3][];
        int done = 0;
        for (int layer = 0; layer < 3; layer++)
        {
            if (sets[layer] == null) continue;
            bool[] cells = grid.layers[layer] = new bool[grid.nx * grid.ny * grid.nz];
            List<double> t = sets[layer].corners;
            for (int i = 0; i < t.Count; i += 9)
            {
                QuadarelMarkTriangle(grid, cells, t, i, radius);
                if (++done % 256 == 0 && progress != null && progress(100.0 * done / total, status) == j.Stop) return null;
            }
        }
        if (progress != null && progress(100.0, status) == j.Stop) return null;
        LayoutBlock136* block = (LayoutBlock136*)c((ulong)sizeof(LayoutBlock136));
        *block = default(LayoutBlock136);
        block->handle = QuadarelNewHandle(grid);
        return block;
    }

    private static void QuadarelMarkTriangle(QuadarelVoxel g, bool[] cells, List<double> t, int i, double radius)
    {
        double[] a = { t[i], t[i + 1], t[i + 2] }, b = { t[i + 3], t[i + 4], t[i + 5] }, cc = { t[i + 6], t[i + 7], t[i + 8] };
        double[] o = { g.ox, g.oy, g.oz };
        int[] n = { g.nx, g.ny, g.nz };
        int[] lo = new int[3], hi = new int[3];
        for (int k = 0; k < 3; k++)
        {
            double mn = Math.Min(a[k], Math.Min(b[k], cc[k])) - radius, mx = Math.Max(a[k], Math.Max(b[k], cc[k])) + radius;
            lo[k] = Math.Max(0, (int)Math.Floor((mn - o[k]) / g.pixel - 0.5));
            hi[k] = Math.Min(n[k] - 1, (int)Math.Ceiling((mx - o[k]) / g.pixel - 0.5));
        }
        double r2 = radius * radius;
        double[] p = new double[3];
        for (int z = lo[2]; z <= hi[2]; z++)
            for (int y = lo[1]; y <= hi[1]; y++)
                for (int x = lo[0]; x <= hi[0]; x++)
                {
                    p[0] = o[0] + (x + 0.5) * g.pixel;
                    p[1] = o[1] + (y + 0.5) * g.pixel;
                    p[2] = o[2] + (z + 0.5) * g.pixel;
                    if (QuadarelDistance2(p, a, b, cc) <= r2) cells[(z * g.ny + y) * g.nx + x] = true;
                }
    }

    /// <summary>Squared distance from p to the triangle abc (closest point by Voronoi regions).</summary>
    private static double QuadarelDistance2(double[] p, double[] a, double[] b, double[] c)
    {
        double[] ab = new double[3], ac = new double[3], ap = new double[3], q = new double[3];
        for (int k = 0; k < 3; k++) { ab[k] = b[k] - a[k]; ac[k] = c[k] - a[k]; ap[k] = p[k] - a[k]; }
        double d1 = QuadarelDot(ab, ap), d2 = QuadarelDot(ac, ap);
        double v, w;
        if (d1 <= 0 && d2 <= 0) { v = 0; w = 0; }
        else
        {
            double[] bp = { p[0] - b[0], p[1] - b[1], p[2] - b[2] }, cp = { p[0] - c[0], p[1] - c[1], p[2] - c[2] };
            double d3 = QuadarelDot(ab, bp), d4 = QuadarelDot(ac, bp), d5 = QuadarelDot(ab, cp), d6 = QuadarelDot(ac, cp);
            double vc = d1 * d4 - d3 * d2, vb = d5 * d2 - d1 * d6, va = d3 * d6 - d5 * d4;
            if (d3 >= 0 && d4 <= d3) { v = 1; w = 0; }
            else if (d6 >= 0 && d5 <= d6) { v = 0; w = 1; }
            else if (vc <= 0 && d1 >= 0 && d3 <= 0) { v = d1 / (d1 - d3); w = 0; }
            else if (vb <= 0 && d2 >= 0 && d6 <= 0) { v = 0; w = d2 / (d2 - d6); }
            else if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) { w = (d4 - d3) / ((d4 - d3) + (d5 - d6)); v = 1 - w; }
            else
            {
                double denom = va + vb + vc;
                if (denom == 0) { v = 0; w = 0; }
                else { v = vb / denom; w = vc / denom; }
            }
        }
        double s = 0;
        for (int k = 0; k < 3; k++)
        {
            q[k] = a[k] + ab[k] * v + ac[k] * w - p[k];
            s += q[k] * q[k];
        }
        return s;
    }

    private static double QuadarelDot(double[] u, double[] v)
    {
        return u[0] * v[0] + u[1] * v[1] + u[2] * v[2];
    }

    /// <summary>The cells of one layer as a region. Null when the layer holds no cell.</summary>
    internal unsafe static NativeOctree* convert_Quadarel_Octree(LayoutBlock136* voxel, int layer, delegate*<double, void*, j> progress, void* status)
    {
        QuadarelVoxel grid = voxel != null ? QuadarelTarget<QuadarelVoxel>(voxel->handle) : null;
        if (grid == null || layer < 0 || layer > 2 || grid.layers[layer] == null) return null;
        bool[] cells = (bool[])grid.layers[layer].Clone();
        if (Array.IndexOf(cells, true) < 0) return null;
        if (progress != null && progress(100.0, status) == j.Stop) return null;
        QuadarelRegion region = new QuadarelRegion();
        region.grid = grid;
        region.cells = cells;
        NativeOctree* tree = (NativeOctree*)c((ulong)sizeof(NativeOctree));
        tree->handle = QuadarelNewHandle(region);
        return tree;
    }

    /// <summary>Fills every cell that cannot be reached from outside through free cells (6-neighbours).</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool turnInnerWhitePixelsBlack_Quadarel(NativeOctree* tree, delegate*<double, void*, j> progress, void* status)
    {
        QuadarelRegion region = tree != null ? QuadarelTarget<QuadarelRegion>(tree->handle) : null;
        if (region == null) return false;
        QuadarelVoxel g = region.grid;
        bool[] cells = region.cells;
        bool[] outside = new bool[cells.Length];
        Stack<int> stack = new Stack<int>();
        stack.Push(0);
        outside[0] = true;
        int plane = g.nx * g.ny, visited = 0;
        while (stack.Count > 0)
        {
            int index = stack.Pop();
            int x = index % g.nx, y = (index / g.nx) % g.ny, z = index / plane;
            if (x > 0) QuadarelVisit(index - 1, cells, outside, stack);
            if (x < g.nx - 1) QuadarelVisit(index + 1, cells, outside, stack);
            if (y > 0) QuadarelVisit(index - g.nx, cells, outside, stack);
            if (y < g.ny - 1) QuadarelVisit(index + g.nx, cells, outside, stack);
            if (z > 0) QuadarelVisit(index - plane, cells, outside, stack);
            if (z < g.nz - 1) QuadarelVisit(index + plane, cells, outside, stack);
            if (++visited % 1000000 == 0 && progress != null && progress(100.0 * visited / cells.Length, status) == j.Stop) return false;
        }
        for (int i = 0; i < cells.Length; i++) cells[i] = !outside[i];
        return progress == null || progress(100.0, status) != j.Stop;
    }

    private static void QuadarelVisit(int index, bool[] cells, bool[] outside, Stack<int> stack)
    {
        if (!cells[index] && !outside[index])
        {
            outside[index] = true;
            stack.Push(index);
        }
    }

    /// <summary>Removes the hole's cells from the body.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool subtractHoleFromBody_Quadarel(NativeOctree* body, NativeOctree* hole)
    {
        QuadarelRegion b = body != null ? QuadarelTarget<QuadarelRegion>(body->handle) : null;
        QuadarelRegion h = hole != null ? QuadarelTarget<QuadarelRegion>(hole->handle) : null;
        if (b == null || h == null || b.grid != h.grid) return false;
        for (int i = 0; i < b.cells.Length; i++) if (h.cells[i]) b.cells[i] = false;
        return true;
    }

    /// <summary>Adds the other region's cells to the body.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool unite_Quadarel_Octree(NativeOctree* body, NativeOctree* other)
    {
        QuadarelRegion b = body != null ? QuadarelTarget<QuadarelRegion>(body->handle) : null;
        QuadarelRegion o = other != null ? QuadarelTarget<QuadarelRegion>(other->handle) : null;
        if (b == null || o == null || b.grid != o.grid) return false;
        for (int i = 0; i < b.cells.Length; i++) if (o.cells[i]) b.cells[i] = true;
        return true;
    }

    /// <summary>
    /// Makes two outward-facing triangles for each cell face between the region and free space,
    /// and hands each cell to boxOutput (88-byte record: min x,y,z then max x,y,z as doubles).
    /// Returns the triangle count, -1 on failure or stop.
    /// </summary>
    internal unsafe static int makeWrappingTriangles_Quadarel(NativeOctree* tree, delegate*<int, LayoutBlock88*, void*, void> boxOutput, void* context, delegate*<double, void*, j> progress, void* status)
    {
        QuadarelRegion region = tree != null ? QuadarelTarget<QuadarelRegion>(tree->handle) : null;
        if (region == null) return -1;
        QuadarelVoxel g = region.grid;
        List<double> result = new List<double>();
        int[] n = { g.nx, g.ny, g.nz };
        double[] o = { g.ox, g.oy, g.oz };
        int[] cell = new int[3];
        int boxes = 0;
        LayoutBlock88 box;
        double* bounds = (double*)&box;
        for (cell[2] = 0; cell[2] < g.nz; cell[2]++)
        {
            for (cell[1] = 0; cell[1] < g.ny; cell[1]++)
                for (cell[0] = 0; cell[0] < g.nx; cell[0]++)
                {
                    if (!region.cells[(cell[2] * g.ny + cell[1]) * g.nx + cell[0]]) continue;
                    if (boxOutput != null)
                    {
                        box = default(LayoutBlock88);
                        for (int k = 0; k < 3; k++)
                        {
                            bounds[k] = o[k] + cell[k] * g.pixel;
                            bounds[k + 3] = bounds[k] + g.pixel;
                        }
                        boxOutput(boxes++, &box, context);
                    }
                    for (int axis = 0; axis < 3; axis++)
                        for (int side = 0; side < 2; side++)
                        {
                            int neighbour = cell[axis] + (side == 0 ? -1 : 1);
                            if (neighbour >= 0 && neighbour < n[axis])
                            {
                                int save = cell[axis];
                                cell[axis] = neighbour;
                                bool filled = region.cells[(cell[2] * g.ny + cell[1]) * g.nx + cell[0]];
                                cell[axis] = save;
                                if (filled) continue;
                            }
                            QuadarelAddFace(result, g, o, cell, axis, side);
                        }
                }
            if (progress != null && progress(100.0 * (cell[2] + 1) / g.nz, status) == j.Stop) return -1;
        }
        region.triangles = result;
        return result.Count / 9;
    }

    private static void QuadarelAddFace(List<double> result, QuadarelVoxel g, double[] o, int[] cell, int axis, int side)
    {
        int b = (axis + 1) % 3, c2 = (axis + 2) % 3;
        // Corners in the (b, c) plane; counter-clockwise seen from outside.
        int[,] uv = side == 1 ? new int[,] { { 0, 0 }, { 1, 0 }, { 1, 1 }, { 0, 1 } } : new int[,] { { 0, 0 }, { 0, 1 }, { 1, 1 }, { 1, 0 } };
        double[][] corner = new double[4][];
        for (int i = 0; i < 4; i++)
        {
            corner[i] = new double[3];
            corner[i][axis] = o[axis] + (cell[axis] + side) * g.pixel;
            corner[i][b] = o[b] + (cell[b] + uv[i, 0]) * g.pixel;
            corner[i][c2] = o[c2] + (cell[c2] + uv[i, 1]) * g.pixel;
        }
        foreach (int i in new int[] { 0, 1, 2, 0, 2, 3 }) result.AddRange(corner[i]);
    }

    /// <summary>Copies the three corners (9 doubles) of a triangle made by makeWrappingTriangles.</summary>
    internal unsafe static void get_Quadarel_Triangle(NativeOctree* tree, int index, double* corners)
    {
        QuadarelRegion region = QuadarelTarget<QuadarelRegion>(tree->handle);
        for (int k = 0; k < 9; k++) corners[k] = region.triangles[index * 9 + k];
    }

    internal unsafe static void release_Quadarel_TrianglesVoxel(LayoutBlock136* voxel)
    {
        if (voxel == null) return;
        QuadarelFreeHandle(voxel->handle);
        c(voxel);
    }

    internal unsafe static void release_Quadarel_Octree(NativeOctree* tree)
    {
        if (tree == null) return;
        QuadarelFreeHandle(tree->handle);
        c(tree);
    }
}
