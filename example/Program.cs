/*
 * Builds a small model with one layer named walls, adds a polyline plate with a square hole and a
 * circle to it, and prints their areas and two point-in-plate tests. It also subtracts one square
 * from another and prints the region count and total area. The model is then written to an archive
 * in the temp folder, read back, and the entities of the walls layer are listed by type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dramelia;
using Dramelia.StPL;

namespace Example
{
    /// <summary>
    /// Plays the part of the CAD program: builds a model from Ge geometry, computes with it,
    /// saves it to an archive file and loads it back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            GbModel model = new GbModel();
            GbLinkedLayer layer = new GbLinkedLayer("walls");
            // The layer gets its ID and is made current before the plate and circle are added, and
            // the end of Main finds this layer again by name in the loaded model.
            layer.numericID = model.freeLayerID();
            model.addEntity(model.layerList, layer, 0);
            model.currentLayer = layer;

            // A 10 x 10 square with a 4 x 4 hole, and a circle of radius 3.
            Ge2dPolyline hole = new Ge2dPolyline(new[]
            {
                new Ge2dPoint(3, 3), new Ge2dPoint(3, 7), new Ge2dPoint(7, 7), new Ge2dPoint(7, 3)
            }, true);
            Ge2dPolyline plate = new Ge2dPolyline(new[]
            {
                new Ge2dPoint(0, 0), new Ge2dPoint(10, 0), new Ge2dPoint(10, 10), new Ge2dPoint(0, 10)
            }, new List<Ge2dPolyline> { hole });
            Ge2dCircle circle = new Ge2dCircle(new Ge2dPoint(12, 5), 3);
            model.addEntity(new Gb2dPolyline(plate));
            model.addEntity(new Gb2dCircle(circle));

            Console.WriteLine("plate area: " + plate.Area().ToString("0.###"));
            Console.WriteLine("circle area: " + circle.Area().ToString("0.###"));
            Console.WriteLine("(1,1) in plate: " + Ge2dInside.Test(new Ge2dPoint(1, 1), plate));
            Console.WriteLine("(5,5) in plate (in the hole): " + Ge2dInside.Test(new Ge2dPoint(5, 5), plate));

            int result = 0;
            // The squares overlap on a 5 x 5 corner, so the total printed should be 100 - 25 = 75;
            // result is passed by reference but not read afterwards.
            List<Ge2dPolyline> diff = Ge2dSetOperation.Diff(Square(0, 0, 10), Square(5, 5, 10), ref result);
            double diffArea = 0;
            foreach (Ge2dPolyline p in diff)
                diffArea += Math.Abs(p.Area());
            Console.WriteLine("square minus shifted square: " + diff.Count + " region(s), area " + diffArea.ToString("0.###"));

            string file = Path.Combine(Path.GetTempPath(), "example.dra");
            // File.Create truncates any existing example.dra, and flush is called before the
            // writer and stream are disposed.
            using (FileStream output = File.Create(file))
            using (ObjectWriter writer = new ObjectWriter(output, model.uidCount))
            {
                writer.write(model, true);
                writer.flush();
            }
            GbModel loaded;
            using (FileStream input = File.OpenRead(file))
            using (ObjectReader reader = new ObjectReader(input, 100))
            {
                // The cast throws InvalidCastException if the first object read is not a GbModel.
                loaded = (GbModel)reader.read();
            }
            GbComposite walls = loaded.findLayer("walls");
            Console.WriteLine("loaded layer '" + walls.name + "' with " + walls.childCount + " entities:");
            for (int i = 0; i < walls.childCount; i++)
                Console.WriteLine("  " + walls[i].objectType);
            return 0;
        }

        private static Ge2dPolyline Square(double x, double y, double size)
        {
            // Corners run from (x, y) counterclockwise in y-up axes, and true marks the polyline
            // as closed.
            return new Ge2dPolyline(new[]
            {
                new Ge2dPoint(x, y), new Ge2dPoint(x + size, y),
                new Ge2dPoint(x + size, y + size), new Ge2dPoint(x, y + size)
            }, true);
        }
    }
}
