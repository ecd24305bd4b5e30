/*
 * Checks that CstSpeed writes block and material files to the temp folder and reads them back into
 * new models, that a saved block file can reload a linked block in place, and that short or
 * truncated files load as null. The tests share only the ModelTests helpers for building models
 * and squares.
 */
using System.Collections.Generic;
using System.IO;
using Dramelia;
using Dramelia.StPL;
using speed;
using Xunit;

namespace Dramelia.Tests
{
    public class SpeedTests
    {
        [Fact]
        public void BlockFileSavesLoadsAndReloads()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbBlock leg = GbBlock.FromObjects(new List<GbObject> { ModelTests.Square(0, 0, 1) }, Ge3dMatrix.Unity);
            model.blockList.add(leg); // the file holds the saved block first, then the blocks it uses
            GbBlock block = GbBlock.FromObjects(new List<GbObject> { ModelTests.Square(0, 0, 2), ModelTests.Square(3, 0, 1), new GbBlockRef(leg) }, Ge3dMatrix.Unity);
            model.blockList.add(block);
            string file = Path.Combine(Path.GetTempPath(), "dramelia-block-test.blk");
            Assert.True(CstSpeed.SaveBlock(file, model, block));
            Assert.Equal(ArchiveType.Document, model.archiveType);

            GbModel loaded = CstSpeed.LoadBlock(file);
            Assert.NotNull(loaded);
            // The saved block comes back first with its three children: two squares and the
            // reference to leg.
            Assert.Equal(3, ((GbBlock)loaded.blockList.first()).childCount);
            // Two blocks load: the saved block plus leg, which it references.
            Assert.Equal(2, loaded.blockList.childCount);

            GbBlock linked = GbBlock.FromObjects(new List<GbObject> { ModelTests.Square(0, 0, 9) }, Ge3dMatrix.Unity);
            model.blockList.add(linked);
            linked.externalFile = file;
            // Reloading swaps linked's single square for the three children stored in the file and
            // marks it linked.
            Assert.True(CstSpeed.ReloadExternalBlock(linked, model, file));
            Assert.Equal(3, linked.childCount);
            Assert.True(linked.isLinked);
        }

        [Fact]
        public void MaterialFileSavesAndLoads()
        {
            GbModel model = ModelTests.NewModel(out GbLinkedLayer layer);
            GbMasterSurface surface = new GbMasterSurface();
            surface.name = "oak";
            model.masterSurfaceList.add(surface);
            string file = Path.Combine(Path.GetTempPath(), "dramelia-material-test.mat");
            Assert.True(CstSpeed.SaveMasterMaterial(file, model, surface));
            GbModel loaded = CstSpeed.LoadMasterMaterial(file);
            // The new model holds just the one saved surface, with its name intact.
            Assert.Equal(1, loaded.masterSurfaceList.childCount);
            Assert.Equal("oak", loaded.masterSurfaceList.first().name);
        }

        [Fact]
        public void LoadRefusesShortOrTruncatedFiles()
        {
            string file = Path.Combine(Path.GetTempPath(), "dramelia-short-test.blk");
            // Three bytes are too few for any header.
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            Assert.Null(CstSpeed.LoadBlock(file));
            // This header is followed by only ten bytes of body, so the load must still return
            // null for a truncated file rather than throw.
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write("CSTModeler");
                w.Write(ModuleGlobals.ArchiveVersion.ToString());
                w.Write((byte)0);
                w.Write(1000);
                w.Write(new byte[10]);
            }
            Assert.Null(CstSpeed.LoadBlock(file));
        }
    }
}
