/*
 * Tests text readers and file exporters: the s-expression parser and the literal reader built on
 * Lisp objects, system variables filled from keyed pairs and kept across a model save, the
 * shrink-wrap mesher, the .skp export and import, and the scene-graph archive and FBX export. Wrap
 * runs a DoWrap into a memory stream and decodes its output as a count followed by triangles of
 * three points. ClosedVolume checks that those triangles close up with consistent winding and sums
 * their volume. ExportAndLoadAreas writes one entity to a temporary file and reads it back to
 * measure the loaded faces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Dramelia;
using Dramelia.Lisp;
using Dramelia.Quadarel;
using Dramelia.SG;
using Dramelia.SketchUp;
using Dramelia.StPL;
using Xunit;

namespace Dramelia.Tests
{
    public class ReaderAndExportTests
    {
        /// <summary>
        /// Casts to LispList and flattens it so elements can be indexed; a non-list argument throws
        /// InvalidCastException.
        /// </summary>
        static List<LispObject> Items(LispObject list)
        {
            return ((LispList)list).ToList();
        }

        [Fact]
        public void LispTextReadsIntoObjectsAndSystemVariables()
        {
            // Nine items: an integer, a double, a string with a doubled quote, a symbol, a quoted
            // symbol that reads as (quote bar), a dotted pair, true, nil and a brace point
            // literal.
            LispObject o = LispParser.ParseString("(1 -2.5 \"a\"\"b\" foo 'bar (x . 3) true nil {3 @ 4})");
            List<LispObject> items = Items(o);
            Assert.Equal(9, items.Count);
            Assert.Equal(1, ((LispInteger)items[0]).value);
            Assert.Equal(-2.5, ((LispDouble)items[1]).value);
            Assert.True(items[2].isString());
            Assert.Equal("a\"b", items[2].ToString());
            Assert.True(items[3].isSymbol());
            Assert.Equal("foo", items[3].ToString());
            Assert.Equal(new[] { "quote", "bar" }, Items(items[4]).Select(e => e.ToString()).ToArray());
            LispCons pair = (LispCons)items[5];
            Assert.Equal("x", pair.head.ToString());
            Assert.Equal(3, ((LispInteger)pair.tail).value);
            Assert.Same(LispBoolean.True, items[6]);
            Assert.Same(LispNil.NullList, items[7]);
            // The brace form {3 @ 4} reads as a 2D point.
            Assert.Equal(new Ge2dPoint(3, 4), (Ge2dPoint)(Lisp2dPoint)items[8]);

            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbSystemVariable vars = new GbSystemVariable(model);
            // Each pair is a key and a value, and the kind of value (integer, double, string, 2D
            // point, boolean, 3D point literal) decides which typed getter returns it. A null
            // second argument applies no key filter.
            vars.fromLispList((LispList)LispParser.ParseString("((7 . 42) (8 . 0.25) (9 . \"oak\") (10 . {1 @ 2}) (11 . true) (12 . {Ge3dPoint x: 1 y: 2 z: 3}))"), null);
            Assert.Equal(42, vars.getInt32(7));
            Assert.Equal(0.25, vars.getDouble(8));
            Assert.Equal("oak", vars.getString(9));
            Assert.Equal(new Ge2dPoint(1, 2), vars.get2dPoint(10));
            Assert.True(vars.getBoolean(11));
            Assert.Equal(new Ge3dPoint(1, 2, 3), vars.get3dPoint(12));

            // Values set on the model itself are what SaveAndLoad carries across. They are read
            // back under the same keys through the getV accessors.
            model.setValue(7, 42);
            model.setValue(9, "oak");
            model.setValue(12, new Ge3dPoint(1, 2, 3));
            GbModel loaded = ModelTests.SaveAndLoad(model);
            Assert.Equal(42, loaded.getVInt32(7));
            Assert.Equal("oak", loaded.getVString(9));
            Assert.Equal(new Ge3dPoint(1, 2, 3), loaded.getV3dPoint(12));
        }

        [Fact]
        public void SExpressionCommentsEndsAndSyntaxErrors()
        {
            // A % comment runs to the end of the line, and the second case shows it also ends at a
            // !, so "%note! 8" gives 8.
            Assert.Equal(7, ((LispInteger)LispParser.ParseString("% note\n7")).value);
            Assert.Equal(8, ((LispInteger)LispParser.ParseString("%note! 8")).value);
            // A bare ! ends the input, giving the empty list, as an empty string does.
            Assert.Same(LispNil.NullList, LispParser.ParseString("! 5"));
            Assert.Same(LispNil.NullList, LispParser.ParseString(""));
            // Upper-case FALSE still reads as the false constant, and "a-1" stays one symbol.
            Assert.Same(LispBoolean.False, LispParser.ParseString("FALSE"));
            Assert.Equal("a-1", LispParser.ParseString("a-1").ToString());
            // square brackets read as parentheses; an unclosed list is closed at the end
            Assert.Equal(2, ((LispList)LispParser.ParseString("[1 2]")).count());
            Assert.Equal(2, ((LispList)LispParser.ParseString("(1 2")).count());
            Assert.Equal(-12, ((LispInteger)LispParser.ParseString("-12")).value);
            // A leading plus sign is accepted, so (+16) holds the integer 16.
            Assert.Equal(16, ((LispInteger)Items(LispParser.ParseString("(+16)"))[0]).value);
            List<LispObject> quoted = Items(LispParser.ParseString("'(1 2)"));
            Assert.Equal("quote", quoted[0].ToString());
            Assert.Equal(2, ((LispList)quoted[1]).count());

            // Each malformed input throws a plain Exception with an exact message: a stray closer,
            // a dotted pair with more than one tail, an unclosed string, an unclosed brace and an
            // unknown # character.
            Assert.Equal("Syntax error", Assert.Throws<Exception>(() => LispParser.ParseString(")")).Message);
            Assert.Equal("Syntax error", Assert.Throws<Exception>(() => LispParser.ParseString("(1 . 2 3)")).Message);
            Assert.Equal("Syntax error unmatched '\"'", Assert.Throws<Exception>(() => LispParser.ParseString("\"abc")).Message);
            Assert.Equal("Syntax error unmatched ${", Assert.Throws<Exception>(() => LispParser.ParseString("{3 @ 4")).Message);
            Assert.Equal("Syntax error#", Assert.Throws<Exception>(() => LispParser.ParseString("#")).Message);
        }

        [Fact]
        public void SystemVariablesTakeOnlyKeyedPairsAndSurviveSaveOfEveryKind()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbSystemVariable vars = new GbSystemVariable(model);
            // The filter array keeps key 8 only, so (7 . 1) is dropped.
            vars.fromLispList((LispList)LispParser.ParseString("((7 . 1) (8 . 2))"), new[] { 8 });
            // A bare atom, a pair with a non-integer key and a pair whose value is nil are all
            // skipped, so only key 11 is stored from this list.
            vars.fromLispList((LispList)LispParser.ParseString("(9 (x . 3) (10 . nil) (11 . 5))"), null);
            Assert.Equal(new[] { 8, 11 }, vars.keys.OrderBy(k => k).ToArray());
            Assert.Equal(2, vars.getInt32(8));

            // Covers each value kind the model store round-trips. 5000000000 is above
            // Int32.MaxValue, so the check shows that a long keeps all 64 bits.
            model.setValue(1, 2.5);
            model.setValue(2, 1.5f);
            model.setValue(3, 5000000000L);
            model.setValue(4, true);
            model.setValue(5, 'q');
            model.setValue(6, (byte)200);
            model.setValue(7, (short)-3);
            model.setValue(8, new Ge2dPoint(-1, 4));
            // The bitmap is compared through one set pixel's ARGB value, because Bitmap has no
            // value equality.
            Bitmap bitmap = new Bitmap(2, 1);
            bitmap.SetPixel(1, 0, Color.FromArgb(255, 10, 20, 30));
            model.setValue(9, bitmap);
            GbModel loaded = ModelTests.SaveAndLoad(model);
            Assert.Equal(2.5, loaded.getVDouble(1));
            Assert.Equal(1.5f, loaded.getVSingle(2));
            Assert.Equal(5000000000L, loaded.getVInt64(3));
            Assert.True(loaded.getVBoolean(4));
            Assert.Equal('q', loaded.getVChar(5));
            Assert.Equal(200, loaded.getVByte(6));
            Assert.Equal(-3, loaded.getVInt16(7));
            Assert.Equal(new Ge2dPoint(-1, 4), loaded.getV2dPoint(8));
            Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), loaded.getVBitmap(9).GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void LiteralTextNumbersPointsAndErrors()
        {
            // LispReader reads a different literal syntax from LispParser: keyword forms such as
            // Point x: y:, @ between numbers for points, radix prefixes such as 16rFF, $ for
            // characters, single-quoted strings and # for symbols.
            LispReader r = new LispReader();
            Assert.Equal(new Ge2dPoint(1, 2), (Ge2dPoint)(Lisp2dPoint)r.ReadString("Point x: 1 y: 2"));
            Assert.Equal(new Ge3dPoint(1, 2, 3), (Ge3dPoint)(Lisp3dPoint)r.ReadString("1 @ 2 @ 3"));
            Assert.Equal(new Ge2dPoint(3, -4), (Ge2dPoint)(Lisp2dPoint)r.ReadString("(3 @ -4)"));
            Assert.Equal(-5, ((LispInteger)r.ReadString("-5")).value);
            Assert.Equal(255, ((LispInteger)r.ReadString("16rFF")).value);
            // The test expects 16 from 16rZ, where no valid digit follows the radix.
            Assert.Equal(16, LispReader.ParseNumberText("16rZ").intValue());
            // An e exponent gives a LispFloat, a d exponent gives a LispDouble, and an integer
            // beyond Int32 range gives a LispLong.
            Assert.Equal(150f, ((LispFloat)r.ReadString("1.5e2")).value);
            Assert.Equal(0.2, ((LispDouble)r.ReadString("2d-1")).value, 12);
            Assert.Equal(3000000000L, ((LispLong)r.ReadString("3000000000")).value);
            Assert.Equal('a', ((LispChar)r.ReadString("$a")).value);
            // Double-quoted text is a comment and is skipped. A doubled single quote inside a
            // string stands for one quote, giving it's.
            Assert.Equal("it's", r.ReadString("\"note\" 'it''s'").ToString());
            Assert.True(r.ReadString("#foo").isSymbol());
            Assert.Equal("at:put:", r.ReadString("#at:put:").ToString());
            Assert.Equal(new Ge2dPoint(3, -4), (Ge2dPoint)(Lisp2dPoint)r.ReadString("#(3 @ -4)"));
            // LispParser returns the empty list object for nil, but this reader returns null.
            Assert.Null(r.ReadString("nil"));
            Assert.Same(LispBoolean.True, r.ReadString("true"));
            // A bracketed list of integers reads as characters by their codes. 300 does not fit in
            // 8 bits and raises the error checked below.
            Assert.Equal(new[] { 'A', 'B' }, ((ItemList<char>)r.ReadString("[65 66]")).ToArray());

            // A packed string literal decodes to raw bytes. The image literal takes its pixel
            // words from such a byte array, and the first pixel is compared as a 32-bit integer.
            Assert.Equal(new byte[] { 65, 66, 67 }, ((LispByteArray)r.ReadString("ByteArray fromPackedString: 'PTIC'")).asBytes());
            LispImage image = (LispImage)r.ReadString("Image extent: 1 @ 1 depth: 32 bitsPerPixel: 32 usingBits: (ByteArray fromPackedString: '?0B@P@@a')");
            Assert.Equal(1, image.width);
            Assert.Equal(unchecked((int)0xFF008040), image[0, 0]);

            Assert.Equal("8-bit integer or right bracket", Assert.Throws<Exception>(() => r.ReadString("[300]")).Message);
            Assert.Equal("unmatched string quote", Assert.Throws<Exception>(() => r.ReadString("'abc")).Message);
            Assert.Equal("unmatched comment quote", Assert.Throws<Exception>(() => r.ReadString("\"abc")).Message);
            Assert.Equal("unknown character", Assert.Throws<Exception>(() => r.ReadString("`")).Message);
            // A radix of 1 is refused, and a radix other than 10 may not carry a decimal point.
            Assert.Equal("INVALID RADIX", Assert.Throws<Exception>(() => r.ReadString("1r0")).Message);
            Assert.Equal("Non-radix 10 numbers may not contain decimal points", Assert.Throws<Exception>(() => r.ReadString("2r1.1")).Message);
        }

        /// <summary>
        /// Bits 0, 1 and 2 of the corner index choose the x, y and z offsets. For example, corner 5
        /// (binary 101) lies at (x0+size, y0, z0+size). The six quads index those corners.
        /// </summary>
        static Gb3dIndexedFaceSet Box(double x0, double y0, double z0, double size)
        {
            Ge3dPoint[] p = new Ge3dPoint[8];
            for (int i = 0; i < 8; i++)
                p[i] = new Ge3dPoint(x0 + (i & 1) * size, y0 + ((i >> 1) & 1) * size, z0 + ((i >> 2) & 1) * size);
            List<int[]> faces = new List<int[]> { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            return new Gb3dIndexedFaceSet(new Ge3dIndexedFaceSet(p, faces, null, null));
        }

        // Runs a wrap; returns the triangles written (three corners each), or null when execute fails.
        static List<Ge3dPoint[]> Wrap(DoWrap wrap, List<Gb3dIndexedFaceSet> body, List<Gb3dIndexedFaceSet> holes, double pixel,
            ProgressFunc thick = null, ProgressFunc wrapping = null, ProgressFunc output = null, ProgressFunc octree = null)
        {
            MemoryStream ms = new MemoryStream();
            ObjectWriter writer = new ObjectWriter(ms, 10);
            // execute takes the callbacks in the order thick, octree, wrapping, output, while this
            // helper's parameters run thick, wrapping, output, octree. So a callback passed
            // positionally in fifth place watches the wrapping stage, and the last one watches the
            // octree stage.
            bool ok = wrap.execute(thick, octree, wrapping, output, null,
                pixel, 1.0, false, 0.0, body, new List<Gb3dIndexedFaceSet>(), holes, writer);
            // On failure the stream is not read. Callers take null as a failed or quit run and
            // then check wrapStatus.
            if (!ok)
                return null;
            writer.flush();
            ms.Position = 0;
            ObjectReader reader = new ObjectReader(ms, 10);
            // The output starts with a 7-bit encoded triangle count, followed by three points per
            // triangle.
            int n = reader.read7BitEncodedInt();
            List<Ge3dPoint[]> triangles = new List<Ge3dPoint[]>();
            for (int i = 0; i < n; i++)
            {
                Ge3dPoint[] t = new Ge3dPoint[3];
                // readObject fills each array element in place.
                for (int k = 0; k < 3; k++)
                    t[k].readObject(reader);
                triangles.Add(t);
            }
            // The stream must be read to its exact end, so a count that disagrees with the
            // triangles written fails here.
            Assert.Equal(ms.Length, ms.Position);
            return triangles;
        }

        // Signed volume; also checks that every directed edge has its reverse (closed, consistently oriented).
        static double ClosedVolume(List<Ge3dPoint[]> triangles)
        {
            // Each directed edge adds 1 under its own key and subtracts 1 under its reverse. In a
            // closed mesh with consistently wound neighbours, every edge a>b is met by b>a, so all
            // totals cancel to 0. The keys use the exact text of the coordinates, so shared
            // vertices must be bit-identical.
            Dictionary<string, int> edges = new Dictionary<string, int>();
            double v = 0;
            foreach (Ge3dPoint[] t in triangles)
            {
                for (int k = 0; k < 3; k++)
                {
                    Ge3dPoint a = t[k], b = t[(k + 1) % 3];
                    string key = a.x + "," + a.y + "," + a.z + ">" + b.x + "," + b.y + "," + b.z;
                    string back = b.x + "," + b.y + "," + b.z + ">" + a.x + "," + a.y + "," + a.z;
                    edges[key] = (edges.TryGetValue(key, out int c) ? c : 0) + 1;
                    edges[back] = (edges.TryGetValue(back, out int d) ? d : 0) - 1;
                }
                Ge3dPoint p = t[0], q = t[1], r = t[2];
                // Adds the signed volume of the tetrahedron between the triangle and the origin,
                // p·(q×r)/6. Summed over a closed mesh, this gives the enclosed volume; for
                // example, 1000 for a cube of side 10.
                v += (p.x * (q.y * r.z - q.z * r.y) - p.y * (q.x * r.z - q.z * r.x) + p.z * (q.x * r.y - q.y * r.x)) / 6.0;
            }
            // Any edge without its reverse leaves a nonzero total and fails here.
            Assert.All(edges.Values, c => Assert.Equal(0, c));
            return v;
        }

        [Fact]
        public void ShrinkWrapCubeGivesClosedMesh()
        {
            DoWrap wrap = new DoWrap();
            List<double> progress = new List<double>();
            // Wrapping progress is stored as it is, and output progress is offset by 1000, so one
            // list can hold both stages.
            List<Ge3dPoint[]> triangles = Wrap(wrap, new List<Gb3dIndexedFaceSet> { Box(0, 0, 0, 10) }, new List<Gb3dIndexedFaceSet>(), 1.0,
                null, (p, f) => progress.Add(p), (p, f) => progress.Add(1000 + p));
            Assert.NotNull(triangles);
            Assert.Equal(WrapStatus.WrapErr_None, wrap.wrapStatus);
            Assert.Equal(triangles.Count, wrap.m_nTotalTriangles);
            double volume = ClosedVolume(triangles);
            // The wrap must enclose the 10 cube, so its volume lies between the cube's own 1000
            // and that of a cube of side 14.
            Assert.InRange(volume, 1000.0, 14.0 * 14 * 14);
            // Both stages must report 100 as their last value, which is 1100 after the offset.
            Assert.Equal(100.0, progress.Where(p => p < 1000).Last());
            Assert.Equal(1100.0, progress.Last());
            Assert.Equal("成功", wrap.wrapStatusToString(wrap.wrapStatus));
            wrap.Dispose();
        }

        [Fact]
        public void ShrinkWrapHolesQuitAndErrorCodes()
        {
            List<Gb3dIndexedFaceSet> cube = new List<Gb3dIndexedFaceSet> { Box(0, 0, 0, 10) };
            List<Ge3dPoint[]> solidWrap = Wrap(new DoWrap(), cube, new List<Gb3dIndexedFaceSet>(), 1.0);
            int solidCount = solidWrap.Count;
            double solid = ClosedVolume(solidWrap);
            // a hole inside the body leaves a cavity: the wrap gets an inner shell and less volume
            DoWrap holed = new DoWrap();
            List<Ge3dPoint[]> withHole = Wrap(holed, cube, new List<Gb3dIndexedFaceSet> { Box(3, 3, 3, 4) }, 1.0);
            Assert.Equal(WrapStatus.WrapErr_None, holed.wrapStatus);
            double cavity = solid - ClosedVolume(withHole);
            // The cavity left by the 4 cube must be at least its own 64 and less than 512.
            Assert.InRange(cavity, 4.0 * 4 * 4, 8.0 * 8 * 8);

            DoWrap quit = new DoWrap();
            // The callback here watches the thick stage, and quitting there makes execute fail
            // with status WrapQuit.
            Assert.Null(Wrap(quit, cube, null, 1.0, (p, f) => quit.setQuit()));
            Assert.Equal(WrapStatus.WrapQuit, quit.wrapStatus);
            Assert.Equal(22, quit.getWrapStatus());
            Assert.Equal("中止", quit.wrapStatusToString(quit.wrapStatus));
            DoWrap quitWrapping = new DoWrap();
            Assert.Null(Wrap(quitWrapping, cube, null, 1.0, null, (p, f) => quitWrapping.setQuit()));
            Assert.Equal(WrapStatus.WrapQuit, quitWrapping.wrapStatus);
            // Quitting during the wrapping stage leaves no triangles counted.
            Assert.Equal(0, quitWrapping.m_nTotalTriangles);
            DoWrap quitOutput = new DoWrap();
            Assert.Null(Wrap(quitOutput, cube, null, 1.0, null, null, (p, f) => quitOutput.setQuit()));
            Assert.Equal(WrapStatus.WrapQuit, quitOutput.wrapStatus);
            // Quitting during output leaves the count at the smaller of 1024 and the full triangle
            // count of the solid wrap.
            Assert.Equal(Math.Min(1024, solidCount), quitOutput.m_nTotalTriangles);
            // a quit in the octree stage stops the wrap alone, and the next run starts clean
            List<Gb3dIndexedFaceSet> twoBoxes = new List<Gb3dIndexedFaceSet> { Box(0, 0, 0, 4), Box(10, 0, 0, 2) };
            DoWrap quitOctree = new DoWrap();
            // The last callback watches the octree stage. A fresh DoWrap on the same bodies then
            // succeeds.
            Assert.Null(Wrap(quitOctree, twoBoxes, null, 1.0, null, null, null, (p, f) => quitOctree.setQuit()));
            Assert.Equal(WrapStatus.WrapQuit, quitOctree.wrapStatus);
            DoWrap after = new DoWrap();
            Assert.NotEmpty(Wrap(after, twoBoxes, null, 1.0));
            Assert.Equal(WrapStatus.WrapErr_None, after.wrapStatus);

            DoWrap empty = new DoWrap();
            // A body with no points and no faces makes execute fail while building the triangle
            // set.
            Assert.Null(Wrap(empty, new List<Gb3dIndexedFaceSet> { new Gb3dIndexedFaceSet(new Ge3dIndexedFaceSet(new Ge3dPoint[0], new List<int[]>(), null, null)) }, null, 1.0));
            Assert.Equal(WrapStatus.WrapErr_CreatSetOfTriangles, empty.wrapStatus);

            // no body at all: nothing is run and the status stays as it was
            DoWrap none = new DoWrap();
            Assert.Null(Wrap(none, new List<Gb3dIndexedFaceSet>(), null, 1.0));
            Assert.Equal(WrapStatus.WrapErr_None, none.wrapStatus);

            // a grid too fine for memory: the library's status (20) wins over the step's code
            DoWrap fine = new DoWrap();
            Assert.Null(Wrap(fine, cube, null, 0.001));
            Assert.Equal(WrapStatus.WrapErr_WrapOutOfMemory, fine.wrapStatus);
        }

        /// <summary>
        /// Corners run counter-clockwise when seen from +z.
        /// </summary>
        static Ge3dPoint[] Square3d(double x, double y, double size, double z)
        {
            return new[] { new Ge3dPoint(x, y, z), new Ge3dPoint(x + size, y, z), new Ge3dPoint(x + size, y + size, z), new Ge3dPoint(x, y + size, z) };
        }

        /// <summary>
        /// Joins the coordinates in order, so two point sequences compare equal only with the same
        /// order and start point.
        /// </summary>
        static string Fmt(Ge3dPoint[] points)
        {
            return string.Join(" ", points.Select(p => p.x + "," + p.y + "," + p.z));
        }

        [Fact]
        public unsafe void SkpExportAndLoad()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbMaterial red = new GbMaterial(Color.Red);
            Gb3dIndexedFaceSet quad = new Gb3dIndexedFaceSet(new Ge3dIndexedFaceSet(Square3d(0, 0, 2, 0), new List<int[]> { new[] { 0, 1, 2, 3 } }, null, null));
            quad.material = red;
            Ge3dPolyline outline = new Ge3dPolyline(Square3d(0, 0, 4, 1), true);
            outline.addHole(new Ge3dPolyline(Square3d(1, 1, 1, 1), true));
            Gb3dPolyline plate = new Gb3dPolyline(outline);
            Gb3dPolyline open = new Gb3dPolyline(new Ge3dPolyline(Square3d(5, 5, 1, 0), false));
            model.addEntity(quad);
            model.addEntity(plate);
            model.addEntity(open);

            // The same temp file name is used on every run, and the end of this test overwrites it
            // with text.
            string file = Path.Combine(Path.GetTempPath(), "dramelia-export-test.skp");
            hb skp;
            hf input;
            // writer.modelRef holds the address of the local handle skp, so the writer must not be
            // used after this method returns. The input is released before the model.
            SketchUpApi.SUModelCreate(&skp);
            SketchUpApi.SUGeometryInputCreate(&input);
            WriteSkp writer = new WriteSkp();
            writer.modelRef = &skp;
            foreach (GbEntity e in new GbEntity[] { quad, plate, open })
                writer.writeEntity(input, model, null, e, red);
            // The quad has 4 vertices and the plate 4 outer plus 4 hole vertices, giving 12. The
            // open polyline adds none and does not come back from the file.
            Assert.Equal(12, writer.global_vertex_count);
            Assert.Equal(12, writer.face_vertex_count);
            // All three calls pass the same material, and it is counted once.
            Assert.Equal(1, writer.materialNumber);
            SketchUpApi.SUModelFill(skp, input);
            SketchUpApi.SUModelSaveToFile(skp, file);
            SketchUpApi.SUGeometryInputRelease(&input);
            SketchUpApi.SUModelRelease(&skp);

            GbLinkedComposite into = new GbLinkedComposite("skp");
            // Only the two faces load, each as a 3D polyline. The plate keeps its hole, and both
            // faces share one loaded material.
            Assert.True(FileSkp.Load(file, into));
            Assert.Equal(2, into.childCount);
            Ge3dPolyline face = (Ge3dPolyline)((Gb3dPolyline)into[0]).geometry;
            Assert.Equal(Fmt(Square3d(0, 0, 2, 0)), Fmt(face.points));
            Ge3dPolyline loaded = (Ge3dPolyline)((Gb3dPolyline)into[1]).geometry;
            Assert.Equal(Fmt(Square3d(0, 0, 4, 1)), Fmt(loaded.points));
            Assert.Equal(Fmt(Square3d(1, 1, 1, 1)), Fmt(loaded.holes[0].points));
            Assert.Same(((GbEntity)into[0]).material, ((GbEntity)into[1]).material);
            Assert.Equal(Color.Red.ToArgb(), ((GbEntity)into[0]).material.diffuse.ToArgb());

            // a file that is not a model file loads nothing and says so
            File.WriteAllText(file, "not a model");
            GbLinkedComposite none = new GbLinkedComposite("skp");
            Assert.False(FileSkp.Load(file, none));
            Assert.Equal(0, none.childCount);
        }

        // Exports one entity through the stand-in SDK file and loads it back; the areas of the loaded faces.
        static unsafe List<double> ExportAndLoadAreas(GbModel model, GbEntity entity, GbMaterial material)
        {
            // Reuses one temp file name, so each call overwrites the previous export. The file is
            // read into a fresh composite.
            string file = Path.Combine(Path.GetTempPath(), "dramelia-export-surface.skp");
            hb skp;
            hf input;
            SketchUpApi.SUModelCreate(&skp);
            SketchUpApi.SUGeometryInputCreate(&input);
            WriteSkp writer = new WriteSkp();
            writer.modelRef = &skp;
            writer.writeEntity(input, model, null, entity, material);
            SketchUpApi.SUModelFill(skp, input);
            SketchUpApi.SUModelSaveToFile(skp, file);
            SketchUpApi.SUGeometryInputRelease(&input);
            SketchUpApi.SUModelRelease(&skp);

            GbLinkedComposite into = new GbLinkedComposite("skp");
            FileSkp.Load(file, into);
            List<double> areas = new List<double>();
            foreach (GbObject o in into)
            {
                // Each loaded face must lie in z = 0.
                Ge3dPoint[] p = ((Ge3dPolyline)((Gb3dPolyline)o).geometry).points;
                Assert.All(p, q => Assert.Equal(0.0, q.z));
                double a = 0;
                // Shoelace area over x and y, made absolute so winding does not matter. For the
                // unit square (0,0),(1,0),(1,1),(0,1), the halved terms are 0, ½, ½ and 0, giving
                // 1.
                for (int i = 0; i < p.Length; i++)
                    a += (p[i].x * p[(i + 1) % p.Length].y - p[(i + 1) % p.Length].x * p[i].y) / 2;
                areas.Add(Math.Abs(a));
            }
            return areas;
        }

        [Fact]
        public void SkpExportOfSurfaceTexturedOrNot()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            // A 4 by 4 square with a 1 by 1 hole, so each export must total 16 - 1 = 15.
            Gb3dTrimmedSurface plate = new Gb3dTrimmedSurface(new Ge3dTrimmedSurface(new Ge3dPlane(),
                Geometry2dTests.Square(0, 0, 4), new List<Ge2dCurve> { Geometry2dTests.Square(1, 1, 1) }));
            model.addEntity(plate);
            // textured: converted to a face set, written as its triangles (4x4 less the 1x1 hole)
            GbMaterial wood = new GbMaterial(Color.Brown);
            wood.texture = new GbTexture(new Bitmap(2, 2));
            plate.material = wood;
            Assert.Equal(15.0, ExportAndLoadAreas(model, plate, wood).Sum(), 9);
            // untextured: exploded into closed curves (its facets), each written as a face
            GbMaterial red = new GbMaterial(Color.Red);
            plate.material = red;
            Assert.Equal(15.0, ExportAndLoadAreas(model, plate, red).Sum(), 9);
            // a circle (a polyline of arc vertices) is written flattened, not cut to its vertex points
            Gb3dCircle circle = new Gb3dCircle(new Ge3dCircle(new Ge3dMatrix(), 2.0, true));
            model.addEntity(circle);
            // The loaded face must lie between 12.4 and the exact area 4π ≈ 12.566, so the arc is
            // written finely subdivided.
            Assert.InRange(ExportAndLoadAreas(model, circle, red).Single(), 12.4, 4 * Math.PI);
        }

        [Fact]
        public void SceneGraphSavesAndExports()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            model.addEntity(Box(0, 0, 0, 1));
            Gb3dIndexedFaceSet pyramid = new Gb3dIndexedFaceSet(new Ge3dIndexedFaceSet(Square3d(5, 0, 2, 0).Concat(new[] { new Ge3dPoint(6, 1, 2) }).ToArray(),
                new List<int[]> { new[] { 0, 3, 2, 1 }, new[] { 0, 1, 4 }, new[] { 1, 2, 4 }, new[] { 2, 3, 4 }, new[] { 3, 0, 4 } }, null, null));
            model.addEntity(pyramid);
            model.currentGroup = layer;
            // a sky light equal in value to the sun is a light of its own
            model.addLight(new GbPointLight { position = new Ge3dPoint(1, 2, 3), intensity = 2 });
            model.addLight(new GbParallelLight());
            model.addLight(new GbSkyLight());
            GbView view = new GbView();
            view.model = model;
            GlRenderingContext rc = new GlRenderingContext(view);
            // Lighting and then rendering fill model.sceneGraph with the mesh records and lights
            // that the saver writes.
            model.lightingOn(rc);
            model.renderOn(rc);

            // the archive holds the recorded meshes with their points and the lights, and reads back
            string sg = Path.Combine(Path.GetTempPath(), "dramelia-scene-test.sg");
            // The file is pre-filled with longer text, so reading it back shows that Save replaces
            // the old content.
            File.WriteAllText(sg, "older and longer content");
            Assert.True(SGSaver.Save(sg, model));
            SGSceneGraph back = new SGSceneGraph(null);
            using (BinaryReader reader = new BinaryReader(File.OpenRead(sg)))
                back.readFrom(reader);
            Assert.Equal(model.sceneGraph.Records.Select(r => Fmt(r.Points)), back.Records.Select(r => Fmt(r.Points)));
            // The cube's 6 quads become 12 triangles (36 points). The pyramid's base quad and 4
            // sides become 6 triangles (18 points).
            Assert.Equal(new[] { 36, 18 }, back.Records.Select(r => r.Points.Length));
            Assert.Equal(new[] { typeof(GbPointLight), typeof(GbParallelLight), typeof(GbSkyLight) }, back.Lights.Select(l => l.GetType()));
            Assert.Equal(new Ge3dPoint(1, 2, 3), back.Lights[0].position);
            Assert.Equal(2.0, back.Lights[0].intensity);

            // drawn again without the pyramid: the export has the box alone
            model.removeEntity(pyramid, 0);
            model.lightingOn(rc);
            model.renderOn(rc);
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dramelia-fbx-test")).FullName;
            string fbx = Path.Combine(folder, "scene.fbx");
            File.Delete(fbx);
            // Counts the .fbx entries in the temp folder before export, so a leftover temporary
            // file would show up as a difference.
            int tempFiles = Directory.GetFileSystemEntries(Path.GetTempPath(), "*.fbx").Length;
            Assert.True(SGSaver.SaveFbx(fbx, model));
            // the export goes through a temporary folder that is removed afterwards
            Assert.Equal(tempFiles, Directory.GetFileSystemEntries(Path.GetTempPath(), "*.fbx").Length);
            string[] lines = File.ReadAllLines(fbx);
            // Three lines: a header, a mesh line whose first two words give 36 points for the lone
            // box, and a lights line with all three lights.
            Assert.Equal(3, lines.Length);
            Assert.Equal("SG-STANDIN 1", lines[0]);
            Assert.Equal("mesh 36", string.Join(" ", lines[1].Split(' ').Take(2)));
            Assert.Equal("lights 3", lines.Last());
        }
    }
}
