/*
 * Exercises the cable journal and equipment specification jobs end to end. Each test builds
 * numbered floor drawings, saves them in a temporary folder and collects their devices and cables
 * into BuildingCableMagazine's static collections. It then fills a copied template drawing and
 * reads that file back as a side database to check its tables cell by cell. Collection runs before
 * filling because the fill jobs work from what was collected. Temporary folders and changed
 * settings are removed or restored in finally blocks.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using syvavel.Entity;
using syvavel.Helpers;
using Xunit;

namespace syvavel.Tests
{
    public class JournalAndSpecificationTests
    {
        /// <summary>
        /// The full cable designation; the journal shows the mark and the cross-section as two
        /// cells, split at the space.
        /// </summary>
        private const string Cable = "КПСнг(А)-FRLS 1x2x0,5";

        /// <summary>A floor drawing as numbering leaves it: a one-loop panel, devices on the loop, the cable.</summary>
        private static string NumberedFloor(string dir, string name, int devices, string deviceVisibility = "УГО дымового извещателя А2ДПИ")
        {
            // The new drawing stays the active document after saving, which
            // IntersectionPointWithoutSeparatorIsLeftUnset relies on.
            var doc = Host.NewDrawing();
            var lib = Host.Bin + "\\Resources\\NorvexBlocks\\";
            Utils.InsertBlockFromFile("KA2", lib + "RS485.dwg");
            Utils.InsertBlockFromFile("A2DPI", lib + "Detectors.dwg");
            var d = new DrawingBuilder(doc.Database);
            var panel = d.Insert(Utils.CheckBlockInModel("KA2").ObjectId, 0, 0, "УГО сетевого контроллера КА2", "КА2-1");
            AutoCAD_API.AddXdata(panel, "ITVnumberofloops", "1");
            AutoCAD_API.AddXdata(panel, "ITVloopnumber", "АШ1.1");
            for (int i = 1; i <= devices; i++)
            {
                // Device i sits at x = 1000·i with intersection point "(1000·i − 3);0" and number
                // i in loop АШ1.1; for example, device 2 sits at 2000 with "1997;0".
                var dev = d.Insert(Utils.CheckBlockInModel("A2DPI").ObjectId, 1000 * i, 0, deviceVisibility, "А2ДПИ 1." + i);
                AutoCAD_API.AddXdata(dev, "ITVloopnumber", "АШ1.1");
                AutoCAD_API.AddXdata(dev, "ITVintersectionpoint", (1000 * i - 3) + ";0");
                AutoCAD_API.AddXdata(dev, "ITVnumberinloop", i.ToString());
            }
            // One straight cable from x = 5 to x = 20005, 20000 drawing units long, carrying the
            // loop number and the cable xdata the journal reads.
            var line = d.Cable("Шлейф", new double[] { 5, 0, 20005, 0 });
            AutoCAD_API.AddXdata(line, "ITVloopnumber", "АШ1.1");
            AutoCAD_API.AddXdata(line, "ITVtitlecable", "Кабель огнестойкий для адресного шлейфа");
            AutoCAD_API.AddXdata(line, "ITVmarkcable", Cable);
            AutoCAD_API.AddXdata(line, "ITVmanufacturercable", "ООО Кабельный завод");
            var path = Path.Combine(dir, name + ".dwg");
            doc.Database.SaveAs(path, DwgVersion.Current);
            return path;
        }

        private static void Collect(params string[] drawings)
        {
            // as the palettes' btnOK_Click
            BuildingCableMagazine.equipmentsStatements.Clear();
            BuildingCableMagazine.cablesLoopForStatements.Clear();
            foreach (var file in drawings)
            {
                Assert.True(BuildingCableMagazine.CollectionOfBlocksAndlinesFromDrawing(
                    new DrawingsForProcessing { NameDrawing = Path.GetFileNameWithoutExtension(file), FullPath = file }));
            }
        }

        private static Table[] Tables(Database db)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // Tables come back in model-space order; the tests take the first as the schedule
                // or specification and the second as the summary.
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().ToArray();
            }
        }

        private static Database Read(string path)
        {
            // An empty side database with no document is filled from the saved file, so the result
            // is checked as it was written to disk.
            var db = new Database(false, true);
            db.ReadDwgFile(path, FileShare.Read, true, "");
            return db;
        }

        [Fact]
        public void CableJournalIsFilledTrimmedAndSaved()
        {
            var dir = Host.TempDir();
            // The job changes CurrentStock, so the old value is restored and saved in finally.
            var stock = Properties.Settings.Default.CurrentStock;
            try
            {
                Collect(NumberedFloor(dir, "Этаж 1", 2));
                var journal = Path.Combine(dir, "Кабельный журнал.dwg");
                File.Copy(Host.Bin + "\\Resources\\Templates\\CableMagazine (template).dwg", journal);
                BuildingCableMagazine.CableMagazineFilling(journal, new CableMagazineSetup(null, null, null, "10"));

                var db = Read(journal);
                var tables = Tables(db);
                var schedule = tables[0];
                Assert.Equal(1, schedule.Rows.Count);
                Assert.Equal("АШ1.1", schedule.Cells[0, 0].TextString);
                Assert.Equal("КА2 IP20 номер - КА2-1", schedule.Cells[0, 1].TextString);
                Assert.Equal("КПСнг(А)-FRLS", schedule.Cells[0, 4].TextString);
                Assert.Equal("1x2x0,5", schedule.Cells[0, 5].TextString);
                // 20 m of cable, 0.8 m for each of 3 gaps, 3 m at the panel: 25.4, up to 26, +2 %: 27
                Assert.Equal("27", schedule.Cells[0, 6].TextString);
                var summary = tables[1];
                Assert.Equal(4, summary.Rows.Count);
                Assert.Equal("Запас 10%, м", summary.Cells[1, 4].TextString);
                // The stock row: 10 % of 27 metres is 2.7, shown as 3, and 27 + 3 gives the total
                // of 30.
                Assert.Equal(new[] { "1", "КПСнг(А)-FRLS", "1x2x0,5", "27", "3", "30" },
                    Enumerable.Range(0, 6).Select(c => summary.Cells[3, c].TextString));
                // The trimmed journal is left with two entries in its layout dictionary.
                Assert.Equal(2, ((DBDictionary)db.LayoutDictionaryId.Target()).Count);
                // The stock passed as "10" in the setup is stored as the current setting.
                Assert.Equal(10, Properties.Settings.Default.CurrentStock);
            }
            finally
            {
                Properties.Settings.Default.CurrentStock = stock;
                Properties.Settings.Default.Save();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SpecificationHasARowPerMarkWithBasesAndMaterials()
        {
            var dir = Host.TempDir();
            try
            {
                // Floor 1 has three plain detectors and floor 2 has two on a suspended ceiling;
                // each floor has one panel.
                Collect(NumberedFloor(dir, "Этаж 1", 3), NumberedFloor(dir, "Этаж 2", 2, "УГО дымового извещателя А2ДПИ (на подвесном потолке)"));
                var spec = Path.Combine(dir, "Спецификация.dwg");
                File.Copy(Host.Bin + "\\Resources\\Templates\\Specification (template).dwg", spec);
                BuildingEquipmentSpecification.SetEquipmentSpecification(spec, new EquipmentSpecificationSetup("10", "Да"));

                var table = Tables(Read(spec))[0];
                var rows = Enumerable.Range(0, table.Rows.Count).Select(r => Enumerable.Range(0, 9).Select(c => table.Cells[r, c].TextString).ToArray()).ToList();
                // Rows are matched by the name in column 2 or column 1; the detector count of 5 is
                // 3 + 2 across both floors.
                var detector = rows.Single(r => r[2] == "А2ДПИ");
                Assert.Equal("5", detector[6]);
                Assert.Equal("ЗИП 1", detector[8]);
                Assert.Equal("2", rows.Single(r => r[1] == "КА2 IP20" || r[2] == "КА2 IP20")[6]);
                // Only floor 1's three detectors get a base, and only floor 2's two ceiling
                // detectors get a mounting kit, so the accessory counts follow the detectors'
                // visibility.
                Assert.Equal("3", rows.Single(r => r[2] == "База А2ДПИ")[6]);
                Assert.Equal("2", rows.Single(r => r[1].StartsWith("Монтажный комплект для крепления А2ДПИ"))[6]);
                Assert.Contains(rows, r => r[1].Contains("Материалы"));
                // The cable row is measured in metres, in column 5.
                Assert.Equal("м", rows.Single(r => r[2] == Cable)[5]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void IntersectionPointWithoutSeparatorIsLeftUnset()
        {
            var dir = Host.TempDir();
            try
            {
                var path = NumberedFloor(dir, "Этаж 1", 1);
                var db = Application.DocumentManager.MdiActiveDocument.Database;
                // Finds the single device numbered 1 in its loop in the still-active drawing.
                var device = Host.Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(db)).Cast<ObjectId>()
                    .Single(id => AutoCAD_API.GetXData(id, "ITVnumberinloop") == "1");
                // This value has no ';' separator. The drawing is saved again so that collection,
                // which reads the file, sees it.
                AutoCAD_API.AddXdata(device, "ITVintersectionpoint", "997");
                db.SaveAs(path, DwgVersion.Current);
                Collect(path);
                Assert.Contains(BuildingCableMagazine.equipmentsStatements["Этаж 1"], x => x.Mark == "А2ДПИ" && x.IntersectionPoint == null);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MissingDrawingIsReportedAndNotCollected()
        {
            Host.NewDrawing();
            BuildingCableMagazine.equipmentsStatements.Clear();
            // The path in the temporary folder is never created, so collection returns false,
            // prints the message and adds nothing.
            var output = Host.Capture(() => Assert.False(BuildingCableMagazine.CollectionOfBlocksAndlinesFromDrawing(
                new DrawingsForProcessing { NameDrawing = "нет", FullPath = Path.Combine(Path.GetTempPath(), "нет.dwg") })));
            Assert.Contains("Файл удален", output);
            Assert.Empty(BuildingCableMagazine.equipmentsStatements);
        }
    }
}
