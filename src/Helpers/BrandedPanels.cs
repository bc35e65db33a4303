/*
 * Builds the plugin's ribbon panels from a ';'-separated list of titles in the resource file, one
 * panel per title, in list order. Three fixed titles get hand-built split buttons, each button
 * with its own command handler, icons and tooltip. Any other title is looked up in
 * Utils.blocksDescriptionPanel, and its panel gets one insert-block button per description through
 * CreateRibbonButton. The description map is filled first if it is empty. While block buttons are
 * built, each description is also recorded in Utils.blocksDescription by name. The panels are
 * returned as a list, and nothing in this method attaches them to a ribbon tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Windows;
using syvavel.Command;
using syvavel.Entity;
using syvavel.Properties;

namespace syvavel.Helpers
{
    /// <summary>
    /// Holds only static members, so it is used without an instance, and the panel list is rebuilt
    /// from scratch on every call.
    /// </summary>
    public class BrandedPanels
    {
        /// <summary>
        /// Создание панелей Рубикон
        /// </summary>
        /// <returns></returns>
        public static List<RibbonPanel> GetPanelesRubicon()
        {
            // Every title gets a panel in this list, even one that matches no case and no group.
            // Such a panel is returned with an empty source, so the list length always equals the
            // number of split titles.
            var listRP = new List<RibbonPanel>();
            // Titles are separated by ';'. Each one must match a case below or a key in
            // Utils.blocksDescriptionPanel exactly, including case and any spaces, or its panel
            // stays empty.
            var panelns = Resource.TetlesPanel.Split(';');
            // The group map is loaded only when it holds no entries. A later call reuses whatever
            // groups are already there instead of reloading them.
            if (!Utils.blocksDescriptionPanel.Any()) Utils.SetBlocksDescription();
            foreach (var item in panelns)
            {
                //Создаем источник для панели
                var panelSource = new RibbonPanelSource { Title = item };
                var ribbonPanel = new RibbonPanel
                {
                    Source = panelSource
                };

                // The panel is added before its content is built. The list order follows the
                // resource string, not which cases succeed.
                listRP.Add(ribbonPanel);

                // Matching is an exact, case-sensitive string comparison. A title such as
                // "Оформление " with a trailing space falls to the default branch instead.
                switch (item)
                {
                    // Tools panel: one split button with five standard-size buttons, plus a
                    // settings launcher on the panel itself.
                    case "Инструменты":
                        #region Инструменты
                        {
                            // The same split-button settings are repeated in every branch of this
                            // switch. Each panel holds exactly one such button, and its Items
                            // become the drop-down list in the order they are added.
                            var panelButton = new RibbonSplitButton
                            {
                                Text = "RibbonSplitButton",
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Large,
                                ShowImage = true,
                                ShowText = true,
                                ListButtonStyle = Autodesk.Private.Windows.RibbonListButtonStyle.SplitWithMenu,
                                ResizeStyle = RibbonItemResizeStyles.NoResize,
                                ListStyle = RibbonSplitButtonListStyle.List,
                            };

                            #region Панели "Настройка"
                            // This tooltip has no Command, unlike the plugin buttons below,
                            // because the launcher button carries no CommandParameter.
                            RibbonToolTip rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Title = "Настройки.",
                                Content = "Настройка парметров для работы плагинов."
                            };

                            // This button is never added to the split button. It is assigned as
                            // the panel's DialogLauncher, so it shows in the panel's launcher spot
                            // and opens settings through RibbonCommandHandlerSettings.
                            var rb = new RibbonButton() //добавить по клику
                            {
                                Name = "Настройка",
                                CommandHandler = new RibbonCommandHandlerSettings(),
                                ToolTip = rt
                            };

                            //добавляет к панели кнопку открывающую доп. панель
                            panelSource.DialogLauncher = rb;
                            #endregion

                            #region Плагин Автоматическая нумерация
                            //Подсказка при наведении на кнопку
                            rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Command = "_rubiautonum",
                                Title = "Автоматическая нумерация адресного шлейфа.",
                                Content = "Запуск панели автоматической нумерации адресного шлейфа."
                            };
                            // CommandParameter repeats the string used as the tooltip's Command.
                            // The actual work is chosen by the handler object, a separate handler
                            // class for each button here. ShowText is false, so only the icon
                            // shows in the list.
                            RibbonButton rb1 = new RibbonButton
                            {
                                CommandParameter = "_rubiautonum",

                                Name = "Авто нумерация", //то что написано в главной программе
                                Text = "Авто нумерация", //то что написано под кнопкой на панели
                                CommandHandler = new RibbonCommandHandlerAutoNum(),
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Standard,
                                Image = Utils.GetBitmap(Resource.Auto_N_16x16),
                                LargeImage = Utils.GetBitmap(Resource.Auto_N_32x32),
                                ShowImage = true,
                                ShowText = false,
                                ToolTip = rt //ссылка подсказку
                            };
                            // The order of these Add calls is the order of entries in the
                            // drop-down: numbering, calculator, block replacement, cable log,
                            // specification.
                            panelButton.Items.Add(rb1);

                            #endregion

                            #region Плагин Калькулятор
                            //Подсказка при наведении на кнопку
                            rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Command = "_rubicalс",
                                Title = "Калькулятор адресного шлейфа",
                                Content = "Запуск панели расчета кабеля адресного шлейфа."
                            };
                            // Same pattern as the previous button. The string in CommandParameter
                            // and the tooltip's Command must be kept identical by hand if either
                            // is changed.
                            RibbonButton rb2 = new RibbonButton
                            {
                                CommandParameter = "_rubicalс",

                                Name = "Калькулятор", //то что написано в главной программе
                                Text = "Калькулятор", //то что написано под кнопкой на панели
                                CommandHandler = new RibbonCommandHandlerCalc(),
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Standard,
                                Image = Utils.GetBitmap(Resource.Calc_16x16),
                                LargeImage = Utils.GetBitmap(Resource.Calc_32x32),
                                ShowImage = true,
                                ShowText = false,
                                ToolTip = rt //ссылка подсказку
                            };
                            // Second entry of the tools drop-down.
                            panelButton.Items.Add(rb2);
                            #endregion

                            #region Плагин Замена блоков
                            // Tooltip for the block-replacement button. Its Command string again
                            // mirrors the button's CommandParameter below.
                            rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Command = "_rubireplacingblocks",
                                Title = "Заменить любой блок на чертеже на блок оборудования Рубикон",
                                Content = "Запуск панели замены блоков на чертеже."
                            };
                            // Name and Text differ here, "Замена блока" against "Замена блоков",
                            // so code that looks buttons up by Name must use the singular form.
                            RibbonButton rb3 = new RibbonButton
                            {
                                CommandParameter = "_rubireplacingblocks",
                                Name = "Замена блока", //то что написано в главной программе
                                Text = "Замена блоков", //то что написано под кнопкой на панели
                                CommandHandler = new RibbonCommandHandlerReplace(),
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Standard,
                                Image = Utils.GetBitmap(Resource.replace_16x16),
                                LargeImage = Utils.GetBitmap(Resource.replace_32x32),
                                ShowImage = true,
                                ShowText = false,
                                ToolTip = rt
                            };
                            // Third entry of the tools drop-down.
                            panelButton.Items.Add(rb3);

                            #endregion

                            #region Плагин Кабельный журнал
                            // Tooltip for the cable-log button, with the same Command string as
                            // its CommandParameter.
                            rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Command = "_rubikj",
                                Title = "Кабельный журнал",
                                Content = "Запуск формирования кабельного журнала."
                            };
                            // Built like the other tools buttons. Only the handler type, the
                            // strings and the two icon resources differ.
                            RibbonButton rb4 = new RibbonButton
                            {
                                CommandParameter = "_rubikj",
                                Name = "Кабельный журнал", //то что написано в главной программе
                                Text = "Кабельный журнал", //то что написано под кнопкой на панели
                                CommandHandler = new RibbonCommandHandlerCableMagazine(),
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Standard,
                                Image = Utils.GetBitmap(Resource.Cab_16x16),
                                LargeImage = Utils.GetBitmap(Resource.Cab_32x32),
                                ShowImage = true,
                                ShowText = false,
                                ToolTip = rt
                            };
                            // Fourth entry of the tools drop-down.
                            panelButton.Items.Add(rb4);

                            #endregion

                            #region Плагин Спецификация
                            // Tooltip for the specification button. Its Command is mixed case,
                            // unlike the other command strings in this panel.
                            rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Command = "_rubiEquipmentSpecification",
                                Title = "Спецификация",
                                Content = "Запуск формирования спецификации."
                            };
                            // Last tools button. Its handler is
                            // RibbonCommandHandlerEquipmentSpecification.
                            RibbonButton rb5 = new RibbonButton
                            {
                                CommandParameter = "_rubiEquipmentSpecification",
                                Name = "Спецификация", //то что написано в главной программе
                                Text = "Спецификация", //то что написано под кнопкой на панели
                                CommandHandler = new RibbonCommandHandlerEquipmentSpecification(),
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Standard,
                                Image = Utils.GetBitmap(Resource.Spec_16x16),
                                LargeImage = Utils.GetBitmap(Resource.Spec_32x32),
                                ShowImage = true,
                                ShowText = false,
                                ToolTip = rt
                            };
                            // Fifth and last entry of the tools drop-down.
                            panelButton.Items.Add(rb5);

                            #endregion
                            // The split button is placed on the panel only after all five items
                            // are in it, so the panel holds a single control.
                            panelSource.Items.Add(panelButton);

                        }
                        #endregion
                        // Without this break, C# would reject the fall-through into the next case,
                        // so every branch ends with one.
                        break;
                    // Layout panel: one split button with a project-manager button and a
                    // sheet-creation button.
                    case "Оформление":
                        #region Оформление
                        {
                            // Same split-button settings as the tools branch. It is declared
                            // inside braces, so the name panelButton can be reused in each case.
                            var panelButton = new RibbonSplitButton
                            {
                                Text = "RibbonSplitButton",
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Large,
                                ShowImage = true,
                                ShowText = true,
                                ListButtonStyle = Autodesk.Private.Windows.RibbonListButtonStyle.SplitWithMenu,
                                ResizeStyle = RibbonItemResizeStyles.NoResize,
                                ListStyle = RibbonSplitButtonListStyle.List,
                            };

                            #region Плагин Проектная команда
                            //Подсказка при наведении на кнопку
                            RibbonToolTip rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Command = "_itvproject",
                                Title = "Вставка в чертёж листа требуемого формата.",
                                Content = "Автоматически создать лист с рамкой и видовым экраном. Возможность копирования выбранного листа с заданным количеством."
                            };
                            // The first item of this drop-down opens the project manager through
                            // RibbonCommandHandlerProjectManager.
                            RibbonButton rb = new RibbonButton
                            {
                                CommandParameter = "_itvproject",

                                Name = "Менеджер проектов", //то что написано в главной программе
                                Text = "Менеджер проектов", //то что написано под кнопкой на панели
                                CommandHandler = new RibbonCommandHandlerProjectManager(),
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Standard,
                                Image = Utils.GetBitmap(Resource.project_16x16),
                                LargeImage = Utils.GetBitmap(Resource.project_32x32),
                                ShowImage = true,
                                ShowText = false,
                                ToolTip = rt //ссылка подсказку
                            };
                            // First entry of the layout drop-down.
                            panelButton.Items.Add(rb);


                            //Подсказка при наведении на кнопку
                            rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Command = "_itvlayout",
                                Title = "Вставка в чертёж листа требуемого формата.",
                                Content = "Автоматически создать лист с рамкой и видовым экраном. Возможность копирования выбранного листа с заданным количеством."
                            };
                            // This button's tooltip uses the same Title and Content text as the
                            // project-manager tooltip. Only the Command string differs, so
                            // hovering either button shows the same description.
                            RibbonButton rb2 = new RibbonButton
                            {
                                CommandParameter = "_itvlayout",

                                Name = "Создать лист", //то что написано в главной программе
                                Text = "Создать лист", //то что написано под кнопкой на панели
                                CommandHandler = new RibbonCommandHandlerlayoutAdd(),
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Standard,
                                Image = Utils.GetBitmap(Resource.layout_16x16), 
                                LargeImage = Utils.GetBitmap(Resource.layout_32x32),
                                ShowImage = true,
                                ShowText = false,
                                ToolTip = rt //ссылка подсказку
                            };
                            // Second and last entry of the layout drop-down.
                            panelButton.Items.Add(rb2);
                            #endregion
                            // Adds the finished split button, the only control on this panel.
                            panelSource.Items.Add(panelButton);
                        }
                        #endregion
                        break;
                    // Settings panel: a split button with settings and about buttons, both large
                    // with text shown, unlike the standard-size, icon-only buttons above.
                    case "Настройки":
                        #region Панели настроек
                        {
                            // Same split-button settings as the other branches.
                            var panelButton = new RibbonSplitButton
                            {
                                Text = "RibbonSplitButton",
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Large,
                                ShowImage = true,
                                ShowText = true,
                                ListButtonStyle = Autodesk.Private.Windows.RibbonListButtonStyle.SplitWithMenu,
                                ResizeStyle = RibbonItemResizeStyles.NoResize,
                                ListStyle = RibbonSplitButtonListStyle.List,
                            };

                            //Подсказка при наведении на кнопку
                            RibbonToolTip rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Content = "Настройка парметров для работы плагинов."
                            };
                            // There is no CommandParameter and the tooltip has no Command or
                            // Title. The click is handled only by the RibbonCommandHandlerSettings
                            // instance, the same handler type the tools panel uses for its
                            // launcher.
                            RibbonButton rb = new RibbonButton
                            {

                                Text = "Настройки", //то что написано под кнопкой на панели
                                Name = "Настройки", //то что написано в главной программе
                                CommandHandler = new RibbonCommandHandlerSettings(), //добавить по клику
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Large,
                                Image = Utils.GetBitmap(Resource.settings_16x16),
                                LargeImage = Utils.GetBitmap(Resource.settings_32x32),
                                ShowImage = true,
                                ShowText = true,
                                ToolTip = rt //ссылка подсказку
                            };
                            
                            // First entry of the settings drop-down.
                            panelButton.Items.Add(rb);
                            //Подсказка при наведении на кнопку
                            rt = new RibbonToolTip()
                            {
                                IsHelpEnabled = false,
                                Content = "Общая информация о плагине."
                            };

                            // The about button opens through RibbonCommandHandlerInfo and is built
                            // like the settings button.
                            RibbonButton rb2 = new RibbonButton
                            {

                                Text = "О программе", //то что написано под кнопкой на панели
                                Name = "О программе", //то что написано в главной программе
                                CommandHandler = new RibbonCommandHandlerInfo(), //добавить по клику

                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Large,
                                Image = Utils.GetBitmap(Resource.info_16x16),
                                LargeImage = Utils.GetBitmap(Resource.info_32x32),
                                ShowImage = true,
                                ShowText = true,
                                ToolTip = rt //ссылка подсказку
                            };

                            // Second and last entry of the settings drop-down.
                            panelButton.Items.Add(rb2);

                            // Adds the finished split button to the settings panel.
                            panelSource.Items.Add(panelButton);

                        }
                        #endregion
                        // Ends the settings branch.
                        break;
                    // Any other title is taken as a block group name.
                    default:
                        // If the title is not a key in the group map, no split button is added and
                        // the panel stays empty but remains in the returned list.
                        if (Utils.blocksDescriptionPanel.ContainsKey(item))
                        {
                            //загружаем кнопки блоков
                            var panelButton = new RibbonSplitButton
                            {
                                Text = "RibbonSplitButton",
                                Orientation = System.Windows.Controls.Orientation.Vertical,
                                Size = RibbonItemSize.Large,
                                ShowImage = true,
                                ShowText = true,
                                ListButtonStyle = Autodesk.Private.Windows.RibbonListButtonStyle.SplitWithMenu,
                                ResizeStyle = RibbonItemResizeStyles.NoResize,
                                ListStyle = RibbonSplitButtonListStyle.List,
                            };


                            // The group's descriptions are turned into buttons in the order they
                            // are stored, which sets the order in the drop-down.
                            var blocksdescription = Utils.blocksDescriptionPanel[item];
                            foreach (var blockDescription in blocksdescription)
                            {
                                // A new tooltip is made for each block because CreateRibbonButton
                                // writes Title and Content into the object it is given. One shared
                                // tooltip would leave every button showing the last block's text.
                                var rt = new RibbonToolTip() { IsHelpEnabled = blockDescription.IsHelpEnabled };
                                if (blockDescription.IsHelpEnabled)
                                {
                                    // UriKind.RelativeOrAbsolute accepts both a full URI and a
                                    // relative path. The Uri is built only when help is enabled,
                                    // so HelpSource is not read for other blocks.
                                    rt.HelpSource = new Uri(blockDescription.HelpSource, UriKind.RelativeOrAbsolute);
                                }
                                // Every block button gets an insert-block handler. Buttons differ
                                // only by the name, text, tooltip text and images taken from the
                                // description.
                                var rb = CreateRibbonButton(rt,
                                                            name: blockDescription.Name,
                                                            text: blockDescription.Text,
                                                            title: blockDescription.Title,
                                                            content: blockDescription.Content,
                                                            image: blockDescription.Image,
                                                            largeImage: blockDescription.LargeImage);

                                // Buttons are added in the order of the group's descriptions.
                                panelButton.Items.Add(rb);

                                // Utils.blocksDescription is keyed by block Name. If the same name
                                // appears in several groups, or this method runs again, the first
                                // description stays and Add never hits a duplicate key.
                                if (!Utils.blocksDescription.ContainsKey(blockDescription.Name))
                                {
                                    // This name-to-description map is filled only as a side effect
                                    // of building block panels, so it holds entries only for
                                    // groups whose titles are in the resource list.
                                    Utils.blocksDescription.Add(blockDescription.Name, blockDescription);
                                }
                            }
                            // The split button is added even if the group's list is empty, giving
                            // an empty drop-down on the panel.
                            panelSource.Items.Add(panelButton);
                        }
                        // Ends the default branch.
                        break;
                }

            }
            // The returned panels contain sources, buttons and handler objects created fresh on
            // this call.
            return listRP;
        }

        /// <summary>
        /// Создание кнопки для ribbonmenu
        /// </summary>
        /// <param name="tt"></param>
        /// <param name="name"></param>
        /// <param name="text"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="image"></param>
        /// <param name="largeImage"></param>
        /// <returns></returns>
        private static RibbonButton CreateRibbonButton(RibbonToolTip tt, string name, string text, string title, string content, System.Windows.Media.ImageSource image, System.Windows.Media.ImageSource largeImage)
        {
            // Title and Content are written into the caller's tooltip object, so the caller must
            // pass a distinct tooltip for each button.
            tt.Title = title;
            tt.Content = content;
            // Unlike the fixed buttons, ShowText is true here, so block buttons show their text
            // beside the icon. Each button gets its own new RibbonCommandHandlerInsertBlock.
            var button = new RibbonButton
            {
                Name = name, //то что написано в главной программе
                Text = text, //то что написано под кнопкой на панели
                CommandHandler = new RibbonCommandHandlerInsertBlock(),
                Orientation = System.Windows.Controls.Orientation.Vertical,
                Size = RibbonItemSize.Standard,
                Image = image,
                LargeImage = largeImage,
                ShowImage = true,
                ShowText = true,
                ToolTip = tt //ссылка подсказку
            };
            // No CommandParameter is set, so the handler has only the button's own properties,
            // such as Name, to tell which block was clicked.
            return button;
        }
    }
}
