/*
 * Tests the document model: building a model with a named layer, adding entities to it and to
 * groups, copying, merging and purging, saving to a memory stream and reading back, inserting and
 * exploding blocks and replicators, and working with a selection. NewModel, Square and SaveAndLoad
 * are shared helpers that the reader and export tests also call, so their behaviour is part of
 * those tests' assumptions. Each test builds its own model, so no state carries over between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dramelia;
using Dramelia.StPL;
using Xunit;

namespace Dramelia.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// The test expects a later addEntity call with no container to land on this layer. The
        /// layer is passed back through the out parameter so callers can count its children. It
        /// gets a free numeric ID before it joins the layer list.
        /// </summary>
        internal static GbModel NewModel(out GbLinkedLayer layer)
        {
            GbModel model = new GbModel();
            layer = new GbLinkedLayer("walls");
            layer.numericID = model.freeLayerID();
            model.addEntity(model.layerList, layer, 0);
            model.currentLayer = layer;
            return model;
        }

        internal static Gb2dPolyline Square(double x, double y, double size)
        {
            return new Gb2dPolyline(Geometry2dTests.Square(x, y, size));
        }

        internal static GbModel SaveAndLoad(GbModel model)
        {
            // The writer gets the model's uid count and is flushed before the stream is rewound to
            // 0. Without the rewind, the reader would start after the written data.
            MemoryStream ms = new MemoryStream();
            using (ObjectWriter writer = new ObjectWriter(ms, model.uidCount))
            {
                writer.write(model, true);
                writer.flush();
                ms.Position = 0;
                using (ObjectReader reader = new ObjectReader(ms, 100))
                    return (GbModel)reader.read();
            }
        }

        [Fact]
        public void ModelTreeCopyMergeAndPurge()
        {
            GbModel model = NewModel(out GbLinkedLayer layer);
            GbLinkedComposite group = new GbLinkedComposite("g");
            model.addEntity(group);
            // The square goes into the group, not the layer, so the layer has two children: the
            // group and the second square. The square still reports the layer as its own, through
            // its parent.
            model.addEntity(group, Square(0, 0, 1), 0);
            model.addEntity(Square(5, 5, 1));
            Assert.Equal(2, layer.childCount);
            Assert.Same(layer, group[0].layer());
            // The square's object ID number looks it up again in the model's ID table, and the
            // entry's target must be the same instance.
            Assert.Same(group[0], model.getObjectID(group[0].objectID.number).Target);

            GbModel copy = model.Duplicate();
            Assert.Equal(2, copy.findLayer("walls").childCount);
            // The duplicate has its own layer objects, holding the same two children.
            Assert.NotSame(layer, copy.findLayer("walls"));

            GbModel other = NewModel(out GbLinkedLayer otherLayer);
            other.addEntity(Square(1, 1, 1));
            // The other model's layer has the same name, so its square joins the existing walls
            // layer instead of a second layer, giving three children.
            model.merge(other, false, false, false);
            Assert.Equal(3, model.findLayer("walls").childCount);

            model.addBitmap(new GbBitmap());
            // No entity uses the new bitmap, so the purge removes it and the bitmap list ends up
            // empty.
            model.DisposeUnusedObject();
            Assert.Equal(0, model.bitmapList.childCount);
        }

        [Fact]
        public void ModelSavesAndLoadsBack()
        {
            GbModel model = NewModel(out GbLinkedLayer layer);
            model.addEntity(Square(0, 0, 10));
            model.addEntity(new Gb2dCircle(new Ge2dCircle(new Ge2dPoint(3, 4), 2)));
            GbModel loaded = SaveAndLoad(model);
            GbComposite walls = loaded.findLayer("walls");
            Assert.Equal(2, walls.childCount);
            Ge2dPolyline p = (Ge2dPolyline)((GbCurve)walls[0]).curve2D;
            // The 10 by 10 square reads back with area 100. Abs keeps the check independent of the
            // ring's winding.
            Assert.Equal(100, Math.Abs(p.Area()), 9);
            Ge2dCircle c = (Ge2dCircle)((GbCurve)walls[1]).curve2D;
            Assert.Equal(2, c.radius, 9);
        }

        [Fact]
        public void BlockFromObjectsInsertedAndExploded()
        {
            GbModel model = NewModel(out GbLinkedLayer layer);
            GbBlock block = GbBlock.FromObjects(new List<GbObject> { Square(0, 0, 2), Square(2, 0, 2) }, Ge3dMatrix.Unity);
            model.blockList.add(block);
            GbBlockRef r = new GbBlockRef(block);
            model.addEntity(r);
            Ge3dPoint move = new Ge3dPoint(10, 0, 0);
            r.translateBy(ref move);
            List<GbObject> parts = r.explode();
            Assert.Equal(2, parts.Count);
            Ge3dBox box = new Ge3dBox();
            // The block's squares span x 0 to 4. After the reference moves 10 along x, its
            // bounding box spans 10 to 14.
            r.boundingBox(box, null);
            Assert.Equal(10, box.p0.x, 9);
            Assert.Equal(14, box.p1.x, 9);
        }

        [Fact]
        public void GroupAndPathCopiesExplode()
        {
            GbModel model = NewModel(out GbLinkedLayer layer);
            GbGroup g = new GbGroup();
            g.add(new Gb3dPolyline(new Ge3dPolyline(new[] { new Ge3dPoint(0, 0, 0), new Ge3dPoint(10, 0, 0), new Ge3dPoint(10, 10, 0) }, false)));
            GbPathReplicator rp = new GbPathReplicator();
            g.add(rp);
            rp.add(Square(0, 0, 1));
            rp.count = 5;
            model.addEntity(g);
            // The copies are built here, after the template square and the count are set and the
            // group is in the model.
            rp.makeReplicated();
            Assert.Equal(6, rp.explode().Count); // the template and the 5 copy groups' members
            Assert.Equal(7, g.explode().Count); // the path too: nested composites flatten
        }

        [Fact]
        public void SelectionAddXorTransformDelete()
        {
            GbModel model = NewModel(out GbLinkedLayer layer);
            Gb2dPolyline a = Square(0, 0, 1), b = Square(5, 0, 1);
            model.addEntity(a);
            model.addEntity(b);
            GbSelection sel = model.selection;
            sel.add(new List<GbObject> { a, b });
            // xor toggles b, which was selected, so only a remains.
            sel.xor(b);
            Assert.Equal(1, sel.count());
            Assert.True(sel.isSelected(a));
            Ge3dPoint up = new Ge3dPoint(0, 3, 0);
            // The unit square at y 0, moved up by 3, has its box start at y 3.
            sel.transformBy(Ge3dMatrix.Translate(ref up));
            Ge3dBox box = new Ge3dBox();
            sel.boundingBox(box, null);
            Assert.Equal(3, box.p0.y, 9);
            sel.deleteAll();
            // Deleting the selection removes a from the layer, leaving b, and empties the
            // selection.
            Assert.Equal(1, layer.childCount);
            Assert.Equal(0, sel.count());
        }
    }
}
