using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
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

        private static BlockReference[] References(Database db, string name)
        {
            return Host.Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(db)).Cast<ObjectId>()
                .Select(id => id.Target()).OfType<BlockReference>().Where(b => b.Name == name).ToArray();
        }

        [Fact]
        public void LibraryBlockIsImportedAndPlacedUntilCancelled()
        {
            var doc = Host.NewDrawing();
            // as RibbonCommandHandlerInsertBlock.Execute, then Utils.BlockInsert
            Assert.Null(Utils.CheckBlockInModel("A2DPI"));
            Utils.InsertBlockFromFile("A2DPI", Library("Detectors.dwg"));
            var def = Utils.CheckBlockInModel("A2DPI");
            Assert.NotNull(def);
            Host.Type("10,20", "30,40");
            while (Utils.BlockJigInsert(def)) { }
            var refs = References(doc.Database, "A2DPI");
            Assert.Equal(2, refs.Length);
            Assert.Equal(10, refs[0].Position.X);
            Assert.Equal(40, refs[1].Position.Y);
            Assert.Equal(Properties.Settings.Default.DefaultScale,
                refs[0].DynamicBlockReferencePropertyCollection.First(p => p.PropertyName == "M").Value);
            var att = (AttributeReference)refs[1].AttributeCollection.Cast<ObjectId>().Single().Target();
            Assert.Equal("UGOREDUCTION", att.Tag);
            Assert.Equal(34, att.Position.X);

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                AutoCAD_API.SetValueAttribute(tr, "ugoreduction", "ДПИ 1.1", refs[0]);
                tr.Commit();
            }
            def.AttSync(false, true, false);
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                Assert.Equal("ДПИ 1.1", AutoCAD_API.GetValueAttribute("UGOREDUCTION", tr, References(doc.Database, "A2DPI")[0]));
            }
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
            var output = Host.Capture(() => Utils.InsertBlockFromFile("A2DPI", Library("Нет.dwg")));
            Assert.Contains("вставить блок A2DPI не возможно", output);
            Assert.Null(Utils.CheckBlockInModel("A2DPI"));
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
            var blockDelete = BlocksDelete.GetBlocksDeletes().Where(x => x.Name == "OLD").ToList();
            var m = Utils.CheckBlockInModel("ATI");
            if (m != null) Utils.RenameBlockTableRecord(m);
            Utils.InsertBlockFromFile("ATI", Library("Detectors.dwg"));
            m = Utils.CheckBlockInModel("ATI");
            foreach (var item in blockDelete) Utils.AddBlockModel(m, item.BlockRef);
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
        public static DBObject Target(this ObjectId id)
        {
            return id.Database.TransactionManager.GetObject(id, OpenMode.ForRead, false);
        }
    }
}
