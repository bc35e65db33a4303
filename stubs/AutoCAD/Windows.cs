// Stand-in for AutoCAD's palettes, tray and ribbon, written from this project's calls. Not
// AutoCAD: nothing is drawn here. These classes keep what is set on them and raise their events
// when the host would; what the project fills with WPF values is typed object, so that they load
// under Mono. See README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        NameEditable = 1, ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, Snappable = 32,
        ShowTabForSingle = 64, UsePaletteNameAsTitleForSingle = 128, SingleRowDock = 512, SingleColDock = 4096
    }

    public enum DockSides { None = 0, Left = 4096, Right = 8192, Top = 16384, Bottom = 32768 }
    public enum StateEventIndex { Show = 0, Hide = 1, ThemeChange = 2 }
    public enum IconType { None = 0, Information = 1, Warning = 2, Critical = 3 }
    public enum TrayItemBubbleWindowCloseReason { FailedToCreate = 0, NoIcons = 1, TimedOut = 2, ClosedByUser = 3, HyperlinkClicked = 4, DocumentDeactivated = 5 }

    public class PaletteSetSizeEventArgs : EventArgs
    {
        public PaletteSetSizeEventArgs(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    public class PaletteSetStateEventArgs : EventArgs
    {
        public PaletteSetStateEventArgs(StateEventIndex newState) { NewState = newState; }
        public StateEventIndex NewState { get; }
    }

    public class Palette
    {
        internal Palette(string name, object content) { Name = name; Content = content; }
        public string Name { get; set; }
        public object Content { get; }
    }

    public class PaletteSet : DisposableWrapper, IEnumerable
    {
        private readonly List<Palette> palettes = new List<Palette>();
        private Size size;
        private bool visible;
        private double width, height;

        public PaletteSet(string name) { Name = name; }

        public string Name { get; set; }
        public PaletteSetStyles Style { get; set; }
        public Size MinimumSize { get; set; }
        public Icon Icon { get; set; }
        public DockSides Dock { get; set; } = DockSides.None;
        public int ActiveIndex { get; private set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value) return;
                visible = value;
                StateChanged?.Invoke(this, new PaletteSetStateEventArgs(value ? StateEventIndex.Show : StateEventIndex.Hide));
            }
        }

        public Size Size
        {
            get { return size; }
            set
            {
                size = value;
                width = value.Width;
                height = value.Height;
                SizeChanged?.Invoke(this, new PaletteSetSizeEventArgs(value.Width, value.Height));
            }
        }

        /// <summary>The size in device-independent units (a WPF Size, built when asked for).</summary>
        public System.Windows.Size DeviceIndependentSize
        {
            get { return new System.Windows.Size(width, height); }
            set { width = value.Width; height = value.Height; size = new Size((int)width, (int)height); }
        }

        public event EventHandler<PaletteSetSizeEventArgs> SizeChanged;
        public event EventHandler<PaletteSetStateEventArgs> StateChanged;

        /// <summary>Adds a palette whose content is a WPF control.</summary>
        public Palette AddVisual(string name, object control, bool resizeContentToPaletteSize)
        {
            // The resize flag is ignored and only the name and content are kept; in AutoCAD the
            // flag decides whether the content is resized to fit the palette set.
            var palette = new Palette(name, control);
            palettes.Add(palette);
            return palette;
        }

        public void Activate(int index)
        {
            if (index < 0 || index >= palettes.Count) throw new ArgumentOutOfRangeException(nameof(index));
            ActiveIndex = index;
        }

        public IEnumerator GetEnumerator() { return palettes.GetEnumerator(); }
    }

    public class TrayItemBubbleWindowClosedEventArgs : EventArgs
    {
        public TrayItemBubbleWindowClosedEventArgs(TrayItemBubbleWindowCloseReason reason) { CloseReason = reason; }
        public TrayItemBubbleWindowCloseReason CloseReason { get; }
    }

    public delegate void TrayItemBubbleWindowClosedEventHandler(object sender, TrayItemBubbleWindowClosedEventArgs e);

    public class TrayItemBubbleWindow : DisposableWrapper
    {
        public IconType IconType { get; set; }
        public string Title { get; set; } = "";
        public string Text { get; set; } = "";
        public string Text2 { get; set; } = "";
        public string HyperText { get; set; } = "";
        public string HyperLink { get; set; } = "";

        public event TrayItemBubbleWindowClosedEventHandler Closed;

        /// <summary>Closes the notice, as the user or its time-out would.</summary>
        public void Close(TrayItemBubbleWindowCloseReason reason)
        {
            Closed?.Invoke(this, new TrayItemBubbleWindowClosedEventArgs(reason));
        }
    }

    public class TrayItem : DisposableWrapper
    {
        public Icon Icon { get; set; }
        public string ToolTipText { get; set; } = "";
        public bool Visible { get; set; }
        public bool Enabled { get; set; }

        /// <summary>The notice shown last; it is written to standard output.</summary>
        public TrayItemBubbleWindow Bubble { get; private set; }

        public void ShowBubbleWindow(TrayItemBubbleWindow bubble)
        {
            Bubble = bubble;
            // Prints the title and text, with Text2 only when it is not empty, to standard output
            // instead of showing a balloon at the tray icon as AutoCAD does; the link fields are
            // not printed.
            Console.WriteLine("[" + bubble.Title + "] " + bubble.Text + (string.IsNullOrEmpty(bubble.Text2) ? "" : " " + bubble.Text2));
        }
    }

    public class TrayItemCollection : Collection<TrayItem> { }
}

