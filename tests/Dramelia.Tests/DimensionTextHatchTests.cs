using System;
using System.Collections.Generic;
using System.Drawing;
using Dramelia;
using Xunit;

namespace Dramelia.Tests
{
    public class DimensionTextHatchTests
    {
        static Ge3dPoint V(double x, double y) { return new Ge3dPoint(x, y, 0); }
        static readonly Ge3dPoint X = V(1, 0), Y = V(0, 1);

        // The shown parts of a dimension (prefix, value, tolerance, suffix), rows joined by '|'.
        static string Shown(GbDimension d)
        {
            string s = "";
            foreach (GbText t in d.text()) s += "[" + t.stringText.Replace("\n", "|") + "]";
            return s;
        }

        static string Linear(double length, UNIT_Length unit, byte precision, Dim0Suppress zero, bool comma)
        {
            GbDimLinear d = GbDimLinear.New(V(0, 0), V(length, 0), V(50, 20), X, Y);
            GbDimProperty p = d.dimProperty;
            p.unitsFormat = unit; p.unitsPrecision = precision; p.suppressZero = zero; p.comma = comma; p.unitsDisplay = true;
            d.dimProperty = p;
            d.reset();
            return Shown(d);
        }

        static GbDimAngular Angular(double degrees, Ge3dPoint arcPoint, UNIT_Angle format, byte precision, bool marks)
        {
            GbDimAngular d = GbDimAngular.New(V(0, 0), V(10, 0), V(0, 0), V(10, 10 * Math.Tan(degrees * Math.PI / 180)), arcPoint, X, Y);
            GbDimProperty p = d.dimProperty;
            p.angleFormat = format; p.unitsPrecision = precision; p.unitsDisplay = marks;
            d.dimProperty = p;
            d.reset();
            return d;
        }

        static void Near(Ge3dPoint p, double x, double y)
        {
            Assert.Equal(x, p.x, 4);
            Assert.Equal(y, p.y, 4);
        }

        [Fact]
        public void LinearDimensionInModelMeasuresAndBuildsLines()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbDimLinear d = GbDimLinear.New(V(0, 0), V(100, 0), V(50, 20), X, Y);
            model.addEntity(d);
            d.reset();
            Assert.Equal(1, layer.childCount);
            Assert.Equal(100, d.measure, 9);
            Assert.Equal("[100]", Shown(d));
            // Dimension line at y=20 between the arrow bases (arrow 0.18); extension lines start
            // 0.0625 off the measured points and run 0.18 past the dimension line.
            Ge3dLine line = (Ge3dLine)d.geometry[0];
            Near(line.startPoint, 0.18, 20);
            Near(line.endPoint, 99.82, 20);
            Ge3dPolyline ext = (Ge3dPolyline)d.geometry[2];
            Near(ext.points[0], 100, 0.0625);
            Near(ext.points[1], 100, 20.18);
            Assert.Equal(6, d.explode().Count);
        }

        [Fact]
        public void DimensionKindsMeasureTheirValue()
        {
            // A linear dimension measures along x or y depending on where its line is placed.
            GbDimLinear v = GbDimLinear.New(V(0, 0), V(100, 40), V(120, 20), X, Y);
            v.reset();
            Assert.Equal("[40]", Shown(v));
            GbDimLinear h = GbDimLinear.New(V(0, 0), V(100, 40), V(50, 60), X, Y);
            h.reset();
            Assert.Equal("[100]", Shown(h));
            GbDimAligned a = GbDimAligned.New(V(0, 0), V(30, 40), V(10, 30), X, Y);
            a.reset();
            Assert.Equal("[50]", Shown(a));

            GbDimRadius r = GbDimRadius.New(V(0, 0), V(10, 0), V(15, 0), X, Y);
            GbDimProperty rp = r.dimProperty; rp.unitsDisplay = true; r.dimProperty = rp;
            r.reset();
            Assert.Equal("[R10]", Shown(r));
            GbDimDiameter di = GbDimDiameter.New(V(0, 0), V(10, 0), V(15, 0), X, Y);
            GbDimProperty dp = di.dimProperty; dp.unitsDisplay = true; di.dimProperty = dp;
            di.reset();
            Assert.Equal("[Φ10]", Shown(di));

            // Horizontal (inclined) text stays at its place: after the tail from 15 for the radius,
            // at the line middle for an aligned dimension with the text outside.
            GbDimRadius ri = GbDimRadius.New(V(0, 0), V(10, 0), V(15, 0), X, Y);
            rp = ri.dimProperty; rp.textInclination = 1; ri.dimProperty = rp;
            ri.reset();
            Assert.Equal(15, ri.text()[0].extentPoly()[0].x, 6);
            Assert.Equal(17.5, ri.text()[0].extentPoly()[2].x, 6);
            GbDimAligned ai = GbDimAligned.New(V(0, 0), V(50, 50), V(60, -10), X, Y);
            GbDimProperty ip = ai.dimProperty; ip.textInclination = 1; ip.alignV = DimAlignV.Outside; ai.dimProperty = ip;
            ai.reset();
            Assert.Equal(60, ai.text()[0].extentPoly()[0].x, 6);

            // Ordinate: the chosen axis of the point, rounded to precision 0 (12.5 -> 13).
            GbDimOrdinate o = GbDimOrdinate.New(V(12.5, 7), V(30, 20), X, Y);
            o.reset();
            Assert.Equal("[13]", Shown(o));
            o.Axis = 1;
            o.reset();
            Assert.Equal("[7]", Shown(o));
        }

