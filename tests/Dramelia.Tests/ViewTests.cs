/*
 * Exercises GbView and the objects around it: mapping viewport pixels onto the input plane,
 * fitting, window and point picking, and drawing through a recording graphics context and an
 * OpenGL context. It also covers grid and object snaps, the command stack driven by controller
 * input, texture coordinates, GL pixel buffers and their cache, index sharing in the compress
 * context, and saving views and textures. Most tests start from SquareView and Fit, so their pixel
 * numbers follow from the 800 x 600 viewport and the 0..100 square. Many tests write
 * GbSystemVariable keys and use GbCommandManager.Current, state kept outside each test, and some
 * set values back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Dramelia;
using Xunit;

namespace Dramelia.Tests
{
    public class ViewTests
    {
        // A 2D view of 800 x 600 pixels on a model holding the square 0..100.
        private static GbView SquareView(out GbModel model, out RecordingGraphicsContext rec)
        {
            // Each call builds a fresh model, so tests share no entities; the square goes into the
            // current group, where later tests read it as group[0].
            model = ModelTests.NewModel(out GbLinkedLayer layer);
            model.currentGroup = layer;
            model.currentClass = new GbClass("c");
            model.addEntity(ModelTests.Square(0, 0, 100));
            GbView view = new GbView();
            view.model = model;
            // The viewport has no window handle; at the starting scale pixel (400,300) is model
            // (0,0), one pixel is one unit and model y grows upward, so pixel (500,200) is model
            // (100,100).
            view.projection._setViewport(IntPtr.Zero, 800, 600);
            rec = new RecordingGraphicsContext(view);
            // The recorder holds the same projection object as the view, so later changes to
            // scale, eye point or projection type also govern what it records.
            rec.projection = view.projection;
            view.graphicsContext = rec;
            return view;
        }

        /// <summary>
        /// Fits the view to the bounding box of its contents, leaving offset pixels on each side;
        /// for the 0..100 square in 800 x 600 with offset 10 the scale is min(780/100, 580/100) =
        /// 5.8, and the origin lands at pixel (110,590).
        /// </summary>
        private static void Fit(GbView view, int offset)
        {
            Ge3dBox box = new Ge3dBox();
            view.boundingBox(box);
            view.fit(box, offset);
        }

        private static string Lines(RecordingGraphicsContext rec)
        {
            // Joining every recorded primitive lets one string comparison check a whole drawing,
            // including its order.
            return string.Join(" | ", rec.Primitives.ConvertAll(p => p.ToString()));
        }

        private static void AssertPoint(double x, double y, double z, Ge3dPoint p)
        {
            Assert.Equal(x, p.x, 6);
            Assert.Equal(y, p.y, 6);
            Assert.Equal(z, p.z, 6);
        }

        [Fact]
        public void ViewProjectsFitsAndPicks()
        {
            GbView view = SquareView(out GbModel model, out _);
            Ge3dPoint p = new Ge3dPoint();
            // The call returns whether the ray through the pixel met the input plane, and writes
            // the hit into p.
            Assert.True(view.projectingInputPlane(new Point(400, 300), ref p));
            AssertPoint(0, 0, 0, p);
            view.projectingInputPlane(new Point(500, 200), ref p);
            AssertPoint(100, 100, 0, p);

            Fit(view, 10);
            Assert.Equal(5.8, view.projection.m_scale, 9);
            view.projectingInputPlane(new Point(110, 590), ref p);
            AssertPoint(0, 0, 0, p);

            // The 4 x 2 pixel box around (110,300) straddles the left edge, drawn at x = 110 after
            // the fit; a box inside the square away from all edges gives null rather than an empty
            // list.
            List<PickingInfo> hits = view.pick(model.currentGroup, new Point(108, 300), new Point(112, 302));
            Assert.Single(hits);
            Assert.Null(view.pick(model.currentGroup, new Point(300, 300), new Point(302, 302)));
        }

        [Fact]
        public void ModelDrawsIntoGraphicsAndGlContexts()
        {
            GbView view = SquareView(out GbModel model, out RecordingGraphicsContext rec);
            Fit(view, 10);
            view.draw();
            // Edges run from model (0,0) counter-clockwise; screen y is flipped, so model y = 100
            // is pixel 10 and y = 0 is pixel 590.
            Assert.Equal("Line 110,590 690,590 | Line 690,590 690,10 | Line 690,10 110,10 | Line 110,10 110,590", Lines(rec));

            view.projection.projectionType = ProjectionType.Parallel3D;
            GlRenderingContext rc = new GlRenderingContext(view);
            view.renderingContext = rc;
            rc.presentation = PresentationType.SolidRendering;
            view.presentation = PresentationType.SolidRendering;
            view.draw();
            // In solid rendering the scene graph gets one record for the face, with 6 points, and
            // one for the outline, with 8 points, two per edge.
            List<SGSceneGraph.Record> records = model.sceneGraph.Records;
            Assert.Equal(2, records.Count);
            SGSceneGraph.Record mesh = records.Find(r => !r.IsLine), lines = records.Find(r => r.IsLine);
            Assert.Equal(6, mesh.Points.Length);
            Assert.Equal(8, lines.Points.Length);
        }

        /// <summary>
        /// A command of three steps that logs each call of doCommand, so tests can read which steps
        /// ran and with what input.
        /// </summary>
        private class StepCommand : GbCommand
        {
            public readonly List<string> Log = new List<string>();
            public StepCommand(GbCommandType kind, int level) { CommandKind = kind; this.level = level; }
            public override int doCommand()
            {
                GbController c = controller;
                // Each entry is the step, then "@x,y" of the controller's point when a mouse event
                // brought it, then "#key" for a key event, e.g. "2@100,50" or "1#Escape".
                Log.Add(Step + (c != null && c.hasPoint && c.mouseEvent != null ? "@" + c.point.x.ToString("F0") + "," + c.point.y.ToString("F0") : "")
                    + (c != null && c.keyEvent != null ? "#" + c.keyEvent.KeyCode : ""));
                // Step -1 is what the manager passes when it cancels the command, as the "0 -1"
                // logs below show; like Escape, it answers -2, which ends the command.
                if (Step == -1) return -2;
                if (c != null && c.keyEvent != null && c.keyEvent.KeyCode == Keys.Escape) return -2;
                // Otherwise the next step is returned, so steps 0, 1 and 2 run, and the third call
                // ends the command.
                return Step < 2 ? Step + 1 : -2;
            }
        }

        [Fact]
        public void CommandStepsPerMousePressAndEnds()
        {
            GbView view = SquareView(out GbModel model, out _);
            GbCommandManager.Current.model = model;
            StepCommand cmd = new StepCommand(GbCommandType.Interrupt, 0);
            GbController ctl = new GbController();
            view.controller = ctl;
            cmd.controller = ctl;
            List<int> prompts = new List<int>();
            cmd.promptEvent += (c, step, count) => prompts.Add(step * 10 + count);
            // start runs step 0 at once; each mouse press then runs the next step with the pressed
            // point, (400,300) giving (0,0) and (500,250) giving (100,50).
            GbCommandManager.Current.start(cmd);
            ctl.mouseDown(new GbMouseEvent(1u, 400, 300));
            Assert.Same(cmd, GbCommandManager.Current.peek());
            ctl.mouseDown(new GbMouseEvent(1u, 500, 250));
            Assert.Equal("0 | 1@0,0 | 2@100,50", string.Join(" | ", cmd.Log));
            // Each prompt is recorded as step * 10 + count: (1,0) gives 10, (2,1) gives 21, and
            // the ending step -2 with count 2 gives -20 + 2 = -18.
            Assert.Equal(new[] { 10, 21, -18 }, prompts);
            Assert.Null(GbCommandManager.Current.peek());
            // Once the last step ends the command, the manager pops it and clears its controller.
            Assert.Null(cmd.controller);
        }

        [Fact]
        public void TextureMakesFrontFaceUvsAndGlPixels()
        {
            GbTexture tex = new GbTexture();
            // For a front face (normal -y), u follows x and v follows z over the default 1000-unit
            // size: x 500 gives u 0.5 and z 1000 gives v 1.
            Ge2dPoint[] uv = tex.makeCoordinates(new[] { new Ge3dPoint(0, 0, 0), new Ge3dPoint(500, 0, 0), new Ge3dPoint(500, 0, 1000) }, new Ge3dPoint(0, -1, 0), false);
            Assert.Equal("0,0 0.5,0 0.5,1", string.Join(" ", Array.ConvertAll(uv, q => q.x + "," + q.y)));

            Bitmap bmp = new Bitmap(2, 2);
            bmp.SetPixel(0, 0, Color.Red); bmp.SetPixel(1, 0, Color.Lime);
            bmp.SetPixel(0, 1, Color.Blue); bmp.SetPixel(1, 1, Color.White);
            using (GlTexture gl = new GlTexture(bmp))
            {
                unsafe
                {
                    // Bottom row first, RGB.
                    byte[] px = new byte[12];
                    // pixels is an unmanaged byte pointer, so the 12 bytes (2 x 2 pixels x 3
                    // channels) are copied into an array to compare them.
                    for (int i = 0; i < 12; i++) px[i] = gl.pixels[i];
                    Assert.Equal(new byte[] { 0, 0, 255, 255, 255, 255, 255, 0, 0, 0, 255, 0 }, px);
                    // A copy owns its pixels and bitmap, so both can be disposed.
                    using (GlTexture copy = gl.Duplicate())
                        Assert.True(copy.pixels != gl.pixels && copy.pixels[2] == 255 && copy.bitmap != gl.bitmap);
                }
            }
            // Sides that are not powers of two grow to the next one up.
            using (GlTexture gl = new GlTexture(new Bitmap(3, 5)))
                Assert.Equal(new[] { 4, 8 }, new[] { gl.width, gl.height });
        }

        [Fact]
        public void CompressContextSharesEqualItems()
        {
            GbCompressRenderingContext cc = new GbCompressRenderingContext();
            Ge3dPoint a = new Ge3dPoint(1, 2, 3), b = new Ge3dPoint(4, 5, 6), a2 = new Ge3dPoint(1, 2, 3);
            // addPoint returns the index of the stored point; a2 equals a, so it gets a's index 0
            // and adds no entry.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { cc.addPoint(ref a), cc.addPoint(ref b), cc.addPoint(ref a2) });
            Assert.Equal(2, cc.points.Count);
        }

        [Fact]
        public void RenderSettingsDuplicateIsDeep()
        {
            RenderSettings rs = new RenderSettings();
            RenderSettings copy = rs.Duplicate();
            // Changing values nested two and three levels deep in the copy must leave the
            // original's defaults (1, 1f and "RQMC") untouched, which shows the nested objects are
            // not shared.
            copy.ImageSamplerParams.dmc.baseSamples = 7;
            copy.GlobalIlluminationParams.OcclusionParams.radius = 9;
            copy.DistributionParams.pathSamplerType = "X";
            Assert.Equal(1, rs.ImageSamplerParams.dmc.baseSamples);
            Assert.Equal(1f, rs.GlobalIlluminationParams.OcclusionParams.radius);
            Assert.Equal("RQMC", rs.DistributionParams.pathSamplerType);
        }

        [Fact]
        public void InputPlaneIn3dAndPerspective()
        {
            // Side view along -x: the ray runs parallel to the XY input plane until the plane
            // facing the view (YZ) is taken.
            GbView view = SquareView(out _, out _);
            GbProjection pr = view.projection;
            pr.m_eyePoint = new Ge3dPoint(100, 0, 0); pr.m_upVector = new Ge3dPoint(0, 0, 1);
            pr.projectionType = ProjectionType.Parallel3D;
            Ge3dPoint p = new Ge3dPoint();
            // Looking from (100,0,0) along -x with z up, screen right is +y; a ray along -x never
            // meets the XY input plane, so the call fails.
            Assert.False(view.projectingInputPlane(new Point(500, 200), ref p));
            view.computeInputPlane();
            // After computeInputPlane the plane faces the view, and pixel (500,200), 100 right and
            // 100 up of the centre, lands at (0,100,100).
            Assert.True(view.projectingInputPlane(new Point(500, 200), ref p));
            AssertPoint(0, 100, 100, p);

            // Perspective from above and in front: the centre ray meets the sight point, a ray
            // above the horizon meets the plane only behind the eye.
            view = SquareView(out _, out _);
            pr = view.projection;
            pr.m_eyePoint = new Ge3dPoint(50, -300, 200); pr.m_sightPoint = new Ge3dPoint(50, 50, 0); pr.m_upVector = new Ge3dPoint(0, 0, 1);
            pr.projectionType = ProjectionType.Perspective;
            Assert.True(view.projectingInputPlane(new Point(400, 300), ref p));
            AssertPoint(50, 50, 0, p);
            Assert.False(view.projectingInputPlane(new Point(400, 0), ref p));
        }

        [Fact]
        public void GridAndDynamicGridSnap()
        {
            GbView view = SquareView(out GbModel model, out _);
            model.setValue(4100, 250.0); model.setValue(4101, 250.0); model.setValue(4096, 5);
            GbSystemVariable.Put(8234, 1);
            Ge3dPoint p = new Ge3dPoint();
            Point vp = new Point();
            // (530,170) is model (130,130); with these settings the asserted snaps lie on 50-unit
            // steps, so it goes to (150,150), drawn at pixel (550,150).
            Assert.True(view.snapToGrid(new Point(530, 170), ref p, ref vp));
            AssertPoint(150, 150, 0, p);
            Assert.Equal(new Point(550, 150), vp);
            Ge3dPoint origin = new Ge3dPoint(5, 5, 0);
            view.setIcs(origin, Ge3dPoint.UnitX, Ge3dPoint.UnitY);
            view.snapToGrid(new Point(530, 170), ref p);
            // Moving the input coordinate system's origin to (5,5) shifts the steps with it: 130
            // is 125 past the origin, which rounds to 150, giving 155.
            AssertPoint(155, 155, 0, p);
            // With key 4100 at 0 the grid snap fails while key 8234 is 1; with 8234 back at 0 it
            // succeeds but returns the cursor's own point (130,130).
            model.setValue(4100, 0.0);
            Assert.False(view.snapToGrid(new Point(530, 170), ref p));
            GbSystemVariable.Put(8234, 0);
            Assert.True(view.snapToGrid(new Point(530, 170), ref p));
            AssertPoint(130, 130, 0, p);

            view.setIcs(Ge3dPoint.Zero, Ge3dPoint.UnitX, Ge3dPoint.UnitY);
            GbSystemVariable.Put(8290, false);
            // While key 8290 is false the dynamic snap fails; once it is true, (412,288), which is
            // model (12,12), goes to (10,10).
            Assert.False(view.snapToDynamicGrid(new Point(412, 288), ref p));
            GbSystemVariable.Put(8290, true);
            view.snapToDynamicGrid(new Point(412, 288), ref p);
            AssertPoint(10, 10, 0, p);
            view.projection.scale = 0.2;
            // At scale 0.2 the 6 pixels right of the centre are 30 units, and the dynamic snap
            // takes them to (50,0), a coarser step than at scale 1.
            view.snapToDynamicGrid(new Point(406, 300), ref p);
            AssertPoint(50, 0, 0, p);
        }

        [Fact]
        public void ObjectSnapEndMidNearest()
        {
            GbView view = SquareView(out GbModel model, out _);
            Fit(view, 10);
            GbSystemVariable.Put((int)VReg.ObjectSnap, (int)(OSnap.EndPoint | OSnap.MidPoint | OSnap.Nearest));
            GbSystemVariable.Put((int)VReg.SnapBoxSize, 8);
            Ge3dPoint s = new Ge3dPoint();
            Point at = new Point();
            // After the fit, corner (0,0) is at pixel (110,590); (112,586) is inside the 8-pixel
            // snap box, so an end point is taken and at returns the corner's exact pixel.
            Assert.True(view.snapToObject(new Point(112, 586), ref s, ref at));
            Assert.Equal(OSnap.EndPoint, view.oSnapCode);
            AssertPoint(0, 0, 0, s);
            Assert.Equal(new Point(110, 590), at);
            // (402,586) is 2 pixels from the bottom edge's middle at pixel (400,590), which is
            // model (50,0).
            Assert.True(view.snapToObject(new Point(402, 586), ref s));
            Assert.Equal(OSnap.MidPoint, view.oSnapCode);
            AssertPoint(50, 0, 0, s);
            Assert.True(view.snapToObject(new Point(250, 592), ref s));
            Assert.Equal(OSnap.Nearest, view.oSnapCode);
            // Pixel 250 is 150 pixels left of that middle, so the nearest point on the edge is
            // 150/5.8 ≈ 25.86 units left of x = 50.
            AssertPoint(50 - 150 / 5.8, 0, 0, s);
            Assert.False(view.snapToObject(new Point(300, 300), ref s));
            // A failed snap resets oSnapCode to Null.
            Assert.Equal(OSnap.Null, view.oSnapCode);

            GbSystemVariable.Put((int)VReg.ObjectSnap, (int)OSnap.EndPoint);
            // With only EndPoint enabled, the middle of the edge no longer snaps; the selection
            // snap fails while nothing is selected.
            Assert.False(view.snapToObject(new Point(402, 586), ref s));
            Assert.False(view.snapToSelection(new Point(112, 586), ref s));
            model.selection.add(new List<GbObject> { model.currentGroup[0] });
            // After the square is selected, (688,12) is 2 pixels from corner (100,100), drawn at
            // (690,10).
            Assert.True(view.snapToSelection(new Point(688, 12), ref s));
            AssertPoint(100, 100, 0, s);
            // Bit 2 of key 0 (OSMODE) keeps selected objects out of the plain object snap and
            // turns the selection snap off; the snap kinds (ObjectSnap) do not.
            Assert.True(view.snapToObject(new Point(688, 12), ref s));
            GbSystemVariable.Put(0, 2);
            Assert.False(view.snapToObject(new Point(688, 12), ref s));
            Assert.False(view.snapToSelection(new Point(688, 12), ref s));
            GbSystemVariable.Put(0, 0);
            model.selection.clear();

            // A 3D view from in front and above: the snap is made in view coordinates and mapped
            // back to the model, in 3D operation keeping its depth, in 2D onto the input plane.
            GbProjection pr = view.projection;
            pr.m_eyePoint = new Ge3dPoint(50, -300, 400); pr.m_sightPoint = new Ge3dPoint(50, 50, 0); pr.m_upVector = new Ge3dPoint(0, 0, 1);
            pr.projectionType = ProjectionType.Parallel3D;
            Ge3dPoint corner = new Ge3dPoint(100, 100, 0);
            pr.m_vcs.applyToPoint(ref corner);
            pr.viewportTransform(ref corner);
            // The corner is mapped to a pixel as the projection does it, then the cursor is put 2
            // pixels left and 2 down, inside the snap box.
            Point pc = new Point((int)Math.Round(corner.x) - 2, (int)Math.Round(corner.y) + 2);
            foreach (OperationType op in new[] { OperationType.ThreeDimension, OperationType.TwoDimension })
            {
                view.operation = op;
                Assert.True(view.snapToObject(pc, ref s));
                Assert.Equal(OSnap.EndPoint, view.oSnapCode);
                AssertPoint(100, 100, 0, s);
            }
        }

        [Fact]
        public void ObjectSnapCenterQuadrantIntersection()
        {
            // An 800 x 400 view of a line along y = 20, a rectangle 0..200 x 0..100 and a circle
            // about (400, 50) of radius 50; the circle is tried first, the line last.
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            model.currentGroup = layer;
            model.currentClass = new GbClass("c");
            model.addEntity(new Gb2dPolyline(new Ge2dPolyline(new[] { new Ge2dPoint(-50, 20), new Ge2dPoint(500, 20) }, false)));
            model.addEntity(new Gb2dPolyline(new Ge2dPolyline(new[] { new Ge2dPoint(0, 0), new Ge2dPoint(200, 0), new Ge2dPoint(200, 100), new Ge2dPoint(0, 100) }, true)));
            model.addEntity(new Gb2dCircle(new Ge2dCircle(new Ge2dPoint(400, 50), 50)));
            GbView view = new GbView();
            view.model = model;
            view.projection._setViewport(IntPtr.Zero, 800, 400);
            // The bounding box spans x -50..500 and y 0..100, so the fit scale is min(780/550,
            // 380/100) ≈ 1.42 pixels per unit.
            Fit(view, 10);
            GbSystemVariable.Put((int)VReg.SnapBoxSize, 8);
            Ge3dPoint s = new Ge3dPoint();
            Func<OSnap, double, double, bool> snapNear = (mode, x, y) =>
            {
                GbSystemVariable.Put((int)VReg.ObjectSnap, (int)mode);
                Ge3dPoint p = new Ge3dPoint(x, y, 0);
                view.projection.viewportTransform(ref p);
                // The cursor is put 3 pixels right of and 2 above the model point's pixel, so each
                // snap must find the point from off-centre inside the 8-pixel box.
                return view.snapToObject(new Point((int)p.x + 3, (int)p.y - 2), ref s);
            };
            Assert.True(snapNear(OSnap.Center, 400, 50));
            Assert.Equal(OSnap.Center, view.oSnapCode);
            AssertPoint(400, 50, 0, s);
            // The circle's top is 50 units, about 71 pixels, from its centre, well outside the
            // box, so a Center snap there fails while a Quadrant snap finds (400,100).
            Assert.False(snapNear(OSnap.Center, 400, 100));
            Assert.True(snapNear(OSnap.Quadrant, 400, 100));
            Assert.Equal(OSnap.Quadrant, view.oSnapCode);
            AssertPoint(400, 100, 0, s);
            // The rectangle's edge, then the circle, is met by the line tried after it.
            Assert.True(snapNear(OSnap.Intersection, 200, 20));
            Assert.Equal(OSnap.Intersection, view.oSnapCode);
            AssertPoint(200, 20, 0, s);
            // The line y = 20 meets the circle where (x − 400)² + 30² = 50², that is at x = 360 or
            // 440; the cursor is near 360.
            Assert.True(snapNear(OSnap.Intersection, 360, 20));
            Assert.Equal(OSnap.Intersection, view.oSnapCode);
            AssertPoint(360, 20, 0, s);
        }

        [Fact]
        public void DrawClipsToWindowAndNearPlane()
        {
            GbView view = SquareView(out GbModel model, out RecordingGraphicsContext rec);
            model.currentGroup.removeAll();
            model.addEntity(new Gb2dPolyline(new Ge2dPolyline(new[] { new Ge2dPoint(-1000, 50), new Ge2dPoint(1000, 50) }, false)));
            model.addEntity(new Gb2dPolyline(new Ge2dPolyline(new[] { new Ge2dPoint(-1000, 500), new Ge2dPoint(1000, 500) }, false)));
            view.draw();
            // Without a fit, at one pixel per unit, the line at y = 50 is clipped to the window
            // width at pixel y 250, and the line at y = 500 (pixel -200) is left out.
            Assert.Equal("Line 0,250 800,250", Lines(rec));

            // Looking straight down from 100 above (50,50): z = 0 lies at the image distance, a
            // point 50 higher is drawn twice as far from the centre, and the part of a rising
            // line beyond the near plane is cut, then clipped to the window top.
            model.currentGroup.removeAll();
            model.addEntity(GbGeometry.FromGeometry(new Ge3dPolyline(new[] { new Ge3dPoint(0, 50, 0), new Ge3dPoint(100, 50, 0), new Ge3dPoint(100, 50, 50) }, false)));
            model.addEntity(GbGeometry.FromGeometry(new Ge3dPolyline(new[] { new Ge3dPoint(50, 60, 0), new Ge3dPoint(50, 60, 150) }, false)));
            GbProjection pr = view.projection;
            pr.m_eyePoint = new Ge3dPoint(50, 50, 100); pr.m_sightPoint = new Ge3dPoint(50, 50, 0);
            pr.m_perspectiveDistance = 100;
            pr.projectionType = ProjectionType.Perspective;
            rec.Primitives.Clear();
            view.draw();
            // Traced: (0,50,0) and (100,50,0) draw at x 350 and 450; (100,50,50) is half as far
            // from the eye, so its 50-unit offset doubles to 500; the rising line starts at
            // (400,290) and ends at the top edge.
            Assert.Equal("Line 350,300 450,300 | Line 450,300 500,300 | Line 400,290 400,0", Lines(rec));

            // Fitted in perspective, the flat square fills the window less the margin, as in 2D.
            model.currentGroup.removeAll();
            model.addEntity(ModelTests.Square(0, 0, 100));
            Fit(view, 10);
            rec.Primitives.Clear();
            view.draw();
            // Fitting in perspective gives the same lines as the 2D fit in
            // ViewProjectsFitsAndPicks.
            Assert.Equal("Line 110,590 690,590 | Line 690,590 690,10 | Line 690,10 110,10 | Line 110,10 110,590", Lines(rec));
        }

        [Fact]
        public void CommandStackUnwindsByKindAndLevel()
        {
            GbView view = SquareView(out GbModel model, out _);
            GbCommandManager mgr = GbCommandManager.Current;
            mgr.model = model;
            StepCommand single = new StepCommand(GbCommandType.Single, 0);
            mgr.start(single);
            // A Single command runs its first step only; an Interrupt command with no controller
            // runs all its steps at once and leaves the stack empty.
            Assert.Equal("0", string.Join(" ", single.Log));
            StepCommand headless = new StepCommand(GbCommandType.Interrupt, 0);
            mgr.start(headless);
            Assert.Equal("0 1 2", string.Join(" ", headless.Log));
            Assert.Null(mgr.peek());

            GbController ca = new GbController(), cb = new GbController(), cc = new GbController();
            ca.view = cb.view = cc.view = view;
            StepCommand a = new StepCommand(GbCommandType.Continue, 0) { controller = ca };
            StepCommand b = new StepCommand(GbCommandType.Interrupt, 0) { controller = cb };
            StepCommand c = new StepCommand(GbCommandType.Interrupt, 0) { controller = cc };
            List<string> coords = new List<string>();
            a.coordEvent += (GbCommand sender, ref Ge3dPoint pt) => coords.Add(pt.x.ToString());
            c.coordEvent += (GbCommand sender, ref Ge3dPoint pt) => coords.Add(pt.x.ToString());
            mgr.start(a);
            mgr.start(b);
            // b is an Interrupt on top of the Continue command a, so a is the entry below it.
            Assert.Same(a, mgr.previous());
            mgr.start(c);
            // Starting the Interrupt c cancels the Interrupt b (step -1) but keeps a beneath.
            Assert.Equal("0 -1", string.Join(" ", b.Log));
            Assert.Same(a, mgr.previous());
            cc.mouseMove(new GbMouseEvent(0u, 500, 250));
            cc.keyDown(new GbKeyEvent(new KeyEventArgs(Keys.Escape)));
            // The mouse move runs no step and only feeds c's coordEvent with x = 100; Escape runs
            // step 1, which ends c and leaves a on top.
            Assert.Equal("0 1#Escape", string.Join(" ", c.Log));
            Assert.Same(a, mgr.peek());
            // A Continue command nests on one of lower level and unwinds the others.
            StepCommand d = new StepCommand(GbCommandType.Continue, 1) { controller = new GbController() };
            StepCommand e = new StepCommand(GbCommandType.Continue, 0) { controller = new GbController() };
            mgr.start(d);
            // d, a Continue of level 1, nests on a of level 0; cancelAll then cancels d alone.
            Assert.Same(a, mgr.previous());
            mgr.cancelAll();
            Assert.Same(a, mgr.peek());
            Assert.Equal("0 -1", string.Join(" ", d.Log));
            mgr.start(e);
            // e, a Continue of level 0, does not nest on a of the same level: a is cancelled and e
            // is alone on the stack until exit empties it.
            Assert.Null(mgr.previous());
            Assert.Equal("0 -1", string.Join(" ", a.Log));
            mgr.exit();
            Assert.Null(mgr.peek());
            // Of the flags 1, 2, 4 and 16, GetMfcMouseFlags keeps only 16 and 4.
            Assert.Equal(16u | 4u, new GbMouseEvent(1u | 2u | 4u | 16u, 0, 0).GetMfcMouseFlags());
            // coords holds what the handlers of a and c received: 100 from the move, then NaN
            // twice.
            Assert.Equal("100 NaN NaN", string.Join(" ", coords));
        }

        [Fact]
        public void TextureBoxSidesSizeAndFitting()
        {
            Ge3dPoint[] side = { new Ge3dPoint(0, 0, 0), new Ge3dPoint(0, 500, 0), new Ge3dPoint(0, 500, 1000) };
            GbTexture tex = new GbTexture();
            Func<Ge2dPoint[], string> str = a => string.Join(" ", Array.ConvertAll(a, q => q.x + "," + q.y));
            // On a side face with normal +x, u follows y and v follows z over 1000 units; the
            // normal -x flips the sign of u, and a +z normal maps y into v and drops z.
            Assert.Equal("0,0 0.5,0 0.5,1", str(tex.makeCoordinates(side, new Ge3dPoint(1, 0, 0), true)));
            Assert.Equal("0,0 -0.5,0 -0.5,1", str(GbTexture.DefaultCoordinates(side, new Ge3dPoint(-1, 0, 0))));
            Assert.Equal("0,0 0,0.5 0,0.5", str(GbTexture.DefaultCoordinates(side, new Ge3dPoint(0, 0, 1))));

            // A pure scale resizes (a mirror stays positive), a rotation does not.
            Ge3dPoint k = new Ge3dPoint(-2, 4, 1);
            tex.transformBy(Ge3dMatrix.Scale(ref k));
            // The width takes the size of the x factor, 1000 x |−2| = 2000, and the height the y
            // factor, 1000 x 4 = 4000.
            Assert.Equal(2000, tex.width, 9);
            Assert.Equal(4000, tex.height, 9);
            tex.transformBy(Ge3dMatrix.RotateZ(0.5));
            Assert.Equal(2000, tex.width, 9);
            GbTexture inv = new GbTexture { inverseS = true, width = 2000 };
            // u = 1000/2000 = 0.5, negated by inverseS; v = 500 over the default height 1000 =
            // 0.5.
            Assert.Equal("-0.5,0.5", str(inv.makeCoordinates(new[] { new Ge3dPoint(1000, 0, 500) }, new Ge3dPoint(0, -1, 0), false)));

            GbTexture fit = new GbTexture();
            GbTexture copy = fit.Duplicate();
            Assert.True(fit.Equals(copy));
            // Fitting to the rectangle 10..410 x 20..220 sets the size to 400 x 200 and moves the
            // origin to the corner (10,20); the duplicate keeps its own position.
            fit.doFitting(GbGeometry.FromGeometry(new Ge3dPolyline(new[] { new Ge3dPoint(10, 20, 0), new Ge3dPoint(410, 20, 0), new Ge3dPoint(410, 220, 0), new Ge3dPoint(10, 220, 0) }, true)));
            Assert.False(fit.Equals(copy));
            Assert.Equal(400, fit.width, 9);
            Assert.Equal(200, fit.height, 9);
            AssertPoint(10, 20, 0, fit.position.t);
            AssertPoint(0, 0, 0, copy.position.t);

            // The frame of a face runs along its first horizontal edge, turned so that v rises.
            Ge3dPoint front = new Ge3dPoint(0, -1, 0);
            Ge3dMatrix m = GbTexture.ComputeMatrixFromPoints(front, new[] { new Ge3dPoint(100, 0, 50), new Ge3dPoint(100, 0, 0), new Ge3dPoint(0, 0, 0) });
            AssertPoint(1, 0, 0, m.u);
            AssertPoint(0, 0, 1, m.v);
            // None of this triangle's edges is horizontal (their z changes by 10, 10 and -20), so
            // no frame is made and null comes back.
            Assert.Null(GbTexture.ComputeMatrixFromPoints(front, new[] { new Ge3dPoint(0, 0, 0), new Ge3dPoint(0, 0, 10), new Ge3dPoint(10, 0, 20) }));
        }

        [Fact]
        public void GlTextureFromMaterialBlendsAndMasks()
        {
            GbModel model = ModelTests.NewModel(out _);
            Bitmap bmp = new Bitmap(2, 2, PixelFormat.Format24bppRgb);
            bmp.SetPixel(0, 0, Color.Red); bmp.SetPixel(1, 0, Color.Lime);
            bmp.SetPixel(0, 1, Color.Blue); bmp.SetPixel(1, 1, Color.White);
            GbBitmap gb = new GbBitmap(bmp);
            model.addBitmap(gb);
            GbMaterial mat = new GbMaterial(Color.Blue);
            mat.texture = new GbTexture();
            mat.texture.bitmap = gb;
            mat.texture.blendRatio = 0.5;
            mat.emission = Color.FromArgb(0, 100, 0);
            unsafe
            {
                GlTexture gl = mat.texture.getGlTexture(mat);
                // The GL texture is cached: a second call with unchanged settings returns the same
                // object.
                Assert.Same(gl, mat.texture.getGlTexture(mat));
                // Red at the top left: half red, half blue, plus the green emission.
                int top = 2 * 3;
                // Rows are stored bottom first, so the top row starts after 2 pixels x 3 bytes;
                // half of red (255,0,0) and half of the blue colour give 127 and 128, and the
                // emission adds 100 of green.
                Assert.Equal(new byte[] { 127, 100, 128 }, new[] { gl.pixels[top], gl.pixels[top + 1], gl.pixels[top + 2] });

                mat.texture.blendRatio = 1.0;
                mat.emission = Color.Black;
                mat.texture.isTransparent = true;
                mat.texture.transparentColor = Color.Red;
                gl = mat.texture.getGlTexture(mat);
                // Transparency adds an alpha byte per pixel; in bottom-first order the pixels are
                // blue, white, red and lime, so only the red one, matching transparentColor, gets
                // alpha 0.
                Assert.Equal(4, gl.components);
                Assert.Equal(new byte[] { 255, 255, 0, 255 }, new[] { gl.pixels[3], gl.pixels[7], gl.pixels[11], gl.pixels[15] });
                // Another material's texture on the same bitmap with the same settings shares it.
                GbMaterial same = new GbMaterial(Color.Blue) { texture = new GbTexture { bitmap = gb, isTransparent = true, transparentColor = Color.Red } };
                Assert.Same(gl, same.texture.getGlTexture(same));
            }

            // A see-through texture keeps four bytes a pixel through the power-of-two scaling.
            Bitmap odd = new Bitmap(3, 2);
            for (int x = 0; x < 3; x++) for (int y = 0; y < 2; y++) odd.SetPixel(x, y, Color.FromArgb(200, 100, 50));
            GbBitmap gbOdd = new GbBitmap(odd);
            model.addBitmap(gbOdd);
            GbMaterial m2 = new GbMaterial();
            m2.texture = new GbTexture();
            m2.texture.bitmap = gbOdd;
            m2.texture.isTransparent = true;
            unsafe
            {
                GlTexture gl = m2.texture.getGlTexture(m2);
                // width & (width − 1) is 0 for a power of two, so the width of 3 was scaled up;
                // every scaled pixel keeps the colour (200,100,50) and full alpha.
                Assert.Equal(0, gl.width & (gl.width - 1));
                for (int i = 0; i < gl.width * gl.height * 4; i += 4)
                    Assert.Equal(new byte[] { 200, 100, 50, 255 }, new[] { gl.pixels[i], gl.pixels[i + 1], gl.pixels[i + 2], gl.pixels[i + 3] });
            }
        }

        [Fact]
        public void CompressContextSharesTexturesByBitmapAndEqualMaterials()
        {
            GbModel model = ModelTests.NewModel(out _);
            GbBitmap b1 = new GbBitmap(new Bitmap(2, 2)), b2 = new GbBitmap(new Bitmap(2, 2));
            model.addBitmap(b1); model.addBitmap(b2);
            GbTexture t1 = new GbTexture(), t2 = new GbTexture(), t3 = new GbTexture();
            t1.bitmap = b1; t2.bitmap = b1; t3.bitmap = b2;
            t2.width = 5;
            GbCompressRenderingContext cc = new GbCompressRenderingContext();
            // Textures share an index by bitmap: t2 differs from t1 only in width yet gets index
            // 0, while t3 on another bitmap gets 1.
            Assert.Equal(new[] { 0, 0, 1 }, new[] { cc.addTexture(t1), cc.addTexture(t2), cc.addTexture(t3) });
            Assert.Equal(new[] { 0, 0, 1 }, new[] { cc.addMaterial(new GbMaterial(Color.Red)), cc.addMaterial(new GbMaterial(Color.Red)), cc.addMaterial(new GbMaterial(Color.Blue)) });
            Ge3dPoint n = new Ge3dPoint(0, 0, 1), n2 = new Ge3dPoint(0, 0, 1);
            Ge2dPoint uv = new Ge2dPoint(0.5, 1), uv2 = new Ge2dPoint(0.5, 1);
            // Equal normals and equal texture coordinates are shared too, each kind in its own
            // table, so the points table stays empty.
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { cc.addNormal(ref n), cc.addNormal(ref n2), cc.addTextureCoord(ref uv), cc.addTextureCoord(ref uv2) });
            Assert.Empty(cc.points);
        }

        [Fact]
        public void GridDrawsOverRangeRoundedToSpan()
        {
            GbView view = SquareView(out GbModel model, out RecordingGraphicsContext rec);
            model.currentGroup.removeAll();
            model.setValue(8286, true);
            model.setValue(4100, 100.0); model.setValue(4101, 100.0);
            model.setValue(4102, 250.0); model.setValue(4103, 100.0);
            view.draw();
            // Vertical lines every 100 over x -300..300 (250 rounded up), running y -100..100;
            // horizontal lines over y -100..100, running x -300..300.
            Assert.Equal(10, rec.Primitives.Count);
            Assert.Equal("Line 100,400 100,200", rec.Primitives[0].ToString());
            Assert.Equal("Line 700,400 700,200", rec.Primitives[6].ToString());
            Assert.Equal("Line 100,400 700,400", rec.Primitives[7].ToString());
            Assert.Equal("Line 100,200 700,200", rec.Primitives[9].ToString());
        }

        [Fact]
        public void PickByWindowAndPoint()
        {
            GbView view = SquareView(out GbModel model, out _);
            // The second square, over x 200..300, is drawn at pixels 600..700 across and 200..300
            // down.
            model.addEntity(ModelTests.Square(200, 0, 100));
            GbComposite group = model.currentGroup;
            // A window pick records every edge inside it.
            List<PickingInfo> win = view.pick(group, new Point(390, 190), new Point(510, 310));
            // The window 390..510 x 190..310 holds only the first square, drawn at 400..500, so
            // all four hits carry its object number.
            Assert.Equal(4, win.Count);
            Assert.All(win, h => Assert.Equal(group[0].objectID.number, h.oid));
            Assert.Equal(8, view.pick(group, new Point(390, 190), new Point(710, 310)).Count);
            List<PickingInfo> hit = view.pick(group, new Point(598, 248), new Point(602, 252));
            Assert.Single(hit);
            Assert.Equal(group[1].objectID.number, hit[0].oid);
            // (550,250) lies in the gap between the squares, so nothing is hit and null comes
            // back.
            Assert.Null(view.pick(group, new Point(548, 248), new Point(552, 252)));
        }

        [Fact]
        public void ViewSavesCameraAndInputPlane()
        {
            GbView view = SquareView(out GbModel model, out _);
            GbProjection pr = view.projection;
            pr.m_eyePoint = new Ge3dPoint(50, -300, 200); pr.m_sightPoint = new Ge3dPoint(50, 50, 0); pr.m_upVector = new Ge3dPoint(0, 0, 1);
            pr.projectionType = ProjectionType.Perspective;
            pr.scale = 2.5;
            Ge3dPoint origin = new Ge3dPoint(0, 0, 10);
            view.setIcs(origin, Ge3dPoint.UnitX, Ge3dPoint.UnitY);
            view.presentation = PresentationType.LightMapRendering;
            view.operation = OperationType.ThreeDimension;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            GbView loaded;
            // The stream is rewound after flush so the reader starts at the first written byte;
            // writer and reader are built with the same second argument.
            using (Dramelia.StPL.ObjectWriter w = new Dramelia.StPL.ObjectWriter(ms, 10))
            {
                w.write(view);
                w.flush();
                ms.Position = 0;
                using (Dramelia.StPL.ObjectReader r = new Dramelia.StPL.ObjectReader(ms, 10))
                    loaded = (GbView)r.read();
            }
            // LightMapRendering is expected to come back as WireSolidRendering, while the
            // operation and projection type come back unchanged.
            Assert.Equal(PresentationType.WireSolidRendering, loaded.presentation);
            Assert.Equal(OperationType.ThreeDimension, loaded.operation);
            Assert.Equal(ProjectionType.Perspective, loaded.projection.m_projectionType);
            Ge3dPoint a = new Ge3dPoint(), b = new Ge3dPoint();
            Assert.True(view.projectingInputPlane(new Point(430, 320), ref a));
            Assert.True(loaded.projectingInputPlane(new Point(430, 320), ref b));
            // The loaded view keeps its camera and its input plane at z = 10, so the same pixel
            // projects to the same x and y on that plane.
            AssertPoint(a.x, a.y, 10, b);
        }

        [Fact]
        public void TextureSettingsSaveAndLoad()
        {
            GbModel model = ModelTests.NewModel(out _);
            GbBitmap gb = new GbBitmap(new Bitmap(4, 2));
            model.addBitmap(gb);
            GbTexture tex = new GbTexture { width = 300, height = 200, mappingMode = 2, radius = 40, rotateRad = 0.3, inverseT = true, repeatS = false,
                isTransparent = true, transparentColor = Color.FromArgb(1, 2, 3), transparentTolerance = 9, blendRatio = 0.4, isBumpMap = true, bumpMapStrength = 2.5f };
            tex.bitmap = gb;
            Ge3dPoint move = new Ge3dPoint(5, 6, 7);
            // The translation (5,6,7) goes into position.t, which is checked on both loaded copies
            // below.
            tex.transformBy(Ge3dMatrix.Translate(ref move));

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            GbTexture arch;
            using (Dramelia.StPL.ObjectWriter w = new Dramelia.StPL.ObjectWriter(ms, 10))
            {
                w.write(tex);
                w.flush();
                ms.Position = 0;
                using (Dramelia.StPL.ObjectReader r = new Dramelia.StPL.ObjectReader(ms, 10))
                    arch = (GbTexture)r.read();
            }
            Assert.Equal(4, arch.bitmap.width());
            Assert.Equal(0.4, arch.blendRatio, 9);

            ms = new System.IO.MemoryStream();
            tex.writeToSpeed(new System.IO.BinaryWriter(ms));
            ms.Position = 0;
            GbTexture speed = new GbTexture();
            // readFromSpeed takes the model so that it can resolve the bitmap to the very GbBitmap
            // the model holds.
            speed.readFromSpeed(new System.IO.BinaryReader(ms), model);
            Assert.Same(gb, speed.bitmap);
            // On this path blendRatio comes back as 1.0, while the archive path keeps 0.4;
            // isFitting is false.
            Assert.Equal(1.0, speed.blendRatio, 9);
            // The cache ID puts the bitmap's object number in the high 32 bits and the transparent
            // colour's RGB (0x010203) in the low bits.
            Assert.Equal(((long)gb.m_objectID.m_number << 32) + (0x80000000L | (40L << 24) | 0x010203L), tex.getBmpCacheID());
            Assert.False(speed.isFitting);

            foreach (GbTexture t in new[] { arch, speed })
            {
                Assert.Equal(300, t.width, 9);
                Assert.Equal(200, t.height, 9);
                Assert.Equal(2, t.mappingMode);
                Assert.Equal(40, t.radius, 9);
                Assert.Equal(0.3, t.rotateRad, 9);
                Assert.True(t.inverseT && !t.repeatS && t.isTransparent && t.isBumpMap);
                Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), t.transparentColor.ToArgb());
                Assert.Equal(9, t.transparentTolerance);
                Assert.Equal(2.5f, t.bumpMapStrength);
                AssertPoint(5, 6, 7, t.position.t);
            }
        }

        // An arrayed layer draws a child of a gray class in gray (no fill), as a linked one does; a
        // billboard copy leaves out the children hidden in the view.
        [Fact]
        public void GrayAndHiddenChildrenOfSymbolsAndArrays()
        {
            GbView view = SquareView(out GbModel model, out RecordingGraphicsContext rec);
            Fit(view, 10);
            GbArrayedLayer arr = new GbArrayedLayer("a");
            Gb2dPolyline plain = ModelTests.Square(20, 20, 10), gray = ModelTests.Square(40, 40, 10);
            plain.brush = new GbBrush(Color.Red);
            gray.brush = new GbBrush(Color.Red);
            gray._class = new GbClass("grayed");
            gray._class.state |= (int)VisibleFlag.Gray;
            arr.add(plain);
            arr.add(gray);
            rec.Primitives.Clear();
            // The plain square is filled with its red brush; the gray child is recorded with no
            // brush, so one filled primitive remains.
            arr.displayOn(rec, new GbGraphicsWork(10));
            Assert.Single(rec.Primitives.FindAll(p => p.Brush != null));

            GbParts parts = new GbParts();
            parts.size = new Ge3dPoint(10, 10, 0);
            parts.add(ModelTests.Square(0, 0, 10));
            Gb2dPolyline hidden = ModelTests.Square(2, 2, 2);
            hidden.isVisible3D = false;
            parts.add(hidden);
            GbSymbol symbol = new GbSymbol(parts);
            model.addEntity(symbol);
            view.projection.projectionType = ProjectionType.Parallel3D;
            view.projection.m_eyePoint = new Ge3dPoint(0, -100, 0);
            GlRenderingContext rc = new GlRenderingContext(view);
            Ge3dPoint pt = Ge3dPoint.Zero, ang = Ge3dPoint.Zero;
            // The copy leaves out the child whose isVisible3D is false; the symbol's own parts
            // keep both.
            GbSymbol copy = symbol.billboarded(rc, ref pt, ref ang, false, false);
            Assert.Equal(2, symbol.parts().childCount);
            Assert.Equal(1, copy.parts().childCount);
        }

        // A wait cursor begun when no cursor was set gives way to the arrow.
        [Fact]
        public void WaitCursorEndsOnArrow()
        {
            // The private static field is set to -1 through reflection so that no cursor is
            // current before the wait cursor begins.
            typeof(GbCursor).GetField("currentColerCode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -1);
            GbCursor.EndWaitCursor();
            GbCursor.BeginWaitCursor();
            Assert.Equal((int)CursorID.Wait, GbCursor.GetCursorID());
            GbCursor.EndWaitCursor();
            Assert.Equal((int)CursorID.Arrow, GbCursor.GetCursorID());
        }
    }
}
