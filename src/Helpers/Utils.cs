/*
 * Static helpers for an AutoCAD plug-in that builds a ribbon tab, switches command echo, turns
 * bitmaps into WPF images, fills a catalogue of device blocks grouped by category, and edits
 * model-space objects. Loop work runs in two steps: ConnectCableToPanel draws a temporary circle
 * around a panel block, finds loop polylines that cross it and stores them in the panel's Loop_1
 * and Loop_2. NumberingLoop then reads those loops, finds device blocks whose own temporary
 * circles touch a loop segment, orders them and writes addresses into an attribute and into XData.
 * Block placement runs through BlockInsert. It looks up the static BlockJigInsertName in
 * blocksDescription, imports a missing definition with InsertBlockFromFile, and repeats
 * BlockJigInsert until placement is cancelled. The static fields are the only state shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using syvavel.Entity;
using syvavel.Properties;
using syvavel.Utilits;
using Settings = syvavel.Properties.Settings;
using System.Linq;
using System.Windows;
using System.Reflection;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Color = Autodesk.AutoCAD.Colors.Color;

namespace syvavel.Helpers
{
    /// <summary>
    /// Holds no instance state: every member is static, and the catalogue dictionaries and the
    /// pending block name are shared by all callers for the life of the loaded assembly.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// Name of the drawing's annotation-scale context collection. BlockJigInsert passes it to
        /// ObjectContextManager.GetContextCollection to read the current annotation scale context.
        /// </summary>
        private const string annoScalesDict = "ACDB_ANNOTATIONSCALES";

        /// <summary>
        /// Catalogue keyed by a string that BlockInsert matches against BlockJigInsertName; the
        /// entry found supplies NameBlock (the block definition name) and PathBlocks (the drawing
        /// that holds it). Nothing in this class adds entries to it.
        /// </summary>
        public static Dictionary<string, BlocksDescription> blocksDescription = new Dictionary<string, BlocksDescription>();

        /// <summary>
        /// Category name mapped to the list of block entries shown under it. SetBlocksDescription
        /// fills it with Dictionary.Add, so the keys must not already exist when that method runs.
        /// </summary>
        public static Dictionary<string, List<BlocksDescription>> blocksDescriptionPanel = new Dictionary<string, List<BlocksDescription>>();

        /// <summary>
        /// Key of the block to place next. BlockInsert reads it. It starts as null, and
        /// Dictionary.ContainsKey throws ArgumentNullException on a null key, so it has to be set
        /// before BlockInsert is called.
        /// </summary>
        public static string BlockJigInsertName = null;

        /// <summary>
        /// Builds a tab that uses name_id as its Name, Title and Id, and places it in the running
        /// ribbon. The tab is created inactive. It is returned even when placement fails, in which
        /// case it belongs to no ribbon.
        /// </summary>
        public static RibbonTab CreateRibbon(string name_id)
        {
            var ribbonTab = new RibbonTab
            {
                Name = name_id,
                Title = name_id,
                Id = name_id,
                IsActive = false
            };
            // Every error in the lookup and insertion is swallowed by the empty catch below, so
            // this method itself never throws.
            try
            {
                // If the ribbon has not been created yet, ComponentManager.Ribbon is null. The
                // next line then throws while reading Tabs, the catch takes over, and the tab is
                // returned unattached.
                var ribbon = ComponentManager.Ribbon;
                // Picks the first tab whose Id contains the marker text, in ribbon order. The
                // null-conditional operators give null when Tabs is null or nothing matches, and
                // in both cases the tab is appended instead.
                var ribbonTabExpress = ribbon.Tabs?.Where(ttt => ttt.Id.Contains("EXPRESS.RBN_"))?.FirstOrDefault();
                // IndexOf returns -1 when the tab is missing, so "+ 1 > 0" simply means "found".
                // The new tab goes directly after the match. For example, a match at index 4 puts
                // the new tab at index 5 and moves later tabs one place right.
                if (ribbonTabExpress != null && ComponentManager.Ribbon.Tabs.IndexOf(ribbonTabExpress) + 1 > 0)
                    ComponentManager.Ribbon.Tabs.Insert(ComponentManager.Ribbon.Tabs.IndexOf(ribbonTabExpress) + 1,
                        ribbonTab);
                else
                    ComponentManager.Ribbon.Tabs.Add(ribbonTab);

                // Asks the ribbon to lay itself out again so the added tab appears without waiting
                // for some other change.
                ribbon.UpdateLayout();
            }
            catch
            {
            }
            // Reached both after a successful insert and after a swallowed exception, so callers
            // cannot tell from the result whether the tab is visible.
            return ribbonTab;
        }
        
        /// <summary>
        /// Switches message output on the command line. Only the exact, case-sensitive string "on"
        /// silences it. Any other value, including null, "On" or "off", restores output. Calls are
        /// meant to come in pairs around code that runs commands.
        /// </summary>
        public static void Quiet(string mode)
        {
            // Uses string equality, so a null mode compares false here and takes the restore
            // branch instead of throwing.
            if (mode == "on")
            {
                // NOMUTT set to 1 hides prompts and messages that would normally appear on the
                // command line.
                Application.SetSystemVariable("NOMUTT", 1);
                // CMDECHO set to 0 stops commands started from code from echoing their prompts and
                // input.
                Application.SetSystemVariable("CMDECHO", 0);
            }
            else
            {
                // Restores message display. These are fixed values, not whatever the user had set
                // before "on" was passed.
                Application.SetSystemVariable("NOMUTT", 0);
                // Turns command echo back on with a fixed 1, no matter what the value was before
                // the quiet call.
                Application.SetSystemVariable("CMDECHO", 1);
            }
        }

        /// <summary>
        /// Converts a System.Drawing bitmap into a WPF BitmapImage by encoding it as PNG into
        /// memory. SetBlocksDescription uses it for every catalogue image.
        /// </summary>
        public static BitmapImage GetBitmap(System.Drawing.Bitmap image)
        {
            // The memory stream is not disposed here. It stays in use as the image's StreamSource
            // after the method returns.
            var s = new MemoryStream();
            // PNG encoding keeps the bitmap's alpha channel, so transparent icon backgrounds stay
            // transparent in the WPF image.
            image.Save(s, System.Drawing.Imaging.ImageFormat.Png);
            var bi = new BitmapImage();
            // WPF requires StreamSource to be set between BeginInit and EndInit. Setting it
            // outside that pair throws, and EndInit is the call that loads the image.
            bi.BeginInit();
            bi.StreamSource = s;
            bi.EndInit();
            return bi;
        }

        /// <summary>
        /// Fills blocksDescriptionPanel with twelve categories, each a list of entries. Most
        /// entries pair a block name with the drawing file under Resources next to this assembly.
        /// Each entry also carries button text, tooltip title and content, an optional help
        /// address, and a small and a large image made by GetBitmap. Every Add throws
        /// ArgumentException if its key is already present, so this must run once per session, or
        /// the dictionary must be cleared first.
        /// </summary>
        public static void SetBlocksDescription()
        {
            // The drawing paths below are plain concatenations of this directory with a
            // backslash-separated relative path. The Resources folder therefore has to sit beside
            // the executing DLL for InsertBlockFromFile to find the files.
            string entryDllAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";

            //Инициализация Извещатели.
            blocksDescriptionPanel.Add("Извещатели", new List<BlocksDescription>
            {
                new BlocksDescription
                { 
                    // Every detector entry points at the same drawing file and differs only in
                    // NameBlock. InsertBlockFromFile copies just the named definition out of that
                    // file, so each block name must exist inside it exactly as spelled here.
                    NameBlock = "A2DPI",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/71/",
                    Name = "А2ДПИ Адресный дымовой извещатель",
                    Text = "А2ДПИ",
                    Title = "Адресно-аналоговый дымовой пожарный извещатель А2ДПИ",
                    Content = "А2ДПИ - адресно-аналоговый дымовой пожарный извещатель, работает " +
                              "в двухпроводном адресном шлейфе «Норвекс» под управлением " +
                              "контроллера адресного шлейфа ППК или КА2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.A2DPI16),
                    LargeImage = GetBitmap(Resource.A2DPI32)
                },
                new BlocksDescription
                { 
                    NameBlock = "A3DPI",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/118/",
                    Name = "А3ДПИ Адресный дымовой извещатель",
                    Text = "А3ДПИ",
                    Title = "Адресно-аналоговый дымовой оптико-электронный пожарный извещатель А3ДПИ",
                    Content = "А3ДПИ адресно-аналоговый дымовой оптико-электронный пожарный " +
                              "извещатель входит в состав адресной системы безопасности АСБ «Норвекс» и предназначен " +
                              "для обнаружения загорания или пожара, сопровождающихся выделением дыма в закрытых " +
                              "помещениях различных зданий и сооружений и для передачи значения " +
                              "задымленности и своего адреса на ППК или КА-2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.A3DPI16),
                    LargeImage = GetBitmap(Resource.A3DPI32)
                },
                new BlocksDescription
                { 
                    NameBlock = "ATI",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/72/",
                    Name = "АТИ Адресный тепловой извещатель",
                    Text = "АТИ",
                    Title = "Адресно-аналоговый тепловой пожарный извещатель АТИ",
                    Content = "Адресный максимально-дифференциальный тепловой извещатель АТИ АСБ «Норвекс» предназначен для " +
                              "обнаружения возгорания или пожара по результатам измерения значения температуры и " +
                              "скорости ее нарастания.",
                    Image = GetBitmap(Resource.ATI16),
                    LargeImage = GetBitmap(Resource.ATI32)
                },
                new BlocksDescription
                { 
                    NameBlock = "IRP",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/73/",
                    Name = "ИР-П Адресный ручной извещатель и изолятор",
                    Text = "ИР-П",
                    Title = "Адресный ручной пожарный извещатель ИР-П",
                    Content = "Адресный ручной извещатель ИР-П многократного действия в корпусе красного цвета предназначен " +
                              "для формирования тревожного сообщения \"Пожар\" при нажатии на кнопку и " +
                              "передачи извещений на приемно-контрольный прибор.",
                    Image = GetBitmap(Resource.IRP16),
                    LargeImage = GetBitmap(Resource.IRP32)
                },
                new BlocksDescription
                { 
                    NameBlock = "IRP2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/105/",
                    Name = "ИР-П исп.2 Адресный ручной без изолятора",
                    Text = "ИР-П исп.2",
                    Title = "Адресный ручной пожарный извещатель ИР-П исп.2",
                    Content = "Адресный ручной извещатель ИР-П исп. 2 многократного действия в корпусе красного цвета " +
                              "предназначен для формирования тревожного сообщения \"Пожар\" при нажатии на кнопку и " +
                              "передачи извещений на приемно-контрольный прибор.",
                    Image = GetBitmap(Resource.IRP216),
                    LargeImage = GetBitmap(Resource.IRP232)
                },
                new BlocksDescription
                { 
                    NameBlock = "IRPT",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/74/",
                    Name = "ИР-Пуск Адресный ручной Пуск ПТ",
                    Text = "ИР-Пуск",
                    Title = "Адресный ручной извещатель ИР-Пуск",
                    Content = "Адресный ручной извещатель ИР-Пуск многократного действия в корпусе желтого цвета " +
                              "предназначен для формирования команды пуска пожаротушения при нажатии на кнопку, и " +
                              "передачи извещений на приемно-контрольный прибор.",
                    Image = GetBitmap(Resource.IRPT16),
                    LargeImage = GetBitmap(Resource.IRPT32)
                },
                new BlocksDescription
                { 
                    NameBlock = "IRAL",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/106/",
                    Name = "ИР-Охрана Тревожная кнопка без изолятора",
                    Text = "ИР-Охрана",
                    Title = "Адресный ручной извещатель ИР-Охрана",
                    Content = "Адресный ручной извещатель ИР-Охрана многократного действия в корпусе зеленого или " +
                              "белого цвета предназначен для формирования тревожного сообщения при нажатии на кнопку и " +
                              "передачи извещений на приемно-контрольный прибор.",
                    Image = GetBitmap(Resource.IRAL16),
                    LargeImage = GetBitmap(Resource.IRAL32)
                },
                new BlocksDescription
                { 
                    NameBlock = "AOPI",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/108/",
                    Name = "АОПИ Адресный ИК-извещатель",
                    Text = "АОПИ",
                    Title = "Адресный охранный пассивный оптико-электронный инфракрасный извещатель (ИК-детектор движения) АОПИ",
                    Content = "Охранный оптико-электронный инфракрасный извещатель АОПИ с объемной зоной обнаружения " +
                              "предназначен для обнаружения проникновения в охраняемое пространство движущихся объектов.",
                    Image = GetBitmap(Resource.AOPI16),
                    LargeImage = GetBitmap(Resource.AOPI32)
                },
                new BlocksDescription
                { 
                    NameBlock = "AOPISH",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/109/",
                    Name = "АОПИ-Штора Адресный ИК-извещатель",
                    Text = "АОПИ-Штора",
                    Title = "Адресный охранный пассивный оптико-электронный инфракрасный извещатель (ИК-детектор движения) АОПИ-Штора",
                    Content = "Охранный оптико-электронный инфракрасный извещатель АОПИ-Штора с узкой диаграммой зоны " +
                              "обнаружения (вертикальная \"штора\") предназначен для обнаружения проникновения в " +
                              "охраняемое пространство движущихся объектов.",
                    Image = GetBitmap(Resource.AOPISH16),
                    LargeImage = GetBitmap(Resource.AOPISH32)
                },
                new BlocksDescription
                { 
                    NameBlock = "IRS",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/107/",
                    Name = "ИРC Адресный разбития стекла",
                    Text = "ИРC",
                    Title = "Адресный охранный извещатель разбития стекла ИРС",
                    Content = "Адресный охранный извещатель ИРС предназначен для обнаружения звука разрушения стекла в " +
                              "охраняемой зоне, с формированием и передачей извещений на приемно-контрольный прибор.",
                    Image = GetBitmap(Resource.IRS16),
                    LargeImage = GetBitmap(Resource.IRS32)
                },
                new BlocksDescription
                { 
                    NameBlock = "AMK",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/83/",
                    Name = "АМК Адресный магнито-контакт",
                    Text = "АМК",
                    Title = "Адресный охранный магнитно-контактный извещатель (геркон)",
                    Content = "Охранный магнитоконтактный извещатель (геркон) АМК предназначен для обнаружения открытия " +
                              "или смещения окон, дверей, люков или других подвижных охраняемых конструкций.",
                    Image = GetBitmap(Resource.AMK16),
                    LargeImage = GetBitmap(Resource.AMK32)
                },
                new BlocksDescription
                { 
                    NameBlock = "AMK2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/117/",
                    Name = "АМК2 Адресный магнито-контакт IP68",
                    Text = "АМК2",
                    Title = "Адресный охранный магнитно-контактный извещатель (геркон) АМК2",
                    Content = "Охранный магнитоконтактный извещатель (геркон) АМК2 предназначен для обнаружения открытия " +
                              "или смещения окон, дверей, люков или других подвижных охраняемых конструкций. " +
                              "Степень защиты оболочки IP68 и особенности конструкции позволяют использовать " +
                              "извещатель для охраны гаражных ворот, ангаров, железнодорожных контейнеров и в прочих " +
                              "случаях, связанных с жесткими условиями эксплуатации. Допускается монтаж как на " +
                              "металлические поверхности, так и на немагнитные – например, деревянные или алюминиевые.",
                    Image = GetBitmap(Resource.AMK216),
                    LargeImage = GetBitmap(Resource.AMK232)
                },
                new BlocksDescription
                { 
                    NameBlock = "AVI",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Detectors.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/izveshchateli/110/",
                    Name = "АВИ Адресный вибрационный IP65",
                    Text = "АВИ",
                    Title = "Адресный охранный вибрационный извещатель АВИ",
                    Content = "Адресный вибрационный извещатель АВИ предназначен для обнаружения попыток разрушения " +
                              "защищаемых конструкций, в т.ч. перепиливания, сверления, многократных ударов и т.д., " +
                              "а также перемещения самого извещателя, либо его вскрытия.",
                    Image = GetBitmap(Resource.AVI16),
                    LargeImage = GetBitmap(Resource.AVI32)
                }
            });

            //Инициализация ППк.
            blocksDescriptionPanel.Add("ППК", new List<BlocksDescription>
            {
                new BlocksDescription
                {
                    // All three panel entries share one drawing file. As in the other groups, the
                    // Resource image pair is picked per entry by matching property names, and a
                    // missing resource member would stop compilation rather than fail at run time.
                    NameBlock = "PPKT",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\PPK.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/priemno-kontrolnye-pribory/95/",
                    Name = "ППК-Т",
                    Text = "ППК-Т",
                    Title = "Прибор приемно-контрольный ППК-Т",
                    Content = "Прибор приемно-контрольный, без дисплея, без контроллера адресного шлейфа, подключение " +
                              "до 127 контроллеров КА2 по RS-485, SD-карта для хранения журнала и обновления ПО. " +
                              "ППК-Т АСБ «Норвекс».",
                    Image = GetBitmap(Resource.PPKT16),
                    LargeImage = GetBitmap(Resource.PPKT32)
                },
                new BlocksDescription
                {
                    NameBlock = "PPKM",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\PPK.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/priemno-kontrolnye-pribory/94/",
                    Name = "ППК-М",
                    Text = "ППК-М",
                    Title = "Прибор приемно-контрольный ППК-М",
                    Content = "Прибор приемно-контрольный, графический дисплей, встроенный контроллер адресного шлейфа на " +
                              "510 адресных устройств, подключение до 8 контроллеров КА2 по RS-485, 3 встроенных выхода " +
                              "управления, SD-карта для хранения журнала и обновления ПО, встроенный считыватель проксимити-карт. " +
                              "ППК-М АСБ «Норвекс».",
                    Image = GetBitmap(Resource.PPKM16),
                    LargeImage = GetBitmap(Resource.PPKM32)
                },
                new BlocksDescription
                {
                    NameBlock = "PPKE",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\PPK.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/priemno-kontrolnye-pribory/93/",
                    Name = "ППК-Е",
                    Text = "ППК-Е",
                    Title = "Прибор приемно-контрольный ППК-Е",
                    Content = "Прибор приемно-контрольный, без дисплея, встроенный контроллер адресного шлейфа на 510 адресных " +
                              "устройств, подключение до 2 контроллеров КА2 по RS-485, 3 встроенных выхода управления, SD-карта для " +
                              "хранения журнала и обновления ПО. ППК-E АСБ «Норвекс».",
                    Image = GetBitmap(Resource.PPKE16),
                    LargeImage = GetBitmap(Resource.PPKE32)
                }
            });

            //Инициализация RS-485.
            blocksDescriptionPanel.Add("RS485", new List<BlocksDescription>
            {
                new BlocksDescription
                {
                    // The second entry's Text holds a line break, so its label spans two lines.
                    // The other entries in this group keep single-line text.
                    NameBlock = "KA2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/setevye-kontrollery/86/",
                    Name = "КА2 IP20 ОПС",
                    Text = "КА2 IP20",
                    Title = "Сетевые контроллеры КА2 IP20/IP65",
                    Content = "Сетевой контроллер адресного шлейфа. Подключение к ППК Норвекс, длина адресного шлейфа " +
                              "до 1 км, 255 адресных устройств в режиме петли, 510 адресных устройств в режиме " +
                              "2-х лучей, 3 встроенных выхода управления. Изоляторы 485 интерфейса. КА2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.KA216),
                    LargeImage = GetBitmap(Resource.KA232)
                },
                new BlocksDescription
                {
                    NameBlock = "KA22",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/setevye-kontrollery/99/",
                    Name = "КА2 IP20 Исп. 2 ОПС",
                    Text = "КА2 IP20\nИсп. 2",
                    Title = "Сетевые контроллеры КА2 исполнение 2",
                    Content = "Сетевой контроллер адресного шлейфа. Подключение к ППК Норвекс, длина адресного шлейфа до " +
                              "1 км, 255 адресных устройств в режиме петли, 510 адресных устройств в режиме 2-х лучей," +
                              "без токовых выходов О1 и О2, без изоляторов 485 интерфейса. КА2 исполнение 2 АСБ «Норвекс», " +
                              "без О1 и О2 и изоляторов RS-485 интерфейса.",
                    Image = GetBitmap(Resource.KA2216),
                    LargeImage = GetBitmap(Resource.KA2232)
                },
                new BlocksDescription
                {
                    NameBlock = "KD2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/setevye-kontrollery/101/",
                    Name = "КД2 IP20 СКУД 2 Двери",
                    Text = "КД2 IP20",
                    Title = "Сетевые контроллеры КД2",
                    Content = "Сетевой контроллер доступа, подключение до 4-х считывателей по интерфейсу Wiegand, 2 реле " +
                              "управления, RS-485. КД2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.KD216),
                    LargeImage = GetBitmap(Resource.KD232)
                },
                new BlocksDescription
                {
                    NameBlock = "PUO03r",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/setevye-kontrollery/217/",
                    Name = "ПУО-03р Управление",
                    Text = "ПУО-03р",
                    Title = "Пульт управления объектовый ПУО-03р",
                    Content = "Пульт управления объектовый ПУО-03р АСБ «Норвекс».",
                    Image = GetBitmap(Resource.PUO03r16),
                    LargeImage = GetBitmap(Resource.PUO03r32)
                },
                new BlocksDescription
                {
                    NameBlock = "BISR",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/setevye-kontrollery/103/",
                    Name = "БИС-Р Индикация Без управления",
                    Text = "БИС-Р",
                    Title = "Блок индикации состояний БИС-Р",
                    Content = "Блок индикации состояний, 60 двухцветных индикатора, RS-485. БИС-Р АСБ «Норвекс»",
                    Image = GetBitmap(Resource.BISR16),
                    LargeImage = GetBitmap(Resource.BISR32)
                },
                new BlocksDescription
                {
                    NameBlock = "BIU",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/setevye-kontrollery/104/",
                    Name = "БИУ Индикация Управление",
                    Text = "БИУ",
                    Title = "Блок индикации и управления БИУ",
                    Content = "Блок индикации и управления, 60 двухцветных индикаторов с кнопками, RS-485. БИУ АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BIU16),
                    LargeImage = GetBitmap(Resource.BIU32)
                },
                new BlocksDescription
                {
                    NameBlock = "BRL03",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/91/",
                    Name = "БРЛ-03 IP20 Репитер RS-485",
                    Text = "БРЛ-03 IP20",
                    Title = "Блок ретранслятора линии связи БРЛ-03 IP20",
                    Content = "Блок ретранслятора линейный (репитер RS485 с гальванической изоляцией), корпус IP20, БРЛ-03 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BRL0316),
                    LargeImage = GetBitmap(Resource.BRL0332)
                },
                new BlocksDescription
                {
                    NameBlock = "BRL03IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\RS485.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/92/",
                    Name = "БРЛ-03 IP65 Репитер RS-485",
                    Text = "БРЛ-03 IP65",
                    Title = "Блок ретранслятора линии связи БРЛ-03 IP65",
                    Content = "Блок ретранслятора линейный (репитер RS485 с гальванической изоляцией), корпус IP20, БРЛ-03 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BRL03IP6516),
                    LargeImage = GetBitmap(Resource.BRL03IP6532)
                }
            });

            //Инициализация Защита.
            blocksDescriptionPanel.Add("Защита", new List<BlocksDescription>
            {
                new BlocksDescription
                {
                    // Protection devices share one drawing. Entries in this list may use different
                    // help address forms, and the code treats HelpSource as an opaque string.
                    NameBlock = "BZL01",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/90/",
                    Name = "БЗЛ-01 IP65 Защита RS-485 и ШС",
                    Text = "БЗЛ-01 IP65",
                    Title = "Блок защиты линий БЗЛ-01 IP65",
                    Content = "Блок защиты линий (грозозащита - 3 линии связи, 1 линия питания), корпус IP65 " +
                              "БЗЛ-01 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL0116),
                    LargeImage = GetBitmap(Resource.BZL0132)
                },
                new BlocksDescription
                {
                    NameBlock = "BZL02",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/195/",
                    Name = "БЗЛ-02 IP65 Защита RS-485 и ШС",
                    Text = "БЗЛ-02 IP65",
                    Title = "Блок защиты линий БЗЛ-02 IP65",
                    Content = "Блок защиты линий (грозозащита - 1 линия связи, 1 линия питания), корпус IP65 " +
                              "БЗЛ-02 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL0216),
                    LargeImage = GetBitmap(Resource.BZL0232)
                },
                new BlocksDescription
                {
                    NameBlock = "BZL03",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/196/",
                    Name = "БЗЛ-03 IP65 Защита RS-485 и ШС",
                    Text = "БЗЛ-03 IP65",
                    Title = "Блок защиты линий БЗЛ-03 IP65",
                    Content = "Блок защиты линий (грозозащита - 2 линии связи), корпус IP65 БЗЛ-03 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL0316),
                    LargeImage = GetBitmap(Resource.BZL0332)
                },
                new BlocksDescription
                {
                    NameBlock = "BZL03R",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/218/",
                    Name = "БЗЛ-03-Р IP65 Защита RS-485",
                    Text = "БЗЛ-03-Р IP65",
                    Title = "Блок защиты линий БЗЛ-03-Р",
                    Content = "Блок защиты линий используется для защиты оборудования, подключенного к адресным шлейфам " +
                              "сигнализации адресной системы безопасности БЗЛ-03-Р АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL03R16),
                    LargeImage = GetBitmap(Resource.BZL03R32)
                },
                new BlocksDescription
                {
                    NameBlock = "BZL04",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/197/",
                    Name = "БЗЛ-04 IP65 Защита RS-485 и ШС",
                    Text = "БЗЛ-04 IP65",
                    Title = "Блок защиты линий БЗЛ-04 IP65",
                    Content = "Блок защиты линий (грозозащита - 1 канал защиты линии связи RS-485 или шлейфов сигнализации " +
                              "12В, 2 канала защиты линий связи RS-485 или шлейфов сигнализации с напряжением в ШС до 24В, " +
                              "1 канал защиты линии питания до 24В), корпус IP65 БЗЛ-04 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL0416),
                    LargeImage = GetBitmap(Resource.BZL0432)
                },
                new BlocksDescription
                {
                    NameBlock = "BZL05",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/198/",
                    Name = "БЗЛ-05-12(24) Защита ШС",
                    Text = "БЗЛ-05-12(24)",
                    Title = "Блок защиты линий связи БЗЛ-05-12(24)",
                    Content = "Блок защиты линий связи, предназначены для защиты оборудования, подключенного к шлейфам " +
                              "сигнализации (извещатели охранные и пожарные, сетевые контроллеры шлейфов сигнализации " +
                              "СКШС), линиям связи и линиям вторичного питания систем сигнализации. БЗЛ-05 содержит – " +
                              "два канала защиты линии (шлейфы сигнализации или линии электропитания). Выпускаются в " +
                              "двух исполнениях (12В и 24В). АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL0516),
                    LargeImage = GetBitmap(Resource.BZL0532)
                },
                new BlocksDescription
                {
                    NameBlock = "BZL06",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/vspomogatelnye-ustroystva/199/",
                    Name = "БЗЛ-06 Защита RS-485",
                    Text = "БЗЛ-06",
                    Title = "Блок защиты линий связи БЗЛ-06",
                    Content = "Блок защиты линий связи, предназначены для защиты оборудования, подключенного к линии связи " +
                              "интерфейса «RS-485» (сетевые контроллеры шлейфов сигнализации СКШС и т.п.). " +
                              "БЗЛ-06 содержит – один канал защиты линии связи «RS-485». АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL0616),
                    LargeImage = GetBitmap(Resource.BZL0632)
                },
                new BlocksDescription
                {
                    NameBlock = "BZL07",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/vspomogatelnye-ustroystva/200/",
                    Name = "БЗЛ-07-12(24) Защита линий VDC",
                    Text = "БЗЛ-07-12(24)",
                    Title = "Блок защиты линий связи БЗЛ-07-12(24)",
                    Content = "Блок защиты линий связи, предназначены для защиты оборудования, подключенного к линиям " +
                              "вторичного питания систем сигнализации, от наведенных импульсных перенапряжений " +
                              "(грозовых, электростатических разрядов и т.п.) в пределах 1 – 2 зон молниезащиты. " +
                              "Конструктивно БЗЛ  предназначен для крепления на 35 мм DIN-рейку. " +
                              "БЗЛ-07-12(24) содержит – один канал защиты линии питания напряжением 12В или 24В с током до 5А. АСБ «Норвекс».",
                    Image = GetBitmap(Resource.BZL0716),
                    LargeImage = GetBitmap(Resource.BZL0732)
                },
                new BlocksDescription
                {
                    NameBlock = "MKZmini",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Protection.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/prochie-adresnye-ustroystva/133/",
                    Name = "МКЗ мини Модуль Изоляция КЗ в +-SHL",
                    Text = "МКЗ мини",
                    Title = "Модуль изоляции короткого замыкания МКЗ мини",
                    Content = "Модуль изоляции короткого замыкания, без тампера, напряжение 9-40В, Imax-150мА, МКЗ мини " +
                              "АСБ «Норвекс».",
                    Image = GetBitmap(Resource.MKZmini16),
                    LargeImage = GetBitmap(Resource.MKZmini32)
                }
            });

            //Инициализация Расширители.
            blocksDescriptionPanel.Add("Расширители", new List<BlocksDescription>
            {
                new BlocksDescription
                {
                    // Expander entries all come from one drawing file. Their order in this list is
                    // the order in which they are stored under the category key.
                    NameBlock = "AR1",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Expanders.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/rasshiriteli/98/",
                    Name = "АР1 Адресный расширитель на +- ШС",
                    Text = "АР1",
                    Title = "Адресный расширитель на один шлейф АР1",
                    Content = "Адресный расширитель на 1 активный шлейф, потребление 3 мА. АР1 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.AR116),
                    LargeImage = GetBitmap(Resource.AR132)
                },
                new BlocksDescription
                {
                    NameBlock = "ARmini",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Expanders.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/rasshiriteli/84/",
                    Name = "АРмини Адресный расширитель на 2 ШС",
                    Text = "АРмини",
                    Title = "Адресный расширитель на 1 или 2 шлейфа (адресная метка) АРмини",
                    Content = "Адресный расширитель на 1 или 2 шлейфа (адресная метка), АРмини АСБ «Норвекс».",
                    Image = GetBitmap(Resource.ARmini16),
                    LargeImage = GetBitmap(Resource.ARmini32)
                },
                new BlocksDescription
                {
                    NameBlock = "ARminiP",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Expanders.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/rasshiriteli/134/",
                    Name = "АРмини-П Адрес на 2 ШС IP65",
                    Text = "АРмини-П",
                    Title = "Адресный расширитель АРмини-П",
                    Content = "Адресный расширитель, отличается корпусом и наличием защиты линий связи устройства " +
                              "(адресный и безадресные ШС) от наведенных импульсных перенапряжений (грозовых, " +
                              "электростатических разрядов и т.п.)  АРмини-П АСБ «Норвекс».",
                    Image = GetBitmap(Resource.ARminiP16),
                    LargeImage = GetBitmap(Resource.ARminiP32)
                },
                new BlocksDescription
                {
                    NameBlock = "AR5",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Expanders.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/rasshiriteli/85/",
                    Name = "АР5 исп.6 Адресный расширитель на 5 ШС",
                    Text = "АР5 исп.6",
                    Title = "Адресный расширитель на 5 шлейфов АР5 исп.6",
                    Content = "Адресный расширитель на 5 шлейфов, на 1 активный шлейф, потребление 3 мА, " +
                              "и 4 для сухих контактов, АР5 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.AR516),
                    LargeImage = GetBitmap(Resource.AR532)
                }
            });

            //Инициализация Тушение.
            blocksDescriptionPanel.Add("Тушение", new List<BlocksDescription>
            {
                new BlocksDescription
                {
                    // In this group one entry sets IsHelpEnabled to false and leaves HelpSource
                    // empty. The flag, not the string, marks that entry as having no help page.
                    NameBlock = "PPO01",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Quenching.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/avtomaticheskaya-sisetma-pozha/170/",
                    Name = "ППО-01 Пульт АСПТ объект",
                    Text = "ППО-01",
                    Title = "Пульт пожарный объектовый ППО-01",
                    Content = "Пульт пожарный объектовый предназначен для объектового управления и индикации состояния АСПТ," +
                              " ППО-01 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.PPO0116),
                    LargeImage = GetBitmap(Resource.PPO0132)
                },
                new BlocksDescription
                {
                    NameBlock = "PPD01",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Quenching.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/avtomaticheskaya-sisetma-pozha/171/",
                    Name = "ППД-01 Пульт АСПТ диспетчерский",
                    Text = "ППД-01",
                    Title = "Пульт пожарный диспетчерский ППД-01",
                    Content = "Пульт пожарный диспетчерский на 8 направлений АСПТ, ППД-01 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.PPD0116),
                    LargeImage = GetBitmap(Resource.PPD0132)
                },
                new BlocksDescription
                {
                    NameBlock = "MPT10",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Quenching.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/avtomaticheskaya-sisetma-pozha/173/",
                    Name = "МПТ10 IP20 АСПТ 10 выходов",
                    Text = "МПТ10",
                    Title = "Адресный модуль управления пожаротушением на 10 выходов МПТ10",
                    Content = "Модуль пожаротушения на 10 выходов, подключается к адресной линии +-SHL, АСПТ МПТ10 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.MPT1016),
                    LargeImage = GetBitmap(Resource.MPT1032)
                },
                new BlocksDescription
                {
                    NameBlock = "MPT10IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Quenching.dwg",
                    IsHelpEnabled = false,
                    HelpSource = "",
                    Name = "МПТ10 IP65 АСПТ 10 выходов",
                    Text = "МПТ10 IP65",
                    Title = "Адресный модуль управления пожаротушением на 10 выходов МПТ10 IP65",
                    Content = "Модуль пожаротушения на 10 выходов, подключается к адресной линии" +
                              " +-SHL, АСПТ корпус IP65 МПТ10 IP65 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.MPT10IP6516),
                    LargeImage = GetBitmap(Resource.MPT10IP6532)
                },
                new BlocksDescription
                {
                    NameBlock = "SKUP01",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Quenching.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/avtomaticheskaya-sisetma-pozha/174/",
                    Name = "СКУП-01 IP20 прибор 4 выхода",
                    Text = "СКУП-01",
                    Title = "Сетевой контроллер управления пожаротушением СКУП-01 IP20",
                    Content = "Сетевой контроллер управления пожаротушением на 4 выхода, корпус IP20 СКУП-01 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKUP0116),
                    LargeImage = GetBitmap(Resource.SKUP0132)
                },
                new BlocksDescription
                {
                    NameBlock = "SKUP01IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Quenching.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/avtomaticheskaya-sisetma-pozha/175/",
                    Name = "СКУП-01 IP65 прибор 4 выхода",
                    Text = "СКУП-01 IP65",
                    Title = "Сетевой контроллер управления пожаротушением СКУП-01 IP65",
                    Content = "Сетевой контроллер управления пожаротушением на 4 выхода, корпус IP65 СКУП-01 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKUP01IP6516),
                    LargeImage = GetBitmap(Resource.SKUP01IP6532)
                }
            });

            //Инициализация Реле.
            blocksDescriptionPanel.Add("Реле", new List<BlocksDescription>
            {
                new BlocksDescription
                { 
                    // The relay group also contains an entry with help disabled and an empty
                    // HelpSource. All the others carry an address and set the flag to true.
                    NameBlock = "ISM5",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/ispolnitelnye-moduli/119/",
                    Name = "ИСМ5 +-SHL 2х12-24VDC 2.6A",
                    Text = "ИСМ5",
                    Title = "Адресный исполнительный модуль. контроль обрыва цепей нагрузки ИСМ5",
                    Content = "Модуль управления на адресном шлейфе с двумя  выходами 12..24 VDC до 2.6А. контроль короткого " +
                              "замыкания и обрыва, защита от перегрузки. ИСМ5 АСБ «Норвекс».",                    
                    Image = GetBitmap(Resource.ISM516), 
                    LargeImage = GetBitmap(Resource.ISM532)
                },
                new BlocksDescription
                {
                    NameBlock = "ISM22_1",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/ispolnitelnye-moduli/97/",
                    Name = "ИСМ22 исп.1 2 Реле + 2 ШС",
                    Text = "ИСМ22 исп.1",
                    Title = "Адресный исполнительный модуль на 2 релейных выхода ИСМ22 исп.1",
                    Content = "Адресный исполнительный модуль двухканальный 2 реле + 2 шлейфа, ИСМ22 исполнение 1 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.ISM221_16),
                    LargeImage = GetBitmap(Resource.ISM221_32)
                },
                new BlocksDescription
                {
                    NameBlock = "ISM22_2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/ispolnitelnye-moduli/88/",
                    Name = "ИСМ22 исп.2 2 Реле ~220VAC + 2 ШС",
                    Text = "ИСМ22 исп. 2",
                    Title = "Адресный исполнительный модуль 2-канальный повышенной мощности ИСМ22 исп. 2",
                    Content = "Адресный исполнительный модуль двухканальный 2 реле ~220VAC + 2 шлейфа, ИСМ22 исполнение 2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.ISM222_16),
                    LargeImage = GetBitmap(Resource.ISM222_32)
                },
                new BlocksDescription
                {
                    NameBlock = "ISM220",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/ispolnitelnye-moduli/87/",
                    Name = "ИСМ220 Модуль ППА",
                    Text = "ИСМ220",
                    Title = "Адресный исполнительный модуль для коммутации нагрузки в цепях 220 В ИСМ220",
                    Content = "Адресный исполнительный модуль одноканальный (1 реле) ~220VAC, ИСМ220 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.ISM22016),
                    LargeImage = GetBitmap(Resource.ISM22032)
                },
                new BlocksDescription
                { 
                    NameBlock = "ISM220_4",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/ispolnitelnye-moduli/89/",
                    Name = "ИСМ220 исп.4 2 Реле ~220VAC",
                    Text = "ИСМ220 исп.4",
                    Title = "Адресный исполнительный модуль для коммутации нагрузки в цепях переменного или постоянного тока ИСМ220 исп.4",
                    Content = "Два переключающих реле до 220В, 2А, могут применяться для управления двумя клапанами с приводами \"Белимо\". " +
                              "Контроль обрыва цепей нагрузки. ИСМ220 исполнение 4, АСБ «Норвекс».",
                    Image = GetBitmap(Resource.ISM220_416),
                    LargeImage = GetBitmap(Resource.ISM220_432)
                },
                new BlocksDescription
                {
                    NameBlock = "SKIU01",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/187/",
                    Name = "СКИУ-01 IP20 4 Реле ~250VAC",
                    Text = "СКИУ-01",
                    Title = "Сетевой контроллер исполнительных устройств СКИУ-01 IP20",
                    Content = "Сетевой контроллер исполнительных устройств, 4 реле Form C, 250В, 2А, корпус IP20 СКИУ-01 АСБ «Норвекс».",    
                    Image = GetBitmap(Resource.SKIU0116),
                    LargeImage = GetBitmap(Resource.SKIU0132)
                },
                new BlocksDescription
                { 
                    NameBlock = "SKIU01IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/188/",
                    Name = "СКИУ-01 IP65 4 Реле ~250VAC",
                    Text = "СКИУ-01 IP65",
                    Title = "Сетевой контроллер исполнительных устройств СКИУ-01 IP65",
                    Content = "Сетевой контроллер исполнительных устройств, 4 реле Form C, 250В, 2А, корпус IP20" +
                              " СКИУ-01 IP65 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKIU01IP6516),
                    LargeImage = GetBitmap(Resource.SKIU01IP6532)
                },
                new BlocksDescription
                {
                    NameBlock = "SKIU02",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/189/",
                    Name = "СКИУ-02 IP20 4 Реле 30VDC",
                    Text = "СКИУ-02",
                    Title = "Сетевой контроллер исполнительных устройств СКИУ-02 IP20",
                    Content = "Сетевой контроллер исполнительных устройств с контролем цепей управления, 4 реле Form A, 30В, 2А, корпус IP20 СКИУ-02 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKIU0216),
                    LargeImage = GetBitmap(Resource.SKIU0232)
                },
                new BlocksDescription
                {
                    NameBlock = "SKIU02IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/190/",
                    Name = "СКИУ-02 IP65 4 Реле 30VDC",
                    Text = "СКИУ-02 IP65",
                    Title = "Сетевой контроллер исполнительных устройств СКИУ-02 IP65",
                    Content = "Сетевой контроллер исполнительных устройств с контролем цепей управления, 4 реле Form A," +
                              " 30В, 2А, корпус IP65 СКИУ-02 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKIU02IP6516),
                    LargeImage = GetBitmap(Resource.SKIU02IP6532)
                },
                new BlocksDescription
                {
                    NameBlock = "SKIU06",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/215/",
                    Name = "СКИУ-06 IP20 6 OUT 2.6А",
                    Text = "СКИУ-06",
                    Title = "Сетевой контроллер исполнительных устройств СКИУ-06 IP20",
                    Content = "Контроллер управления (на RS485). Шесть выходов 12..24 VDC до 2.6А. контроль короткого замыкания" +
                              " и обрыва, защита от перегрузки. Четыре входа для неадресных извещателей с режимом удвоения. " +
                              "СКИУ-06 АСБ «Норвекс».",                    
                    Image = GetBitmap(Resource.SKIU0616), 
                    LargeImage = GetBitmap(Resource.SKIU0632)
                },
                new BlocksDescription
                {
                    NameBlock = "SKIU06IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Relay.dwg",
                    IsHelpEnabled = false,
                    HelpSource = "",
                    Name = "СКИУ-06 IP65 6 OUT 2.6А",
                    Text = "СКИУ-06 IP65",
                    Title = "Сетевой контроллер исполнительных устройств СКИУ-06 IP65",
                    Content = "Контроллер управления (на RS485). Шесть выходов 12..24 VDC до 2.6А. контроль короткого замыкания " +
                              "и обрыва, защита от перегрузки. Четыре входа для неадресных извещателей " +
                              "с режимом удвоения. СКИУ-06 IP65 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKIU06IP6516),
                    LargeImage = GetBitmap(Resource.SKIU06IP6532)
                }
            });

            //Инициализация ИБП.
            blocksDescriptionPanel.Add("ИБП", new List<BlocksDescription>
            {
                new BlocksDescription
                { 
                    // Power supply entries all point at one drawing file, and the block names
                    // distinguish the variants with an underscore and a number.
                    NameBlock = "IBP1200_1",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\PowerSupply.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/istochniki-bespereboynogo-pita/140/",
                    Name = "ИБП-1200 исп.1 12VDC 5A",
                    Text = "ИБП-1200 исп.1",
                    Title = "Источник бесперебойного питания 1200 исп.1",
                    Content = "Источник вторичного электропитания резервированный (12В, 5А, RS-485, аккумуляторный отсек " +
                              "для двух АКБ 17А*ч, 18А*ч., без аккумуляторов). ИБП-1200 исполнение 1 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.IBP1200_116),
                    LargeImage = GetBitmap(Resource.IBP1200_132)
                },
                new BlocksDescription
                { 
                    NameBlock = "IBP1200_2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\PowerSupply.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/istochniki-bespereboynogo-pita/141/",
                    Name = "ИБП-1200 исп.2 12VDC 8A",
                    Text = "ИБП-1200 исп.2",
                    Title = "Источник бесперебойного питания 1200 исп.2",
                    Content = "Источник вторичного электропитания резервированный (12В, 8А, RS-485, аккумуляторный отсек " +
                              "для четырех  АКБ 17А*ч, 18А*ч., без аккумуляторов). ИБП-1200 исполнение 2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.IBP1200_216),
                    LargeImage = GetBitmap(Resource.IBP1200_232)
                },
                new BlocksDescription
                {
                    NameBlock = "IBP2400_1",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\PowerSupply.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/istochniki-bespereboynogo-pita/147/",
                    Name = "ИБП-2400 исп.1 24VDC 5A",
                    Text = "ИБП-2400 исп.1",
                    Title = "Источник бесперебойного питания 2400 исп.1",
                    Content = "Источник вторичного электропитания резервированный (24В, 5А, RS-485, аккумуляторный отсек " +
                              "для двух АКБ 17А*ч, 18А*ч., без аккумуляторов). ИБП-2400 исполнение 1 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.IBP2400_116),
                    LargeImage = GetBitmap(Resource.IBP2400_132)
                },
                new BlocksDescription
                { 
                    NameBlock = "IBP2400_2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\PowerSupply.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/istochniki-bespereboynogo-pita/148/",
                    Name = "ИБП-2400 исп.2 24VDC 8A",
                    Text = "ИБП-2400 исп.2",
                    Title = "Источник бесперебойного питания 2400 исп.2",
                    Content = "Источник вторичного электропитания резервированный (24В, 8А, RS-485, " +
                              "аккумуляторный отсек для четырех  АКБ 17А*ч, 18А*ч., без аккумуляторов). " +
                              "ИБП-2400 исполнение 2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.IBP2400_216),
                    LargeImage = GetBitmap(Resource.IBP2400_232)
                }
            });

            //Инициализация Оповещение.
            blocksDescriptionPanel.Add("Оповещение", new List<BlocksDescription>
            {
                new BlocksDescription
                { 
                    // Only two entries share this drawing file. Their Text values are the labels
                    // used for the catalogue entries.
                    NameBlock = "OSZ",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Alerts.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/prochie-adresnye-ustroystva/81/",
                    Name = "ОСЗ Адресный свето-звуковой",
                    Text = "ОСЗ",
                    Title = "Адресный оповещатель свето-звуковой ОСЗ",
                    Content = "Адресный оповещатель свето-звуковой. Предназначен для светозвуковой индикации тревожных " +
                              "сигналов разного типа по командам от приемно-контрольного прибора. ОСЗ АСБ «Норвекс».",
                    Image = GetBitmap(Resource.OSZ16), 
                    LargeImage = GetBitmap(Resource.OSZ32)
                },
                new BlocksDescription
                {
                    NameBlock = "TI",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Alerts.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/102/?sphrase_id=1647",
                    Name = "ТИ информатор ATC",
                    Text = "ТИ «Норвекс»",
                    Title = "Телефонный информатор ТИ «Норвекс»",
                    Content = "Телефонный информатор ТИ предназначен для передачи извещений об изменении состояния областей охраняемого " +
                              "объекта по коммутируемым проводным линиям городской телефонной сети. ТИ АСБ «Норвекс».",
                    Image = GetBitmap(Resource.TI16), 
                    LargeImage = GetBitmap(Resource.TI32)
                }
            });

            //Инициализация Шлейфы.
            blocksDescriptionPanel.Add("Шлейфы", new List<BlocksDescription>
            {
                new BlocksDescription
                {
                    // The loop controller entries come in pairs that differ by an IP65 suffix in
                    // the block name. Each one is a separate definition in the same drawing.
                    NameBlock = "SKHS01",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Loops.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/177/",
                    Name = "СКШС-01 IP20 4 шлейфа",
                    Text = "СКШС-01",
                    Title = "Сетевой контроллер шлейфов сигнализации, 4 универсальных шлейфа, корпус IP20",
                    Content = "Сетевой контроллер шлейфов сигнализации, 4 универсальных шлейфа, корпус IP20 СКШС-01 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKHS0116),
                    LargeImage = GetBitmap(Resource.SKHS0132)
                },
                new BlocksDescription
                {
                    NameBlock = "SKHS01IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Loops.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/178/",
                    Name = "СКШС-01 IP65 4 Шлейфа",
                    Text = "СКШС-01 IP65",
                    Title = "Сетевой контроллер шлейфов сигнализации, 4 универсальных шлейфа, корпус IP65",
                    Content = "Сетевой контроллер шлейфов сигнализации, 4 универсальных шлейфа, корпус IP65 СКШС-01 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKHS01IP6516),
                    LargeImage = GetBitmap(Resource.SKHS01IP6532)
                },
                new BlocksDescription
                {
                    NameBlock = "SKHS02",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Loops.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/179/",
                    Name = "СКШС-02 IP20 8 шлейфов",
                    Text = "СКШС-02",
                    Title = "Сетевой контроллер шлейфов сигнализации, 8 охранных шлейфов, корпус IP20",
                    Content = "Сетевой контроллер шлейфов сигнализации, 8 охранных шлейфов, корпус IP20, СКШС-02 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKHS0216),
                    LargeImage = GetBitmap(Resource.SKHS0232)
                },
                new BlocksDescription
                {
                    NameBlock = "SKHS02IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Loops.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/180/",
                    Name = "СКШС-02 IP65 8 шлейфов",
                    Text = "СКШС-02 IP65",
                    Title = "Сетевой контроллер шлейфов сигнализации, 8 охранных шлейфов, корпус IP65",
                    Content = "Сетевой контроллер шлейфов сигнализации, 8 охранных шлейфов, корпус IP65, СКШС-02 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKHS02IP6516),
                    LargeImage = GetBitmap(Resource.SKHS02IP6532)
                },
                new BlocksDescription
                {
                    NameBlock = "SKHS04",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Loops.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/185/",
                    Name = "СКШС-04 IP20 16 шлейфов",
                    Text = "СКШС-04",
                    Title = "Сетевой контроллер шлейфов сигнализации, 16 охранных шлейфов, корпус IP20",
                    Content = "Сетевой контроллер шлейфов сигнализации, 16 охранных шлейфов, корпус IP20, СКШС-04 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKHS0416),
                    LargeImage = GetBitmap(Resource.SKHS0432)
                },
                new BlocksDescription
                {
                    NameBlock = "SKHS04IP65",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Loops.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/setevye-kontrollery/186/",
                    Name = "СКШС-04 IP65 16 шлейфов",
                    Text = "СКШС-04 IP65",
                    Title = "Сетевой контроллер шлейфов сигнализации, 16 охранных шлейфов, корпус IP65",
                    Content = "Сетевой контроллер шлейфов сигнализации, 16 охранных шлейфов, корпус IP65, СКШС-04 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.SKHS04IP6516),
                    LargeImage = GetBitmap(Resource.SKHS04IP6532)
                }
            });

            //Инициализация Архив.
            blocksDescriptionPanel.Add("Архив", new List<BlocksDescription>
            {
                new BlocksDescription
                { 
                    // Entries under this key use their own drawing file, separate from the groups
                    // above, even where a similar device appears elsewhere in the catalogue.
                    NameBlock = "IBP12",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Archive.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/istochniki-bespereboynogo-pita/137/",
                    Name = "ИБП-12 12VDC 2.5A",
                    Text = "ИБП-12",
                    Title = "Источник бесперебойного питания 12",
                    Content = "Источник вторичного электропитания резервированный малогабаритный(12В, 2,5А, " +
                              "аккумуляторный отсек для двух АКБ 7А*ч, 9А*ч, без аккумуляторов) ИБП-12 АСБ «Норвекс»",
                    Image = GetBitmap(Resource.IBP1216),
                    LargeImage = GetBitmap(Resource.IBP1232)
                },
                new BlocksDescription
                {
                    NameBlock = "IBP12A",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Archive.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/istochniki-bespereboynogo-pita/145/",
                    Name = "ИБП-12А 12VDC 1.5A",
                    Text = "ИБП-12А",
                    Title = "Источник бесперебойного питания 12А",
                    Content = "Источник вторичного электропитания резервированный малогабаритный(12В, 1.5А, аккумуляторный " +
                              "отсек для двух АКБ 7А*ч, 9А*ч, без аккумуляторов). ИБП-12А АСБ «Норвекс»",
                    Image = GetBitmap(Resource.IBP12A16),
                    LargeImage = GetBitmap(Resource.IBP12A32)
                },
                new BlocksDescription
                { 
                    NameBlock = "IBP12IP53_1",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Archive.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/istochniki-bespereboynogo-pita/138/",
                    Name = "ИБП-12 IP53 исп.1 12VDC 1.5A T(-40)",
                    Text = "ИБП-12 IP53 исп.1",
                    Title = "Источник бесперебойного питания 12 В IP 53 исп.1",
                    Content = "Источник вторичного электропитания резервированный с расширенным ( - 40 + 60)  диапазоном " +
                              "рабочих температур  (12В, 1,5А, RS-485, в составе один термостатированный аккумулятор " +
                              "типа А512/6,5S - 12В, 6.5А/ч). ИБП-12 IP53 исполнение 1 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.IBP12IP53_116), 
                    LargeImage = GetBitmap(Resource.IBP12IP53_132)
                },
                new BlocksDescription
                {
                    NameBlock = "IBP12IP53_2",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Archive.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://norvex.example/products/istochniki-bespereboynogo-pita/139/",
                    Name = "ИБП-12 IP53 исп.2 12VDC 1.5A T(-40)",
                    Text = "ИБП-12 IP53 исп.2 ",
                    Title = "Источник бесперебойного питания 12 В IP 53 исп.2",
                    Content = "Источник вторичного электропитания резервированный с расширенным ( - 40 + 60)  диапазоном " +
                              "рабочих температур  (12В, 1,5А, RS-485, в составе два термостатированных аккумуляторов " +
                              "типа А512/6,5S - 12В, 6.5А/ч). ИБП-12 IP53 исполнение 2 АСБ «Норвекс».",
                    Image = GetBitmap(Resource.IBP12IP53_216),
                    LargeImage = GetBitmap(Resource.IBP12IP53_232)
                },
                new BlocksDescription
                {
                    NameBlock = "MKZ",
                    PathBlocks = entryDllAssemblyLocation + "\\Resources\\NorvexBlocks\\Archive.dwg",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/products/prochie-adresnye-ustroystva/80/",
                    Name = "МКЗ Модуль Изоляции КЗ в +-SHL",
                    Text = "МКЗ",
                    Title = "Модуль изоляции короткого замыкания МКЗ",
                    Content = "Модуль изоляции короткого замыкания, напряжение 9-40В, Imax-150мА, МКЗ АСБ «Норвекс».",
                    Image = GetBitmap(Resource.MKZ16),
                    LargeImage = GetBitmap(Resource.MKZ32)
                }
            });

            //Инициализация База знаний.
            blocksDescriptionPanel.Add("База знаний", new List<BlocksDescription>
            {
                new BlocksDescription
                {
                    // In this last group PathBlocks holds a web address, the same as HelpSource,
                    // instead of a drawing file path. These entries are therefore not block
                    // sources like the others.
                    NameBlock = "Rubicon",
                    PathBlocks = "https://www.norvex.example/company/",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/company/",
                    Name = "Информация о компании",
                    Text = "О компании",
                    Title = "Информация о компании",
                    Content = "Информация о компании",
                    Image = GetBitmap(Resource.About_16x16),
                    LargeImage = GetBitmap(Resource.About_32x32)
                },
                new BlocksDescription
                {
                    NameBlock = "tip",
                    PathBlocks = "https://www.norvex.example/projects/?utm_source=autocad&utm_campaign=ver.01",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/projects/?utm_source=autocad&utm_campaign=ver.01",
                    Name = "Типовые проекты",
                    Text = "Типовые\nпроекты",
                    Title = "Типовые проекты",
                    Content = "Набор типовых проектов на оборудовании АСБ «Норвекс».",
                    Image = GetBitmap(Resource.tip16),
                    LargeImage = GetBitmap(Resource.tip32)
                },
                new BlocksDescription
                {
                    NameBlock = "rec",
                    PathBlocks = "https://www.norvex.example/projects/recommendations-for-use/?utm_source=autocad&utm_campaign=ver.01",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/projects/recommendations-for-use/?utm_source=autocad&utm_campaign=ver.01",
                    Name = "Рекомендации по применению",
                    Text = "Рекомендации",
                    Title = "Рекомендации по применению",
                    Content = "Рекомендации по применению",
                    Image = GetBitmap(Resource.rec16),
                    LargeImage = GetBitmap(Resource.rec32)
                },
                new BlocksDescription
                {
                    NameBlock = "teh",
                    PathBlocks = "https://www.norvex.example/podderzhka/?utm_source=autocad&utm_campaign=ver.01",
                    IsHelpEnabled = true,
                    HelpSource = "https://www.norvex.example/podderzhka/?utm_source=autocad&utm_campaign=ver.01",
                    Name = "Техническая поддержка",
                    Text = "Техподдержка",
                    Title = "Техническая поддержка",
                    Content = "Техническая поддержка",
                    Image = GetBitmap(Resource.teh16),
                    LargeImage = GetBitmap(Resource.teh32)
                }
            });
        }

        /// <summary>
        /// Numbers the address devices on one or two loops of a panel. It gathers device blocks,
        /// gives each a temporary probe circle, and binds each device to the first loop segment its
        /// circle crosses. It then orders devices by segment and by distance along it, checks the
        /// 255-address limit per loop, writes labels and XData, erases the circles and commits.
        /// panel.Loop_1 (and Loop_2 when numberingOfTwoLoops is true) must already hold segment
        /// lists, as ConnectCableToPanel builds them. A direction flag set to true numbers that
        /// loop from its last segment back to the first.
        /// </summary>
        public static void NumberingLoop(bool numberingOfTwoLoops, ControlPanel panel, int panelNumber, int startNumber1, bool numberingDirection1, int startNumber2,
                                 bool numberingDirection2)
        {
            // Works on whichever drawing is active when the call is made. All reads, edits and the
            // final regen go to this one document.
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // This collection is only passed through to InsertCircleCenterBlock. Nothing else in
            // this method reads it.
            var intersecPoint = new ObjectIdCollection();
            // Collects one record per recognised device block: the reference, its probe circle and
            // its scale. Later steps fill in the loop, segment, hit point and distances.
            var blockUGO = new List<BlockIntersectionPoint>();
            

            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The document is locked for the whole edit and released after the commit at the
                // end. If an exception leaves the using block early, the lock is not disposed
                // here.
                var docLck = doc.LockDocument();
                // The same model space record is opened twice in this transaction. This read
                // handle is used to enumerate entities, and the write handle below is used to
                // append the temporary circles.
                var acCurSpaceBlkTbl = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                var spaceModel = tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite) as BlockTableRecord;

                // Enumerating a BlockTableRecord yields ObjectIds, so entities are opened only
                // after the cheap class check below.
                foreach (var blockModel in acCurSpaceBlkTbl)
                {
                    // "INSERT" is the DXF class name of block references. Filtering on it skips
                    // lines, polylines and the rest without opening them.
                    if (blockModel.ObjectClass.DxfName == "INSERT")
                    {
                        // Opened for write because the device's UGOREDUCTION attribute and its
                        // XData are changed later in this same transaction.
                        var blRef = (BlockReference)tr.GetObject(blockModel, OpenMode.ForWrite);
                        // Devices are recognised by the name of their current visibility state,
                        // not by block name. The same dynamic block can therefore count or not
                        // depending on the state chosen.
                        string visib = AutoCAD_API.GetCurrentVisibilityName(blRef);
                        // Each test is a substring match. The non-short-circuit | evaluates every
                        // Contains but gives the same result as ||. A block counts as a device
                        // when its visibility name contains any one of these fixed texts.
                        if (visib.Contains("УГО извещателя дымового А3ДПИ") |
                            visib.Contains("УГО извещателя теплового АТИ") |
                            visib.Contains("УГО извещателя ручного ИР") |
                            visib.Contains("УГО дымового извещателя А2ДПИ") |
                            visib.Contains("УГО инфракрасного извещателя АОПИ") |
                            visib.Contains("УГО извещатель разбития стекла ИРС") |
                            visib.Contains("УГО извещателя магнито-контактного АМК") |
                            visib.Contains("УГО адресного извещателя вибрационного АВИ") |
                            visib.Contains("УГО адресного расширителя АР") |
                            visib.Contains("УГО адресного расширителя на 2 ШС АР") |
                            visib.Contains("УГО адресный расширитель на 5 ШС АР") |
                            visib.Contains("УГО свето-звукового оповещателя верх ОСЗ") |
                            visib.Contains("УГО модуля пожаротушения МПТ10") |
                            visib.Contains("УГО исполнительного модуля ИСМ") |
                            visib.Contains("УГО модуля изоляции замыкания МКЗ"))
                        {
                            // spaceModel comes from an "as" cast, so it is null only when the
                            // model space object is not a BlockTableRecord. In that case no circle
                            // is drawn and the block is not recorded.
                            if (spaceModel != null)
                            {
                                // The probe radius grows with the block's scale. A scale of 2
                                // gives a radius of 3.5 × 2 = 7 drawing units, so larger symbols
                                // reach cables drawn further from their insertion point.
                                double blockScale = AutoCAD_API.GetCurrentScale(blRef);
                                // The circle is added to model space inside this transaction. It
                                // is erased again in the final loop, before commit, so it never
                                // stays in the drawing.
                                Circle centCirc = AutoCAD_API.InsertCircleCenterBlock(tr, intersecPoint, spaceModel, blRef, 3.5 * blockScale);
                                blockUGO.Add(new BlockIntersectionPoint { BlockRef = blRef, CircleBlock = centCirc, BlockScale = blockScale});
                            }
                        }
                    }
                }

                // Holds the ObjectId of every device already bound to a segment. The check against
                // it means a device matched on loop 1 is never re-bound on loop 2, and each device
                // gets at most one segment.
                var usedBlock = new List<ObjectId>();
                // Each device is tested against loop 1 first and then, if two loops are numbered,
                // against loop 2. Only the first hit counts.
                foreach (var circleUGO in blockUGO)
                {
                    // Segments are visited in polyline order. The break after a hit means that
                    // when a circle crosses two segments, for example at a polyline corner, the
                    // lower segment number wins.
                    foreach (var oneLineSegment in panel.Loop_1.LinesSegmentLoop)
                    {
                        // A fresh collection for each segment stops hit points from an earlier
                        // segment from being mistaken for hits on this one.
                        var intersecPointCollection = new Point3dCollection();
                        // Straight segments are tested through their Line, arc segments through
                        // the single-segment polyline built for them. Coincident, point and empty
                        // segments add no points, so they can never take a device.
                        switch (oneLineSegment.segmentType)
                        {
                            case SegmentType.Line:
                                {
                                    // Intersect.OnBothOperands returns only points that lie on the
                                    // actual segment and the actual circle, not on their infinite
                                    // extensions. A circle near the continuation of a line
                                    // therefore does not count.
                                    oneLineSegment.line.IntersectWith(circleUGO.CircleBlock, Intersect.OnBothOperands, intersecPointCollection, IntPtr.Zero, IntPtr.Zero);
                                    break;
                                }
                            case SegmentType.Arc:
                                {
                                    oneLineSegment.polyline.IntersectWith(circleUGO.CircleBlock, Intersect.OnBothOperands, intersecPointCollection, IntPtr.Zero, IntPtr.Zero);
                                    break;
                                }
                            case SegmentType.Coincident:
                                break;
                            case SegmentType.Point:
                                break;
                            case SegmentType.Empty:
                                break;
                        }
                        // A device is bound only if this segment produced at least one point and
                        // the device is not already in usedBlock.
                        if (intersecPointCollection.Count > 0 && !usedBlock.Contains(circleUGO.BlockRef.ObjectId))
                        {
                            // When the circle crosses the segment twice, only the first point in
                            // the returned collection is kept as the device's position on the
                            // cable.
                            circleUGO.IntersectionPoint = intersecPointCollection[0];
                            // Both distances below use the endpoints of the segment's Line for
                            // every segment type, so an arc segment is measured from its start and
                            // end points.
                            double xStart = oneLineSegment.line.StartPoint.X;
                            double yStart = oneLineSegment.line.StartPoint.Y;
                            double xEnd = oneLineSegment.line.EndPoint.X;
                            double yEnd = oneLineSegment.line.EndPoint.Y;
                            double xInter = circleUGO.IntersectionPoint.X;
                            double yInter = circleUGO.IntersectionPoint.Y;
                            // Straight-line distance from the hit point to the segment's end
                            // point. For a segment from (0,0) to (10,0) and a hit at (3,0) this
                            // gives 7.
                            Double x = Math.Sqrt((Math.Pow(xEnd - xInter, 2) + Math.Pow(yEnd - yInter, 2)));
                            // Distance from the hit point to the segment's start point. With the
                            // same segment and hit, this gives 3.
                            Double x2 = Math.Sqrt((Math.Pow(xStart - xInter, 2) + Math.Pow(yStart - yInter, 2)));
                            // LengthMin stores the distance to the segment end and LengthMax the
                            // distance to the start, as computed above. The ordering in the
                            // numbering step relies on exactly this pairing.
                            circleUGO.LengthMin = x;
                            circleUGO.LengthMax = x2;
                            // The segment index, taken from the vertex position at which the
                            // segment begins, is the main sort key for numbering.
                            circleUGO.SegmentNumber = oneLineSegment.segmentNumber;
                            circleUGO.LoopNumber = 1;
                            usedBlock.Add(circleUGO.BlockRef.ObjectId);
                            // Stops scanning loop 1 for this device, so later segments cannot
                            // replace the first match.
                            break;
                        }
                    }
                    // The second loop pass runs only for two-loop numbering. Because usedBlock is
                    // checked again, only devices left unbound on loop 1 can be taken here.
                    if (numberingOfTwoLoops)
                    {
                        // Same segment walk as for loop 1. The same rule applies: the first
                        // segment whose intersection test finds a point takes the device.
                        foreach (var oneLineSegment in panel.Loop_2.LinesSegmentLoop)
                        {
                            var intersecPointCollection = new Point3dCollection();
                            switch (oneLineSegment.segmentType)
                            {
                                case SegmentType.Line:
                                {
                                    oneLineSegment.line.IntersectWith(circleUGO.CircleBlock, Intersect.OnBothOperands, intersecPointCollection, IntPtr.Zero, IntPtr.Zero);
                                        break;
                                }
                                case SegmentType.Arc:
                                {
                                    oneLineSegment.polyline.IntersectWith(circleUGO.CircleBlock, Intersect.OnBothOperands, intersecPointCollection, IntPtr.Zero, IntPtr.Zero);
                                        break;
                                }
                                case SegmentType.Coincident:
                                    break;
                                case SegmentType.Point:
                                    break;
                                case SegmentType.Empty:
                                    break;
                            }
                            // A device already bound on loop 1 has its id in usedBlock, so this
                            // test fails for it even when its circle also touches a loop 2 cable.
                            if (intersecPointCollection.Count > 0 && !usedBlock.Contains(circleUGO.BlockRef.ObjectId))
                            {
                                circleUGO.IntersectionPoint = intersecPointCollection[0];
                                double xStart = oneLineSegment.line.StartPoint.X;
                                double yStart = oneLineSegment.line.StartPoint.Y;
                                double xEnd = oneLineSegment.line.EndPoint.X;
                                double yEnd = oneLineSegment.line.EndPoint.Y;
                                double xInter = circleUGO.IntersectionPoint.X;
                                double yInter = circleUGO.IntersectionPoint.Y;
                                Double x = Math.Sqrt((Math.Pow(xEnd - xInter, 2) + Math.Pow(yEnd - yInter, 2)));
                                Double x2 = Math.Sqrt((Math.Pow(xStart - xInter, 2) + Math.Pow(yStart - yInter, 2)));
                                circleUGO.LengthMin = x;
                                circleUGO.LengthMax = x2;
                                circleUGO.SegmentNumber = oneLineSegment.segmentNumber;
                                // Marks the device for loop 2, which is the only thing that puts
                                // it into the second ordered list below.
                                circleUGO.LoopNumber = 2;
                                usedBlock.Add(circleUGO.BlockRef.ObjectId);
                                break;
                            }
                        }
                    }
                }

                // Keeps only devices that received both distances, meaning devices bound to loop
                // 1. Blocks whose circle touched no cable are left out and stay unnumbered. The
                // default order is ascending segment number.
                var closeBlockUGO = blockUGO.Where(block => block.LengthMin != null && block.LengthMax != null && block.LoopNumber == 1)
                    .OrderBy(x => x.SegmentNumber).ToList();
                // The same selection for loop 2. The list stays empty when only one loop is
                // numbered, because no device then gets LoopNumber 2.
                var closeBlockUGO2 = blockUGO.Where(block => block.LengthMin != null && block.LengthMax != null && block.LoopNumber == 2)
                    .OrderBy(x => x.SegmentNumber).ToList();

                // Panel XData keys are cleared and then written again in this run. These two are
                // written before the address check, so they change even when numbering is later
                // refused for exceeding 255.
                AutoCAD_API.RemoveXdata(panel.BlockRefPanel.ObjectId, "ITVnumberingordeby");
                AutoCAD_API.RemoveXdata(panel.BlockRefPanel.ObjectId, "ITVnumberofloops");
                string numberingordeby = "";
                // Loop labels combine a fixed prefix, the panel number and the loop index. Panel 3
                // gives "АШ3.1", and with two loops the list becomes "АШ3.1;АШ3.2".
                string loops = "АШ" + panelNumber + ".1";
                // An extra "1." segment is added to loop 1 device codes only when two loops are
                // numbered, so a single loop gives codes like "R 3.5" and two loops give "R
                // 3.1.5".
                string numbers = "";
                if (numberingOfTwoLoops)
                {
                    AutoCAD_API.AddXdata(panel.BlockRefPanel.ObjectId, "ITVnumberofloops", "2");
                    loops = loops + ";АШ" + panelNumber + ".2";
                    numbers = "1.";
                }
                else
                {
                    AutoCAD_API.AddXdata(panel.BlockRefPanel.ObjectId, "ITVnumberofloops", "1");
                }

                // Reverse direction sorts loop 1 by descending segment number, so numbering starts
                // at the segment farthest along the polyline. The flag is recorded as "1", or "0"
                // for forward.
                if (numberingDirection1)
                {
                    closeBlockUGO = blockUGO.Where(block => block.LengthMin != null && block.LengthMax != null && block.LoopNumber == 1)
                        .OrderByDescending(x => x.SegmentNumber).ToList();
                    numberingordeby = "1";
                }
                else
                {
                    numberingordeby = "0";
                }

                // The loop 2 direction is recorded only for two-loop numbering. The stored text
                // ends up as "0" or "1" for one loop, and "0;1" style pairs for two loops.
                if (numberingDirection2 & numberingOfTwoLoops)
                {
                    closeBlockUGO2 = blockUGO.Where(block => block.LengthMin != null && block.LengthMax != null && block.LoopNumber == 2)
                        .OrderByDescending(x => x.SegmentNumber).ToList();
                    numberingordeby = numberingordeby + ";1";
                }
                else if (!numberingDirection2 & numberingOfTwoLoops)
                {
                    numberingordeby = numberingordeby + ";0";
                }
                // The stored order flags let the panel block carry the directions used in the last
                // numbering run.
                AutoCAD_API.AddXdata(panel.BlockRefPanel.ObjectId, "ITVnumberingordeby", numberingordeby);

                // Numbering runs only when the last address, the start number plus the device count
                // less one, is at most 255. For example, 250 devices starting at 10 end at 259,
                // which reports an excess of 4 and leaves the whole loop unnumbered.
                if (closeBlockUGO.Count + startNumber1 - 1 > 255)
                {
                    // When loop 1 is over the limit, nothing on loop 1 is numbered and its
                    // polyline XData is untouched. Loop 2 is still processed, and the circles are
                    // still erased before commit.
                    MessageBox.Show(
                        $"Адресное пространство приемно-контрольного прибора АШ{panelNumber}.1 превышено на - {(closeBlockUGO.Count + startNumber1 - 1) - 255} АУ. Необходимо отключить лишние АУ от шлейфа и повторить нумерацию заново.\n *АУ - адресное устройство."
                        , "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // GroupBy keeps groups in the order their keys first appear, so the segment
                    // order chosen above, ascending or descending, decides the group order.
                    foreach (var oneGroupCloseBlockUGO in closeBlockUGO.GroupBy(x => x.SegmentNumber))
                    {
                        // Inside one segment the forward direction sorts by distance from the
                        // segment start. Devices at 3 and 8 along a 10-unit segment get numbered 3
                        // first, then 8.
                        var groupBlockUGO = oneGroupCloseBlockUGO.OrderBy(x => x.LengthMax);
                        // The reverse direction sorts by distance to the segment end instead. For
                        // the same devices the distances are 7 and 2, so the device at 8 is
                        // numbered first.
                        if (numberingDirection1) groupBlockUGO = oneGroupCloseBlockUGO.OrderBy(x => x.LengthMin);

                        foreach (var block in groupBlockUGO)
                        {
                            // The device's short label comes from its "ITVreduction" XData and
                            // becomes the first part of the visible code.
                            var reduction = AutoCAD_API.GetXDataBlockDescription("ITVreduction", tr, block.BlockRef);
                            // Builds label, space, panel number, optional loop marker, then
                            // address. Label "R", panel 3, single loop and address 12 give "R
                            // 3.12".
                            var codeUGO = reduction + " " + panelNumber + "." + numbers + startNumber1;
                            // The code is written into the block's UGOREDUCTION attribute, which
                            // is what shows the address on the drawing.
                            AutoCAD_API.SetValueAttribute(tr, "UGOREDUCTION", codeUGO, block.BlockRef);
                            // Four XData keys on the device are cleared before being written
                            // again, so numbering the same loop a second time replaces the values
                            // instead of adding new ones.
                            AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVloopnumber");
                            AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVnumbersegmentinstallation");
                            AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVintersectionpoint");
                            AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVnumberinloop");
                            AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVloopnumber", "АШ" + panelNumber + ".1");
                            AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVnumbersegmentinstallation", "" + block.SegmentNumber);
                            // The hit point is stored as "x;y" text built from the two doubles,
                            // using the current culture's number format.
                            AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVintersectionpoint", block.IntersectionPoint.X + ";" + block.IntersectionPoint.Y);
                            // The address stored here is the counter's value before the increment
                            // below. It matches the number used in codeUGO.
                            AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVnumberinloop", "" + startNumber1);
                            // Addresses run consecutively across all segments of the loop.
                            // Starting at 1 with four devices gives 1, 2, 3 and 4.
                            startNumber1++;
                        }
                    }
                    // Once every loop 1 device is numbered, the loop polyline gets its loop label
                    // and the panel number, and the panel gets the full label list.
                    AutoCAD_API.RemoveXdata(panel.Loop_1.PolylineModel.ObjectId, "ITVloopnumber");
                    AutoCAD_API.RemoveXdata(panel.BlockRefPanel.ObjectId, "ITVloopnumber");
                    AutoCAD_API.RemoveXdata(panel.Loop_1.PolylineModel.ObjectId, "ITVpanelnumber");
                    AutoCAD_API.AddXdata(panel.Loop_1.PolylineModel.ObjectId, "ITVloopnumber", "АШ" + panelNumber + ".1");
                    // The panel receives the combined label list for one or both loops, not only
                    // "АШn.1". A later write in the loop 2 branch sets the same value again.
                    AutoCAD_API.AddXdata(panel.BlockRefPanel.ObjectId, "ITVloopnumber", loops);
                    // The panel number written on the polyline comes from panel.NumberPanel, not
                    // from the panelNumber argument used in the codes above.
                    AutoCAD_API.AddXdata(panel.Loop_1.PolylineModel.ObjectId, "ITVpanelnumber", "" + panel.NumberPanel);                    
                }
                if (numberingOfTwoLoops)
                {
                    // The same limit check as for loop 1, using the loop 2 device count and start
                    // number, and reported under the ".2" label.
                    if (closeBlockUGO2.Count + startNumber2 - 1 > 255)
                    {
                        MessageBox.Show(
                            $"Адресное пространство приемно-контрольного прибора АШ{panelNumber}.2 превышено на - {(closeBlockUGO2.Count + startNumber2 - 1) - 255} АУ. Необходимо отключить лишние АУ от шлейфа и повторить нумерацию заново.\n *АУ - адресное устройство.",
                             "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        foreach (var oneGroupCloseBlockUGO in closeBlockUGO2.GroupBy(x => x.SegmentNumber))
                        { 
                            var groupBlockUGO = oneGroupCloseBlockUGO.OrderBy(x => x.LengthMax);
                            if (numberingDirection2) groupBlockUGO = oneGroupCloseBlockUGO.OrderBy(x => x.LengthMin);

                            foreach (var block in groupBlockUGO)
                            {
                                var reduction = AutoCAD_API.GetXDataBlockDescription("ITVreduction", tr, block.BlockRef);
                                // Loop 2 codes always include ".2", as in "R 3.2.7", because this
                                // branch runs only for two-loop numbering.
                                var codeUGO = reduction + " " + panelNumber + ".2" + "." + startNumber2;
                                AutoCAD_API.SetValueAttribute(tr, "UGOREDUCTION", codeUGO, block.BlockRef);
                                AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVloopnumber");
                                AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVnumbersegmentinstallation");
                                AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVintersectionpoint");
                                AutoCAD_API.RemoveXdata(block.BlockRef.ObjectId, "ITVnumberinloop");
                                AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVloopnumber", "АШ" + panelNumber + ".2");
                                AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVnumbersegmentinstallation", "" + block.SegmentNumber);
                                AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVintersectionpoint", block.IntersectionPoint.X + ";" + block.IntersectionPoint.Y);
                                AutoCAD_API.AddXdata(block.BlockRef.ObjectId, "ITVnumberinloop", "" + startNumber2);
                                startNumber2++;
                            }
                        }
                        // The loop 2 polyline gets its own label and the panel number, the same
                        // way loop 1 did.
                        AutoCAD_API.RemoveXdata(panel.Loop_2.PolylineModel.ObjectId, "ITVloopnumber");
                        AutoCAD_API.RemoveXdata(panel.BlockRefPanel.ObjectId, "ITVloopnumber");
                        AutoCAD_API.RemoveXdata(panel.Loop_2.PolylineModel.ObjectId, "ITVpanelnumber");
                        AutoCAD_API.AddXdata(panel.Loop_2.PolylineModel.ObjectId, "ITVloopnumber", "АШ" + panelNumber + ".2");
                        AutoCAD_API.AddXdata(panel.BlockRefPanel.ObjectId, "ITVloopnumber", loops);
                        AutoCAD_API.AddXdata(panel.Loop_2.PolylineModel.ObjectId, "ITVpanelnumber", "" + panel.NumberPanel);
                    }
                }
                // Every probe circle is erased, including those of devices that touched no cable
                // or were refused by the address check, so none remain after commit.
                foreach (var circleBlock in blockUGO)
                {
                    var erase = tr.GetObject(circleBlock.CircleBlock.ObjectId, OpenMode.ForWrite);
                    erase.Erase(true);
                    // Clearing the reference stops later code from using the erased circle through
                    // this record.
                    circleBlock.CircleBlock = null;
                }
                // Regenerating the editor makes the changed attribute text visible right away.
                ed.Regen();
                tr.Commit();
                // The lock is released only after the commit, so the whole numbering run reaches
                // the drawing as one locked edit.
                docLck.Dispose();
            }
        }

        /// <summary>
        /// Finds which loop polylines are connected to a panel block and stores them on the same
        /// ControlPanel instance, which it also returns. A cable counts as connected when its
        /// polyline crosses a temporary circle drawn around the panel. One such cable fills Loop_1
        /// and two fill Loop_1 and Loop_2, in model space order. Each stored loop carries the
        /// per-segment list that NumberingLoop walks.
        /// </summary>
        public static ControlPanel ConnectCableToPanel(ControlPanel panel)
        {

            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // Passed through to InsertCircleCenterBlock only. Nothing else in this method reads
            // it.
            var intersecPoint = new ObjectIdCollection();
            var cableLoopCollection = new List<CableLoop>();          
            // Declared outside the transaction block so that it is in scope both for the
            // intersection tests and for the erase at the end.
            Circle centCircle;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The document lock is held for the whole search and released after commit. If an
                // exception ends the using block early, this lock is not disposed here.
                var docLck = doc.LockDocument();
                
                // The write handle is used to append the probe circle, the read handle to
                // enumerate entities. Both refer to the same model space record.
                var acSpaceBlkTbl = tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite) as BlockTableRecord;
                var acCurSpaceBlkTbl = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

                foreach (ObjectId blockModel in acCurSpaceBlkTbl)
                {
                    // "LWPOLYLINE" is the DXF class of lightweight polylines. Only those can
                    // become loops, so cables drawn as lines or old-style polylines are ignored.
                    if (blockModel.ObjectClass.DxfName == "LWPOLYLINE")
                    {
                        var curModelPolyline = (Polyline)tr.GetObject(blockModel, OpenMode.ForRead);
                        // A substring test that is case-sensitive: any layer whose name contains
                        // the configured loop layer text qualifies, for example a name with a
                        // prefix or suffix around it.
                        if (curModelPolyline.Layer.Contains(Settings.Default.NameLoopLayer))
                        {
                            var linesSegmentCollection = new List<LineSegment>();
                            // One segment is built for each pair of consecutive vertices. A
                            // polyline with 5 vertices yields segments 0 to 3, and a single-vertex
                            // polyline yields none.
                            for (int i = 0; i < curModelPolyline.NumberOfVertices; i++)
                            {
                                if (i < curModelPolyline.NumberOfVertices - 1)
                                {
                                    // Reads the geometry of segment i as a 3D line segment between
                                    // its two vertices. The new Line built from it is what
                                    // NumberingLoop measures distances against.
                                    var lineSegment3L = curModelPolyline.GetLineSegmentAt(i);
                                    // segmentNumber is the vertex index at which the segment
                                    // starts. NumberingLoop sorts devices by it to follow the
                                    // cable's direction.
                                    var lineSegment = new LineSegment
                                                          {
                                                              line = new Autodesk.AutoCAD.DatabaseServices.Line(lineSegment3L.StartPoint, lineSegment3L.EndPoint),
                                                              segmentType = curModelPolyline.GetSegmentType(i),
                                                              polyline = AutoCAD_API.GetPolyline(curModelPolyline, i),
                                                              segmentNumber = i
                                                          };
                                    linesSegmentCollection.Add(lineSegment);
                                }
                            }
                            // Reads the cable mark from the polyline's "ITVmarkcable" XData.
                            var modelSpaceAttribute = AutoCAD_API.GetXData(curModelPolyline.ObjectId, "ITVmarkcable");
                            // An empty or whitespace-only mark is replaced by a fixed placeholder
                            // text, so CableBrand is never blank.
                            string modelSpaceAttributeText = string.IsNullOrWhiteSpace(modelSpaceAttribute) ? "Кабель не назначен" : modelSpaceAttribute;
                            var loopCable = new CableLoop
                                                {
                                                    PolylineModel = curModelPolyline,
                                                    CableBrand = modelSpaceAttributeText,
                                                    LinesSegmentLoop = linesSegmentCollection
                                                };
                            // Every loop-layer polyline in model space is collected here,
                            // connected or not. The filtering against the panel circle comes
                            // after.
                            cableLoopCollection.Add(loopCable);
                        }
                    }
                }
                
                // Код вставляет окружность со свойствами большими чем у существующего блока по которому мы кликнули.
                centCircle = AutoCAD_API.InsertCircleCenterBlock(tr, intersecPoint, acSpaceBlkTbl, panel.BlockRefPanel, 4.8 * panel.BlockScale);

                // Receives only the polylines that actually cross the panel's probe circle. The
                // radius passed for that circle is 4.8 times the panel scale, so a scale of 1
                // gives 4.8 units.
                var intersecCables = new List<CableLoop>();
                // With no loop polylines at all, the switch is skipped and the panel's existing
                // Loop fields are left as they were, not cleared.
                if (cableLoopCollection.Any())
                {
                    foreach (var cab in cableLoopCollection)
                    {
                        var intersecPointCollection = new Point3dCollection();
                        // OnBothOperands counts only real crossings of the drawn polyline and
                        // circle, so a cable whose extension would pass through the circle does
                        // not count.
                        cab.PolylineModel.IntersectWith(centCircle, Intersect.OnBothOperands, intersecPointCollection, IntPtr.Zero, IntPtr.Zero);
                        if (intersecPointCollection.Count > 0)
                        {
                            // The number of crossing points is kept. A cable that passes through
                            // the circle and out again gives 2, and one that ends inside it gives
                            // 1.
                            cab.ConnectionPoints = intersecPointCollection.Count;
                            intersecCables.Add(cab);
                        }
                    }
                    // The number of connected cables decides how the panel's loops are assigned.
                    switch (intersecCables.Count)
                    {
                        // A single cable becomes loop 1 and loop 2 is cleared. Its length is taken
                        // from the whole polyline.
                        case 1:
                            panel.Loop_1 = intersecCables.First();
                            panel.LoopLength_1 = intersecCables.First().PolylineModel.Length;
                            panel.Loop_2 = null;
                            break;
                        // With two cables, the one met first while enumerating model space becomes
                        // loop 1. Swapping which is loop 1 therefore depends on drawing order, not
                        // on geometry.
                        case 2:
                            panel.Loop_1 = intersecCables[0];
                            panel.LoopLength_1 = intersecCables[0].PolylineModel.Length;
                            panel.Loop_2 = intersecCables[1];
                            panel.LoopLength_2 = intersecCables[1].PolylineModel.Length;
                            break;
                        // No connected cable clears both loops, so a later NumberingLoop call
                        // would have no segments to walk.
                        case 0:
                            panel.Loop_1 = null;
                            panel.Loop_2 = null;
                            break;
                        default:
                            panel.Loop_1 = null;
                            panel.Loop_2 = intersecCables[1];
                            break;
                    }
                }

                // The probe circle is erased in the same transaction that created it, so it never
                // shows in the committed drawing.
                var erase = tr.GetObject(centCircle.ObjectId, OpenMode.ForWrite);
                erase.Erase(true);

                tr.Commit();
                docLck.Dispose();
            }
            // The same instance that was passed in is returned, now updated. Callers holding
            // either reference see the same loops.
            return panel;
        }

        /// <summary>
        /// Read-only scan of model space that builds a ControlPanel for each block reference
        /// recognised as a panel. A block counts as a panel when its current visibility state name
        /// contains one of three fixed texts.
        /// </summary>
        public static List<ControlPanel> GetAllPanels()
        {
            var panelsList = new List<ControlPanel>();
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var spaceModel = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // Enumeration yields ObjectIds. Only references whose DXF class is "INSERT" are
                // opened.
                foreach (var blockModel in spaceModel)
                {
                    if (blockModel.ObjectClass.DxfName == "INSERT")
                    {
                        var blRef = (BlockReference)tr.GetObject(blockModel, OpenMode.ForRead);
                        string blockName = blRef.Name;
                        // A dynamic block reference whose properties were changed points at an
                        // anonymous definition. Reading the dynamic definition's name gives the
                        // block's real name.
                        if (blRef.IsDynamicBlock)
                        {
                            var blRecord = tr.GetObject(blRef.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            blockName = blRecord.Name;
                        }
                        string visib = AutoCAD_API.GetCurrentVisibilityName(blRef);
                        // Panels are recognised by a substring of the visibility state name, the
                        // same way NumberingLoop recognises devices.
                        if (visib.Contains("сетевого контроллера КА2") || visib.Contains("головного устройства ППК-М") || visib.Contains("головного устройства ППК-Е"))
                        {
                            // The panel number is the text of the UGOREDUCTION attribute, and the
                            // scale is the block's current scale, which ConnectCableToPanel uses
                            // for its probe radius.
                            panelsList.Add(new ControlPanel
                            {
                                BlockName = blockName,
                                NumberPanel = AutoCAD_API.GetValueAttribute("UGOREDUCTION", tr, blRef),
                                VisibilityName = visib,
                                BlockRefPanel = blRef,
                                BlockScale = AutoCAD_API.GetCurrentScale(blRef)
                            });
                        }
                    }
                }
                // Committing a transaction that only read objects changes nothing in the drawing
                // and ends it normally.
                tr.Commit();
            }
            return panelsList;
        }

        /// <summary>
        /// Places the block named by BlockJigInsertName. It imports the definition from its drawing
        /// file when the drawing lacks it, then lets the user place copies one after another.
        /// Nothing happens if the key is not in blocksDescription.
        /// </summary>
        public static void BlockInsert()
        {
            if (blocksDescription.ContainsKey(BlockJigInsertName))
            {
                var obg = blocksDescription[BlockJigInsertName];
                // Looks in the drawing's block table for a definition with this name. It returns
                // null when there is none.
                var blockTable = CheckBlockInModel(obg.NameBlock);
                if (blockTable == null)
                {
                    // Copies the definition from PathBlocks into the drawing. If the file cannot
                    // be read, or lacks the block, the block table stays unchanged.
                    InsertBlockFromFile(obg.NameBlock, obg.PathBlocks);
                }
                // Checks again after the import. A null result here means the import found
                // nothing, and then no placement starts.
                blockTable = CheckBlockInModel(obg.NameBlock);
                if (blockTable != null)
                {
                    var runBlockJig = true;
                    // Each successful placement starts another one. The loop ends at the first
                    // placement that does not finish with an OK status, such as a cancel.
                    while (runBlockJig)
                    {
                        runBlockJig = BlockJigInsert(blockTable);
                    }
                }
                // Skipped by the null-conditional operator when no definition could be found or
                // imported.
                blockTable?.AttSync(false, true, false);
            }
        }

        /// <summary>
        /// Erases every listed block reference in one transaction and regenerates the display once.
        /// An exception on any item stops the loop before commit, so none of the erases are kept.
        /// </summary>
        public static void DeleteBlock(List<BlocksDelete> blocksDeletes)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                foreach (var blockDelete in blocksDeletes)
                {
                    var erase = tr.GetObject(blockDelete.BlockRef.ObjectId, OpenMode.ForWrite);
                    // Erase(true) marks the object as erased inside the transaction. The commit
                    // below makes it final.
                    erase.Erase(true);
                }
                ed.Regen();
                tr.Commit();
            }
        }

        /// <summary>
        /// Erases a block definition record from the active drawing inside its own locked
        /// transaction. Only the ObjectId of the passed record is used.
        /// </summary>
        public static void DeleteBlockTableRecord(BlockTableRecord blockTableRecord)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var erase = tr.GetObject(blockTableRecord.ObjectId, OpenMode.ForWrite);
                erase.Erase(true);
                tr.Commit();
            }
        }

        /// <summary>
        /// Renames a block definition to its current name plus the first free "_i" suffix. For
        /// example, "A3DPI" becomes "A3DPI_1" when "A3DPI_0" is already taken.
        /// </summary>
        public static void RenameBlockTableRecord(BlockTableRecord blockTableRecord)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (doc.LockDocument())
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // The definition is reopened for write in this transaction. The passed object is
                // used only for its ObjectId.
                var blTabRec = (BlockTableRecord)tr.GetObject(blockTableRecord.ObjectId, OpenMode.ForWrite);
                var blockTableBlockTmp = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                string getName = blTabRec.Name;
                // Suffixes 0 to 9998 are tried in order. If every one of them exists, the loop
                // ends and the name is left unchanged.
                for (int i = 0; i < 9999; i++)
                {
                    if (!blockTableBlockTmp.Has(getName + $"_{i}"))
                    {
                        blTabRec.Name = getName + $"_{i}";
                        break;
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Returns the block definition with this name from the active drawing's block table, or
        /// null if there is none. Both paths commit. The returned record belongs to a transaction
        /// that has already ended, and BlockJigInsert uses only its ObjectId.
        /// </summary>
        public static BlockTableRecord CheckBlockInModel(string name)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (var tr = doc.TransactionManager.StartTransaction())
            {

                var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // The block table lookup covers every definition in the drawing, not only blocks
                // placed in model space.
                if (!blockTable.Has(name))
                {
                    tr.Commit();
                    return null;
                }
                var blockTableRecord = (BlockTableRecord)tr.GetObject(blockTable[name], OpenMode.ForRead);
                tr.Commit();
                return blockTableRecord;
            }
        }

        /// <summary>
        /// Copies the block definition called name from the drawing at pathBlocks into the active
        /// drawing. A file that cannot be read produces a command-line message. A file without that
        /// block does nothing and reports nothing.
        /// </summary>
        public static void InsertBlockFromFile(string name, string pathBlocks)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The side database is created without a default drawing and without a document, which
            // ReadDwgFile requires before it can load a file into it.
            using (var blockDb = new Database(false, true))
            using (doc.LockDocument())
            {
                try
                {
                    // FileShare.ReadWrite lets the file be read even while another process has it
                    // open. The true argument allows files saved in older formats to be converted
                    // on load.
                    blockDb.ReadDwgFile(pathBlocks, FileShare.ReadWrite, true, "");
                }
                catch
                {
                    // Any read failure is reported once with the block name and ends the method,
                    // so the caller's next check finds no definition.
                    doc.Editor.WriteMessage("Файл или блок был удален, вставить блок " + name + " не возможно.\n");
                    return;
                }
                var blocks = new ObjectIdCollection();
                using (var tr = blockDb.TransactionManager.StartTransaction())
                {
                    var blockTable = (BlockTable)tr.GetObject(blockDb.BlockTableId, OpenMode.ForRead);

                    // Only the one named definition is collected. Other blocks in the same file
                    // are not copied.
                    if (blockTable.Has(name))
                    {
                        blocks.Add(blockTable[name]);
                    }

                    tr.Commit();
                }

                // An empty collection means the file had no block by that name. The method then
                // returns without touching the active drawing.
                if (blocks.Count != 0)
                {
                    var destDb = doc.Database;
                    var mapping = new IdMapping();

                    // DuplicateRecordCloning.Ignore keeps an existing definition of the same name
                    // in the active drawing instead of replacing it. The false argument means the
                    // ids are not deferred for later translation.
                    destDb.WblockCloneObjects(blocks, destDb.BlockTableId, mapping,
                                              DuplicateRecordCloning.Ignore, false);
                }
            }
        }

        /// <summary>
        /// Creates one reference to the given definition, adds its attributes and hands it to a
        /// BlockJig for interactive placement. It commits and returns true only when the jig ends
        /// with OK. Otherwise the transaction is disposed without commit, so the new reference and
        /// its attributes disappear, and false is returned.
        /// </summary>
        public static bool BlockJigInsert(BlockTableRecord blockTableRecord)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            using (doc.LockDocument())
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // The new reference goes into the current space (model or the active layout), not
                // always model space.
                var btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                // The reference starts at the origin. The transform below and the jig then move
                // it.
                var blockRef = new BlockReference(new Point3d(), blockTableRecord.ObjectId);
                // Applying the current UCS matrix aligns the reference with the user coordinate
                // system instead of the world system.
                blockRef.TransformBy(ed.CurrentUserCoordinateSystem);
                btr.AppendEntity(blockRef);
                // Registering the new object with the transaction means that a missing commit
                // later also removes it from the drawing.
                tr.AddNewlyCreatedDBObject(blockRef, true);
                if (blockRef.Annotative == AnnotativeStates.False)
                {
                    var ocm = db.ObjectContextManager;
                    var occ = ocm.GetContextCollection(annoScalesDict);
                    blockRef.AddContext(occ.CurrentContext);
                }
                else
                {
                    blockRef.ScaleFactors = new Scale3d(blockRef.UnitFactor);
                }
                // The configured default scale is applied through SetCurrentScale after the scale
                // setup above, so it decides the starting size of each placed block.
                AutoCAD_API.SetCurrentScale(blockRef, Settings.Default.DefaultScale);

                // Attribute definitions are read from the dynamic definition. For a block whose
                // dynamic properties produced an anonymous definition, this is the original block
                // rather than the anonymous copy.
                blockTableRecord = (BlockTableRecord)tr.GetObject(blockRef.DynamicBlockTableRecord, OpenMode.ForRead);
                var idPairs = new Dictionary<ObjectId, ObjectId>();
                if (blockTableRecord.HasAttributeDefinitions)
                {
                    foreach (var objid in blockTableRecord)
                    {
                        var dbObj = tr.GetObject(objid, OpenMode.ForRead);
                        var attDef = dbObj as AttributeDefinition;
                        // Constant attribute definitions are skipped, because their fixed text
                        // lives in the definition and needs no per-reference attribute.
                        if (attDef != null && attDef.Constant == false)
                        {
                            var attRef = new AttributeReference();
                            // SetAttributeFromBlock positions the attribute with the reference's
                            // transform, so it follows the block's position, rotation and scale.
                            attRef.SetAttributeFromBlock(attDef, blockRef.BlockTransform);
                            // Each new attribute starts with the definition's default text.
                            attRef.TextString = attDef.TextString;
                            var id = blockRef.AttributeCollection.AppendAttribute(attRef);
                            tr.AddNewlyCreatedDBObject(attRef, true);
                            // Maps each new attribute's id to the id of the definition it came
                            // from. The pairs are passed to the jig together with the reference.
                            idPairs.Add(id, attDef.ObjectId);
                        }
                    }
                }

                var myJig = new BlockJig(ed.CurrentUserCoordinateSystem, tr, blockRef, idPairs);
                // The jig receives this transaction, so everything it changes is kept or dropped
                // together with the reference by the commit or by its absence.
                if (myJig.Run() == PromptStatus.OK)
                {
                    tr.Commit();
                    return true;
                }
                // Returning false without committing discards the new reference. It also ends the
                // repeat loop in BlockInsert.
                return false;
            }
        }

        /// <summary>
        /// Adds a new reference to blockDef in model space at blockReplacing's position, applies
        /// the default scale and creates its non-constant attributes. Only the position is taken
        /// from blockReplacing, and that block is left in the drawing.
        /// </summary>
        public static void AddBlockModel(BlockTableRecord blockDef, BlockReference blockReplacing)
        {
            
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // ObjectId.GetObject opens the object through the top transaction, which here is
                // the one just started, so these opens end with its commit.
                var bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
                var btr = (BlockTableRecord)bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite);
                var position = blockReplacing.Position;
                // The using block disposes the managed wrapper after the reference has been
                // appended and registered. The database-resident object stays in the drawing.
                using (var br = new BlockReference(position, blockDef.ObjectId))
                {
                    btr.AppendEntity(br);
                    tr.AddNewlyCreatedDBObject(br, true);
                    // The default scale from settings is applied as soon as the reference exists,
                    // before its attributes are created from the definition.
                    AutoCAD_API.SetCurrentScale(br, Settings.Default.DefaultScale);
                    // Enumerates the passed definition itself, not a dynamic base definition, to
                    // find attribute definitions.
                    foreach (ObjectId id in blockDef)
                    {
                        var dbObj = id.GetObject(OpenMode.ForRead);
                        var attDef = dbObj as AttributeDefinition;
                        if (attDef != null && attDef.Constant == false)
                        {
                            using (var attRef = new AttributeReference())
                            {
                                // The attribute is placed with the new reference's transform, so
                                // it lands relative to the reference's position and scale.
                                attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                br.AttributeCollection.AppendAttribute(attRef);
                                tr.AddNewlyCreatedDBObject(attRef, true);
                            }
                        }
                    }
                }
                // One commit keeps the reference and all its attributes together. If an exception
                // occurs before this line, none of them are kept.
                tr.Commit();
            }
        }

    }
}
