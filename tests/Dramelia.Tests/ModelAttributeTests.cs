/*
 * Checks how model entities resolve their pen, brush and material through layer, class, parent
 * group and master surface, and how drawing colours fall back for the background, gray mode and
 * selection. Other tests apply move, rotate, scale, mirror, grip and parametric edits and read the
 * geometry back through area and bounding box. Further tests round-trip lights, images, tags and
 * reports through save and load, check that a duplicated model owns its settings, and check light
 * equality and shadow rules. Most tests start from ModelTests.NewModel and build squares with
 * ModelTests.Square, and the helpers below supply a drawing context and read results back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Dramelia;
using Dramelia.StPL;
using Xunit;

namespace Dramelia.Tests
{
    public class ModelAttributeTests
    {
        /// <summary>
        /// Builds a context with no view, so only the default projection and the background set
        /// here affect pen width and colour resolution.
        /// </summary>
        internal static GbGraphicsContext Context(Color background)
        {
            GbGraphicsContext rc = new GbGraphicsContext((GbView)null);
            rc.projection = new GbProjection(); // 96 dpi: 3.78 pixels per mm
            rc.backgroundColor = background;
            return rc;
        }

        /// <summary>
        /// Takes the absolute value so the result does not depend on the polyline's winding, which
        /// a mirror reverses; the casts throw for any entity that is not a curve holding a 2D
        /// polyline.
        /// </summary>
        static double Area(GbObject o)
        {
            return Math.Abs(((Ge2dPolyline)((GbCurve)o).curve2D).Area());
        }

        /// <summary>
        /// Returns the box that boundingBox fills for the object, passing null as its second
        /// argument.
        /// </summary>
        static Ge3dBox Box(GbObject o)
        {
            Ge3dBox box = new Ge3dBox();
            o.boundingBox(box, null);
            return box;
        }

        /// <summary>
        /// Entity a keeps default attributes and takes the layer's dashed red pen and yellow brush,
        /// and its material follows the brush colour. Entity b takes its class's pen, and its
        /// transparent brush gives no drawing brush, so the material falls back to the pen colour.
        /// </summary>
        [Fact]
        public void PenBrushAndMaterialResolveByLayerAndByClass()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            layer.pen = new GraphicsPen(PenStyle.Dash, Color.Red, 50);
            layer.brush = new GbBrush(Color.Yellow);
            GbClass doors = new GbClass("doors");
            model.addClass(doors);
            // A positive width scales with the projection, as 50 becomes 2 pixels below, while
            // this negative width resolves to the fixed pixel count checked for b.
            doors.pen = new GraphicsPen(PenStyle.Dot, Color.Blue, -103);
            Gb2dPolyline a = ModelTests.Square(0, 0, 1), b = ModelTests.Square(2, 0, 1);
            model.addEntity(a);
            model.addEntity(b);
            b._class = doors;
            // With ByClass style and colour, the class pen supplies the width as well, so this -2
            // does not appear in the result.
            b.pen = new GraphicsPen(PenStyle.ByClass, GbColor.ByClass, -2);
            b.brush = GbBrush.Transparent;
            GbGraphicsContext rc = Context(Color.White);

            GraphicsPen pa = a.drawingPen(rc);
            Assert.Equal(Color.Red.ToArgb(), pa.color.ToArgb());
            Assert.Equal(PenStyle.Dash, pa.dashStyle);
            Assert.Equal(2, pa.width); // 0.50 mm * 3.78 px/mm = 1.89 -> 2
            Assert.Equal(Color.Yellow.ToArgb(), a.drawingBrush(rc).color.ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), a.drawingMaterial(rc).diffuse.ToArgb());

            GraphicsPen pb = b.drawingPen(rc);
            Assert.Equal(Color.Blue.ToArgb(), pb.color.ToArgb());
            Assert.Equal(PenStyle.Dot, pb.dashStyle);
            Assert.Equal(4, pb.width); // -103: 4 pixels
            Assert.Null(b.drawingBrush(rc));
            Assert.Equal(Color.Blue.ToArgb(), b.drawingMaterial(rc).diffuse.ToArgb()); // no fill: pen colour
        }

        [Fact]
        public void DrawingColourFallbacksAndBackgroundRules()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            Gb2dPolyline e = ModelTests.Square(0, 0, 1);
            model.addEntity(e);
            // ByClass without a class: black solid pen of one pixel.
            e.pen = new GraphicsPen(PenStyle.ByClass, GbColor.ByClass, -2);
            GraphicsPen p = e.drawingPen(Context(Color.White));
            Assert.Equal(Color.Black.ToArgb(), p.color.ToArgb());
            Assert.Equal(PenStyle.Solid, p.dashStyle);
            Assert.Equal(1, p.width);
            // A material of black becomes white.
            e.brush = new GbBrush(Color.Black);
            // The context is gray, so the white result cannot come from matching the background.
            Assert.Equal(Color.White.ToArgb(), e.drawingMaterial(Context(Color.Gray)).diffuse.ToArgb());
            // Background colour follows the context; a pen equal to the background is made visible.
            e.pen = new GraphicsPen(PenStyle.Solid, new GbColor(Color.Black, ColorType.Background), 18);
            // The stored black is ignored: a colour marked ColorType.Background takes whatever
            // background the context has, navy here.
            Assert.Equal(Color.Navy.ToArgb(), e.drawingPen(Context(Color.Navy)).color.ToArgb());
            e.pen = new GraphicsPen(PenStyle.Solid, Color.White, 18);
            // White on a white background is turned black so the pen stays visible.
            Assert.Equal(Color.Black.ToArgb(), e.drawingPen(Context(Color.White)).color.ToArgb());
            Color c = Color.FromArgb(200, 100, 50); // HSV (20°, 0.75, 0.784) -> value 0.706
            e.pen = new GraphicsPen(PenStyle.Solid, c, 18);
            // A mid-tone pen equal to the background keeps its hue and saturation but drops to
            // nine tenths of its value, so 200, 100, 50 become 180, 90, 45.
            Color dark = e.drawingPen(Context(c)).color.ToColor();
            Assert.Equal(new[] { 180, 90, 45 }, new int[] { dark.R, dark.G, dark.B });
            // Gray mode: no fill and a transparent material.
            GbGraphicsContext gray = Context(Color.White);
            gray.grayMode = true;
            Assert.Null(e.drawingBrush(gray));
            Assert.Equal(0f, e.drawingMaterial(gray).alpha);
            // Selection colours: the last selected one, the others; a grayed entity.
            Gb2dPolyline f = ModelTests.Square(0, 0, 1);
            model.addEntity(f);
            // f is added after e, so it is the last selected entity and takes HighlightColor while
            // e takes HighlightColor2; a null context shows selection colours need no context.
            model.selection.add(new List<GbObject> { e, f });
            Assert.Equal(GbSystemVariable.GetInt32((int)VReg.HighlightColor), f.drawingPen(null).color.ToArgb());
            Assert.Equal(GbSystemVariable.GetInt32((int)VReg.HighlightColor2), e.drawingPen(null).color.ToArgb());
            model.selection.clear();
            // With the selection cleared, the Gray flag in state alone decides the gray pen colour
            // and the missing fill.
            f.state = (int)VisibleFlag.Gray;
            Assert.Equal(GbSystemVariable.GetInt32((int)VReg.GrayColor), f.drawingPen(null).color.ToArgb());
            Assert.Null(f.drawingBrush(null));

            // The converters use different hue scales: RGBtoHSV gives degrees, RGBtoHSB a fraction
            // of a turn (green is 1/3), and RGBtoHSL degrees with saturation and lightness as
            // fractions.
            double h = 0, s = 0, v = 0;
            GbColor.RGBtoHSV(Color.FromArgb(0, 0, 255), ref h, ref s, ref v);
            Assert.Equal(new[] { 240.0, 1, 1 }, new[] { h, s, v });
            GbColor.RGBtoHSB(Color.FromArgb(0, 255, 0), ref h, ref s, ref v);
            Assert.Equal(1.0 / 3, h, 12);
            GbColor.RGBtoHSL(Color.FromArgb(255, 0, 0), ref h, ref s, ref v);
            Assert.Equal(new[] { 0.0, 1, 0.5 }, new[] { h, s, v });
            // HSBtoRGB wraps the hue, so 1.25 acts as a quarter turn, giving 127, 255, 0; with
            // zero saturation the hue is ignored and brightness 0.5 gives gray 127.
            Assert.Equal(Color.FromArgb(127, 255, 0).ToArgb(), GbColor.HSBtoRGB(1.25, 1, 1).ToArgb());
            Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), GbColor.HSBtoRGB(0.7, 0, 0.5).ToArgb());
            // HSLtoRGB wraps negative degrees too: -240 equals 120, pure green.
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), GbColor.HSLtoRGB(-240, 1, 0.5).ToArgb());
            // ByLayer is not equal to a plain black colour, while colours built from Color.Red and
            // from 255, 0, 0 compare equal.
            Assert.NotEqual(GbColor.ByLayer, new GbColor(Color.Black));
            Assert.Equal(new GbColor(Color.Red), new GbColor(255, 0, 0));
        }

        /// <summary>
        /// The lookup goes entity material over parent material, and a master surface goes over
        /// both, even when the master's material is null.
        /// </summary>
        [Fact]
        public void MaterialLookupOrder()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbLinkedComposite group = new GbLinkedComposite("g");
            model.addEntity(group);
            group.material = new GbMaterial(Color.Green);
            Gb2dPolyline e = ModelTests.Square(0, 0, 1);
            // Adding e with the group and index 0 nests it inside the group, making the group its
            // parent for the material lookup.
            model.addEntity(group, e, 0);
            GbGraphicsContext rc = Context(Color.White);
            Assert.Equal(Color.Green.ToArgb(), e.drawingMaterial(rc).diffuse.ToArgb()); // from the parent
            e.material = new GbMaterial(Color.Blue);
            Assert.Equal(Color.Blue.ToArgb(), e.drawingMaterial(rc).diffuse.ToArgb());
            GbMasterSurface brick = new GbMasterSurface("brick", new GbMaterial(Color.Brown));
            model.masterSurfaceList.add(brick);
            e.masterSurface = brick;
            Assert.Equal(Color.Brown.ToArgb(), e.drawingMaterial(rc).diffuse.ToArgb()); // master wins
            brick.material = null; // an empty master hides the entity's own material
            // With the entity's own material hidden, the lookup continues upward and finds the
            // group's green again.
            Assert.Equal(Color.Green.ToArgb(), e.drawingMaterial(rc).diffuse.ToArgb());
        }

        [Fact]
        public void MoveRotateScaleMirrorAndGripEdit()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            Gb2dPolyline sq = ModelTests.Square(0, 0, 10);
            model.addEntity(sq);
            Ge3dPoint move = new Ge3dPoint(5, 0, 0);
            sq.translateBy(ref move);
            sq.rotateBy(Math.PI / 2); // x -10..0, y 5..15
            Ge3dBox box = Box(sq);
            Assert.Equal(-10, box.p0.x, 9);
            Assert.Equal(15, box.p1.y, 9);

            GbObjectGripper gripper = new GbObjectGripper();
            // The gripper is given the layer and reaches the square it holds; the pick window
            // around (0,15) catches the corner the rotation put there.
            gripper.initialize(new List<GbObject> { layer });
            Assert.True(gripper.pickPoints(new GbProjection(), new Ge3dPoint(-1, 14, 0), new Ge3dPoint(1, 16, 0)));
            Ge3dPoint drag = new Ge3dPoint(0, 9, 0);
            gripper.translateBy(ref drag);
            drag = new Ge3dPoint(0, 5, 0);
            gripper.translateBy(ref drag); // from the picked position, not from the last drag
            // The area is read after flash, once the grip edit has reached the square.
            gripper.flash();
            Assert.Equal(125, Area(sq), 9); // corner (0,15) -> (0,20): trapezoid 10 wide, sides 15 and 10

            Ge3dPoint twice = new Ge3dPoint(2, 2, 1);
            // Scaling x and y by 2 multiplies the area by 4, 125 becoming 500, and takes the shape
            // to x -20..0, y 10..40.
            sq.scaleBy(ref twice);
            Assert.Equal(500, Area(sq), 9);
            Ge3dMatrix mirror = new Ge3dMatrix();
            // An x axis of (-1,0,0) flips x, so the span -20..0 becomes 0..20 while y stays at
            // 10..40.
            mirror.u = new Ge3dPoint(-1, 0, 0);
            sq.mirrorBy(mirror);
            box = Box(sq);
            Assert.Equal(0, box.p0.x, 9);
            Assert.Equal(20, box.p1.x, 9);
            Assert.Equal(40, box.p1.y, 9);
        }

        [Fact]
        public void TurnLockAndParametricStretch()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            Gb2dPolyline locked = ModelTests.Square(0, 0, 2);
            model.addEntity(locked);
            locked.parametricFlag = (byte)ParametricFlag.NoTurn;
            // With NoTurn set, the square stays in place; a quarter turn would have moved its box
            // to start at x -2.
            locked.doTurn(Ge3dMatrix.Rotate(Math.PI / 2));
            Assert.Equal(0, Box(locked).p0.x, 9);

            // The block holds a 2 by 2 square at its origin, built with the Unity matrix.
            GbBlock block = GbBlock.FromObjects(new List<GbObject> { ModelTests.Square(0, 0, 2) }, Ge3dMatrix.Unity);
            model.blockList.add(block);
            GbBlockRef r = new GbBlockRef(block);
            model.addEntity(r);
            r.parametricFlag = (byte)ParametricFlag.NoTurn;
            r.doTurn(Ge3dMatrix.Rotate(Math.PI / 2));
            Assert.Equal(1, r.position.u.x, 9); // neither the children nor the placement turn
            Assert.Equal(0, Box(r).p0.x, 9);
            // A block reference has one grip, its insertion point, which moves the whole copy.
            GbObjectGripper gripper = new GbObjectGripper();
            gripper.initialize(new List<GbObject> { r });
            // The window around the origin catches the insertion point; a drag of 7 moves the
            // translation to 7 and the box to 7..9.
            Assert.True(gripper.pickPoints(new GbProjection(), new Ge3dPoint(-1, -1, 0), new Ge3dPoint(1, 1, 0)));
            Ge3dPoint drag = new Ge3dPoint(7, 0, 0);
            gripper.translateBy(ref drag);
            gripper.flash();
            Assert.Equal(7, r.position.t.x, 9);
            Assert.Equal(9, Box(r).p1.x, 9);

            // Stretch: points at x >= 5 move by +3.
            GbParametricParam stretch = new GbParametricParam { baseCoord = 5, value = 3, direction = 0, sideFlag = 1 };
            Gb2dPolyline wide = ModelTests.Square(0, 0, 10);
            model.addEntity(wide);
            Assert.True(wide.parametric(stretch));
            // The square's right edge at x 10 lies past 5 and moves to 13, so 13 by 10 gives 130.
            Assert.Equal(130, Area(wide), 9);
            // Proportional: the whole shape moves with its first point.
            Gb2dPolyline prop = ModelTests.Square(6, 0, 2);
            model.addEntity(prop);
            prop.parametricFlag = (byte)ParametricFlag.Proportional;
            Assert.True(prop.parametric(stretch));
            // The square spans 6..8, so its first point is past 5 and the whole square moves by 3
            // to 9..11 while keeping area 4.
            Assert.Equal(9, Box(prop).p0.x, 9);
            Assert.Equal(4, Area(prop), 9);

            // Arc grips are start, middle and end; moving the middle one refits the arc.
            Gb2dCircle arc = new Gb2dCircle(Ge2dCircle.Arc(new Ge2dPoint(1, 0), new Ge2dPoint(0, 1), new Ge2dPoint(-1, 0)));
            model.addEntity(arc);
            Ge3dPoint[] grips = arc.getGripPoints();
            Assert.Equal(3, grips.Length);
            grips[1] = new Ge3dPoint(0, 2, 0);
            // Only index 1 is listed as moved, so the arc is refitted through the unchanged ends
            // (1,0) and (-1,0) and the new middle (0,2).
            arc.setGripPoints(grips, new[] { 1 });
            Ge2dCircle c = (Ge2dCircle)arc.curve2D;
            Assert.Equal(1.25, c.radius, 9); // centre (0, 0.75): 1 + 0.75² = 1.25²
            Assert.Equal(0.75, c.position.Translation.y, 9);
            // An arc from 30 to 120 degrees reaches the next quadrant, so its stretch box is the
            // upper half box: its left side stays and the radius grows by half the stretch.
            Ge2dCircle upper = Ge2dCircle.Arc(new Ge2dPoint(Math.Sqrt(3) / 2, 0.5), new Ge2dPoint(0, 1), new Ge2dPoint(-0.5, Math.Sqrt(3) / 2));
            Assert.True(upper.parametric(new GbParametricParam { baseCoord = 0.5, value = 1, direction = 0, sideFlag = 1 }));
            // A stretch value of 1 takes the radius from 1 to 1.5.
            Assert.Equal(1.5, upper.radius, 9);
        }

        [Fact]
        public void LightsImagesReportsAndTagsSaveAndLoad()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbIlluminant lamp = new GbIlluminant("lamp");
            model.addEntity(lamp);
            GbPointLight light = new GbPointLight { color = Color.Orange, intensity = 4, position = new Ge3dPoint(1, 2, 3) };
            light.illuminant = lamp;
            model.addLight(light);
            // Once the illuminant is set and the light added, the lamp entity reports the light.
            Assert.Same(light, lamp.light);

            GbBitmap bmp = new GbBitmap(new Bitmap(4, 3), "photo.png", null);
            model.addBitmap(bmp);
            GbImage image = new GbImage(bmp);
            model.addEntity(image);
            // The second grip sets a width of 2000, and the 500 given by the third grip is
            // overridden to 2000 * 3 / 4 to keep the bitmap's ratio.
            image.setGripPoints(new[] { new Ge3dPoint(0, 0, 0), new Ge3dPoint(2000, 0, 0), new Ge3dPoint(0, 500, 0) }, null);
            Assert.Equal(1500, image.height, 9); // the 4:3 image keeps its ratio

            model.tagSettings.Add(new KeyValuePair<string, string>("room", "Room number"));
            image.m_xdata = new Dictionary<string, object> { { "other", "x" }, { "room", 101 } };
            Assert.NotNull(typeof(GbObject).GetField("m_xdata")); // public: a caller outside the library sets the tag values
            // Only keys named in tagSettings are reported, so "other" is dropped and the integer
            // 101 comes back as the string "101".
            List<KeyValuePair<string, string>> tags = model.registedObjectTag(image);
            Assert.Single(tags);
            Assert.Equal("101", tags[0].Value);
            model.reports["area"] = new GbReport { report = "12 m2", isSumUp = true };

            // After the round trip, the light's illuminant and the image's bitmap must point at
            // the loaded model's own objects, which Assert.Same checks below.
            GbModel loaded = ModelTests.SaveAndLoad(model);
            GbLight l2 = (GbLight)loaded.lightList[0];
            Assert.Equal(Color.Orange.ToArgb(), l2.color.ToArgb());
            Assert.Equal(4, l2.intensity);
            Assert.True(l2.isPointLight());
            Assert.Equal(3, l2.position.z);
            // The lamp and the image were added to the layer in that order, so they load at
            // indexes 0 and 1.
            GbComposite walls = loaded.findLayer("walls");
            Assert.Same(walls[0], l2.illuminant);
            GbImage i2 = (GbImage)walls[1];
            Assert.Same(loaded.bitmapList[0], i2.texture.bitmap);
            Assert.Equal(4, i2.texture.bitmap.width());
            Assert.Equal(1500, i2.height, 9);
            Assert.Equal("101", loaded.registedObjectTag(i2)[0].Value);
            Assert.Equal("12 m2", loaded.reports["area"].report);
            Assert.True(loaded.reports["area"].isSumUp);
        }

        [Fact]
        public void ImageInsideAJointMovesOnce()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            Ge3dPoint s = new Ge3dPoint(0, 0, 0), e = new Ge3dPoint(10, 0, 0);
            GbSlideJoint joint = new GbSlideJoint(ref s, ref e) { slide = 0.5 }; // moves 5 along x
            model.addEntity(joint);
            GbBitmap bmp = new GbBitmap(new Bitmap(4, 3));
            model.addBitmap(bmp);
            GbImage image = new GbImage(bmp);
            model.addEntity(joint, image, 0);
            image.width = 4;
            image.height = 3;
            Ge3dBox box = Box(image);
            // The box shows the image at its joint-shifted place, 5..9, while its own position
            // stays at 0.
            Assert.Equal(5, box.p0.x, 9);
            Assert.Equal(9, box.p1.x, 9);
            Ge3dPoint[] grips = image.getGripPoints();
            Assert.Equal(9, grips[1].x, 9);
            // Writing back grips read in the shifted frame must not add the joint's 5 a second
            // time, so the position stays 0 and the width 4.
            image.setGripPoints(grips, null);
            Assert.Equal(0, image.position.t.x, 9);
            Assert.Equal(4, image.width, 9);
        }

        /// <summary>
        /// Changes to the copy's tag settings and reports must not reach the source, and disposing
        /// the source must leave the copy's backdrop bitmap usable.
        /// </summary>
        [Fact]
        public void DuplicateOwnsItsTagsReportsAndBackdrop()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            model.tagSettings.Add(new KeyValuePair<string, string>("room", "Room number"));
            model.reports["area"] = new GbReport { report = "12 m2" };
            model.backdropImage = new Bitmap(2, 2);
            GbModel copy = model.Duplicate();
            copy.tagSettings.Add(new KeyValuePair<string, string>("floor", "Floor"));
            copy.reports["area"].report = "13 m2";
            copy.reports["count"] = new GbReport();
            Assert.Single(model.tagSettings);
            Assert.Equal("12 m2", model.reports["area"].report);
            Assert.Single(model.reports);
            ((IDisposable)model).Dispose();
            Assert.Equal(2, copy.backdropImage.Width); // still usable after the source is released
        }

        [Fact]
        public void LightRules()
        {
            GbPointLight head = new GbPointLight { name = "headLight" };
            head.isEnableShadow = true;
            Assert.False(head.isEnableShadow); // head lights never cast shadows
            GbPointLight a = new GbPointLight { color = Color.Red, intensity = 2 };
            GbPointLight b = new GbPointLight { color = Color.FromArgb(255, 0, 0), intensity = 2 };
            // Colours with the same ARGB compare equal, while a differing enabled flag makes the
            // lights unequal.
            Assert.True(a.Equals(b));
            b.enabled = false;
            Assert.False(a.Equals(b));
            // The copy keeps the intensity but not the illuminant link.
            GbLight c = a.copy();
            Assert.Equal(2, c.intensity);
            Assert.Null(c.illuminant);
        }
    }
}
