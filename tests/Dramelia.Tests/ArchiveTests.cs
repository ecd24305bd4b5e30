/*
 * Exercises the drawing model's object numbering, merge, purge and binary save-and-load round
 * trip. Most tests build models with the ModelTests helpers and then change them by merge, purge,
 * duplicate or save-and-load. They then use Assert.Same to show that a shared class, block, bitmap
 * or pen comes back as one instance rather than as an equal copy. The lower-level tests write
 * record bytes into a MemoryStream through ReaderOf to check seven-bit integers and version-0 pen
 * records, and to check that malformed or truncated streams throw. The last test checks the order
 * in which a loaded model's system variables are initialized and version-checked.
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
    public class ArchiveTests
    {
        /// <summary>
        /// Builds an ObjectReader over bytes that the callback writes. The flush pushes any bytes
        /// the BinaryWriter still holds into the stream, and rewinding to 0 lets the reader start
        /// at the first record. Without either step, the reader would see no data.
        /// </summary>
        static ObjectReader ReaderOf(Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            write(w);
            w.Flush();
            ms.Position = 0;
            return new ObjectReader(ms, 0);
        }

        /// <summary>
        /// Walks one object number through being assigned, looked up, kept on a copy, and released.
        /// </summary>
        [Fact]
        public void ObjectIdsAreGivenKeptAndReleased()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            Gb2dPolyline a = ModelTests.Square(0, 0, 1);
            model.addEntity(a);
            int n = a.objectID.number;
            Assert.Same(a.objectID, model.newObjectID(n)); // a used number gives back its ID
            Assert.Same(a, model.getObjectID(n).Target);
            // A number that no object holds gives null rather than a fresh ID.
            Assert.Null(model.getObjectID(n + 1000));

            model.keepUid = true;
            Gb2dPolyline kept = ModelTests.Square(0, 0, 1);
            // With keepUid on, addEntity keeps this preset number instead of assigning one, which
            // leaves a gap between n and n + 50.
            kept.objectID.number = n + 50;
            model.addEntity(kept);
            Assert.Equal(n + 50, kept.objectID.number);
            model.keepUid = false;
            Gb2dPolyline next = ModelTests.Square(0, 0, 1);
            model.addEntity(next); // the next automatic number goes past the kept one
            // The counter resumes after the kept number: n + 50 is taken, so next gets n + 51, not
            // n + 1.
            Assert.Equal(n + 51, next.objectID.number);

            // A deep copy points its objects at its own classes.
            GbClass doors = new GbClass("doors");
            model.addClass(doors);
            next._class = doors;
            GbModel copy = model.Duplicate();
            // The walls layer holds a, kept and next in that order, so index 2 is next. Its class
            // in the copy must be the copy's own class.
            Assert.Same(copy.classList[0], copy.findLayer("walls")[2]._class);
            Assert.NotSame(doors, copy.classList[0]);

            a.remove(); // a removed object keeps its ID (undo can put it back)
            Assert.Same(a, model.getObjectID(n).Target);
            // Only disposing the ID frees the number; removing the object did not.
            a.objectID.Dispose();
            Assert.Null(model.getObjectID(n));
        }

        /// <summary>
        /// Merges a second model whose class, bitmaps, block and tags overlap this one. The test
        /// checks that names already present win, while new items are added.
        /// </summary>
        [Fact]
        public void MergeMapsClassesBitmapsAndTagsOntoExistingOnes()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbClass wall = new GbClass("wall");
            model.addClass(wall);
            wall.pen = new GraphicsPen(PenStyle.Solid, Color.Red, 18);
            model.addBitmap(new GbBitmap(new Bitmap(2, 2), "same.png", null));
            model.addBitmap(new GbBitmap(new Bitmap(2, 2), "diff.png", null));
            model.tagSettings.Add(new KeyValuePair<string, string>("room", "mine"));

            GbModel other = ModelTests.NewModel(out GbLinkedLayer otherLayer);
            GbClass otherWall = new GbClass("wall");
            other.addClass(otherWall);
            otherWall.pen = new GraphicsPen(PenStyle.Solid, Color.Blue, 18);
            GbBitmap same = new GbBitmap(new Bitmap(2, 2), "same.png", null);
            Bitmap red = new Bitmap(2, 2);
            red.SetPixel(0, 0, Color.Red);
            GbBitmap diff = new GbBitmap(red, "diff.png", null);
            other.addBitmap(same);
            other.addBitmap(diff);
            Gb2dPolyline e = ModelTests.Square(0, 0, 1);
            other.addEntity(e);
            e._class = otherWall;
            e.pen = new GraphicsPen(PenStyle.ByClass, GbColor.ByClass, -2);
            GbImage image = new GbImage(same);
            other.addEntity(image);
            GbBlock block = GbBlock.FromObjects(new List<GbObject> { ModelTests.Square(0, 0, 2) }, Ge3dMatrix.Unity);
            other.blockList.add(block);
            other.addEntity(new GbBlockRef(block));
            other.tagSettings.Add(new KeyValuePair<string, string>("room", "theirs"));
            other.tagSettings.Add(new KeyValuePair<string, string>("floor", "theirs"));

            // The merged entity is the first object in walls, because the target model's walls
            // layer had no entities before the merge.
            model.merge(other, false, false, false);
            Assert.Equal(1, model.classList.childCount);
            GbObject merged = model.findLayer("walls")[0];
            Assert.Same(wall, merged._class);
            // The incoming entity draws by class, so it now takes red from the existing "wall"
            // class rather than blue from its own.
            Assert.Equal(Color.Red.ToArgb(), merged.drawingPen(null).color.ToArgb());
            // Same file and pixels: one bitmap; same file, other pixels: the old one is renamed.
            Assert.Equal(3, model.bitmapList.childCount);
            Assert.Same(model.findBitmap("same.png"), ((GbImage)model.findLayer("walls")[1]).texture.bitmap);
            Assert.NotNull(model.findBitmap("diff.png$"));
            Assert.Equal(Color.Red.ToArgb(), model.findBitmap("diff.png").bitmap.GetPixel(0, 0).ToArgb());
            // Blocks are always copied; the merged reference follows the copy.
            GbBlockRef mergedRef = (GbBlockRef)model.findLayer("walls")[2];
            // The block reference must point at the copied block and be listed in that block's
            // refList; otherwise the copy would not know its user.
            Assert.Same(model.blockList[0], mergedRef.blockID.Target);
            Assert.Contains(mergedRef, ((GbBlock)model.blockList[0]).refList);
            // Tags with the same key keep the existing value ("room" stays "mine"), and new keys
            // are appended, so the count is 2.
            Assert.Equal("mine", model.tagSettings[0].Value);
            Assert.Equal(2, model.tagSettings.Count);
        }

        /// <summary>
        /// Puts bitmaps and lights into the model, some referenced and some not, then purges.
        /// </summary>
        [Fact]
        public void PurgeKeepsWhatTheDrawingUses()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbBitmap used = new GbBitmap(new Bitmap(2, 2), "used.png", null);
            model.addBitmap(used);
            model.addBitmap(new GbBitmap(new Bitmap(2, 2), "unused.png", null));
            model.addEntity(new GbImage(used));
            GbIlluminant lamp = new GbIlluminant("lamp");
            model.addEntity(lamp);
            GbPointLight fixture = new GbPointLight();
            fixture.illuminant = lamp;
            model.addLight(fixture);
            model.addLight(new GbPointLight());
            GbPointLight head = new GbPointLight { name = "headLight" };
            model.addLight(head);

            // After the purge, unused.png is gone, and so is the light with no illuminant and no
            // name. The light tied to the lamp and the one named headLight stay, in their original
            // order.
            model.DisposeUnusedObject();
            Assert.Equal(1, model.bitmapList.childCount);
            Assert.Same(used, model.bitmapList[0]);
            Assert.Equal(2, model.lightList.childCount);
            Assert.Same(fixture, model.lightList[0]);
            Assert.Same(head, model.lightList[1]);
        }

        /// <summary>
        /// Saves and loads objects that several owners share, then checks that each is read back
        /// once.
        /// </summary>
        [Fact]
        public void SharedObjectsReadBackAsOneInstance()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbBlock block = GbBlock.FromObjects(new List<GbObject> { ModelTests.Square(0, 0, 2) }, Ge3dMatrix.Unity);
            model.blockList.add(block);
            model.addEntity(new GbBlockRef(block));
            model.addEntity(new GbBlockRef(block));
            GbClass doors = new GbClass("doors");
            model.addClass(doors);
            doors.pen = new GraphicsPen(PenStyle.Solid, Color.Blue, 18);
            Gb2dPolyline e = ModelTests.Square(0, 0, 1);
            model.addEntity(e);
            e._class = doors;
            e.pen = new GraphicsPen(PenStyle.ByClass, GbColor.ByClass, -2);

            // Both block references and the by-class entity must resolve to the loaded block and
            // class, not to separate copies.
            GbModel loaded = ModelTests.SaveAndLoad(model);
            GbComposite walls = loaded.findLayer("walls");
            Assert.Same(loaded.blockList[0], ((GbBlockRef)walls[0]).blockID.Target);
            Assert.Same(loaded.blockList[0], ((GbBlockRef)walls[1]).blockID.Target);
            Assert.Same(loaded.classList[0], walls[2]._class);
            Assert.Equal(Color.Blue.ToArgb(), walls[2].drawingPen(null).color.ToArgb());

            MemoryStream ms = new MemoryStream();
            ObjectWriter writer = new ObjectWriter(ms, 0);
            GraphicsPen pen = new GraphicsPen(PenStyle.Dash, Color.Red, 25, new float[] { 2, 1 });
            // Writing the same pen twice makes the reader hand back one instance.
            writer.write(pen);
            writer.write(pen);
            // The overload with false gives a separate but equal pen on reading, including the
            // dash pattern.
            writer.write(pen, false);
            // A null written here reads back as null.
            writer.write((IArchivable)null);
            writer.flush();
            ms.Position = 0;
            ObjectReader reader = new ObjectReader(ms, 0);
            GraphicsPen p1 = reader.read<GraphicsPen>(), p2 = reader.read<GraphicsPen>(), p3 = reader.read<GraphicsPen>();
            Assert.Same(p1, p2);
            Assert.NotSame(p1, p3);
            Assert.Equal(pen, p3);
            Assert.Equal(new float[] { 2, 1 }, p3.dashPattern);
            Assert.Null(reader.read<GraphicsPen>());
        }

        /// <summary>
        /// Round-trips the model's current selections, backdrop image, and the two bitmap save
        /// modes.
        /// </summary>
        [Fact]
        public void ModelRecordKeepsCurrentObjectsBackdropAndBitmapModes()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbClass doors = new GbClass("doors");
            model.addClass(doors);
            model.currentClass = doors;
            model.currentPen = new GraphicsPen(PenStyle.Dot, Color.Green, 35);
            model.currentBrush = new GbBrush(Color.Pink);
            Bitmap red = new Bitmap(2, 1);
            red.SetPixel(1, 0, Color.Red);
            model.backdropImage = red;
            model.backdropFileName = "site.png";
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
            model.addBitmap(new GbBitmap(red, "a.png", time));
            model.addBitmap(new GbBitmap(new Bitmap(3, 3), "/nonexistent/b.png", null) { saveMode = 1 });

            GbModel loaded = ModelTests.SaveAndLoad(model);
            // The current layer is not set in this test, yet it comes back as the walls layer.
            Assert.Same(loaded.findLayer("walls"), loaded.currentLayer);
            Assert.Same(loaded.classList[0], loaded.currentClass);
            Assert.Equal(model.currentPen, loaded.currentPen);
            Assert.Equal(model.currentBrush, loaded.currentBrush);
            Assert.Equal("site.png", loaded.backdropFileName);
            Assert.Equal(Color.Red.ToArgb(), loaded.backdropImage.GetPixel(1, 0).ToArgb());
            GbBitmap embedded = (GbBitmap)loaded.bitmapList[0];
            Assert.Equal(Color.Red.ToArgb(), embedded.bitmap.GetPixel(1, 0).ToArgb());
            // An embedded bitmap keeps its pixels and its file time.
            Assert.Equal(time, embedded.fileTime);
            // Mode 1 keeps only the file name; a missing file reads back as a 1x1 white image.
            GbBitmap external = (GbBitmap)loaded.bitmapList[1];
            Assert.Equal("/nonexistent/b.png", external.fileName);
            // The file name is kept, but the image is replaced by a 1x1 white one because the path
            // does not exist.
            Assert.Equal(1, external.width());
            Assert.Equal(Color.White.ToArgb(), external.bitmap.GetPixel(0, 0).ToArgb());
        }

        /// <summary>
        /// Pins the seven-bit integer encoding byte for byte and reads legacy pen records written
        /// by hand.
        /// </summary>
        [Fact]
        public void SevenBitIntsAndOldVersions()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            StObject.Write7BitEncodedInt(w, 300);
            StObject.Write7BitEncodedInt(w, -1);
            StObject.Write7BitEncodedInt(w, 0);
            w.Flush();
            // The exact bytes are fixed so that any change in the encoding breaks the test, and
            // reading them back must give the same three values.
            Assert.Equal(new byte[] { 0xAC, 0x02, 0xFF, 0xFF, 0xFF, 0xFF, 0x0F, 0x00 }, ms.ToArray());
            ms.Position = 0;
            BinaryReader r = new BinaryReader(ms);
            Assert.Equal(300, StObject.Read7BitEncodedInt(r));
            Assert.Equal(-1, StObject.Read7BitEncodedInt(r));
            Assert.Equal(0, StObject.Read7BitEncodedInt(r));

            // Pen record of version 0: float width in mm, colour of version 0 where type 1 meant background.
            ObjectReader reader = ReaderOf(b =>
            {
                // The first pen record is followed by the GraphicsPen type name. The width of 0.5
                // written after it must read back as 50.
                b.Write((byte)3); b.Write((byte)0); b.Write(typeof(GraphicsPen).FullName);
                b.Write((byte)0); b.Write((sbyte)PenStyle.Dash); b.Write(0.5f);
                b.Write((byte)0); b.Write(Color.Green.ToArgb()); b.Write((sbyte)1);
                // Unlike the first record, no type name follows here, yet the record still reads
                // as a GraphicsPen; the reader resolves it from the earlier record.
                b.Write((byte)3); b.Write((byte)0);
                b.Write((byte)0); b.Write((sbyte)PenStyle.Solid); b.Write(0f);
                b.Write((byte)1); b.Write(Color.Green.ToArgb()); b.Write((sbyte)1);
            });
            GraphicsPen old = reader.read<GraphicsPen>();
            Assert.Equal(50, old.width);
            Assert.Equal(PenStyle.Dash, old.dashStyle);
            Assert.True(old.color.isBackground());
            GraphicsPen zero = reader.read<GraphicsPen>();
            Assert.Equal(-1, zero.width); // a zero width meant "by layer"
            Assert.False(zero.color.isBackground());
        }

        /// <summary>
        /// Each hand-made stream below is malformed in one way, and reading it must throw rather
        /// than return an object.
        /// </summary>
        [Fact]
        public void MalformedStreamsAreRefused()
        {
            Assert.Throws<InvalidDataException>(() => ReaderOf(b => b.Write((byte)7)).read());
            Assert.Throws<InvalidDataException>(() => ReaderOf(b => { b.Write((byte)2); b.Write((byte)0); }).read());
            Assert.Throws<InvalidDataException>(() => ReaderOf(b => { b.Write((byte)1); b.Write((byte)1); }).read());
            // A type name that resolves to no type is refused too.
            Assert.Throws<InvalidDataException>(() => ReaderOf(b => { b.Write((byte)1); b.Write((byte)0); b.Write("Dramelia.NoSuchType"); }).read());
            // A pen whose dash pattern has a negative length.
            Assert.Throws<InvalidDataException>(() => ReaderOf(b =>
            {
                b.Write((byte)3); b.Write((byte)0); b.Write(typeof(GraphicsPen).FullName);
                b.Write((byte)2); b.Write((sbyte)PenStyle.Custom); b.Write(10);
                b.Write((byte)1); b.Write(Color.Green.ToArgb()); b.Write((sbyte)0);
                // These bytes form the dash length that the comment above calls negative, so the
                // pen read must fail.
                b.Write(true); b.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x0F });
            }).read());

            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            model.addEntity(ModelTests.Square(0, 0, 1));
            MemoryStream ms = new MemoryStream();
            using (ObjectWriter writer = new ObjectWriter(ms, model.uidCount))
            {
                writer.write(model, true);
                writer.flush();
                // Cutting a valid model stream in half gives EndOfStreamException, which is
                // distinct from the InvalidDataException raised for bad content.
                byte[] half = new byte[ms.Length / 2];
                Array.Copy(ms.ToArray(), half, half.Length);
                Assert.Throws<EndOfStreamException>(() => new ObjectReader(new MemoryStream(half), 100).read());
            }
        }

        // A document class that hands its system variables an initializer and a version check.
        class VersionedModel : GbModel
        {
            /// <summary>
            /// Records each hook call so that the test can check their order and arguments.
            /// </summary>
            internal List<string> calls = new List<string>();
            public override void initialize()
            {
                base.initialize();
                // The initializer sets a default of 1 for variable 7, which the stored value must
                // later overwrite.
                m_variable.initializeFunc = v => { calls.Add("init"); v.put(7, 1); };
                // The check logs the file and current versions plus variable 7, then derives
                // variable 8 from variable 7, so it shows which value of 7 the check saw.
                m_variable.versionCheckFunc = (v, read, current) => { calls.Add("check " + read + " " + current + " " + v.getInt32(7)); v.put(8, v.getInt32(7) * 10); };
            }
        }

        /// <summary>
        /// Saves a model whose variable 7 is 5 and checks the hooks after loading.
        /// </summary>
        [Fact]
        public void LoadedSystemVariablesAreInitializedThenVersionChecked()
        {
            VersionedModel model = new VersionedModel();
            model.setValue(7, 5);
            VersionedModel loaded = (VersionedModel)ModelTests.SaveAndLoad(model);
            // initializer first, then the stored list (7 = 5), then the check with file and current version
            Assert.Equal(new[] { "init", "check 12 12 5" }, loaded.calls);
            Assert.Equal(5, loaded.getVInt32(7));
            // The value 50 is 5 * 10, which proves that the check ran after the stored 5 replaced
            // the initializer's 1.
            Assert.Equal(50, loaded.getVInt32(8));
        }
    }
}
