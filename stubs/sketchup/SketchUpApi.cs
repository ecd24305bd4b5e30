// Stand-in for the SketchUp C SDK (third party, not available here): the model ref (hb), the
// geometry input ref (hf), material refs (IntPtr) and the calls the .skp writer and reader make.
// It keeps faces (outer and inner loops of points, front material) and materials (name, colour)
// and saves or loads them as a plain text file ("SKP-STANDIN 1"). It cannot read or write the
// proprietary .skp format: loading any other file answers SU_ERROR_SERIALIZATION, as the SDK does
// for a file it cannot parse.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia;

/// <summary>SUModelRef.</summary>
public struct hb { internal IntPtr ptr; }

/// <summary>SUGeometryInputRef.</summary>
public struct hf { internal IntPtr ptr; }

public static unsafe class SketchUpApi
{
    public const int SU_ERROR_NONE = 0;
    public const int SU_ERROR_NULL_POINTER_INPUT = 1;
    public const int SU_ERROR_INVALID_INPUT = 2;
    public const int SU_ERROR_SERIALIZATION = 7;
    public const int SU_ERROR_OUT_OF_RANGE = 8;
    private const string Header = "SKP-STANDIN 1";

    private sealed class Material { internal string name = ""; internal Color color = Color.White; }
    private sealed class Face { internal List<Ge3dPoint[]> loops = new List<Ge3dPoint[]>(); internal Material material; }
    private sealed class Model { internal List<Face> faces = new List<Face>(); internal List<Material> materials = new List<Material>(); }
    private sealed class InputFace { internal List<int[]> loops = new List<int[]>(); internal Material material; }
    private sealed class Input { internal List<Ge3dPoint> vertices = new List<Ge3dPoint>(); internal List<InputFace> faces = new List<InputFace>(); }

    private static IntPtr New(object o) { return GCHandle.ToIntPtr(GCHandle.Alloc(o)); }
    private static T Get<T>(IntPtr p) where T : class { return p != IntPtr.Zero ? GCHandle.FromIntPtr(p).Target as T : null; }
    private static void Free(IntPtr p) { if (p != IntPtr.Zero) GCHandle.FromIntPtr(p).Free(); }

    public static int SUModelCreate(hb* model)
    {
        if (model == null) return SU_ERROR_NULL_POINTER_INPUT;
        model->ptr = New(new Model());
        return SU_ERROR_NONE;
    }

