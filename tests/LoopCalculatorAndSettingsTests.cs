/*
 * Tests the loop calculator's cable assignment, polyline selection and global settings against a
 * live drawing. Cables come from SQL, and polylines are picked either by typed handles or from the
 * pickfirst set. Apply writes the chosen cable's five xdata keys onto each selected line. The
 * settings test saves and reloads Properties.Settings and restores the old values afterwards.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using syvavel.Helpers;
using Xunit;

namespace syvavel.Tests
{
    public class LoopCalculatorAndSettingsTests
    {
        /// <summary>
        /// The five xdata applications that describe a line's cable.
        /// </summary>
        private static readonly string[] Keys = { "ITVtitlecable", "ITVmarkcable", "ITVnumberofcorescable", "ITVconductorareacable", "ITVmanufacturercable" };

        /// <summary>LoopCalculatorForm.btnOK_Click's writing of the chosen cable on each line.</summary>
        private static void Apply(Polyline line, Entity.CableLoopDB cable)
        {
            // All five keys are removed first, so a second assignment replaces the first instead
            // of adding to it.
            foreach (var key in Keys) AutoCAD_API.RemoveXdata(line.ObjectId, key);
            AutoCAD_API.AddXdata(line.ObjectId, "ITVtitlecable", cable.TITLE);
            AutoCAD_API.AddXdata(line.ObjectId, "ITVmarkcable", cable.MARK);
            AutoCAD_API.AddXdata(line.ObjectId, "ITVnumberofcorescable", cable.NUMBEROFCORES.ToString());
            AutoCAD_API.AddXdata(line.ObjectId, "ITVconductorareacable", cable.CONDUCTORAREA.ToString());
            AutoCAD_API.AddXdata(line.ObjectId, "ITVmanufacturercable", cable.MANUFACTURER);
        }

        [Fact]
        public void ChosenCableIsWrittenOnTheSelectedPolylines()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var a = d.Cable("Шлейф", new double[] { 0, 0, 10, 0 });
            var b = d.Cable("Шлейф", new double[] { 0, 5, 10, 5 });
            var block = d.Block("X", new[] { "x" });
            var br = d.Insert(block, 0, 0, "x");

            // the groups and their cables, matched by CODE as cbGroup_SelectionChanged does
            var group = SQL.GetDecodingGroups().First();
            var cables = SQL.GetCableLoops().Where(x => x.GROUP == group.CODE).ToList();
            // At least two cables are needed because the test gives a second cable to one of the
            // lines.
            Assert.True(cables.Count >= 2);

            // The handles are typed on one line, separated by spaces; the block reference among
            // them is dropped, leaving the two polylines.
            Host.Type(a.Handle + " " + b.Handle + " " + br.Handle);
            var lines = AutoCAD_API.SelectionItemLine();
            Assert.Equal(2, lines.Count);
            Assert.Equal(DocumentLockMode.NotLocked, doc.LockMode());
            foreach (var line in lines) Apply(line, cables[0]);
            // Both lines get cables[0], then only the first gets cables[1], so a ends with
            // cables[1] and b keeps cables[0].
            foreach (var line in lines.Take(1)) Apply(line, cables[1]);

            Assert.Equal(cables[1].MARK, AutoCAD_API.GetXData(a, "ITVmarkcable"));
            Assert.Equal(cables[0].MARK, AutoCAD_API.GetXData(b, "ITVmarkcable"));
            Assert.Equal(cables[1].CONDUCTORAREA.ToString(), AutoCAD_API.GetXData(a, "ITVconductorareacable"));
            // the five keys, each once, replace the cable given before
            Assert.Equal(Keys.Length, Host.Open<Polyline>(a).XData.AsArray().Count(v => v.TypeCode == 1001));
        }

        [Fact]
        public void SelectionWithoutPolylinesSaysSo()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var br = d.Insert(d.Block("X", new[] { "x" }), 0, 0, "x");
            // Only a block reference is selected, so the result is empty and a message is printed.
            Host.Type(br.Handle.ToString());
            var output = Host.Capture(() => Assert.Empty(AutoCAD_API.SelectionItemLine()));
            Assert.Contains("Не выбрано не одной полилинии", output);
            // No answers at all, which the selection also treats as empty.
            Host.Type();
            Assert.Empty(AutoCAD_API.SelectionItemLine());
        }

        [Fact]
        public void PickfirstPolylinesAreCountedAtLoad()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var a = d.Cable("Шлейф", new double[] { 0, 0, 10, 0 });
            var br = d.Insert(d.Block("X", new[] { "x" }), 0, 0, "x");
            // With no pickfirst set, nothing is returned. After a polyline and a reference are set
            // as the implied selection, only the polyline comes back.
            Assert.Empty(AutoCAD_API.GetSelectionItemLine());
            doc.Editor.SetImpliedSelection(new[] { a, br });
            Assert.Equal(a, Assert.Single(AutoCAD_API.GetSelectionItemLine()).ObjectId);
            Assert.Equal(DocumentLockMode.NotLocked, doc.LockMode());
        }

        [Fact]
        public void SettingsListTheLayersAndAreSaved()
        {
            var doc = Host.NewDrawing();
            // The polyline is put on the layer before the layer record exists; the list then holds
            // 0 and the new layer, in that order.
            new DrawingBuilder(doc.Database).Cable("Шлейф АПС", new double[] { 0, 0, 1, 1 });
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var lt = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForWrite);
                lt.Add(new LayerTableRecord { Name = "Шлейф АПС" });
                tr.Commit();
            }
            Assert.Equal(new[] { "0", "Шлейф АПС" }, AutoCAD_API.GetLayersModel());

            var settings = Properties.Settings.Default;
            var layer = settings.NameLoopLayer;
            var scale = settings.DefaultScale;
            try
            {
                // as GlobalSettings_Unload
                settings.DefaultScale = "1:200";
                settings.NameLoopLayer = "Шлейф АПС";
                // Save followed by Reload shows the values come back from storage, not from
                // memory.
                settings.Save();
                settings.Reload();
                Assert.Equal("1:200", settings.DefaultScale);
                Assert.Equal("Шлейф АПС", settings.NameLoopLayer);
            }
            finally
            {
                // The old values are restored and saved so that later tests see them.
                settings.NameLoopLayer = layer;
                settings.DefaultScale = scale;
                settings.Save();
            }
        }
    }
}