        [Fact]
        public void DimensionTextPartsOverrideAndEdits()
        {
            GbDimLinear d = GbDimLinear.New(V(0, 0), V(100, 0), V(50, 20), X, Y);
            GbDimProperty p = d.dimProperty;
            p.prefix = "L="; p.suffix = "mm";
            d.dimProperty = p;
            d.reset();
            List<GbText> parts = d.text();
            Assert.Equal("[L=][100][mm]", Shown(d));
            // Laid left to right (2.5, 3.75 and 2.5 wide) from the start that centres the value
            // (3.75 wide) on the line middle: 50 - 1.875.
            Assert.Equal(48.125, parts[0].extentPoly()[0].x, 6);
            Assert.Equal(50.625, parts[1].extentPoly()[0].x, 6);
            Assert.Equal(54.375, parts[2].extentPoly()[0].x, 6);
            Assert.Equal(56.875, parts[2].extentPoly()[2].x, 6);

            d.stringText = "ABC";
            d.reset();
            Assert.Equal("[L=][ABC][mm]", Shown(d));
            d.stringText = "";
            d.reset();
            Assert.Equal("[L=][100][mm]", Shown(d));

            Ge3dPoint move = V(10, 5);
            d.translateBy(ref move);
            Near(((Ge3dLine)d.geometry[0]).startPoint, 10.18, 25);
            Ge3dPoint[] grips = d.getGripPoints();
            grips[1] = V(90, 5);
            d.setGripPoints(grips, new[] { 1 });
            Assert.Equal("[L=][80][mm]", Shown(d));
        }

        [Fact]
        public void DimensionLeaderAndHatchComeBackFromArchive()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbDimAngular a = Angular(30.25, V(5, 1), UNIT_Angle.Angle_Mark, 0, true);
            model.addEntity(a);
            GbDimLinear d = GbDimLinear.New(V(0, 0), V(10, 0), V(5, 5), X, Y);
            GbDimProperty p = d.dimProperty;
            p.toleranceDisplay = DimTol_Flag.Deviation; p.toleranceUpperLimit = 0.2; p.toleranceLowerLimit = 0.1;
            p.tolerancePrecision = 1; p.prefix = "L=";
            d.dimProperty = p;
            d.reset();
            model.addEntity(d);
            GbText note = GbText.New();
            note.stringText = "NOTE";
            GbLeader l = GbLeader.New(new[] { V(0, 0), V(10, 10), V(20, 10) }, X, Y);
            l.annotation_(note, false);
            l.reset();
            model.addEntity(l);
            Gb2dPolyline sq = ModelTests.Square(0, 0, 10);
            GbHatchingBrick brick = new GbHatchingBrick(new Ge2dPoint(4, 2));
            brick.position = Ge3dMatrix.Unity;
            sq.hatching = brick;
            model.addEntity(sq);

