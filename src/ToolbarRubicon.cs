/*
 * Builds and maintains a custom AutoCAD ribbon tab and opens the plugin's dockable palettes.
 * Initialize hooks the ribbon and system-variable events; once the ribbon exists, BuildRibbonTab
 * creates the tab, with a brand split button whose choice is saved in settings and restored on the
 * next load. Theme changes swap each brand button between two icon sets, and workspace changes
 * rebuild the tab if it is gone. Five commands share one palette set held in a static field: each
 * adds its own control once and then selects its tab by name. A one-shot erase handler warns that
 * automatic numbering needs refreshing after a drawing changes.
 */
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using AcadApp = Autodesk.AutoCAD.ApplicationServices;
using ADB = Autodesk.AutoCAD.DatabaseServices;

// Псевдоним для доступа к системной палитре
using dxApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Match = System.Text.RegularExpressions.Match;

namespace syvavel
{
    /// <summary>
    /// Implements IExtensionApplication, so AutoCAD calls Initialize when the assembly loads and
    /// Terminate when it unloads.
    /// </summary>
    public class ToolbarRubicon : IExtensionApplication
    {
        /// <summary>
        /// Shared by all five palette commands, and each of them reassigns it with
        /// CreatePaletteSet's result. OnClosed hides whatever set it points to at that moment.
        /// </summary>
        public static PaletteSet newPaletteset = null;
        /* Палитра авто нумерации ОПС */
        public static AutomaticLoopNumberingForms DRAREREXPaletteAutoNum = null;
        /* Палитра калькулятора лупы */
        public static App.LoopCalculatorForm DRAREREXPaletteCalc = null;
        /* Палитра кабельного журнала */
        public static CableMagazine DRAREREXPaletteCableMagazine = null; 
        /* Палитра замена блоков*/
        public static ReplacingBlocksWithTheRightBlocks DRAREREXPaletteReplacingBlocks = null;
        /* Родительский класс Лупы */
        private List<Entity.ControlPanel> controlPanels = new List<Entity.ControlPanel>();
        /* Родительский класс полилиний */
        private List<Entity.PolylinesAndVertices> polylinesModel = new List<Entity.PolylinesAndVertices>();
        /* Палитра спецификации оборудования */
        public static EquipmentSpecification DRAREREXPaletteEquipmentSpecification = null;

        public ADB.AttributeReference refArt;
        /// <summary>
        /// Assigned only by CreateRibbonTab. OnCurrentChanged and CreatePanelBrendRubicon add and
        /// remove brand panels through it, so it must be set before a brand is switched.
        /// </summary>
        private RibbonTab MainPanelDRAREREX;
        /// <summary>
        /// Theme value the icons were last drawn for. CreateRibbonTab and the COLORTHEME branch
        /// update it, and the COLORTHEME branch compares against it to skip work when the value has
        /// not changed.
        /// </summary>
        private int CurrentTheme;
        /// <summary>
        /// Keeps the exact panel instances that were added, because RibbonPanelCollection.Remove
        /// needs those same objects to take them off the tab again.
        /// </summary>
        private List<RibbonPanel> panelsRubicon;

        /* Запуск программы */
        public void Initialize()
        {
            // Listens for every system-variable change. The handler acts only on WSCURRENT, which
            // rebuilds the tab, and COLORTHEME, which swaps the icons.
            AcadApp.Core.Application.SystemVariableChanged += new AcadApp.SystemVariableChangedEventHandler(acadApp_ChangedThemeInterface);
            // The ribbon may not exist yet when the assembly loads, so the tab is built from
            // ItemInitialized rather than directly here.
            ComponentManager.ItemInitialized += new EventHandler<RibbonItemEventArgs>(ComponentManager_ItemInitialized);
            // Loads the current project so that CreateRibbonTab can read ProjectCurrent when it
            // decides whether to show the no-active-project notification.
            DataConnection.ProjectConnection.Instance.GetProjectCurrent();
        }

