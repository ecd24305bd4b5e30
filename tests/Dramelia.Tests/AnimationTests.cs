/*
 * Tests of joints, animation playback, skins, motions, switch effectors, repeats, path replicators
 * and parametric symbols, checked against hand-worked coordinates. The helpers V, Apply, Near,
 * Line, Points and Hinge build small shapes and compare each coordinate to 6 decimals. Most tests
 * start from ModelTests.NewModel. Several round-trip the model through ModelTests.SaveAndLoad or a
 * block file and then read the objects back from the "walls" layer.
 * SwitchWalksOnlyTheChosenVariant sets the static GbSwitchEffector.IsDoAllMember and resets it
 * before its assertion. JointMovesWhatItHoldsWhenDrawn draws through RecordingGraphicsContext and
 * checks the recorded window pixels.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dramelia;
using Xunit;

namespace Dramelia.Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// z defaults to 0, so most tests work in the xy plane.
        /// </summary>
        static Ge3dPoint V(double x, double y, double z = 0) { return new Ge3dPoint(x, y, z); }

        /// <summary>
        /// Maps p through m and returns the result, so an assertion can read a transform's effect
        /// on one point.
        /// </summary>
        static Ge3dPoint Apply(Ge3dMatrix m, Ge3dPoint p)
        {
            m.applyToPoint(ref p);
            return p;
        }

        /// <summary>
        /// xUnit's precision argument rounds both values to 6 decimal places, which absorbs the
        /// rounding of sines, cosines and square roots in the expected values.
        /// </summary>
        static void Near(Ge3dPoint expected, Ge3dPoint actual)
        {
            Assert.Equal(expected.x, actual.x, 6);
            Assert.Equal(expected.y, actual.y, 6);
            Assert.Equal(expected.z, actual.z, 6);
        }

        /// <summary>
        /// An open 3D polyline, the basic moved shape in these tests.
        /// </summary>
        static Gb3dPolyline Line(params Ge3dPoint[] pts) { return new Gb3dPolyline(new Ge3dPolyline(pts, false)); }

        /// <summary>
        /// Reads the points of a curve object whose curve is a Ge3dPolyline; any other curve type
        /// makes the cast throw.
        /// </summary>
        static Ge3dPoint[] Points(GbObject o) { return ((Ge3dPolyline)((GbCurve)o).curve).points; }

        /// <summary>
        /// A joint turning about the z axis through the origin, animated, with limits 0 and pi/2.
        /// The animation tests rely on these limits: an ended step shows a quarter turn, and a step
        /// that has not started shows no turn.
        /// </summary>
        static GbRotateJoint Hinge(double angle)
        {
            Ge3dPoint pivot = V(0, 0), axis = V(0, 0, 1);
            GbRotateJoint hinge = new GbRotateJoint(ref pivot, ref axis);
            hinge.isAnimate = true;
            hinge.lowerLimit = 0;
            hinge.upperLimit = Math.PI / 2;
            hinge.angle = angle;
            return hinge;
        }

        [Fact]
        public void JointPlaysAnimationAndDrivesSkin()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbRotateJoint hinge = Hinge(Math.PI / 4);
            hinge.name = "door";
            model.addEntity(hinge);
            Gb3dPolyline arm = Line(V(0, 0), V(2, 0));
            // Puts arm under the hinge, so arm's joint matrix is the hinge's rotation of pi/4:
            // (2,0) goes to (2cos45°, 2sin45°) = (√2, √2).
            model.addEntity(hinge, arm, 0);
            double r = Math.Sqrt(2);
            Near(V(r, r), Apply(arm.getJointMatrix(null), V(2, 0)));

            // a step of length 0 is over at once and holds the upper limit
            GbAnimate anim = new GbAnimate();
            GbAnimateElement step = new GbAnimateElement();
            step.jointName = hinge.name;
            anim.elements.Add(step);
            model.animateList.add(anim);
            // With no times set, the step is expected to end at once and leave the hinge at its
            // upper limit pi/2, which turns (2,0) to (0,2). stopAnimate then brings back the
            // hinge's own angle pi/4.
            hinge.initAnimate("open", anim.elements[0]);
            hinge.doAnimate();
            Assert.True(hinge.isPlayAnimation);
            Assert.True(hinge.isAnimateFinish());
            Near(V(0, 2), Apply(arm.getJointMatrix(null), V(2, 0)));
            hinge.stopAnimate();
            Near(V(r, r), Apply(arm.getJointMatrix(null), V(2, 0)));

            // skin: control point 0 bound to the hinge with weight 0.5 turns by pi/8
            GbSkinBind bind = new GbSkinBind();
            // Weight 0.5 of the hinge's pi/4 gives pi/8, so control point (2,0) is expected at
            // (2cos(pi/8), 2sin(pi/8)) ≈ (1.848, 0.765).
            bind.jointID = hinge.objectID;
            bind.weight = 0.5;
            GbSkin skin = new GbSkin();
            skin.binds = new List<GbSkinBind> { bind };
            Gb3dBezierCurve curve = new Gb3dBezierCurve(new Ge3dBezierCurve(V(2, 0), V(3, 1), V(4, 1), V(5, 0)));
            // One skin per control point. The null entries leave points 1 to 3 unbound, so point 1
            // is expected to stay at (3,1).
            curve.skins = new List<GbSkin> { skin, null, null, null };
            model.addEntity(curve);
            Ge3dBezierCurve skinned = (Ge3dBezierCurve)((GeEntity)curve.curve).applySkin();
            Near(V(2 * Math.Cos(Math.PI / 8), 2 * Math.Sin(Math.PI / 8)), skinned.controlPoints[0]);
            Near(V(3, 1), skinned.controlPoints[1]);
            // The bind's jointID alone makes the curve report the hinge as used.
            Assert.True(curve.isUsed(hinge.objectID));
        }

        [Fact]
        public void SymbolMotionAndSwitch()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbParts parts = new GbParts();
            parts.size = V(10, 10);
            GbMotion door = new GbMotion();
            door.add(Line(V(0, 0), V(10, 0)));
            door.elements.Add(GbMotionElem.Rotate(1, V(0, 0), V(1, 0), V(0, 1), Math.PI / 2));
            parts.add(door);
            GbSymbol symbol = new GbSymbol(parts);
            symbol.motionNumber = 1;
            symbol.motionParam = 50;
            model.addEntity(symbol);
            // Applies the symbol's motion number 1 at parameter 50, which the assertions read as
            // half the step. The quarter turn of door becomes pi/4, and its end (10,0) goes to
            // (10/√2, 10/√2) ≈ (7.071, 7.071).
            new GbParametric(symbol).doMotion();

            List<GbMotion> found = GbMotion.Find(symbol.parts(), true, 1);
            Assert.Single(found);
            GbMotion moved = found[0];
            // Two children after the motion: the original, now hidden, and a composite holding the
            // turned copy.
            Assert.Equal(2, moved.childCount);
            Assert.False(moved[0].isVisible);
            double h = 10 / Math.Sqrt(2);
            Near(V(h, h), Points(((GbComposite)moved[1])[0])[1]);

            // At parameter 0 the copy is expected to go and the original to show again.
            moved.doMotion(1, 0);
            Assert.Equal(1, moved.childCount);
            Assert.True(moved[0].isVisible);

            // variant switch: only child #1 counts for the bounds
            GbSwitchEffector sw = new GbSwitchEffector(1);
            for (int i = 0; i < 3; i++)
                sw.add(Line(V(i * 10, 0), V(i * 10 + 1, 2)));
            model.addEntity(sw);
            Ge3dBox box = new Ge3dBox();
            sw.boundingBox(box, null);
            // The box is expected to hold exactly child #1, the line from (10,0) to (11,2).
            // Children #0 and #2 would widen it to x from 0 to 21.
            Near(V(10, 0), box.p0);
            Near(V(11, 2), box.p1);
        }

        [Fact]
        public void ParametricResizeRepeatAndPathCopies()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbParts parts = new GbParts();
            parts.size = V(10, 10);
            parts.add(new Gb3dPolyline(new Ge3dPolyline(new[] { V(0, 0), V(10, 0), V(10, 10), V(0, 10) }, true)));
            Gb3dPolyline mark = Line(V(4, 5), V(6, 5));
            mark.parametricType = ParametricType.X;
            parts.add(mark);
            GbRepeat posts = new GbRepeat();
            posts.add(Line(V(0, 0), V(0, 1)));
            posts.path = new Ge3dLine(0, 0, 0, 10, 0, 0);
            posts.pitch = 2.5;
            parts.add(posts);
            GbSymbol symbol = new GbSymbol(parts);
            model.addEntity(symbol);

            GbParametric pm = new GbParametric(symbol);
            // Width 10 to 20 and height kept. Rectangle corner (10,0) moves to (20,0), and (0,10)
            // stays, being left of the stretch.
            pm.doParametric(V(20, 10), true);
            Near(V(20, 10), symbol.size);
            Ge3dPoint[] rect = Points(pm.parts[0]);
            Near(V(20, 0), rect[1]);
            Near(V(0, 10), rect[3]);
            GbRepeat repeat = (GbRepeat)pm.parts[2];
            // The repeat path stretches with the width from 10 to 20 while its pitch stays 2.5.
            // Copies sit strictly inside the path at 2.5, 5, …, 17.5, which makes 7 (the repeat
            // test shows the ends get none).
            Assert.Equal(20, repeat.path.length(), 9);
            Assert.Equal(7, repeat.findRepeated().childCount);

            // copies along the preceding open path: count 3 on a 10 long path
            GbGroup g = new GbGroup();
            g.add(Line(V(0, 0), V(10, 0)));
            GbPathReplicator rp = new GbPathReplicator();
            g.add(rp);
            rp.add(Line(V(0, 0), V(0, 1)));
            rp.count = 3;
            model.addEntity(g);
            GbPathReplicated copies = rp.makeReplicated();
            // Count 3 on a 10-long path puts copies at x = 0, 5 and 10. Copy 1 is the post
            // (5,0)-(5,1), and copy 2 starts at (10,0).
            Assert.Equal(3, copies.childCount);
            Near(V(5, 1), Points(((GbComposite)copies[1])[0])[1]);
            Near(V(10, 0), Points(((GbComposite)copies[2])[0])[0]);
        }

        [Fact]
        public void JointMatricesAndPlaybackRules()
        {
            Ge3dPoint s = V(0, 0), e = V(10, 0);
            GbSlideJoint slide = new GbSlideJoint(ref s, ref e);
            slide.slide = 0.5;
            // Slide 0.5 of the track from (0,0) to (10,0) is a move of 5 along x.
            Near(V(5, 0), Apply(slide.getJointMatrix(null, null, 1.0), V(0, 0)));
            slide.isAnimate = true; // grips show where the joint puts them; dragging undoes it
            Ge3dPoint[] grips = slide.getGripPoints();
            // With isAnimate set, grips include the slide: the end (10,0) shows at (15,0). Setting
            // grip 0 to (7,1) stores the start as (7,1) − (5,0) = (2,1), and the end stays (10,0).
            Near(V(15, 0), grips[1]);
            grips[0] = V(7, 1);
            slide.setGripPoints(grips, null);
            Near(V(2, 1), slide.startPoint);
            Near(V(10, 0), slide.endPoint);
            slide.startPoint = V(0, 0);
            slide.isAnimate = false;
            slide.defaultValue = 0.25;
            // Not animating, with defaultValue 0.25 and factor 0.5, the expected move is 1.25,
            // which equals 10 × 0.25 × 0.5.
            Near(V(1.25, 0), Apply(slide.getJointMatrix(null, null, 0.5), V(0, 0)));

            // scale along the axis only, about the pivot; the axis (3,0,3) is 45 degrees up
            Ge3dPoint pivot = V(0, 0), dir = V(1, 1);
            GbScaleJoint scale = new GbScaleJoint(ref pivot, ref dir);
            scale.scale = 2;
            // Axis (1,1) through the origin with scale 2. (1,1) lies on the axis and doubles to
            // (2,2), and (1,-1) is perpendicular and stays.
            Near(V(2, 2), Apply(scale.getJointMatrix(null, null, 1.0), V(1, 1)));
            Near(V(1, -1), Apply(scale.getJointMatrix(null, null, 1.0), V(1, -1)));
            dir = V(3, 0, 3);
            scale = new GbScaleJoint(ref pivot, ref dir);
            scale.scale = 2;
            // Direction (3,0,3) has length √18, yet (1,0,1) on it only doubles. The expected
            // values show that only the direction of the axis counts.
            Near(V(2, 0, 2), Apply(scale.getJointMatrix(null, null, 1.0), V(1, 0, 1)));
            Near(V(1, 0, -1), Apply(scale.getJointMatrix(null, null, 1.0), V(1, 0, -1)));

            pivot = V(1, 1);
            GbUniScaleJoint uni = new GbUniScaleJoint(ref pivot, 5);
            uni.scale = 3;
            // Uniform scale 3 about (1,1): (2,1) is 1 from the pivot and goes to 1 + 3 = 4. At
            // factor 0.5 the expected (3,1) matches a scale of 2, halfway from 1 to 3.
            Near(V(4, 1), Apply(uni.getJointMatrix(null, null, 1.0), V(2, 1)));
            Near(V(3, 1), Apply(uni.getJointMatrix(null, null, 0.5), V(2, 1)));

            // billboard: the front (w) turns to the eye in 3D, nothing happens in 2D
            GbBillboardJoint board = new GbBillboardJoint(Ge3dMatrix.Unity, 5);
            GbProjection eye = new GbProjection();
            eye.m_projectionType = ProjectionType.Perspective;
            eye.m_eyePoint = V(10, 0, 0);
            // Eye at (10,0,0) in perspective: the board's front (0,0,1) is expected to turn to
            // (1,0,0), toward the eye.
            Near(V(1, 0, 0), Apply(board.getJointMatrix(eye, null, 1.0), V(0, 0, 1)));
            eye.m_projectionType = ProjectionType.Parallel2D;
            Near(V(0, 0, 1), Apply(board.getJointMatrix(eye, null, 1.0), V(0, 0, 1)));

            // nested joints: the inner joint's pivot and track move with the outer joint
            GbRotateJoint shoulder = Hinge(Math.PI / 2);
            Ge3dPoint elbowAt = V(10, 0), up = V(0, 0, 1);
            GbRotateJoint elbow = new GbRotateJoint(ref elbowAt, ref up);
            elbow.angle = Math.PI / 2;
            shoulder.add(elbow);
            Gb3dPolyline fore = Line(V(20, 0), V(21, 0));
            elbow.add(fore);
            // The elbow turns (20,0) a quarter about (10,0) to (10,10), and the shoulder then
            // turns that a quarter about the origin to (-10,10).
            Near(V(-10, 10), Apply(fore.getJointMatrix(null), V(20, 0)));
            Ge3dPoint t0 = V(0, 0), t1 = V(10, 0);
            GbSlideJoint drawer = new GbSlideJoint(ref t0, ref t1);
            drawer.slide = 0.5;
            shoulder.add(drawer);
            Gb3dPolyline box1 = Line(V(1, 0), V(2, 0));
            drawer.add(box1);
            // Inside the shoulder, the drawer's slide of 5 moves (1,0) to (6,0), and the
            // shoulder's quarter turn then gives (0,6).
            Near(V(0, 6), Apply(box1.getJointMatrix(null), V(1, 0)));

            // playback: before the step's start the joint holds the lower limit, reversed the upper
            GbRotateJoint hinge = Hinge(Math.PI / 4);
            GbAnimateElement late = new GbAnimateElement();
            late.startTime = 10000000;
            late.times = 1000;
            hinge.initAnimate("a", late);
            hinge.doAnimate();
            // The start time is far ahead, so the hinge is expected at its lower limit 0, leaving
            // (2,0) in place. Reversed, it is expected at the upper limit pi/2, giving (0,2).
            Near(V(2, 0), Apply(hinge.getJointMatrix(null, null, 1.0), V(2, 0)));
            Assert.False(hinge.isAnimateFinish());
            late.isPositiveDirection = false;
            hinge.initAnimate("a", late);
            hinge.doAnimate();
            Near(V(0, 2), Apply(hinge.getJointMatrix(null, null, 1.0), V(2, 0)));
            GbAnimateElement loop = new GbAnimateElement();
            loop.isRepeat = true;
            hinge.initAnimate("a", loop);
            // A repeating step is expected never to finish on its own, only after stopAnimate.
            Assert.False(hinge.isAnimateFinish());
            hinge.stopAnimate();
            Assert.True(hinge.isAnimateFinish());
            // After the stop, getAnimateMatrix(1.3) is still expected to give a quarter turn,
            // (2,0) to (0,2), while isPlayAnimation is false.
            Near(V(0, 2), Apply(hinge.getAnimateMatrix(1.3), V(2, 0)));
            Assert.False(hinge.isPlayAnimation);

            // a joint not set to animate neither plays nor has an animation pose
            GbRotateJoint fixedHinge = Hinge(Math.PI / 4);
            fixedHinge.isAnimate = false;
            fixedHinge.initAnimate("a", new GbAnimateElement());
            fixedHinge.doAnimate();
            Assert.False(fixedHinge.isPlayAnimation);
            // A joint not set to animate has no animation matrix (null), and its joint matrix uses
            // its angle pi/4.
            Assert.Null(fixedHinge.getAnimateMatrix(0.5));
            double r = Math.Sqrt(2);
            Near(V(r, r), Apply(fixedHinge.getJointMatrix(null, null, 1.0), V(2, 0)));
        }

        [Fact]
        public void SkinBindsCombineRemapAndReload()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbRotateJoint a = Hinge(Math.PI / 2), b = Hinge(Math.PI / 2);
            model.addEntity(a);
            model.addEntity(b);
            GbRotateJoint loose = Hinge(Math.PI / 2); // in no model: ignored
            GbSkin skin = new GbSkin();
            skin.binds = new List<GbSkinBind>();
            foreach (GbRotateJoint j in new[] { a, b, loose })
            {
                GbSkinBind bind = new GbSkinBind();
                bind.jointID = j.objectID;
                bind.weight = 0.5;
                skin.binds.Add(bind);
            }
            Gb3dPolyline line = Line(V(2, 0), V(3, 0));
            line.skins = new List<GbSkin> { skin };
            model.addEntity(line);
            // Binds to a and b, each a quarter turn at weight 0.5, add to 0.5·pi/2 + 0.5·pi/2 =
            // pi/2. (2,0) then goes to (0,2), and loose's bind adds nothing. There is no skin for
            // control point 1, so that matrix is null.
            Near(V(0, 2), Apply(line.getSkinMatrix(0), V(2, 0)));
            Assert.Null(line.getSkinMatrix(1));

            GbModel loaded = ModelTests.SaveAndLoad(model);
            GbComposite walls = loaded.findLayer("walls");
            GbObject back = walls[2];
            // Objects a and b come first in the reloaded layer, so the line is at index 2. Only
            // the two binds to joints in the model are expected to come back as non-null.
            Assert.Equal(2, back.skins[0].binds.FindAll(x => x != null).Count);
            Near(V(0, 2), Apply(back.getSkinMatrix(0), V(2, 0)));

            // a slide joint's end point follows its own skin (1), and dragging undoes that skin
            Ge3dPoint s0 = V(0, 0), s1 = V(0, 10), e0 = V(10, 0);
            GbSlideJoint lift = new GbSlideJoint(ref s0, ref s1);
            lift.slide = 0.5;
            model.addEntity(lift);
            GbSlideJoint rail = new GbSlideJoint(ref s0, ref e0);
            rail.isAnimate = true;
            GbSkinBind up = new GbSkinBind();
            up.jointID = lift.objectID;
            up.weight = 1;
            GbSkin endSkin = new GbSkin();
            endSkin.binds = new List<GbSkinBind> { up };
            rail.skins = new List<GbSkin> { null, endSkin };
            model.addEntity(rail);
            Ge3dPoint[] grips = rail.getGripPoints();
            Near(V(0, 0), grips[0]);
            // The rail's end (10,0) is bound with weight 1 to lift, whose slide 0.5 of its 10-long
            // y track moves it by (0,5). The start has no skin and stays at (0,0). Passing these
            // grips back is expected to take the skin offset off again.
            Near(V(10, 5), grips[1]);
            rail.setGripPoints(grips, null);
            Near(V(10, 0), rail.endPoint);
            Near(V(0, 0), rail.startPoint);

            // remapping the joint IDs moves the binds to the new joints
            GbRotateJoint c = Hinge(0);
            model.addEntity(c);
            var map = new Dictionary<GbObjectID, GbObjectID> { { a.objectID, c.objectID }, { b.objectID, c.objectID } };
            line.changeReferenceID(map);
            Assert.True(line.isUsed(c.objectID));
            Assert.False(line.isUsed(a.objectID));
            // Both joints now map to c, which has angle 0, so the skin matrix leaves (2,0) where
            // it is.
            Near(V(2, 0), Apply(line.getSkinMatrix(0), V(2, 0)));
        }

        [Fact]
        public void MotionStepsComposeRestoreAndPersist()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbMotion motion = new GbMotion();
            motion.add(new Gb3dPolyline(new Ge3dPolyline(new[] { V(0, 0), V(2, 0), V(2, 1), V(0, 1) }, true)));
            motion.elements.Add(GbMotionElem.Slide(1, V(0, 0), V(10, 0)));
            motion.elements.Add(GbMotionElem.Rotate(1, V(0, 0), V(1, 0), V(0, 1), Math.PI / 2));
            motion.elements.Add(GbMotionElem.Slide(2, V(0, 0), V(0, 100)));
            motion.elements.Add(GbMotionElem.Rotate(3, V(0, 0), V(1, 0), V(0, 1), Math.PI));
            model.addEntity(motion);
            // One rotate element in step 1 and one in step 3.
            Assert.Equal(2, motion.isFindRotateElements(1) + motion.isFindRotateElements(3));
            List<byte> numbers = new List<byte> { 2 };
            // Numbers are appended in element order after the 2 already in the list, without
            // repeating it.
            motion.getMotionNumbers(numbers);
            Assert.Equal(new List<byte> { 2, 1, 3 }, numbers);

            // step 1 at 50%: slide by 5 then turn 45 degrees; a second call replaces the first
            motion.doMotion(1, 100);
            motion.doMotion(1, 50);
            Assert.Equal(2, motion.childCount);
            // The slide of 10 at 50% moves corner (2,0) to (7,0), and the half turn of pi/4 about
            // the origin then gives (7/√2, 7/√2) ≈ (4.950, 4.950).
            double h = 7 / Math.Sqrt(2);
            Near(V(h, h), Points(((GbComposite)motion[1])[0])[1]);

            // outlines of the moved shapes, rounded to 3 digits: original and moved copy
            List<Ge2dCurve> outlines = motion.motionClosedPolygon(Ge3dMatrix.Unity, 3);
            Assert.Equal(2, outlines.Count);
            Assert.Equal(Math.Round(h, 3), ((Ge2dPolyline)outlines[1]).points[1].x, 9);
            // Index 1 is the moved copy, which keeps the 2 by 1 rectangle's area of 2.
            Assert.Equal(2, Math.Abs(((Ge2dPolyline)outlines[1]).Area()), 2);

            // a no-turn motion keeps its steps when turned; others turn them
            motion.doMotion(1, 0);
            motion.parametricFlag = (byte)ParametricFlag.NoTurn;
            // Scale factors (-1,1,1) mirror in x. Under NoTurn the slide end stays (10,0), and
            // otherwise it is expected at (-10,0).
            Ge3dMatrix mirror = Ge3dMatrix.Scale(ref Ge3dPointMinusX);
            motion.doTurn(mirror);
            Near(V(10, 0), motion.elements[0].endPoint);
            motion.parametricFlag = 0;
            motion.doTurn(mirror);
            Near(V(-10, 0), motion.elements[0].endPoint);

            // a circle is outlined as a polygon too
            GbMotion round = new GbMotion();
            round.add(new Gb3dCircle(new Ge3dCircle(Ge3dMatrix.Unity, 1, true)));
            List<Ge2dCurve> disc = round.motionClosedPolygon(Ge3dMatrix.Unity, 3);
            Assert.Single(disc);
            // The unit circle comes out as a polygon whose area is checked against pi to only 1
            // decimal.
            Assert.Equal(Math.PI, Math.Abs(((Ge2dPolyline)disc[0]).Area()), 1);
            // an extrusion seen from above: the side faces are edge-on and dropped, the caps stay
            GbMotion block = new GbMotion();
            block.add(new Gb3dExtrude(new Ge3dExtrude(new Ge3dPolyline(new[] { V(0, 0), V(2, 0), V(2, 1), V(0, 1) }, true), V(0, 0, 3))));
            List<Ge2dCurve> caps = block.motionClosedPolygon(Ge3dMatrix.Unity, 3);
            Assert.Equal(2, caps.Count);
            // A 2 by 1 rectangle extruded by 3 along z gives two caps of area 2 each.
            Assert.Equal(2, Math.Abs(((Ge2dPolyline)caps[1]).Area()), 6);

            GbModel loaded = ModelTests.SaveAndLoad(model);
            GbMotion back = (GbMotion)loaded.findLayer("walls")[0];
            // The reload keeps all four elements, including step 3's rotate of pi and step 2's
            // slide end (0,100).
            Assert.Equal(4, back.elements.Count);
            Assert.Equal(Motion.Rotate, back.elements[3].mode);
            Assert.Equal(Math.PI, back.elements[3].increase, 9);
            Near(V(0, 100), back.elements[2].endPoint);
        }

        /// <summary>
        /// Scale factors that mirror x, passed by ref to Ge3dMatrix.Scale.
        /// </summary>
        static Ge3dPoint Ge3dPointMinusX = new Ge3dPoint(-1, 1, 1);

        [Fact]
        public void SwitchWalksOnlyTheChosenVariant()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbSwitchEffector sw = new GbSwitchEffector(2);
            for (int i = 0; i < 3; i++)
                sw.add(Line(V(i, 0), V(i, 1)));
            model.addEntity(sw);
            int n = 0;
            // With which = 2 the walk is expected to reach 2 objects. With IsDoAllMember it is
            // expected to reach 4, the switch and all three children.
            sw.do_((DelegateClosure)(o => { n++; return null; }));
            Assert.Equal(2, n);
            GbSwitchEffector.IsDoAllMember = true;
            n = 0;
            sw.do_((DelegateClosure)(o => { n++; return null; }));
            // The static flag is reset before the assertion, so a failing count cannot leave it
            // set for other tests.
            GbSwitchEffector.IsDoAllMember = false;
            Assert.Equal(4, n);

            sw.which = 5; // no such child: nothing to bound
            Ge3dBox box = new Ge3dBox();
            sw.boundingBox(box, null);
            // No child 5, so the box is expected to stay empty, with p0.x above p1.x.
            Assert.True(box.p0.x > box.p1.x);

            sw.which = 1;
            GbModel loaded = ModelTests.SaveAndLoad(model);
            GbSwitchEffector back = (GbSwitchEffector)loaded.findLayer("walls")[0];
            Assert.Equal(1, back.which);
            Assert.Equal(3, back.childCount);
        }

        [Fact]
        public void RepeatModesAndRegeneration()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbRepeat r = new GbRepeat();
            r.add(Line(V(0, 0), V(0, 1)));
            r.path = new Ge3dLine(0, 0, 0, 10, 0, 0);
            model.addEntity(r);
            // Pitch 0 must give no copies and return, rather than loop forever.
            r.doRepeat(); // pitch 0: no copies, no endless loop
            Assert.Equal(0, r.findRepeated().childCount);

            r.pitch = 2.5;
            r.doRepeat();
            r.doRepeat(); // the earlier copies are replaced, not copied again
            Assert.Equal(2, r.childCount);
            // Pitch 2.5 on a 10-long path gives copies at 2.5, 5 and 7.5, none at the ends. The
            // repeat's children are the post and the container of copies, and explode is expected
            // to give 1 + 3 = 4 objects.
            Assert.Equal(3, r.findRepeated().childCount);
            Assert.Equal(4, r.explode().Count);

            // corrected pitch: 10 / 3 is nearer to 3 than 10 / 4, so copies at 3.33 and 6.67
            r.pitch = 3;
            r.flag = RepeatFlag.Correct;
            r.doRepeat();
            GbRepeated copies = r.findRepeated();
            Assert.Equal(2, copies.childCount);
            Assert.Equal(20.0 / 3, Points(copies[1])[0].x, 9);

            // by count: 4 copies, the last on the end point, and the pitch follows
            r.mode = RepeatMode.Num;
            r.count = 4;
            r.isVisible2D = false;
            // By count 4 the pitch becomes 10/4 = 2.5, with copies at 2.5, 5, 7.5 and 10.
            // isVisible2D false is expected on the copies too.
            r.doRepeat();
            copies = r.findRepeated();
            Assert.Equal(4, copies.childCount);
            Assert.Equal(2.5, r.pitch, 9);
            Assert.Equal(10, Points(copies[3])[0].x, 9);
            Assert.False(copies[0].isVisible2D);

            // the copies are not saved
            GbModel loaded = ModelTests.SaveAndLoad(model);
            GbRepeat back = (GbRepeat)loaded.findLayer("walls")[0];
            // Only the post comes back, since the copies are not saved.
            Assert.Equal(1, back.childCount);
            Assert.Equal(RepeatMode.Num, back.mode);
            Assert.Equal(10, back.path.length(), 9);
        }

        /// <summary>
        /// A group whose first child is the path (open from (0,0) to (10,0), or a closed triangle),
        /// followed by the replicator holding one post. g is handed out so a test can transform the
        /// path.
        /// </summary>
        static GbPathReplicator Replicator(GbModel model, bool closed, out GbGroup g)
        {
            g = new GbGroup();
            g.add(new Gb3dPolyline(new Ge3dPolyline(closed ? new[] { V(0, 0), V(10, 0), V(10, 10) } : new[] { V(0, 0), V(10, 0) }, closed)));
            GbPathReplicator rp = new GbPathReplicator();
            g.add(rp);
            rp.add(Line(V(0, 0), V(0, 1)));
            model.addEntity(g);
            return rp;
        }

        /// <summary>
        /// The x of each copy's first point, rounded to 6 decimals so whole arrays can be compared
        /// exactly.
        /// </summary>
        static double[] CopyX(GbPathReplicated r)
        {
            List<double> xs = new List<double>();
            foreach (GbObject o in r)
                xs.Add(Math.Round(Points(((GbComposite)o)[0])[0].x, 6));
            return xs.ToArray();
        }

        [Fact]
        public void PathCopiesByStepRoundingSkipAndCache()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbPathReplicator rp = Replicator(model, false, out GbGroup g);
            rp.mode = 1;
            rp.step = 4;
            // Step 4 on length 10 puts copies at 0, 4 and 8. Type 1 stretches the step to 10/2 =
            // 5, type 2 shrinks it to 10/3, and type 3 extends the path to 12.
            Assert.Equal(new[] { 0.0, 4, 8 }, CopyX(rp.doReplicate()));
            rp.step_rounding_type = 1; // stretch the step to 5
            Assert.Equal(new[] { 0.0, 5, 10 }, CopyX(rp.doReplicate()));
            rp.step_rounding_type = 2; // shrink it to 10/3
            Assert.Equal(new[] { 0, 3.333333, 6.666667, 10 }, CopyX(rp.doReplicate()));
            rp.step_rounding_type = 3; // lengthen the path to 12
            Assert.Equal(new[] { 0.0, 4, 8, 12 }, CopyX(rp.doReplicate()));
            // The result is cached, so two calls return the same instance.
            Assert.Same(rp.makeReplicated(), rp.makeReplicated());

            // count mode with replication 2: 6 copies 2 apart, head and tail skipped
            rp.mode = 0;
            rp.count = 3;
            rp.replication = 2;
            rp.skip_head = true;
            rp.skip_tail = true;
            // Count 3 times replication 2 gives 6 copies over length 10, 10/5 = 2 apart at 0, 2,
            // …, 10. Skipping head and tail leaves 2, 4, 6 and 8.
            Assert.Equal(new[] { 2.0, 4, 6, 8 }, CopyX(rp.doReplicate()));

            // cached until the settings or the path change
            GbPathReplicated first = rp.makeReplicated();
            Assert.Same(first, rp.makeReplicated());
            Ge3dPoint twice = V(2, 1, 1);
            g[0].transformBy(Ge3dMatrix.Scale(ref twice));
            GbPathReplicated second = rp.makeReplicated();
            Assert.NotSame(first, second);
            // Doubling x makes the path 20 long, so the copies are 4 apart. The replicator still
            // has 2 children, so the new copies replace the old ones rather than being added.
            Assert.Equal(new[] { 4.0, 8, 12, 16 }, CopyX(second));
            Assert.Equal(2, rp.childCount);
            rp.count = 2; // 4 copies 20/3 apart, ends skipped
            // Count 2 with replication 2 gives 4 copies over 20, 20/3 apart at 0, 6.67, 13.33 and
            // 20. The ends are skipped, and the changed count drops the cache.
            Assert.Equal(new[] { 6.666667, 13.333333 }, CopyX(rp.makeReplicated()));

            // a closed path gives no copies
            GbPathReplicator closed = Replicator(model, true, out GbGroup g2);
            Assert.Null(closed.doReplicate());
            Assert.Equal(1, closed.childCount);

            // a path of no length, stepped with rounding type 2, still ends
            GbPathReplicator flat = Replicator(model, false, out GbGroup g3);
            Ge3dPoint none = V(0, 1, 1);
            g3[0].transformBy(Ge3dMatrix.Scale(ref none));
            flat.mode = 1;
            flat.step_rounding_type = 2;
            // The path is scaled to length 0. The 5-second wait makes the test fail rather than
            // hang if doReplicate never returns.
            Assert.True(Task.Run(() => flat.doReplicate()).Wait(5000));
        }

        [Fact]
        public void ParametricTurnStretchAndFallbacks()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbParts parts = new GbParts();
            parts.size = V(10, 10);
            parts.add(new Gb3dPolyline(new Ge3dPolyline(new[] { V(0, 0), V(10, 0), V(10, 10), V(0, 10) }, true)));
            Gb3dPolyline mx = Line(V(4, 5), V(6, 5));
            mx.parametricType = ParametricType.X;
            parts.add(mx);
            Gb3dPolyline my = Line(V(5, 4), V(5, 6));
            my.parametricType = ParametricType.Y;
            parts.add(my);
            Gb3dPolyline handle = Line(V(2, 1), V(2, 3));
            parts.add(handle);
            GbSymbol symbol = new GbSymbol(parts);
            Ge3dPoint at = V(100, 0);
            symbol.translateBy(ref at);
            model.addEntity(symbol);
            GbParametric pm = new GbParametric(symbol);

            // turn: mirror in x about the middle, four turns bring it back
            pm.doTurn();
            Assert.Equal(1, symbol.turn);
            // A turn mirrors about the symbol's middle x = 5, so the handle at x = 2 goes to 8,
            // which is 108 in the world. The turn counter wraps back to 0 after four turns.
            Near(V(108, 1), Points(pm.parts[3])[0]);
            pm.doTurn(); pm.doTurn(); pm.doTurn();
            Assert.Equal(0, symbol.turn);
            Near(V(102, 1), Points(pm.parts[3])[0]);

            // stretch one side by 4 at x = 5: the placement is kept
            Assert.True(pm.doStretch(V(105, 5), 4, 0, 1, false));
            Near(V(100, 0), symbol.position.t);
            Near(V(114, 10), Points(pm.parts[0])[2]);
            Near(V(102, 1), Points(pm.parts[3])[0]);
            Assert.Equal(14, symbol.size.x, 9);

            // the x lines cannot shrink to width 1: the fallbacks keep x and still set y
            pm.doParametric(V(1, 20), true);
            Near(V(14, 20), symbol.size);
            Near(V(114, 20), Points(pm.parts[0])[2]);
            Near(V(100, 0), symbol.position.t);

            // proportional symbol: uniform scale and repeat pitches follow
            GbParts p2 = new GbParts();
            p2.size = V(10, 10);
            p2.add(new Gb3dPolyline(new Ge3dPolyline(new[] { V(0, 0), V(10, 0), V(10, 10), V(0, 10) }, true)));
            GbRepeat rep = new GbRepeat();
            rep.add(Line(V(0, 0), V(0, 1)));
            rep.path = new Ge3dLine(0, 0, 0, 10, 0, 0);
            rep.pitch = 2.5;
            p2.add(rep);
            GbSymbol s2 = new GbSymbol(p2);
            s2.isPropotional = true;
            model.addEntity(s2);
            GbParametric pm2 = new GbParametric(s2);
            // A proportional symbol scales by 2, so the pitch goes 2.5 to 5 and the path 10 to 20.
            // Copies sit at 5, 10 and 15, which makes 3.
            pm2.doParametric(V(20, 20), true);
            Near(V(20, 20), Points(pm2.parts[0])[2]);
            GbRepeat rep2 = (GbRepeat)pm2.parts[1];
            Assert.Equal(5, rep2.pitch, 9);
            Assert.Equal(3, rep2.findRepeated().childCount);
        }

        [Fact]
        public void BlockFileKeepsAreaSettings()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbRepeat r = new GbRepeat();
            r.add(Line(V(0, 0), V(0, 1)));
            r.path = new Ge3dLine(0, 0, 0, 10, 0, 0);
            r.pitch = 2.5;
            r.doRepeat();
            GbMotion m = new GbMotion();
            m.add(Line(V(0, 0), V(1, 0)));
            m.elements.Add(GbMotionElem.Rotate(2, V(1, 1), V(1, 0), V(0, 1), 1.5));
            GbRotateJoint hinge = Hinge(0.5);
            hinge.add(Line(V(0, 0), V(1, 0)));
            GbBlock block = GbBlock.FromObjects(new List<GbObject> { r, m, hinge }, Ge3dMatrix.Unity);
            model.blockList.add(block);
            // The block goes through a file in the temp folder. After reading it back, the repeat
            // is expected to hold only its post, as in a model save.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dramelia-anim-test.blk");
            Assert.True(speed.CstSpeed.SaveBlock(file, model, block));
            GbBlock back = (GbBlock)speed.CstSpeed.LoadBlock(file).blockList.first();
            Assert.Equal(3, back.childCount);
            GbRepeat r2 = (GbRepeat)back[0];
            Assert.Equal(1, r2.childCount);
            Assert.Equal(2.5, r2.pitch, 9);
            Assert.Equal(10, r2.path.length(), 9);
            GbMotion m2 = (GbMotion)back[1];
            Assert.Single(m2.elements);
            Assert.Equal(1.5, m2.elements[0].increase, 9);
            Near(V(1, 1), m2.elements[0].startPoint);
            GbRotateJoint h2 = (GbRotateJoint)back[2];
            Assert.Equal(0.5, h2.angle, 9);
            Assert.True(h2.isAnimate);
            Assert.Equal(1, h2.childCount);
        }

        [Fact]
        public void AnimationScriptsSaveAndMerge()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbAnimate anim = new GbAnimate();
            anim.name = "open";
            GbAnimateElement step = new GbAnimateElement();
            step.jointName = "door";
            step.startTime = 500;
            step.times = 2000;
            step.isPositiveDirection = false;
            step.isRepeat = true;
            anim.elements.Add(step);
            anim.elements.Add(new GbAnimateElement());
            model.animateList.add(anim);

            GbModel loaded = ModelTests.SaveAndLoad(model);
            GbAnimate back = (GbAnimate)loaded.animateList[0];
            Assert.Equal("open", back.name);
            Assert.Equal(2, back.elements.Count);
            Assert.Equal("door", back.elements[0].jointName);
            Assert.Equal(500, back.elements[0].startTime);
            Assert.Equal(2000, back.elements[0].times);
            Assert.False(back.elements[0].isPositiveDirection);
            Assert.True(back.elements[0].isRepeat);

            GbModel other = ModelTests.NewModel(out GbLinkedLayer otherLayer);
            // The merge is given a GbAnimate copied from anim. The merged script is expected to
            // hold element objects distinct from anim's, with the same values.
            other.animateList.add(new GbAnimate(anim));
            model.merge(other, false, false, false);
            Assert.Equal(2, model.animateList.childCount);
            GbAnimate merged = (GbAnimate)model.animateList[1];
            Assert.NotSame(anim.elements[0], merged.elements[0]);
            Assert.Equal(2000, merged.elements[0].times);
        }

        [Fact]
        public void JointMovesWhatItHoldsWhenDrawn()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            model.currentGroup = layer;
            Ge3dPoint s = V(0, 0), e = V(100, 0);
            GbSlideJoint slide = new GbSlideJoint(ref s, ref e);
            slide.slide = 0.5;
            model.addEntity(slide);
            model.addEntity(slide, new Gb2dPolyline(new Ge2dPolyline(new[] { new Ge2dPoint(0, 0), new Ge2dPoint(0, 100) }, false)), 0);
            GbView view = new GbView();
            view.model = model;
            // In the expected output the origin is at window (400,300), y points up, and one unit
            // is one pixel.
            view.projection._setViewport(IntPtr.Zero, 800, 600);
            RecordingGraphicsContext rec = new RecordingGraphicsContext(view);
            // The context clips and places points with this projection, so it must be the view's
            // own.
            rec.projection = view.projection;
            view.graphicsContext = rec;
            model.selection.add(new List<GbObject> { slide });
            view.draw();
            // The slide of 50 moves the held line (0,0)-(0,100) to x = 50: window x 400 + 50 = 450
            // and y 300 − 0 = 300, 300 − 100 = 200. The second line is the joint's track from
            // (0,0) to (100,0), drawn after what it holds.
            Assert.Equal("Line 450,300 450,200 | Line 400,300 500,300", string.Join(" | ", rec.Primitives.ConvertAll(p => p.ToString())));
        }

        // A symbol without marked lines turns proportional, so the next resize scales it.
        [Fact]
        public void UnstretchableSymbolTurnsProportional()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbParts parts = new GbParts();
            parts.size = V(10, 10);
            parts.add(new Gb3dPolyline(new Ge3dPolyline(new[] { V(0, 0), V(10, 0), V(10, 10), V(0, 10) }, true)));
            GbSymbol symbol = new GbSymbol(parts);
            model.addEntity(symbol);
            GbParametric pm = new GbParametric(symbol);
            pm.doParametric(V(20, 20), true);
            Assert.True(symbol.isPropotional);
            // The first resize is not checked beyond the flag. The second is expected to scale by
            // 2, moving corner (10,10) to (20,20).
            pm.doParametric(V(20, 20), true);
            Near(V(20, 20), Points(pm.parts[0])[2]);
        }
    }
}