    public static int SUModelCreateFromFile(hb* model, string path)
    {
        if (model == null || path == null) return SU_ERROR_NULL_POINTER_INPUT;
        Model m = new Model();
        try
        {
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0] != Header) return SU_ERROR_SERIALIZATION;
            Face face = null;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] t = lines[i].Split(new[] { ' ' }, 3);
                if (t[0] == "m")
                {
                    Material mat = new Material();
                    mat.color = Color.FromArgb(int.Parse(t[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    mat.name = t.Length > 2 ? t[2] : "";
                    m.materials.Add(mat);
                }
                else if (t[0] == "f")
                {
                    face = new Face();
                    int index = int.Parse(t[1], CultureInfo.InvariantCulture);
                    face.material = index >= 0 ? m.materials[index] : null;
                    m.faces.Add(face);
                }
                else if (t[0] == "l" && face != null)
                {
                    string[] v = lines[i].Split(' ');
                    Ge3dPoint[] loop = new Ge3dPoint[int.Parse(v[1], CultureInfo.InvariantCulture)];
                    for (int k = 0; k < loop.Length; k++)
                    {
                        loop[k] = new Ge3dPoint(double.Parse(v[2 + 3 * k], CultureInfo.InvariantCulture),
                            double.Parse(v[3 + 3 * k], CultureInfo.InvariantCulture), double.Parse(v[4 + 3 * k], CultureInfo.InvariantCulture));
                    }
                    face.loops.Add(loop);
                }
                else if (lines[i].Length > 0)
                {
                    return SU_ERROR_SERIALIZATION;
                }
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
        {
            return SU_ERROR_SERIALIZATION;
        }
        model->ptr = New(m);
        return SU_ERROR_NONE;
    }

    public static int SUModelSaveToFile(hb model, string path)
    {
        Model m = Get<Model>(model.ptr);
        if (m == null || path == null) return SU_ERROR_NULL_POINTER_INPUT;
        // A path that cannot be written throws an exception out of the StreamWriter here. The
        // SDK's C call cannot throw; it answers with an error code.
        using (StreamWriter w = new StreamWriter(path))
        {
            w.WriteLine(Header);
            foreach (Material mat in m.materials)
            {
                w.WriteLine("m " + mat.color.ToArgb().ToString("x8", CultureInfo.InvariantCulture) + " " + mat.name);
            }
            foreach (Face face in m.faces)
            {
                w.WriteLine("f " + (face.material != null ? m.materials.IndexOf(face.material) : -1).ToString(CultureInfo.InvariantCulture));
                foreach (Ge3dPoint[] loop in face.loops)
                {
                    w.Write("l " + loop.Length.ToString(CultureInfo.InvariantCulture));
                    foreach (Ge3dPoint p in loop)
                    {
                        w.Write(" " + p.x.ToString("R", CultureInfo.InvariantCulture) + " " + p.y.ToString("R", CultureInfo.InvariantCulture) + " " + p.z.ToString("R", CultureInfo.InvariantCulture));
                    }
                    w.WriteLine();
                }
            }
        }
        return SU_ERROR_NONE;
    }

    public static int SUModelRelease(hb* model)
    {
        if (model == null) return SU_ERROR_NULL_POINTER_INPUT;
        Free(model->ptr);
        model->ptr = IntPtr.Zero;
        return SU_ERROR_NONE;
    }

    /// <summary>Adds a material to the model; the model then owns it.</summary>
    public static int SUModelAddMaterial(hb model, IntPtr material)
    {
        Model m = Get<Model>(model.ptr);
        Material mat = Get<Material>(material);
        if (m == null || mat == null) return SU_ERROR_NULL_POINTER_INPUT;
        if (!m.materials.Contains(mat)) m.materials.Add(mat);
        return SU_ERROR_NONE;
    }

    /// <summary>SUEntitiesFill on the model's entities: the input's faces become model faces.</summary>
    public static int SUModelFill(hb model, hf input)
    {
        Model m = Get<Model>(model.ptr);
        Input g = Get<Input>(input.ptr);
        if (m == null || g == null) return SU_ERROR_NULL_POINTER_INPUT;
        // Faces go in exactly as the input lists them, each taking the points its vertex indices
        // name. Nothing is welded or merged, and there is no weld flag such as the SDK's
        // SUEntitiesFill takes.
        foreach (InputFace f in g.faces)
        {
            Face face = new Face();
            face.material = f.material;
            if (f.material != null && !m.materials.Contains(f.material)) m.materials.Add(f.material);
            foreach (int[] loop in f.loops)
            {
                Ge3dPoint[] points = new Ge3dPoint[loop.Length];
                for (int i = 0; i < loop.Length; i++) points[i] = g.vertices[loop[i]];
                face.loops.Add(points);
            }
            m.faces.Add(face);
        }
        return SU_ERROR_NONE;
    }

    public static int SUModelGetNumFaces(hb model, int* count)
    {
        Model m = Get<Model>(model.ptr);
        if (m == null || count == null) return SU_ERROR_NULL_POINTER_INPUT;
        *count = m.faces.Count;
        return SU_ERROR_NONE;
    }

    /// <summary>The loops of a face, outer loop first.</summary>
    public static int SUModelGetFaceLoops(hb model, int face, List<Ge3dPoint[]> loops)
    {
        Model m = Get<Model>(model.ptr);
        if (m == null || loops == null) return SU_ERROR_NULL_POINTER_INPUT;
        if (face < 0 || face >= m.faces.Count) return SU_ERROR_OUT_OF_RANGE;
        loops.AddRange(m.faces[face].loops);
        return SU_ERROR_NONE;
    }

    /// <summary>The front material of a face (IntPtr.Zero when it has none).</summary>
    public static int SUModelGetFaceMaterial(hb model, int face, IntPtr* material)
    {
        Model m = Get<Model>(model.ptr);
        if (m == null || material == null) return SU_ERROR_NULL_POINTER_INPUT;
        if (face < 0 || face >= m.faces.Count) return SU_ERROR_OUT_OF_RANGE;
        // A face without a material gives IntPtr.Zero together with SU_ERROR_NONE. The SDK's
        // SUFaceGetFrontMaterial answers SU_ERROR_NO_DATA in that case. Each call here also
        // allocates a new handle for the material.
        Material mat = m.faces[face].material;
        *material = mat != null ? New(mat) : IntPtr.Zero;
        return SU_ERROR_NONE;
    }

    public static int SUGeometryInputCreate(hf* input)
    {
        if (input == null) return SU_ERROR_NULL_POINTER_INPUT;
        input->ptr = New(new Input());
        return SU_ERROR_NONE;
    }

    public static int SUGeometryInputRelease(hf* input)
    {
        if (input == null) return SU_ERROR_NULL_POINTER_INPUT;
        Free(input->ptr);
        input->ptr = IntPtr.Zero;
        return SU_ERROR_NONE;
    }

    public static int SUGeometryInputAddVertex(hf input, Ge3dPoint point)
    {
        Input g = Get<Input>(input.ptr);
        if (g == null) return SU_ERROR_NULL_POINTER_INPUT;
        g.vertices.Add(point);
        return SU_ERROR_NONE;
    }

    /// <summary>Adds a face whose outer loop runs through the given vertex indices.</summary>
    public static int SUGeometryInputAddFace(hf input, int[] outerLoop, int* faceIndex)
    {
        Input g = Get<Input>(input.ptr);
        if (g == null || outerLoop == null) return SU_ERROR_NULL_POINTER_INPUT;
        if (outerLoop.Length < 3) return SU_ERROR_INVALID_INPUT;
        foreach (int i in outerLoop) if (i < 0 || i >= g.vertices.Count) return SU_ERROR_OUT_OF_RANGE;
        InputFace f = new InputFace();
        f.loops.Add(outerLoop);
        g.faces.Add(f);
        if (faceIndex != null) *faceIndex = g.faces.Count - 1;
        return SU_ERROR_NONE;
    }

    public static int SUGeometryInputFaceAddInnerLoop(hf input, int faceIndex, int[] loop)
    {
        Input g = Get<Input>(input.ptr);
        if (g == null || loop == null) return SU_ERROR_NULL_POINTER_INPUT;
        if (faceIndex < 0 || faceIndex >= g.faces.Count) return SU_ERROR_OUT_OF_RANGE;
        if (loop.Length < 3) return SU_ERROR_INVALID_INPUT;
        foreach (int i in loop) if (i < 0 || i >= g.vertices.Count) return SU_ERROR_OUT_OF_RANGE;
        g.faces[faceIndex].loops.Add(loop);
        return SU_ERROR_NONE;
    }

    public static int SUGeometryInputFaceSetFrontMaterial(hf input, int faceIndex, IntPtr material)
    {
        Input g = Get<Input>(input.ptr);
        if (g == null) return SU_ERROR_NULL_POINTER_INPUT;
        if (faceIndex < 0 || faceIndex >= g.faces.Count) return SU_ERROR_OUT_OF_RANGE;
        g.faces[faceIndex].material = Get<Material>(material);
        return SU_ERROR_NONE;
    }

    public static int SUMaterialCreate(IntPtr* material)
    {
        if (material == null) return SU_ERROR_NULL_POINTER_INPUT;
        *material = New(new Material());
        return SU_ERROR_NONE;
    }

    /// <summary>Frees a material ref (the material itself lives on while a model or face holds it).</summary>
    public static int SUMaterialRelease(IntPtr* material)
    {
        if (material == null) return SU_ERROR_NULL_POINTER_INPUT;
        Free(*material);
        *material = IntPtr.Zero;
        return SU_ERROR_NONE;
    }

    public static int SUMaterialSetName(IntPtr material, string name)
    {
        Material mat = Get<Material>(material);
        if (mat == null || name == null) return SU_ERROR_NULL_POINTER_INPUT;
        // Line breaks in the name become spaces, which the SDK does not do. Without this, a name
        // containing a break would split its "m" line in the saved text file, and loading that
        // file would fail with SU_ERROR_SERIALIZATION.
        mat.name = name.Replace('\n', ' ').Replace('\r', ' ');
        return SU_ERROR_NONE;
    }

    public static int SUMaterialGetName(IntPtr material, out string name)
    {
        Material mat = Get<Material>(material);
        name = mat != null ? mat.name : null;
        return mat != null ? SU_ERROR_NONE : SU_ERROR_NULL_POINTER_INPUT;
    }

    public static int SUMaterialSetColor(IntPtr material, Color color)
    {
        Material mat = Get<Material>(material);
        if (mat == null) return SU_ERROR_NULL_POINTER_INPUT;
        mat.color = color;
        return SU_ERROR_NONE;
    }

    public static int SUMaterialGetColor(IntPtr material, out Color color)
    {
        Material mat = Get<Material>(material);
        color = mat != null ? mat.color : Color.Empty;
        return mat != null ? SU_ERROR_NONE : SU_ERROR_NULL_POINTER_INPUT;
    }
}