        /* Закрытие программы */
        public void Terminate() { }

        /// <summary>
        /// Hooked to BeginDocumentClose by the palette commands. It only hides the set, and the
        /// static control fields keep their instances, so a later command shows the same controls
        /// again.
        /// </summary>
        private static void OnClosed(object sender, EventArgs e)
        {
            if (newPaletteset != null)
            {
                newPaletteset.Visible = false;  //Закрывает PaletteSet
            }
        }

        /// <summary>
        /// May run several times while ribbon items initialize, and each run calls BuildRibbonTab
        /// until the ribbon is there.
        /// </summary>
        private void ComponentManager_ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            // BuildRibbonTab checks for an existing tab by Id and Title first, so a repeated call
            // does not add a second "DRAREREX Group" tab.
            BuildRibbonTab();
            // Unsubscribes once the ribbon exists, so the tab is built once at startup; later
            // rebuilds come only from the WSCURRENT change in the system-variable handler.
            if (ComponentManager.Ribbon != null)
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
        }

        /* При смене темы устанавливает иконки Брендов */
        private void acadApp_ChangedThemeInterface(object sender, AcadApp.SystemVariableChangedEventArgs e)
        {
            /* При смене рабочего пространства, перестраивает Панель "DRAREREX Group" */
            if (e.Name.Equals("WSCURRENT"))
                BuildRibbonTab();

            // When the theme changes, brand icons switch between the plain resources (theme 0) and
            // the _2 resources (any other value). Nothing happens if the ribbon is missing or the
            // theme equals CurrentTheme.
            if(e.Name == "COLORTHEME")
            {
                var Ribbon = ComponentManager.Ribbon;
                int newTheme = GetColorTheme();

                if (Ribbon != null)
                {
                    if (newTheme != CurrentTheme)
                    {
                        // The lookup uses the same Id that CreateRibbonTab assigns; without the tab
                        // there are no icons to update.
                        RibbonTab rt = Ribbon.Tabs.FirstOrDefault(x => x.Id == "DRAREREXGroupToolbar_ID");
                        if (rt == null) return;
                        foreach (var panel in rt.Panels)
                        {
                            // Only panels whose first source item is a split button are examined,
                            // and the title switch narrows that to the products panel.
                            // CurrentTheme is refreshed inside this branch, so it updates only
                            // when such a panel exists.
                            if (panel.Source.Items[0] is RibbonSplitButton sb)
                            {
                                switch (panel.Source.Title)
                                {
                                    /* Элементы отвечающие за Продукты */
                                    case "Продукты":
                                        // Each brand button is matched by the Name given to it in
                                        // CreateRibbonTab, so a renamed button keeps its old
                                        // icons. Names with no case here are left as they are.
                                        foreach (var brand in sb.Items)
                                        {
                                            switch (brand.Name)
                                            {
                                                /* Продукция DRAREREX */
                                                case "DRAREREX Group":
                                                    brand.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ? 
                                                        Properties.Resource.DRAREREX_32x32 : 
                                                        Properties.Resource.DRAREREX_32x32_2);
                                                    brand.Image = Helpers.Utils.GetBitmap(newTheme == 0 ? 
                                                        Properties.Resource.DRAREREX_16x16 : 
                                                        Properties.Resource.DRAREREX_16x16_2);
                                                    break;
                                                /* Продукция Рубикон*/
                                                case "Рубикон":
                                                    brand.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.Rubicon_32x32 :
                                                        Properties.Resource.Rubicon_32x32_2);
                                                    brand.Image = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.Rubicon_16x16 :
                                                        Properties.Resource.Rubicon_16x16_2);
                                                    break;
                                                /* Продукция ZENMEVIK*/
                                                case "ZENMEVIK":
                                                    brand.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.IP_32x32 :
                                                        Properties.Resource.IP_32x32_2);
                                                    brand.Image = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.IP_16x16 :
                                                        Properties.Resource.IP_16x16_2);
                                                    break;
                                                /* Продукция NorviVio*/
                                                case "NorviVio":
                                                    brand.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.Obvetix_32x32 :
                                                        Properties.Resource.Obvetix_32x32_2);
                                                    brand.Image = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.Obvetix_16x16 :
                                                        Properties.Resource.Obvetix_16x16_2);
                                                    break;
                                                /* Продукция Cyrovex*/
                                                case "Cyrovex":
                                                    brand.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.Cyrovex_32x32 :
                                                        Properties.Resource.Cyrovex_32x32_2);
                                                    brand.Image = Helpers.Utils.GetBitmap(newTheme == 0 ?
                                                        Properties.Resource.Cyrovex_16x16 :
                                                        Properties.Resource.Cyrovex_16x16_2);
                                                    break;
                                            }
                                        }
                                        break;
                                }
                                /* Это собственный метод класса*/
                                CurrentTheme = GetColorTheme();
                            }
                        }
                    }
                }
            }
        }
        /* Получение текущей темы */
        public static int GetColorTheme()
        {
            // Starts at 0. A value that does not parse as an integer, or any exception while
            // reading it, gives 1, so the fallback always selects the _2 icon set. For example,
            // "0" gives 0 and "1" gives 1.
            var theme = 0;
            try
            {
                var currentColorTheme = AcadApp.Core.Application.GetSystemVariable("COLORTHEME").ToString();
                if (int.TryParse(currentColorTheme, out var _theme))
                    theme = _theme;
                else
                    theme = 1;
            }
            catch
            {
                theme = 1;
                return theme;
            }
            return theme;
        }
        /// <summary>
        /// Raised when the user picks another brand in the split button. The brand button whose
        /// Name this switch checks adds its extra panels; any other brand removes the panels last
        /// added. The chosen Name is then saved as ActiveTab, so CreateRibbonTab restores it on the
        /// next load.
        /// </summary>
        private void OnCurrentChanged(object send, RibbonPropertyChangedEventArgs e)
        {
            RibbonButton newBrand = e.NewValue as RibbonButton;
            switch (newBrand.Name)
            {
                case "Рубикон":
                    CreatePanelBrendRubicon();
                    break;
                default:
                    // Removes the instances stored by the last CreatePanelBrendRubicon call. The
                    // list is not cleared afterwards, so a later removal repeats over the same
                    // instances.
                    if (panelsRubicon != null)
                    {
                        foreach (var panel in panelsRubicon)
                        {
                            MainPanelDRAREREX.Panels.Remove(panel);
                        }
                    }
                    break;
            }
            // Saving right away keeps the choice even if AutoCAD exits without unloading the
            // plugin cleanly.
            Properties.Settings.Default.ActiveTab = newBrand.Name;
            Properties.Settings.Default.Save();
        }

        /* Создаёт панель Рубикон */
        private void CreatePanelBrendRubicon()
        {
            // Replaces panelsRubicon with the list returned now, so a later removal in
            // OnCurrentChanged targets exactly these panels.
            panelsRubicon = Helpers.BrandedPanels.GetPanelesRubicon();
            foreach (var panel in panelsRubicon)
            {
                MainPanelDRAREREX.Panels.Add(panel);
            }
        }
        /* Событие изменения загруженного документа */
        public static void ChangeEvent()
        {
            // Arms the erase watcher on the active document's database. Because
            // OnDeleteBlocksFromDocument detaches itself after one qualifying erase, ChangeEvent
            // must be called again to watch for the next change.
            var doc = dxApp.DocumentManager.MdiActiveDocument;
            ADB.Database db = doc.Database;
            db.ObjectErased += new ADB.ObjectErasedEventHandler(OnDeleteBlocksFromDocument);
        }
        /* Действия при срабатывании события удаления блоков или объектов*/
        public static void OnDeleteBlocksFromDocument(object send, ADB.ObjectErasedEventArgs e)
        {
            // Erased circles are ignored and the handler stays attached, so only the erasure of
            // some other object triggers the warning.
            if (e.DBObject is ADB.Circle)
            {
                return;
            }
            // Tells the auto-numbering form that the drawing changed before the warning is
            // printed.
            AutomaticLoopNumberingForms.StartChangeDocument();

            var doc = dxApp.DocumentManager.MdiActiveDocument;
            /* AutoCAD- Database*/
            ADB.Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor edit = doc.Editor;
            // The message warns the user that automatic numbering has to be updated.
            edit.WriteMessage("<<-ВНИМАНИЕ->> Чертеж был изменен, необходимо выполнить обновления автоматической нумерации.\n");
            // Detaches from the active document's database, so the warning prints once for each
            // ChangeEvent call.
            db.ObjectErased -= OnDeleteBlocksFromDocument;
        }

        /// <summary>
        /// Saves the new size to settings only while the set floats (Dock is None). Resizes while
        /// docked are not stored.
        /// </summary>
        private static void OnSizeChanged(object send, PaletteSetSizeEventArgs e)
        {
            PaletteSet ps = send as PaletteSet;
            if (ps.Dock == DockSides.None)
            {
                Properties.Settings.Default.PaletteSize = new System.Drawing.Size(e.Width, e.Height);
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Each time the set is hidden, its width is reset to 450 device-independent units. The
        /// height is kept, truncated to a whole number.
        /// </summary>
        private static void OnStateChanged(object send, PaletteSetStateEventArgs e)
        {
            PaletteSet ps = send as PaletteSet;
            if (e.NewState == StateEventIndex.Hide)
            {
                ps.DeviceIndependentSize = new System.Windows.Size(450, (int)ps.DeviceIndependentSize.Height);
            }
        }

        /* Команда активации палитры замщена блоков */
        [CommandMethod("_rubiReplacingBlocks")]
        public static void ShowPaletteReplacingBlocks()
        {
            // Every call asks CreatePaletteSet for the set with the same title and stores it in
            // the shared static field.
            newPaletteset = App.DRAREREXPaletteSet.CreatePaletteSet("Панель инструментов ОПС Рубикон");

            // The static control is null only until the first run in the session. The control, the
            // size and state handlers and the close hook are therefore set up once per palette
            // type, and later calls only select the tab.
            if (DRAREREXPaletteReplacingBlocks == null)
            {
                newPaletteset.SizeChanged += OnSizeChanged;
                newPaletteset.StateChanged += OnStateChanged;
                DRAREREXPaletteReplacingBlocks = new ReplacingBlocksWithTheRightBlocks();
                /* Инициализация UC палитры */
                newPaletteset.AddVisual("Замена блоков", DRAREREXPaletteReplacingBlocks, true);
                AcadApp.Document doc = AcadApp.Core.Application.DocumentManager.MdiActiveDocument;
                // The close hook is attached to whichever document is active on this first call.
                // Closing other documents does not hide the set.
                doc.BeginDocumentClose += new AcadApp.DocumentBeginCloseEventHandler(OnClosed);
            }
            /* Определяет какая именно показать вкладку при клике по кнопке Палитры или вызова команды */
            int i = 0, tabIndex = 0;
            // Tabs are counted in the order they were added. For example, if the auto-numbering
            // and then the calculator palettes were added before this one, the match is found at
            // index 2. If no name matches, tabIndex stays 0 and the first tab is shown.
            foreach (var item in newPaletteset)
            {
                if ((item as Palette).Name== "Замена блоков")
                {
                    tabIndex = i;
                    break;
                }
                else
                    i++;

            }
            // Brings the palette found above to the front inside the set.
            newPaletteset.Activate(tabIndex);

        }
        /* Команда активации палитры авто нумерации Рубикон*/
        [CommandMethod("_rubiautonum")]
        public static void ShowPaletteAvtoNum()
        {
            // Follows the same pattern as the block-replacement command. Here the control is added
            // before the size and state handlers are attached.
            newPaletteset = App.DRAREREXPaletteSet.CreatePaletteSet("Панель инструментов ОПС Рубикон");
            
            // The tab name passed to AddVisual must equal the name searched for below, or Activate
            // falls back to index 0.
            if (DRAREREXPaletteAutoNum == null)
            {
                DRAREREXPaletteAutoNum = new AutomaticLoopNumberingForms();
                /* Инициализация UC палитры */
                newPaletteset.AddVisual("Авто нумерация", DRAREREXPaletteAutoNum, true);
                newPaletteset.SizeChanged += OnSizeChanged;
                newPaletteset.StateChanged += OnStateChanged;
                AcadApp.Document doc = AcadApp.Core.Application.DocumentManager.MdiActiveDocument;
                doc.BeginDocumentClose += new AcadApp.DocumentBeginCloseEventHandler(OnClosed);
            }
            /* Определяет какая именно показать вкладку при клике по кнопке Палитры или вызова команды */
            int i = 0, tabIndex = 0;
            foreach (var item in newPaletteset)
            {
                if ((item as Palette).Name == "Авто нумерация")
                {
                    tabIndex = i;
                    break;
                }
                else
                    i++;
            }
            newPaletteset.Activate(tabIndex);
        }

        /* Команда активации палитры Лупы */
        [CommandMethod("_rubicalc")]
        public static void ShowPaletteCalc()
        {
            // Uses the same set title as the other commands, so the calculator shares one window
            // with the other palettes.
            newPaletteset = App.DRAREREXPaletteSet.CreatePaletteSet("Панель инструментов ОПС Рубикон");

            if (DRAREREXPaletteCalc == null)
            {
                // The instance is kept in the static field, so input typed into the calculator
                // survives hiding and reopening the set.
                DRAREREXPaletteCalc = new App.LoopCalculatorForm();
                /* Инициализация UC палитры */
                newPaletteset.AddVisual("Калькулятор", DRAREREXPaletteCalc, true);
                newPaletteset.SizeChanged += OnSizeChanged;
                newPaletteset.StateChanged += OnStateChanged;
                AcadApp.Document doc = AcadApp.Core.Application.DocumentManager.MdiActiveDocument;
                doc.BeginDocumentClose += new AcadApp.DocumentBeginCloseEventHandler(OnClosed);
            }
            /* Определяет какая именно показать вкладку при клике по кнопке Палитры или вызова команды */
            int i = 0, tabIndex = 0;
            foreach (var item in newPaletteset)
            {
                if ((item as Palette).Name == "Калькулятор")
                {
                    tabIndex = i;
                    break;
                }
                else
                    i++;
            }
            /* Активация палитры по ее номеру */
            newPaletteset.Activate(tabIndex);
        }

        /* Команда активации палитры Кабельный журнал */
        [CommandMethod("_rubiCM")]
        public static void ShowPaletteCableMagazine()
        {
            // The cable log palette follows the same one-time setup, followed by selecting its tab
            // by name on every call.
            newPaletteset = App.DRAREREXPaletteSet.CreatePaletteSet("Панель инструментов ОПС Рубикон");
            if (DRAREREXPaletteCableMagazine == null)
            {
                DRAREREXPaletteCableMagazine = new CableMagazine();
                /* Инициализация UC палитры */
                newPaletteset.AddVisual("Кабельный журнал", DRAREREXPaletteCableMagazine, true);
                newPaletteset.SizeChanged += OnSizeChanged;
                newPaletteset.StateChanged += OnStateChanged;
                AcadApp.Document doc = AcadApp.Core.Application.DocumentManager.MdiActiveDocument;
                doc.BeginDocumentClose += new AcadApp.DocumentBeginCloseEventHandler(OnClosed);
            }
            /* Определяет какая именно показать вкладку при клике по кнопке Палитры или вызова команды */
            int i = 0, tabIndex = 0;
            foreach (var item in newPaletteset)
            {
                if ((item as Palette).Name == "Кабельный журнал")
                {
                    tabIndex = i;
                    break;
                }
                else
                    i++;
            }
            /* Активация палитры по ее номеру */
            newPaletteset.Activate(tabIndex);
        }

        /* Команда активации палитры Спецификация оборудования */
        [CommandMethod("_rubiEquipmentSpecification")]
        public static void ShowPaletteEquipmentSpecification()
        {
            // The equipment specification palette is set up in the same way. Its tab name must
            // match the string searched for below.
            newPaletteset = App.DRAREREXPaletteSet.CreatePaletteSet("Панель инструментов ОПС Рубикон");
            if (DRAREREXPaletteEquipmentSpecification == null)
            {
                DRAREREXPaletteEquipmentSpecification = new EquipmentSpecification();
                /* Инициализация UC палитры */
                newPaletteset.AddVisual("Спецификация", DRAREREXPaletteEquipmentSpecification, true);
                newPaletteset.SizeChanged += OnSizeChanged;
                newPaletteset.StateChanged += OnStateChanged;
                AcadApp.Document doc = AcadApp.Core.Application.DocumentManager.MdiActiveDocument;
                doc.BeginDocumentClose += new AcadApp.DocumentBeginCloseEventHandler(OnClosed);
            }
            /* Определяет какая именно показать вкладку при клике по кнопке Палитры или вызова команды */
            int i = 0, tabIndex = 0;
            foreach (var item in newPaletteset)
            {
                if ((item as Palette).Name == "Спецификация")
                {
                    tabIndex = i;
                    break;
                }
                else
                    i++;
            }
            /* Активация палитры по ее номеру */
            newPaletteset.Activate(tabIndex);
        }

        /// <summary>
        /// Delegates entirely to Utilits.ITVlayout.AddLayout.
        /// </summary>
        [CommandMethod("_itvlayout")]
        public void AddLayout()
        {
            Utilits.ITVlayout.AddLayout();
        }

        /// <summary>
        /// Reports true only when a tab matches both the Id and the Title that CreateRibbonTab
        /// assigns. It returns false when the ribbon is null.
        /// </summary>
        private bool isLoaded()
        {
            bool flag = false;
            var Ribbon = ComponentManager.Ribbon;

            if (Ribbon != null)
            {
                foreach (RibbonTab item in Ribbon.Tabs)
                {
                    if (item.Id.Equals("DRAREREXGroupToolbar_ID") & item.Title.Equals("DRAREREX Group"))
                    {
                        flag = true;
                        return flag;
                    }
                }
            }

            return flag;
        }
        
        /// <summary>
        /// Guards against duplicate tabs, because both ribbon initialization and workspace changes
        /// call it.
        /// </summary>
        private void BuildRibbonTab()
        {
            if (!isLoaded())
            {
                CreateRibbonTab();
            }
        }

        private void CreateRibbonTab()
        {
            // The ribbon can be null when the plugin loads automatically at startup. In that case
            // nothing is built, but the notification check after this block still runs.
            var Ribbon = ComponentManager.Ribbon;
            /* Проверка на то что Ribbon не нулевой
             * потому что его может не быть при загрузки (**прописана автозагрузка)*/
            if (Ribbon != null)
            {
                // Stores the theme in CurrentTheme so that the COLORTHEME handler compares later
                // changes against the icons drawn here.
                int newTheme = CurrentTheme = GetColorTheme();

                /* Создание новой вкладки на панеле */
                MainPanelDRAREREX = new RibbonTab();
                /* Имя заголовка вкладки на панели */
                MainPanelDRAREREX.Title = "DRAREREX Group";
                /* Id вкладки на панели */
                MainPanelDRAREREX.Id = "DRAREREXGroupToolbar_ID";
                /* Добавление в коллекцию */
                Ribbon.Tabs.Add(MainPanelDRAREREX);
                /* Обновление */
                Ribbon.UpdateLayout();

                /* Создание панеле вкладки с заголовком "Продукты" */
                var sourceProducts = new RibbonPanelSource();
                // The theme handler finds the brand button through this exact title, so the two
                // strings must stay the same.
                sourceProducts.Title = "Продукты";

                var panelProducts = new RibbonPanel();
                panelProducts.Source = sourceProducts;
                /* Добавление панели в коллекцию вкладки*/
                MainPanelDRAREREX.Panels.Add(panelProducts);

                /* Кнопка в группе с переключением брендов*/
                RibbonToolTip rToolTip;
                // Holds one button per brand. Its Current item is the brand shown on the tab, and
                // changes to it reach OnCurrentChanged.
                RibbonSplitButton splitBrandButton = new RibbonSplitButton();
                splitBrandButton.Text = "RibbonSplitButton";
                splitBrandButton.Orientation = Orientation.Vertical;
                splitBrandButton.Size = RibbonItemSize.Large;
                splitBrandButton.ShowImage = true;
                splitBrandButton.ShowText = true;
                splitBrandButton.ListButtonStyle = Autodesk.Private.Windows.RibbonListButtonStyle.Regular;
                splitBrandButton.ResizeStyle = RibbonItemResizeStyles.NoResize;
                splitBrandButton.ListStyle = RibbonSplitButtonListStyle.List;

                /*Кнопка Рубикон Продуктов*/
                rToolTip = new RibbonToolTip();
                rToolTip.IsHelpEnabled = false;

                // The Name string is the key matched by the theme switch, by OnCurrentChanged and
                // by the saved ActiveTab setting.
                var rubicon = new RibbonButton();
                rubicon.Name = "Рубикон";
                rubicon.Text = rToolTip.Title = "Рубикон";
                rubicon.Orientation = Orientation.Horizontal;
                rubicon.Size = RibbonItemSize.Large;
                // Uses the plain icon when the theme is 0 and the _2 icon for any other theme
                // value.
                rubicon.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ?
                    Properties.Resource.Rubicon_32x32 :
                    Properties.Resource.Rubicon_32x32_2);
                rubicon.Image = Helpers.Utils.GetBitmap(newTheme == 0 ?
                    Properties.Resource.Rubicon_16x16 :
                    Properties.Resource.Rubicon_16x16_2);
                rubicon.ShowImage = true;
                rubicon.ShowText = true;
                rToolTip.Content = "«Рубикон» — производитель комплексных пожароохранных систем для безопасности.";
                rubicon.ToolTip = rToolTip;
                splitBrandButton.Items.Add(rubicon);
                /* Кнопка ZENMEVIK Продукт*/
                rToolTip = new RibbonToolTip();
                rToolTip.IsHelpEnabled = false;

                // Built the same way as the button above, with its own Name, icons and tooltip.
                var zenmevik = new RibbonButton();
                zenmevik.Name = "ZENMEVIK";
                zenmevik.Text = rToolTip.Title = "ZENMEVIK";
                zenmevik.Orientation = Orientation.Horizontal;
                zenmevik.Size = RibbonItemSize.Large;
                zenmevik.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ?
                    Properties.Resource.IP_32x32 :
                    Properties.Resource.IP_32x32_2);
                zenmevik.Image = Helpers.Utils.GetBitmap(newTheme == 0 ?
                    Properties.Resource.IP_16x16 :
                    Properties.Resource.IP_16x16_2);
                zenmevik.ShowImage = true;
                zenmevik.ShowText = true;
                rToolTip.Content = "«ZENMEVIK» — это молодая интенсивно развивающаяся компания, которая работает на рынке безопасности с 2011 года. Специализируется на комплексных поставках оборудования для систем безопасности, решениях любой сложности для систем видеонаблюдения.";
                zenmevik.ToolTip = rToolTip;
                splitBrandButton.Items.Add(zenmevik);
                /* Кнопка Cyrovex Продукт*/
                rToolTip = new RibbonToolTip();
                rToolTip.IsHelpEnabled = false;

                // The last brand button added. The split button lists brands in the order they are
                // added here.
                var cyrovex = new RibbonButton();
                cyrovex.Name = "Cyrovex";
                cyrovex.Text = rToolTip.Title = "Cyrovex";
                cyrovex.Orientation = Orientation.Horizontal;
                cyrovex.Size = RibbonItemSize.Large;
                cyrovex.LargeImage = Helpers.Utils.GetBitmap(newTheme == 0 ?
                    Properties.Resource.Cyrovex_32x32 :
                    Properties.Resource.Cyrovex_32x32_2);
                cyrovex.Image = Helpers.Utils.GetBitmap(newTheme == 0 ?
                    Properties.Resource.Cyrovex_16x16 :
                    Properties.Resource.Cyrovex_16x16_2);
                cyrovex.ShowImage = true;
                cyrovex.ShowText = true;
                rToolTip.Content = "«Cyrovex» — системы контроля доступа корпоративного масштаба.";
                cyrovex.ToolTip = rToolTip;
                splitBrandButton.Items.Add(cyrovex);
                /* Добавляем кнопку в панель группы с возможностью выбора продукта */
                panelProducts.Source.Items.Add(splitBrandButton);

                /* Название власа по имени кого именно отобразить */
                var brandCurrent = splitBrandButton.Items.FirstOrDefault(x => x.Name == Properties.Settings.Default.ActiveTab);

                /* Текущее значение*/
                splitBrandButton.Current = brandCurrent;                
                // Current has just been set from the saved ActiveTab. A saved name that matches no
                // button yields null there, because FirstOrDefault finds nothing.
                splitBrandButton.CurrentChanged += new EventHandler<RibbonPropertyChangedEventArgs>(OnCurrentChanged);
                
                // Rubicon panels are added only for a saved "Рубикон", matching what
                // OnCurrentChanged would add. CurrentChanged is subscribed after Current is set,
                // so they are added once here.
                if(Properties.Settings.Default.ActiveTab == "Рубикон")
                {
                    CreatePanelBrendRubicon();
                }
            }
            // Sits outside the ribbon check, so the tray notice shows whenever notifications are
            // enabled and no project is current, even if the tab was not built.
            if (Properties.Settings.Default.Notifications && DataConnection.ProjectConnection.Instance.ProjectCurrent == null)
            {
                string titleNotif = "Информация";
                string body2Notif = $"Активных проектов нет.\n" +
                                  $"Создайте проект и сделайте его активным в меню «Оформление» - «Менеджер проектов»";
                string body1Notif = "По любым вопросам о работе DRAREREX Tools CAD обращаться в техподдержку." +
                "\nБуду рад предложениям и пожеланиям по развитию плагина DRAREREX Tools CAD." +
                "\nСпасибо за использование плагина!" + "";
                string bodyEmpyNotif = "";
                string timeout = "";
                // Passes the title and the two message bodies. The remaining parameters and the
                // timeout get empty strings.
                Utilits.Notify.TrayNotify(titleNotif, body2Notif, body1Notif, bodyEmpyNotif, bodyEmpyNotif, timeout);
            }
        }

        /* Нахождение градуса угла (по принципу получение угла треугольника по трем сторонам)
         * Гипотенуза = 2 * Радиус, остальные нужно будет вычислить
         */  
        private static double AngleByChordAndRadius(double chord, double radius)
        {
            // Returns the central angle in radians. For example, chord 5 and radius 5 give
            // 2·asin(0.5) = π/3 ≈ 1.047 (60°). A chord longer than the diameter makes Math.Asin
            // return NaN.
            return 2 * Math.Asin(chord / (2.0 * radius));
        }
        /* Нахождение Хорды */
        private static double GetChordByHeightAndRadius(double height, double radius)
        {
            // Chord of a circular segment with the given height. For example, radius 5 and height
            // 2 give 2·√(2·8) = 8, and height equal to the radius gives the diameter. A height
            // above 2·radius makes the root negative, so the result is NaN.
            return 2 * Math.Sqrt(height * (2 * radius - height));
        }
    }
}
