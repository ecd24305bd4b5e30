/*
 * Checks three 3D geometry behaviours, each on data built inside its own test. A line whose start
 * point is bound to an animated hinge yields a turned polyline. A one-sided stretch of a box moves
 * only the vertices past the base coordinate. Overlapping holes of a 2D polyline are merged step
 * by step by a non-public static method reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dramelia;
using Xunit;

namespace Dramelia.Tests
{
    // Slips of the 3D geometry found in the gap maps (B_3dcurves, C_3dsolids section 6).
    public class SlipTests3d
    {
        static Ge3dPoint V(double x, double y, double z = 0) { return new Ge3dPoint(x, y, z); }

        /// <summary>
        /// Compares each coordinate to six decimal places, so rotated results with rounding noise
        /// still match.
        /// </summary>
        static void Near(Ge3dPoint expected, Ge3dPoint actual)
        {
            Assert.Equal(expected.x, actual.x, 6);
            Assert.Equal(expected.y, actual.y, 6);
            Assert.Equal(expected.z, actual.z, 6);
        }

        // A line's polyline follows its skin forward, as applySkin does.
        [Fact]
        public void SkinnedLineAsPolylineTurnsForward()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            Ge3dPoint pivot = V(0, 0), axis = V(0, 0, 1), s = V(2, 0), e = V(3, 0);
            GbRotateJoint hinge = new GbRotateJoint(ref pivot, ref axis);
            hinge.isAnimate = true;
            hinge.lowerLimit = 0;
            hinge.upperLimit = Math.PI / 2;
            hinge.angle = Math.PI / 2;
            model.addEntity(hinge);
            GbSkinBind bind = new GbSkinBind();
            bind.jointID = hinge.objectID;
            bind.weight = 1;
            GbSkin skin = new GbSkin();
            skin.binds = new List<GbSkinBind> { bind };
            Gb3dLine line = new Gb3dLine(new Ge3dLine(ref s, ref e));
            // The second skin is null, so only the start point follows the joint: (2,0) turned by
            // π/2 about z through the origin lands at (0,2), while the end stays at (3,0).
            line.skins = new List<GbSkin> { skin, null };
            model.addEntity(line);
            Ge3dPoint[] pts = ((Ge3dLine)line.curve).asPolyline().points;
            Near(V(0, 2), pts[0]);
            Near(V(3, 0), pts[1]);
        }

        // A stretch of a solid moves its vertices beyond the base.
        [Fact]
        public void SolidParametricMovesVertices()
        {
            Ge3dSolid box = Ge3dSolid.MakeBox(V(0, 0, 0), V(2, 2, 2));
            GbParametricParam stretch = new GbParametricParam { baseCoord = 1, value = 3, direction = 0, sideFlag = 1 };
            Assert.True(box.parametric(stretch));
            Ge3dPoint[] grips = box.getGripPoints();
            // The box spans x 0..2; with base 1, value 3 and side 1, the four vertices at x = 2
            // are expected at 5 (2 + 3), and the four at x = 0 stay.
            Assert.Equal(4, Array.FindAll(grips, p => Math.Abs(p.x - 5) < 1e-9).Length);
            Assert.Equal(4, Array.FindAll(grips, p => Math.Abs(p.x) < 1e-9).Length);
        }

        // Hole A overlaps B and C: after A and B are merged, C is merged with the result.
        [Fact]
        public void OverlappingHolesMergeInTurn()
        {
            Ge2dPolyline outer = Geometry2dTests.Square(0, 0, 20);
            outer.addHole(Geometry2dTests.Square(2, 2, 4));
            outer.addHole(Geometry2dTests.Square(4, 4, 4));
            outer.addHole(Geometry2dTests.Square(1, 1, 2));
            // query_polyHole is private and static, so it is invoked through reflection with a
            // null target; it changes the holes of the passed polylines in place.
            MethodInfo query = typeof(Ge3dSetOperation).GetMethod("query_polyHole", BindingFlags.NonPublic | BindingFlags.Static);
            query.Invoke(null, new object[] { new List<Ge2dPolyline> { outer } });
            Assert.Equal(1, outer.holeCount);
            // A covers 2..6, B 4..8 and C 1..3 on both axes: A and B give 16 + 16 − 4 = 28, and C
            // adds 4 − 1 = 3, for 31; Math.Abs ignores the sign that the hole's winding gives.
            Assert.Equal(31, Math.Abs(outer.holes[0].Area()), 6);
        }
    }
}
