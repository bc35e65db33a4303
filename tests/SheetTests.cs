/*
 * Runs the layout commands in a new drawing, with prompt answers queued in advance by Host.Type,
 * and checks the layout names that ITVlayout.ListLocalLayout returns.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using syvavel.Command;
using syvavel.Utilits;
using Xunit;

namespace syvavel.Tests
{
    public class SheetTests
    {
        private static string[] Sheets() { return ITVlayout.ListLocalLayout().ToArray(); }

        [Fact]
        public void SheetButtonImportsAFrameSheetTwice()
        {
            var doc = Host.NewDrawing();
            // Two answers for each of the two button runs: a menu item, then a sheet name. "a4"
            // and "A4" both give a layout named A4, and the second one is suffixed "(1)" because
            // the name is already taken.
            Host.Type("1.Новый-Ф3", "a4", "1.Новый-Ф3", "A4");
            new RibbonCommandHandlerlayoutAdd().Execute(new RibbonButton());
            new RibbonCommandHandlerlayoutAdd().Execute(new RibbonButton());

            Assert.Equal(new[] { "Layout1", "Layout2", "A4", "A4(1)" }, Sheets());
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var dict = (DBDictionary)tr.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead);
                var sheet = (Layout)tr.GetObject(dict.GetAt("A4(1)"), OpenMode.ForRead);
                // The imported sheet keeps the "A4" plot settings, which are also stored in the
                // drawing, and its block holds a polyline frame and text.
                Assert.Equal("A4", sheet.PlotSettingsName);
                var frame = ((BlockTableRecord)tr.GetObject(sheet.BlockTableRecordId, OpenMode.ForRead)).Cast<ObjectId>();
                Assert.Contains(frame, id => id.ObjectClass.DxfName == "LWPOLYLINE");
                Assert.Contains(frame, id => id.ObjectClass.DxfName == "TEXT");
                Assert.True(((DBDictionary)tr.GetObject(doc.Database.PlotSettingsDictionaryId, OpenMode.ForRead)).Contains("A4"));
            }
            // The current tab stays on Model after the imports.
            Assert.Equal("Model", Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CTAB"));
        }

        [Fact]
        public void ItvlayoutCommandOffersTheF6Sheets()
        {
            Host.NewDrawing();
            Host.Type("2.Новый-Ф6", "A3X3");
            // The captured prompt text lists the four F6 sheets. The answer "A3X3" produces a
            // layout named "A3x3".
            var output = Host.Capture(ITVlayout.AddLayout);
            Assert.Contains("A2/A3/A3X3/A4", output);
            Assert.Contains("A3x3", Sheets());
        }

        [Fact]
        public void ExistingSheetIsClonedThreeTimes()
        {
            Host.NewDrawing();
            // Cloning Layout2 three times numbers the copies (1) to (3).
            Host.Type("3.Клонировать", "Layout2", "3");
            ITVlayout.AddLayout();
            Assert.Equal(new[] { "Layout1", "Layout2", "Layout2(1)", "Layout2(2)", "Layout2(3)" }, Sheets());
        }

        [Fact]
        public void CancelledPromptLeavesTheDrawingUnchanged()
        {
            var doc = Host.NewDrawing();
            // The first run gets no answer for the clone count, and the second run gets no answers
            // at all. Neither run adds a layout.
            Host.Type("3.Клонировать", "Layout1");
            ITVlayout.AddLayout();
            Host.Type();
            ITVlayout.AddLayout();
            Assert.Equal(new[] { "Layout1", "Layout2" }, Sheets());
        }
    }
}
