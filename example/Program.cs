// The example that starts the plug-in here. It does AutoCAD's part for one click on the ribbon's
// sheet button: opens the drawing given (or starts a new one) as the active document, executes
// RibbonCommandHandlerlayoutAdd with a RibbonButton, whose prompts read the typed answers from
// standard input, saves the drawing to the path given and lists its sheets.
//
//   mono example.exe [drawing|-] output.dwg
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using syvavel.Command;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: example.exe [drawing|-] output.dwg");
                return 2;
            }
            var docs = Application.DocumentManager;
            var doc = args[0] == "-" ? docs.Add("") : docs.Open(args[0]);

            new RibbonCommandHandlerlayoutAdd().Execute(new RibbonButton { Name = "Лист", Text = "Лист" });

            doc.Database.SaveAs(args[1], DwgVersion.Current);
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var dict = (DBDictionary)tr.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead);
                var sheets = dict.Select(e => (Layout)tr.GetObject(e.Value, OpenMode.ForRead)).OrderBy(l => l.TabOrder);
                Console.WriteLine();
                foreach (var sheet in sheets) Console.WriteLine(sheet.TabOrder + "\t" + sheet.LayoutName);
            }
            return 0;
        }
    }
}
