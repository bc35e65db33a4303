/*
 * Keeps one shared AutoCAD palette set and returns it. It builds the palette set on first use or
 * after it has been disposed, and shows it again when hidden. Each time it is built or shown
 * again, it takes its size from the saved PaletteSize setting.
 */
using System.Drawing;
using System.Reflection;
using Autodesk.AutoCAD.Windows;
using syvavel.Properties;

namespace syvavel.App
{
    internal class DRAREREXPaletteSet
    {
        /// <summary>
        /// Shared by all callers, and null until the first call to CreatePaletteSet.
        /// </summary>
        public static PaletteSet drarerex_paletteset = null;

        public static PaletteSet CreatePaletteSet(string psname)
        {
             Size size = Settings.Default.PaletteSize;
            // psname is used only when a new palette set is built here. MinimumSize is a fifth of
            // the saved size, so a saved size of 500x1000 gives 100x200.
            if (null == drarerex_paletteset || drarerex_paletteset.IsDisposed)
            {
                // create paletteSet only if necessary
                drarerex_paletteset = new PaletteSet(psname)
                {
                    Style =
                    PaletteSetStyles.ShowTabForSingle | PaletteSetStyles.ShowPropertiesMenu |
                    PaletteSetStyles.ShowAutoHideButton
                    | PaletteSetStyles.ShowCloseButton | PaletteSetStyles.Snappable | PaletteSetStyles.SingleColDock,

                    MinimumSize = new Size(size.Width / 5, size.Height / 5),
                    Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location)
                };

                drarerex_paletteset.Visible = true;
                drarerex_paletteset.Size = size;
            }
            else
            {
                // A palette set that is already visible keeps the size the user gave it. Only a
                // hidden one is reset to the saved size.
                if (!drarerex_paletteset.Visible)
                {
                    drarerex_paletteset.Visible = true;
                    drarerex_paletteset.Size = size;
                }
            }
            return drarerex_paletteset;
        }
    }
}