namespace Autodesk.Private.Windows
{
    public enum RibbonListButtonStyle { Regular = 0, SplitWithMenu = 1, Split = 2 }
}

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Standard = 0, Large = 1 }

    [Flags]
    public enum RibbonItemResizeStyles { NoResize = 0, ResizeWidth = 1, HideText = 2, Collapse = 4 }

    public enum RibbonSplitButtonListStyle { List = 0, Icon = 1, Descriptive = 2 }

    public class RibbonItemEventArgs : EventArgs
    {
        public RibbonItemEventArgs(RibbonItem item) { Item = item; }
        public RibbonItem Item { get; }
    }

    public class RibbonPropertyChangedEventArgs : EventArgs
    {
        public RibbonPropertyChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public static class ComponentManager
    {
        /// <summary>The host's ribbon; null until the host has one.</summary>
        public static RibbonControl Ribbon { get; set; }

        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;

        /// <summary>What the host does as each ribbon item initializes.</summary>
        public static void OnItemInitialized(RibbonItem item) { ItemInitialized?.Invoke(null, new RibbonItemEventArgs(item)); }
    }

    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
        /// <summary>
        /// Does nothing here, whereas AutoCAD's ribbon control is a WPF element, on which this call
        /// runs a layout pass.
        /// </summary>
        public void UpdateLayout() { }
    }

    public class RibbonTab
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
        public RibbonCommandItem DialogLauncher { get; set; }
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public string Command { get; set; }
        public bool IsHelpEnabled { get; set; }
        public Uri HelpSource { get; set; }
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public RibbonItemSize Size { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowText { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
        public object ToolTip { get; set; }
        public RibbonItemResizeStyles ResizeStyle { get; set; }
    }

    public class RibbonCommandItem : RibbonItem
    {
        public System.Windows.Input.ICommand CommandHandler { get; set; }
        public object CommandParameter { get; set; }
    }

    public class RibbonButton : RibbonCommandItem
    {
        public object Orientation { get; set; }
    }

    public class RibbonListButton : RibbonButton
    {
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
        public Autodesk.Private.Windows.RibbonListButtonStyle ListButtonStyle { get; set; }
    }

    public class RibbonSplitButton : RibbonListButton
    {
        private RibbonItem current;

        public RibbonSplitButtonListStyle ListStyle { get; set; }
        public bool IsSplit { get; set; } = true;

        /// <summary>The item on the button's face; a change raises CurrentChanged.</summary>
        public RibbonItem Current
        {
            get { return current; }
            set
            {
                if (ReferenceEquals(current, value)) return;
                var old = current;
                current = value;
                CurrentChanged?.Invoke(this, new RibbonPropertyChangedEventArgs(old, value));
            }
        }

        public event EventHandler<RibbonPropertyChangedEventArgs> CurrentChanged;
    }
}
