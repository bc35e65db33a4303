/*
 * Tests the block library helpers against a live drawing. It covers importing a definition from a
 * library file, placing references with a jig driven by typed points, writing and synchronising
 * attributes, reading the definition's mark, and replacing references of one block with a library
 * block. Several tests check that the document lock is released after a helper returns.
 * IdExtensions.Target lets assertions open an object by id in one call.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using syvavel.Command;
using syvavel.Entity;
using syvavel.Helpers;
using syvavel.Utilits;
using Xunit;

namespace syvavel.Tests
{
    public class LibraryBlockTests
    {
        private static string Library(string file) { return Host.Bin + "\\Resources\\NorvexBlocks\\" + file; }

        /// <summary>
        /// Returns the model-space references whose Name equals the given block name, in
        /// model-space order.
        /// </summary>
        private static BlockReference[] References(Database db, string name)
        {
            return Host.Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(db)).Cast<ObjectId>()
                .Select(id => id.Target()).OfType<BlockReference>().Where(b => b.Name == name).ToArray();
        }

        [Fact]
        public void LibraryBlockIsImportedAndPlacedUntilCancelled()
        {
            var doc = Host.NewDrawing();
            var scale = Properties.Settings.Default.DefaultScale;
            BlockReference[] refs;
            try
            {
                // The jig takes the M scale from DefaultScale, so the setting is changed here and
                // restored in finally; the M assertion below expects this 1:200.
                Properties.Settings.Default.DefaultScale = "1:200";
                // as RibbonCommandHandlerInsertBlock.Execute, then Utils.BlockInsert
                Assert.Null(Utils.CheckBlockInModel("A2DPI"));
                Utils.InsertBlockFromFile("A2DPI", Library("Detectors.dwg"));
                var def = Utils.CheckBlockInModel("A2DPI");
                Assert.NotNull(def);
                // Two points are typed. When input runs out, BlockJigInsert returns false and the
                // loop ends, leaving one reference per point.
                Host.Type("10,20", "30,40");
                while (Utils.BlockJigInsert(def)) { }
                // Checks that the helpers have released the document lock.
                Assert.Equal(DocumentLockMode.NotLocked, doc.LockMode());
                refs = References(doc.Database, "A2DPI");
            }
            finally
            {
                Properties.Settings.Default.DefaultScale = scale;
            }
            Assert.Equal(2, refs.Length);
            Assert.Equal(10, refs[0].Position.X);
            Assert.Equal(40, refs[1].Position.Y);
            Assert.Equal("1:200", refs[0].DynamicBlockReferencePropertyCollection.First(p => p.PropertyName == "M").Value);
            var att = (AttributeReference)refs[1].AttributeCollection.Cast<ObjectId>().Single().Target();
            Assert.Equal("UGOREDUCTION", att.Tag);
            // The attribute lands at X 34 for an insertion X of 30, so it keeps its offset from
            // the definition.
            Assert.Equal(34, att.Position.X);

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The tag is passed in lower case and read back in upper case after AttSync, so
                // tags match regardless of case and synchronising keeps the value.
                AutoCAD_API.SetValueAttribute(tr, "ugoreduction", "ДПИ 1.1", refs[0]);
                tr.Commit();
            }
            Utils.CheckBlockInModel("A2DPI").AttSync(false, true, false);
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                Assert.Equal("ДПИ 1.1", AutoCAD_API.GetValueAttribute("UGOREDUCTION", tr, References(doc.Database, "A2DPI")[0]));
            }
            // The library definition carries its mark as ITVmark xdata, read through the first
            // reference.
            Assert.Equal("А2ДПИ", ReadDefinitionMark(doc.Database));
        }

        private static string ReadDefinitionMark(Database db)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                return AutoCAD_API.GetXDataBlockDescription("ITVmark", tr, References(db, "A2DPI")[0]);
            }
        }

        [Fact]
        public void MissingLibraryFileImportsNothing()
        {
            var doc = Host.NewDrawing();
            // The library file does not exist: a message is printed and no definition is added.
            var output = Host.Capture(() => Utils.InsertBlockFromFile("A2DPI", Library("Нет.dwg")));
            Assert.Contains("вставить блок A2DPI не возможно", output);
            Assert.Null(Utils.CheckBlockInModel("A2DPI"));
            Assert.Equal(DocumentLockMode.NotLocked, doc.LockMode());
        }

        [Fact]
        public void AttSyncKeepsTheValueOfALowercaseTag()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var block = d.Block("MARKED", new[] { "x" });
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var btr = (BlockTableRecord)tr.GetObject(block, OpenMode.ForWrite);
                // A second, lower-case tag is added after the block exists; Insert then gives both
                // attributes the text А1.
                btr.AppendEntity(new AttributeDefinition(new Point3d(0, -3, 0), "", "mark", "Марка", ObjectId.Null));
                tr.Commit();
            }
            var id = d.Insert(block, 0, 0, "x", "А1");
            Host.Open<BlockTableRecord>(block).AttSync(false, true, false);
            // The values are keyed by tag, so each tag must appear only once after AttSync.
            var values = Host.Open<BlockReference>(id).AttributeCollection.Cast<ObjectId>()
                .Select(a => (AttributeReference)a.Target()).ToDictionary(a => a.Tag, a => a.TextString);
            Assert.Equal("А1", values["mark"]);
        }

        [Theory]
        [InlineData("Да", 0)]
        [InlineData("Нет", 2)]
        public void BlocksAreReplacedAndTheOldOnesDeletedWhenAsked(string isDelete, int oldLeft)
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var old = d.Block("OLD", new[] { "УГО старое" });
            d.Insert(old, 0, 0, "УГО старое");
            d.Insert(old, 50, 0, "УГО старое");
            // a drawing that holds its own "ATI" already: it is renamed, the library's comes in
            d.Block("ATI", new[] { "свой" });

            // as ReplacingBlocksWithTheRightBlocks.btnOK_Click
            Assert.Equal(new[] { "OLD" }, BlocksDelete.GetNameBlocksDeletes());
            // Only OLD is offered for replacement; its references are remembered before anything
            // changes.
            var blockDelete = BlocksDelete.GetBlocksDeletes().Where(x => x.Name == "OLD").ToList();
            var m = Utils.CheckBlockInModel("ATI");
            // The drawing's own ATI is renamed, to ATI_0 as asserted below, so the library's ATI
            // can be imported under that name.
            if (m != null) Utils.RenameBlockTableRecord(m);
            Assert.Equal(DocumentLockMode.NotLocked, doc.LockMode());
            Utils.InsertBlockFromFile("ATI", Library("Detectors.dwg"));
            m = Utils.CheckBlockInModel("ATI");
            // Each remembered reference gets a new ATI reference at its position, 0 and 50.
            foreach (var item in blockDelete) Utils.AddBlockModel(m, item.BlockRef);
            // With "Да" both OLD references are deleted, otherwise both stay; oldLeft is that
            // count.
            if (isDelete == "Да") Utils.DeleteBlock(blockDelete);
            RibbonCommandHandlerInsertBlock.UpdateAtt("ATI");

            Assert.NotNull(Utils.CheckBlockInModel("ATI_0"));
            Assert.True(m.IsDynamicBlock);
            var added = References(doc.Database, "ATI");
            Assert.Equal(new double[] { 0, 50 }, added.Select(b => b.Position.X));
            Assert.All(added, b => Assert.Equal(1, b.AttributeCollection.Count));
            Assert.Equal(oldLeft, References(doc.Database, "OLD").Length);
        }
    }

    internal static class IdExtensions
    {
        /// <summary>
        /// Opens the object for read through its database's transaction manager, refusing erased
        /// objects.
        /// </summary>
        public static DBObject Target(this ObjectId id)
        {
            return id.Database.TransactionManager.GetObject(id, OpenMode.ForRead, false);
        }
    }
}