            GbComposite back = ModelTests.SaveAndLoad(model).findLayer("walls");
            Assert.Equal(4, back.childCount);
            GbDimAngular a2 = (GbDimAngular)back[0];
            a2.reset();
            Assert.Equal("[30°15'0\"]", Shown(a2));
            GbDimLinear d2 = (GbDimLinear)back[1];
            d2.reset();
            Assert.Equal("[L=][10][+0.2|-0.1]", Shown(d2));
            GbLeader l2 = (GbLeader)back[2];
            Assert.Equal("NOTE", l2.annotation.stringText);
            Near(l2.annotation.position.t, 20, 10.125);
            GbHatchingBrick b2 = (GbHatchingBrick)((Gb2dPolyline)back[3]).hatching;
            Assert.Equal(4, b2.pitch.x, 9);
            GbGraphicsWork work = new GbGraphicsWork(10);
            b2.expand(((Gb2dPolyline)back[3]).curve2D, work, 0);
            Assert.Equal(28, work.count);
        }

        static string Lines(GbDimension d)
        {
            string s = "";
            foreach (GeCurve g in d.geometry)
            {
                Ge3dPoint[] pts = g is Ge3dLine ? new[] { ((Ge3dLine)g).startPoint, ((Ge3dLine)g).endPoint } : ((Ge3dPolyline)g).points;
                s += "|";
                foreach (Ge3dPoint p in pts) s += string.Format("({0:0.###},{1:0.###})", p.x, p.y);
            }
            return s;
        }

        [Fact]
        public void LinearFitAndTextMoveRules()
        {
            // 1 long: text "1" (1.25 wide) and arrows don't both fit. TextAndArrow keeps the arrows
            // in and puts the text past the second line on an extended dimension line.
            GbDimLinear d = GbDimLinear.New(V(0, 0), V(1, 0), V(0.5, 5), X, Y);
            d.reset();
            Assert.StartsWith("|(1,5)(2.43,5)|(0.18,5)(0.82,5)|", Lines(d));
            Assert.Equal(1.18, d.text()[0].extentPoly()[0].x, 6);
            // OutsideFit puts the arrows outside with short stubs and centres the text inside.
            GbDimProperty p = d.dimProperty;
            p.fitMeans = DimFit.OutsideFit;
            d.dimProperty = p;
            d.reset();
            Assert.StartsWith("|(0,5)(1,5)|(-0.18,5)(-0.36,5)|(1.18,5)(1.36,5)|", Lines(d));
            Assert.Equal(-0.125, d.text()[0].extentPoly()[0].x, 6);
            Assert.Equal(-0.18, ((Ge3dPolyline)d.arrowS.arrow).points[1].x, 2);

            // Moving the text: with LineWithText the dimension line follows it (and runs out under
            // it); MoveTextAddLeader keeps the line and draws a leader from its middle to the text.
            GbDimLinear m = GbDimLinear.New(V(0, 0), V(100, 0), V(50, 20), X, Y);
            p = m.dimProperty;
            p.movementMeans = DimMove.LineWithText;
            m.dimProperty = p;
            m.reset();
            m.textLocation(V(130, 40));
            Assert.StartsWith("|(0,40)(133.75,40)|(0.18,40)(99.82,40)|", Lines(m));
            GbDimLinear l = GbDimLinear.New(V(0, 0), V(100, 0), V(50, 20), X, Y);
            p = l.dimProperty;
            p.movementMeans = DimMove.MoveTextAddLeader;
            l.dimProperty = p;
            l.reset();
            l.textLocation(V(130, 40));
            l.reset();
            Assert.True(l.isTextMove());
            Assert.StartsWith("|(50,20)(130,40)(133.75,40)|(0.18,20)(99.82,20)|", Lines(l));
            l.resetTextMove();
            Assert.StartsWith("|(0.18,20)(99.82,20)|", Lines(l));
            Assert.Equal(48.125, l.text()[0].extentPoly()[0].x, 6);
        }

        static GbDimension Placed(GbDimension d, DimAlignV alignV, byte inclination)
        {
            GbDimProperty p = d.dimProperty;
            p.alignV = alignV; p.textInclination = inclination;
            d.dimProperty = p;
            d.reset();
            return d;
        }

        static void Box(GbDimension d, double x0, double y0, double x1, double y1)
        {
            Ge3dPoint[] e = d.text()[0].extentPoly();
            Near(e[0], x0, y0);
            Near(e[2], x1, y1);
        }

        [Fact]
        public void TextSidesFollowTheAlignment()
        {
            // Align Bottom names the point's edge on the text, so the text sits above its point.
            // Default (Above): "ABCD" (5 wide) centred on the middle of an 8 long line, above it;
            // it fits between the arrows, so the line stays whole.
            GbDimLinear w = GbDimLinear.New(V(0, 0), V(8, 0), V(4, 5), X, Y);
            w.stringText = "ABCD";
            w.reset();
            Box(w, 1.5, 5, 6.5, 7.5);
            Assert.StartsWith("|(0.18,5)(7.82,5)|", Lines(w));
            // Outside: above a line above the points, below a line below them.
            Box(Placed(GbDimLinear.New(V(0, 0), V(100, 0), V(50, 20), X, Y), DimAlignV.Outside, 0), 48.125, 20, 51.875, 22.5);
            Box(Placed(GbDimLinear.New(V(0, 0), V(100, 0), V(50, -20), X, Y), DimAlignV.Outside, 0), 48.125, -22.5, 51.875, -20);
            // Horizontal text outside: up-left of a 45-degree line's middle (-10,60), and left
            // of a vertical line at x=-20, never across the line.
            Box(Placed(GbDimAligned.New(V(0, 0), V(50, 50), V(-10, 60), X, Y), DimAlignV.Outside, 1), -12.5, 60, -10, 62.5);
            Box(Placed(GbDimLinear.New(V(0, 0), V(0, 100), V(-20, 50), X, Y), DimAlignV.Outside, 1), -23.75, 48.75, -20, 51.25);
            // Radius and ordinate (Above): the text sits on its tail line (y=0, y=20).
            Box(Placed(GbDimRadius.New(V(0, 0), V(10, 0), V(15, 0), X, Y), DimAlignV.Above, 0), 15, 0, 17.5, 2.5);
            Box(Placed(GbDimOrdinate.New(V(12.5, 7), V(30, 20), X, Y), DimAlignV.Above, 0), 30.805, 20, 33.305, 22.5);
            // Angular (Above): the box stands on the arc (radius 7.071) at (5,5), outside it; its
            // centre is 1.25 further out on the bisector.
            Ge3dPoint[] a = Placed(GbDimAngular.New(V(0, 0), V(10, 0), V(0, 0), V(0, 10), V(5, 5), X, Y), DimAlignV.Above, 0).text()[0].extentPoly();
            Near((a[0] + a[2]) * 0.5, 5.8839, 5.8839);
            Near((a[0] + a[3]) * 0.5, 5, 5);
            // Moved text with a leader: the text sits on the landing (130,40)-(133.75,40).
            GbDimLinear m = GbDimLinear.New(V(0, 0), V(100, 0), V(50, 20), X, Y);
            GbDimProperty mp = m.dimProperty; mp.movementMeans = DimMove.MoveTextAddLeader; m.dimProperty = mp;
            m.reset();
            m.textLocation(V(130, 40));
            m.reset();
            Box(m, 130, 40, 133.75, 42.5);
        }

        [Fact]
        public void LengthValueUnitsDecimalsAndZeros()
        {
            Assert.Equal("[1234.50mm]", Linear(1234.5, UNIT_Length.Length_mm, 2, Dim0Suppress.Null, false));
            Assert.Equal("[123.45cm]", Linear(1234.5, UNIT_Length.Length_cm, 2, Dim0Suppress.Null, false));
            Assert.Equal("[1.235m]", Linear(1234.6, UNIT_Length.Length_m, 3, Dim0Suppress.Null, false));
            Assert.Equal("[0.00km]", Linear(1234.5, UNIT_Length.Length_km, 2, Dim0Suppress.Null, false));
            Assert.Equal("[48.60\"]", Linear(1234.5, UNIT_Length.Length_inch, 2, Dim0Suppress.Null, false));
            Assert.Equal("[4.05']", Linear(1234.5, UNIT_Length.Length_feet, 2, Dim0Suppress.Null, false));
            // Trailing zeros (bits 1|2), then leading zero (bit 4) too.
            Assert.Equal("[1.5m]", Linear(1500, UNIT_Length.Length_m, 3, (Dim0Suppress)3, false));
            Assert.Equal("[.5m]", Linear(500, UNIT_Length.Length_m, 3, (Dim0Suppress)7, false));
            Assert.Equal("[1,234,567.3mm]", Linear(1234567.25, UNIT_Length.Length_mm, 1, Dim0Suppress.Null, true));
        }

        [Fact]
        public void AngleValueSidesDegreesMinutesSeconds()
        {
            // The arc point picks the angle: inside or opposite gives 30.25°, a side gives 149.75°.
            Assert.Equal(30.25, Angular(30.25, V(5, 1), UNIT_Angle.Angle_Mark_10, 0, false).measure * 180 / Math.PI, 6);
            Assert.Equal("[30]", Shown(Angular(30.25, V(-5, -1), UNIT_Angle.Angle_Mark_10, 0, false)));
            Assert.Equal("[150]", Shown(Angular(30.25, V(-5, 1), UNIT_Angle.Angle_Mark_10, 0, false)));
            Assert.Equal("[149.75°]", Shown(Angular(30.25, V(5, -1), UNIT_Angle.Angle_Mark_10, 2, true)));
            // Degrees, minutes, seconds.
            Assert.Equal("[45°30'45\"]", Shown(Angular(45.5125, V(5, 1), UNIT_Angle.Angle_Mark, 0, true)));
            Assert.Equal("[45度30分45秒]", Shown(Angular(45.5125, V(5, 1), UNIT_Angle.Angle_Japanese, 0, true)));
            Assert.Equal("[45.5度]", Shown(Angular(45.5125, V(5, 1), UNIT_Angle.Angle_Japanese_10, 1, true)));
            // Rounded seconds carry into minutes and degrees: 30.99999° = 30°59'59.964".
            Assert.Equal("[30°15'0\"]", Shown(Angular(30.24999, V(5, 1), UNIT_Angle.Angle_Mark, 0, true)));
            Assert.Equal("[31°0'0\"]", Shown(Angular(30.99999, V(5, 1), UNIT_Angle.Angle_Mark, 0, true)));
            GbDimAngular p2 = Angular(30.99999, V(5, 1), UNIT_Angle.Angle_Mark, 2, true);
            GbDimProperty pp = p2.dimProperty; pp.suppressZero = Dim0Suppress.Null; p2.dimProperty = pp;
            p2.reset();
            Assert.Equal("[30°59'59.96\"]", Shown(p2));
        }

        [Fact]
        public void ToleranceKindsBesideTheValue()
        {
            string[] expected = { "[10][±0.2]", "[10][+0.2|-0.1]", "[10.2|9.9]", "[10]" };
            DimTol_Flag[] kinds = { DimTol_Flag.Symmetrical, DimTol_Flag.Deviation, DimTol_Flag.Limits, DimTol_Flag.Basic };
            for (int i = 0; i < kinds.Length; i++)
            {
                GbDimLinear d = GbDimLinear.New(V(0, 0), V(10, 0), V(5, 5), X, Y);
                GbDimProperty p = d.dimProperty;
                p.toleranceDisplay = kinds[i]; p.toleranceUpperLimit = 0.2; p.toleranceLowerLimit = 0.1; p.tolerancePrecision = 1;
                d.dimProperty = p;
                d.reset();
                Assert.Equal(expected[i], Shown(d));
            }
            // Basic turns a positive gap negative: the text moves up by twice the gap and gets a
            // frame grown by the gap (text box 48.125..51.875 x 21..23.5, centred on x=50).
            GbDimLinear b = GbDimLinear.New(V(0, 0), V(100, 0), V(50, 20), X, Y);
            GbDimProperty bp = b.dimProperty;
            bp.gap = 0.5; bp.toleranceDisplay = DimTol_Flag.Basic;
            b.dimProperty = bp;
            b.reset();
            Assert.Equal(-0.5, b.gap, 9);
            Near(b.text()[0].extentPoly()[0], 48.125, 21);
            List<GbObject> parts = b.explode();
            Ge3dPoint[] frame = ((Ge3dPolyline)((Gb3dPolyline)parts[parts.Count - 1]).curve).points;
            Near(frame[0], 47.625, 20.5);
            Near(frame[2], 52.375, 24);

            // Limits of an angle are in degrees: 30.25 + 0.5 and 30.25 - 0.25.
            GbDimAngular a = Angular(30.25, V(5, 1), UNIT_Angle.Angle_Mark_10, 0, false);
            GbDimProperty ap = a.dimProperty;
            ap.toleranceDisplay = DimTol_Flag.Limits; ap.toleranceUpperLimit = 0.5; ap.toleranceLowerLimit = 0.25;
            ap.tolerancePrecision = 2; ap.toleranceZeroSuppress = Dim0Suppress.Null;
            a.dimProperty = ap;
            a.reset();
            Assert.Equal("[30.75|30.00]", Shown(a));
        }

        [Fact]
        public void TextRowsCharactersAndLeaderLabel()
        {
            GbText t = GbText.New();
            t.stringText = "AB\n漢字X";
            Assert.Equal(2, t.rows.Count);
            Assert.Equal(5, t.charCount(-1));
            // Default 2.5 high; half-width characters 1.25 wide, full-width 2.5.
            Assert.Equal(6.25, t.width, 9);
            Assert.Equal(5, t.height, 9);

            GbText note = GbText.New();
            note.stringText = "NOTE";
            GbLeader l = GbLeader.New(new[] { V(0, 0), V(10, 10), V(20, 10) }, X, Y);
            l.annotation_(note, false);
            l.reset();
            // Label sits 5% of its height above the last point; a tail as long as the label runs on.
            Near(l.annotation.position.t, 20, 10.125);
            Assert.Equal(TextAlign.Left_Bottom, l.annotation.align);
            List<GbObject> parts = l.explode();
            Assert.Equal(3, parts.Count);
            Ge3dPoint[] line = ((Ge3dPolyline)((Gb3dPolyline)parts[0]).curve).points;
            Assert.Equal(4, line.Length);
            Near(line[3], 25, 10);
            Ge3dBox box = new Ge3dBox();
            l.boundingBox(box, null);
            Near(box.p1, 25, 12.625);
        }

        [Fact]
        public void LeaderToTheLeftShortensTipAndAlignsRight()
        {
            GbText note = GbText.New();
            note.stringText = "NOTE";
            GbLeader l = GbLeader.New(new[] { V(0, 0), V(-10, 10), V(-20, 10) }, X, Y);
            l.annotation_(note, false);
            l.reset();
            Ge3dPoint[] line = ((Ge3dPolyline)((Gb3dPolyline)l.explode()[0]).curve).points;
            double a = 0.18 / Math.Sqrt(2);
            Near(line[0], -a, a);
            Near(line[3], -25, 10);
            Assert.Equal(TextAlign.Right_Bottom, l.annotation.align);
            Near(l.annotation.position.t, -20, 10.125);
            // A moved label stays through reset; resetTextMove brings it back to the tail.
            l.annotationLocation_(V(30, 30));
            l.reset();
            Near(l.annotation.position.t, 30, 30);
            l.resetTextMove();
            Near(l.annotation.position.t, -20, 10.125);
            // Fewer than two distinct points: nothing to draw, nothing to explode.
            GbLeader dot = GbLeader.New(new[] { V(5, 5), V(5, 5) }, X, Y);
            dot.reset();
            Assert.Null(dot.explode());
        }

        [Fact]
        public void TextLayoutSpacingAlignmentAndIteration()
        {
            GbText t = GbText.New();
            t.stringText = "AB\nC";
            t.setCharSpace(0.5, -1, -2);
            Assert.Equal(3.5, t.width, 9);
            t.setRowSpace(1, -1);
            Assert.Equal(6, t.height, 9);

            GbTextIterator it = new GbTextIterator(t);
            it.first();
            it.next();
            Near(it.topleft(), 1.75, 0);
            it.next();
            Assert.Equal(new Point(0, 1), it.pos());
            Near(it.topleft(), 0, -3.5);
            it.prev();
            Assert.Equal(new Point(0, 0), it.pos());
            Near(it.topleft(), 0, 0);
            it.last();
            Assert.Equal(new Point(0, 1), it.pos());
            Near(it.topleft(), 0, -3.5);
            it.next();
            Assert.True(it.done());

            t.align = TextAlign.Middle_Middle;
            Ge3dPoint[] box = t.extentPoly();
            Near(box[0], -1.75, -3);
            Near(box[2], 1.75, 3);

            GbText r = GbText.New();
            r.stringText = "ABCD\nAB";
            r.setRowAlign(TextAlign.Center, 1);
            GbTextIterator ri = new GbTextIterator(r);
            ri.seek(1, 0);
            Near(ri.topleft(), 1.25, -2.5);
            r.setRowAlign(TextAlign.Right, 1);
            ri.seek(1, 0);
            Near(ri.topleft(), 2.5, -2.5);

            // Caret steps back over rows of different heights; last() goes to the last row's end.
            GbText mixed = GbText.New();
            mixed.stringText = "A\nBCD";
            mixed.setFontSize(5, 1, -2);
            Assert.Equal(7.5, mixed.height, 9);
            GbTextIterator mi = new GbTextIterator(mixed);
            mi.last();
            Assert.Equal(new Point(2, 1), mi.pos());
            Near(mi.topleft(), 5, -2.5);
            mi.seek(1, 0);
            mi.prev();
            Near(mi.topleft(), 0, 0);
            // Stepping back within a row takes off the width of the character stepped over.
            mixed.setFontSize(9, 1, 0);
            mi.seek(1, 0);
            Ge3dPoint rowStart = mi.topleft();
            mi.next();
            mi.prev();
            Near(mi.topleft(), rowStart.x, rowStart.y);
            GbTextIterator none = new GbTextIterator(GbText.New());
            none.last();
            Assert.True(none.done());

            // Underline and strike-out strokes per character, at the text's position.
            GbText u = GbText.New();
            u.stringText = "AB";
            u.setFontStyle(FontType.Underline | FontType.Strikeout, -1, -2);
            Ge3dMatrix at = Ge3dMatrix.Unity;
            at.t = V(10, 10);
            u.position = at;
            GbGraphicsWork strokes = new GbGraphicsWork(10);
            u.expand(strokes);
            Assert.Equal(8, strokes.count);
            Near(strokes.vertices[0], 10, 7.5);
            Near(strokes.vertices[1], 11.25, 7.5);
            Near(strokes.vertices[2], 10, 8.75);
            Near(strokes.vertices[7], 12.5, 8.75);

            // The width ratio stretches every character: "AB" at ratio 2 is 5 wide.
            GbText wide = GbText.New();
            wide.stringText = "AB";
            wide.setFontWidth(2, -1, -2);
            Assert.Equal(5, wide.width, 9);

            // An empty row keeps the default height; negative sizes are points (1 pt = 0.3528 mm).
            GbText gap = GbText.New();
            gap.stringText = "A\n\nB";
            Assert.Equal(7.5, gap.height, 9);
            gap.setFontSize(-10, -1, -2);
            Assert.Equal(3 * 10 * 0.35277777777777775, gap.height, 9);
            gap.setRowSpace(-10, -1);
            Assert.Equal(5 * 10 * 0.35277777777777775, gap.height, 9);

            GbRow row = r.rows[0];
            Assert.Equal(4, row.insertChar("XY", 3));
            Assert.Equal("ABCXYD", row.innerString);
        }

        [Fact]
        public void HatchedSquareDrawsInView()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            model.currentGroup = layer;
            model.currentClass = new GbClass("c");
            Gb2dPolyline sq = ModelTests.Square(0, 0, 100);
            GbHatchingLine h = new GbHatchingLine(20);
            h.position = Ge3dMatrix.Unity;
            sq.hatching = h;
            model.addEntity(sq);
            GbView view = new GbView();
            view.model = model;
            view.projection._setViewport(IntPtr.Zero, 800, 600);
            RecordingGraphicsContext rec = new RecordingGraphicsContext(view);
            rec.projection = view.projection;
            view.graphicsContext = rec;
            Ge3dBox box = new Ge3dBox();
            view.boundingBox(box);
            view.fit(box, 10);
            view.draw();
            // 4 edges, then hatch lines at y = 20..80: 5.8 px a unit from (110,590).
            Assert.Equal(8, rec.Primitives.Count);
            for (int i = 0; i < 4; i++)
            {
                Point[] p = rec.Primitives[4 + i].Points;
                Assert.Equal(110, p[0].X);
                Assert.Equal(690, p[1].X);
                Assert.InRange(p[0].Y, 590 - 116 * (i + 1) - 1, 590 - 116 * (i + 1) + 1);
            }

            // Linear gradation black to white along x: 64 bands, then the outline.
            GbHatchingGradationLinear g = new GbHatchingGradationLinear(V(100, 0), Color.Black, Color.White);
            g.position = Ge3dMatrix.Unity;
            sq.hatching = g;
            rec.Primitives.Clear();
            view.draw();
            Assert.Equal(68, rec.Primitives.Count);
            Assert.Equal("Polygon", rec.Primitives[0].Kind);
            Assert.Equal(2, rec.Primitives[0].Brush.color.ToColor().R);
            Assert.Equal(253, rec.Primitives[63].Brush.color.ToColor().R);
            Assert.Equal("Line", rec.Primitives[64].Kind);
        }

        [Fact]
        public void LineHatchOnSquareExplodesIntoLines()
        {
            Gb2dPolyline sq = ModelTests.Square(0, 0, 10);
            GbHatchingLine h = new GbHatchingLine(2);
            h.position = Ge3dMatrix.Unity;
            sq.hatching = h;
            List<GbObject> lines = h.explode(sq);
            // Grid lines at y = 2, 4, 6, 8; those on the edges (0, 10) are not inside.
            Assert.Equal(4, lines.Count);
            for (int i = 0; i < 4; i++)
            {
                Ge2dPoint[] p = ((Ge2dPolyline)((Gb2dPolyline)lines[i]).curve2D).points;
                Assert.Equal(0, p[0].x, 9);
                Assert.Equal(10, p[1].x, 9);
                Assert.Equal(2 * (i + 1), p[0].y, 9);
                Assert.Null(((Gb2dPolyline)lines[i]).hatching);
            }
        }

        static GbGraphicsWork Expand(GbHatching h, Ge3dPolyline outline)
        {
            if (h.position == null) h.position = Ge3dMatrix.Unity;
            GbGraphicsWork b = new GbGraphicsWork(10);
            h.expand(outline, b, 0);
            return b;
        }

        static Ge3dPolyline Square3d(double x, double y, double s)
        {
            return new Ge3dPolyline(new[] { V(x, y), V(x + s, y), V(x + s, y + s), V(x, y + s) }, true);
        }

        [Fact]
        public void HatchPatternsExpandOnTheGrid()
        {
            Ge3dPolyline sq = Square3d(0, 0, 10);
            // Tile 3x3: x = 3, 6, 9 and y = 3, 6, 9.
            GbGraphicsWork tile = Expand(new GbHatchingTile(new Ge2dPoint(3, 3)), sq);
            Assert.Equal(12, tile.count);
            Near(tile.vertices[0], 3, 0);
            Near(tile.vertices[1], 3, 10);
            // Brick 4x2: courses y = 2..8 (4), joints per course at x = 4, 8 or 2, 6 (5 x 2).
            GbGraphicsWork brick = Expand(new GbHatchingBrick(new Ge2dPoint(4, 2)), sq);
            Assert.Equal(28, brick.count);
            Near(brick.vertices[8], 4, 0);
            Near(brick.vertices[9], 4, 2);
            Near(brick.vertices[12], 2, 2);
            // Multiline pitch 3, 2 lines 0.5 apart: y = 3, 6, 9 and 0.5, 3.5, 6.5, 9.5.
            Assert.Equal(14, Expand(new GbHatchingMultiline(3, 0.5, 2), sq).count);
            // Free 4x4 cell with a zigzag: 3 rows of cells at x 0, 4 (2 strokes) and 8 (1 inside).
            GbHatchingFree free = new GbHatchingFree(new Ge2dPoint(4, 4), new[] { new Ge2dPoint(0, 0), new Ge2dPoint(2, 2), new Ge2dPoint(2, 2), new Ge2dPoint(4, 0) });
            Assert.Equal(30, Expand(free, sq).count);
            // Zero pitch draws nothing.
            Assert.Equal(0, Expand(new GbHatchingLine(0), sq).count);
            // Negative box: grid anchored at 0, so pitch 5 over y -7..3 gives y = -5 and 0.
            GbGraphicsWork neg = Expand(new GbHatchingLine(5), Square3d(-7, -7, 10));
            Assert.Equal(4, neg.count);
            Assert.Equal(-5, neg.vertices[0].y, 9);
            Assert.Equal(0, neg.vertices[2].y, 9);

            // The pattern turns with its position: at 90 degrees the lines run along y.
            GbHatchingLine turned = new GbHatchingLine(2);
            Ge3dMatrix rot = Ge3dMatrix.Unity;
            rot.u = V(0, 1);
            rot.v = V(-1, 0);
            turned.position = rot;
            GbGraphicsWork tv = Expand(turned, sq);
            Assert.Equal(8, tv.count);
            Near(tv.vertices[0], 8, 0);
            Near(tv.vertices[1], 8, 10);
            // Holes are left out: y = 4 and 6 split around the hole 3..7.
            Ge2dPolyline plate = new Ge2dPolyline(Geometry2dTests.Square(0, 0, 10).points, new List<Ge2dPolyline> { Geometry2dTests.Square(3, 3, 4) });
            GbHatchingLine holed = new GbHatchingLine(2);
            holed.position = Ge3dMatrix.Unity;
            GbGraphicsWork hw = new GbGraphicsWork(10);
            holed.expand(plate, hw, 0);
            Assert.Equal(12, hw.count);
            Assert.Equal(3, hw.vertices[3].x, 9);
            Assert.Equal(7, hw.vertices[4].x, 9);
            // A circle of radius 5 is clipped through its polygon: chord at y=4 is about +-3.
            GbHatchingLine round = new GbHatchingLine(2);
            round.position = Ge3dMatrix.Unity;
            GbGraphicsWork cw = new GbGraphicsWork(10);
            round.expand(new Ge3dCircle(Ge3dMatrix.Unity, 5, true), cw, 0);
            Assert.Equal(10, cw.count);
            Assert.Equal(-4, cw.vertices[0].y, 9);
            Assert.Equal(3, cw.vertices[1].x, 1);

            // Moving the pattern moves the kept segments; reset recomputes them in the new place.
            GbHatchingLine h = new GbHatchingLine(2);
            Expand(h, sq);
            Ge3dMatrix m = Ge3dMatrix.Unity;
            m.t = V(100, 0);
            h.transformBy(m);
            GbGraphicsWork moved = Expand(h, sq);
            Assert.Equal(100, moved.vertices[0].x, 9);
            h.reset();
            GbGraphicsWork again = Expand(h, Square3d(100, 1, 10));
            // Pattern origin now at x=100, y=0: lines at y = 2..10 inside 1..11.
            Assert.Equal(10, again.count);
        }

        [Fact]
        public void LinearGradationColoursAlongItsAxis()
        {
            GbHatchingGradationLinear g = new GbHatchingGradationLinear(V(10, 0), Color.Black, Color.White);
            g.position = Ge3dMatrix.Unity;
            Assert.Equal(128, g.colorAt(V(5, 3)).R);
            Assert.Equal(255, g.colorAt(V(15, 0)).R);
            Assert.Equal(0, g.colorAt(V(-3, 0)).G);
            // The axis follows the pattern: moved by 10, x=15 is now the middle.
            Ge3dMatrix m = Ge3dMatrix.Unity;
            m.t = V(10, 0);
            g.transformBy(m);
            Assert.Equal(128, g.colorAt(V(15, 0)).R);
        }
    }
}
