/*
 * Lets the user queue AutoCAD drawings, run each through BuildingCableMagazine to collect
 * equipment and cable data, and then has BuildingEquipmentSpecification write a specification into
 * a copy of a bundled template drawing. The queue is an ObservableCollection bound to
 * DataTableDrawing: the open and delete buttons edit it, and the OK button reads it and stamps
 * each entry with a status and message that the error popup later shows. ProjectCurrent is read
 * from ProjectConnection when the panel is built and is refreshed by the project-change event.
 * When a project and a section are set, paths are built under the project folder; otherwise the
 * user picks the output file. The shared per-drawing dictionaries in BuildingCableMagazine are
 * cleared at the start of each run and refilled drawing by drawing before the specification is
 * written.
 */
using Autodesk.AutoCAD.Windows;
using syvavel.DataConnection;
using syvavel.Entity;
using syvavel.EventHandlerPlugin;
using syvavel.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace syvavel
{
    /// <summary>
    /// Логика взаимодействия для EquipmentSpecification.xaml
    /// </summary>
    public partial class EquipmentSpecification : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Matches any run of non-digit characters, so a match means the typed text holds something
        /// other than digits.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9]+");
        /// <summary>
        /// Drawings queued for processing, kept unique by NameDrawing (file name without
        /// extension). The same instance stays bound to DataTableDrawing, so adds and removes
        /// appear in the grid without rebinding.
        /// </summary>
        private ObservableCollection<DrawingsForProcessing> drawingsForProcessing = new ObservableCollection<DrawingsForProcessing>();
        /// <summary>
        /// Captured once at construction and replaced by OnActivityStatusChangeProject. It may be
        /// null when no project is active, which sends both the panel setup and btnOK_Click down
        /// their no-project paths.
        /// </summary>
        private ProjectDescription ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;

        public EquipmentSpecification()
            {
            InitializeComponent();
            }

        /// <summary>
        /// Lets the user pick several .dwg files and appends them to the queue. When a project and
        /// section are chosen, the dialog opens in the section's DWG folder. For example,
        /// ProjectPath C:\P with stage Р and section AB gives C:\P\05 - Стадия Р\AB\02 - DWG; any
        /// other stage uses the prefix 04 instead.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
            {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Чертежы AutoCAD (*.dwg)|*.dwg";
            openFileDialog.Multiselect = true;
            var section = cbSettingSections.SelectedItem as ProjectSectionsWorking;
            if (section != null && ProjectCurrent != null)
                {
                string project = ProjectCurrent.ProjectStage == "Р" ? "05" : "04";
                string initialDirectory = ProjectCurrent.ProjectPath +
                                "\\" + project + " - Стадия " + ProjectCurrent.ProjectStage +
                                "\\" + section.ShortName + "\\02 - DWG";
                openFileDialog.InitialDirectory = initialDirectory;
                }
            // Only Cancel is treated as abandoning the pick; any other dialog result adds the
            // chosen files.
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                {
                var fileNames = openFileDialog.FileNames;
                foreach (var item in fileNames)
                    {
                    var newDrawing = new DrawingsForProcessing
                        {
                        NameDrawing = Path.GetFileNameWithoutExtension(item),
                        FullPath = item,
                        ProcessingStatus = false,
                        IsChanged = false
                        };
                    // A file whose name without extension is already queued is skipped, even when
                    // it comes from another folder. This keeps NameDrawing unique, which the
                    // per-drawing dictionary lookups in btnOK_Click rely on as their key.
                    if (!drawingsForProcessing.Any(x => x.NameDrawing == newDrawing.NameDrawing))
                        {
                        drawingsForProcessing.Add(newDrawing);
                        }
                    }
                DataTableDrawing.ItemsSource = drawingsForProcessing;
                DataTableDrawing.UpdateLayout();
                }
            }

        /// <summary>
        /// Removes every selected row from the queue and leaves the rest in their original order.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
            {
            if (DataTableDrawing.SelectedItems.Count != 0
               && drawingsForProcessing != null
               && drawingsForProcessing.Any())
                {
                // The selection is copied first because removing rows from the bound collection
                // changes SelectedItems while it is being enumerated.
                var lineDrawing = new List<DrawingsForProcessing>();
                foreach (var item in DataTableDrawing.SelectedItems)
                    {
                    lineDrawing.Add(item as DrawingsForProcessing);
                    }
                foreach (var item in lineDrawing)
                    {
                    drawingsForProcessing.Remove(item);
                    }
                }
            DataTableDrawing.ItemsSource = drawingsForProcessing;
            DataTableDrawing.UpdateLayout();
            }

        #region EventHandler

        /// <summary>
        /// Setting Handled when the typed text contains a non-digit drops that input, so typing
        /// into the stock box can only add digits.
        /// </summary>
        private void txtSettingStock_PreviewTextInput(object sender, TextCompositionEventArgs e)
            {
            e.Handled = _regex.IsMatch(e.Text);
            }

        /// <summary>
        /// Fills the cbSettingZIP choice with Да and Нет, defaulting to Нет with row 9 hidden to
        /// match. It then binds the section combo to the current project's sections and preselects
        /// the first one. Without a project, row 6 is collapsed to zero height.
        /// </summary>
        private void CableMagazine_Loaded(object sender, RoutedEventArgs e)
            {
            // Subscribes once, however often the panel is loaded, so the handler follows project
            // switches made while the panel exists.
            EventSingleton<EventHandlerProject>.Instance.EventHandlerActivityStatusChangeProject -= OnActivityStatusChangeProject;
            EventSingleton<EventHandlerProject>.Instance.EventHandlerActivityStatusChangeProject += OnActivityStatusChangeProject;

            cbSettingZIP.ItemsSource = new List<string> { "Да", "Нет" };
            cbSettingZIP.Text = "Нет";
            Row9.Height = new GridLength(0);
            if (ProjectCurrent != null)
                {
                txtTitel.Text = "«Спецификация» проект - " + ProjectCurrent.NamePath;
                cbSettingSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
                cbSettingSections.DisplayMemberPath = "ShortName";
                if (ProjectCurrent.ProjectSectionsWorkingCollection.Any())
                    cbSettingSections.Text = ProjectCurrent.ProjectSectionsWorkingCollection.First().ShortName;
                }
            else
                {
                Row6.Height = new GridLength(0);
                }
            }

        /// <summary>
        /// Re-reads the active project and repeats the title and section binding done in
        /// CableMagazine_Loaded. Unlike that method, it also restores row 6 to 29 units (24 + 5)
        /// when a project appears, and it resets the title when the project goes away.
        /// </summary>
        public void OnActivityStatusChangeProject(object sender, object e)
            {
            ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;
            if (ProjectCurrent != null)
                {
                txtTitel.Text = "«Спецификация» проект - " + ProjectCurrent.NamePath;
                cbSettingSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
                cbSettingSections.DisplayMemberPath = "ShortName";
                // With an empty section list the combo gets no text, so SelectedItem can stay null
                // and btnOK_Click then takes the save-dialog path.
                if (ProjectCurrent.ProjectSectionsWorkingCollection.Any())
                    cbSettingSections.Text = ProjectCurrent.ProjectSectionsWorkingCollection.First().ShortName;
                Row6.Height = new GridLength(24 + 5);
                }
            else
                {
                Row6.Height = new GridLength(0);
                txtTitel.Text = "«Спецификация»";
                }
            }

        #endregion

        /// <summary>
        /// Runs the whole generation. An empty queue only shows a warning. Otherwise it copies the
        /// template to the output path, processes every queued drawing, records a status for each
        /// one and writes the specification. Without an active project or section, the user
        /// confirms and picks the output file; with both, the output is Спецификация.dwg in the
        /// section's DWG folder.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
            {
            // The template is looked up in Resources\Templates next to the executing plugin
            // assembly.
            string templateOfDrawing = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\Templates\\Specification (template).dwg";
            var message = "Чертежи не выбраны.";
            var section = cbSettingSections.SelectedItem as ProjectSectionsWorking;
            if (drawingsForProcessing != null
               && !drawingsForProcessing.Any())
                {
                System.Windows.MessageBox.Show(message, "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            else
                {
                if (ProjectCurrent == null || section == null)
                    {
                    message = "Активных проектов или разделов нет.\n" +
                               "Вы можете создать проект и сделать его активным в меню «Оформление» - «Менеджер проектов». Сформированный кабельный журнал автоматически попадет в папку проекта.\n" +
                               "Вы можете продолжить, указав путь формирования кабельного журнала. Продолжить?";
                    // Only the No answer stops here; Yes continues to the save dialog.
                    if (System.Windows.MessageBox.Show(message, "Предупреждение", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.No)
                        {
                        System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                        saveFileDialog.Filter = "Чертеж AutoCAD (*.dwg)|*.dwg";
                        if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                            return;
                        if (File.Exists(templateOfDrawing))
                            {
                            Mouse.OverrideCursor = Cursors.Wait;
                            // Overwriting is allowed, so the specification is always written into
                            // a fresh copy of the template, even when the chosen file already
                            // exists.
                            File.Copy(templateOfDrawing, saveFileDialog.FileName, true);
                            // Both shared dictionaries are emptied so that entries from an earlier
                            // run do not mix with this one.
                            BuildingCableMagazine.equipmentsStatements.Clear();
                            BuildingCableMagazine.cablesLoopForStatements.Clear();

                            //Заполняем не заполненные данные с чертежей,
                            //Обрабатываем чертежи
                            foreach (var item in drawingsForProcessing)
                                {
                                // Returns false when the drawing could not be read. Otherwise the
                                // lookups below expect both dictionaries to hold an entry under
                                // the drawing's NameDrawing.
                                var statusDrawing = BuildingCableMagazine.CollectionOfBlocksAndlinesFromDrawing(item);
                                // A drawing that could not be read has no entry in the lists, so
                                // it is reported before the lookups below.
                                if (!statusDrawing)
                                    {
                                    item.StatusMessage = "Файл удален, обработка не возможно.";
                                    item.IsChanged = true;
                                    item.ProcessingStatus = false;
                                    continue;
                                    }
                                // No cables gives the cable failure message, with the equipment
                                // message appended when equipment is also missing. Cables without
                                // equipment give only the equipment message, and both present
                                // gives success. For example, 3 cables and 0 equipment items end
                                // with ProcessingStatus false and only the equipment message.
                                if (!BuildingCableMagazine.cablesLoopForStatements[item.NameDrawing].Any())//Если чертеж обработан с ошибкой нет кабеля
                                    {
                                    item.StatusMessage = "Чертёж был обработан с ошибкой, кабель не найден. Проверти слой кабеля и попробуйте попытку сново";
                                    statusDrawing = false;
                                    if (!BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any())
#pragma warning disable S1643 // Strings should not be concatenated using '+' in a loop
                                        {
                                        item.StatusMessage = item.StatusMessage + "\nЧертёж был обработан с ошибкой, оборудование не обнаружено.";
#pragma warning restore S1643
                                        statusDrawing = false;
                                        }
                                    }
                                else
                                if (!BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any())//Если чертеж обработан с ошибкой нет оборудования
                                    {
                                    item.StatusMessage = "Чертёж был обработан с ошибкой, оборудование не обнаружено.";
                                    statusDrawing = false;
                                    }
                                else
                                    if (statusDrawing
                                    && BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any()
                                    && BuildingCableMagazine.cablesLoopForStatements[item.NameDrawing].Any())//Если чертеж обработан и все хорошо
                                    {
                                    item.StatusMessage = "Чертёж обработан успешно.";
                                    }
                                // IsChanged marks the row as processed, which lets Error_Click
                                // show its message; ProcessingStatus picks the popup colour.
                                item.IsChanged = true;
                                item.ProcessingStatus = statusDrawing;
                                }
                            DataTableDrawing.ItemsSource = drawingsForProcessing;
                            DataTableDrawing.UpdateLayout();

                            // Passes the stock text and the selected Да or Нет value, both as
                            // strings, to the specification writer together with the output path.
                            EquipmentSpecificationSetup equipmentSpecificationSetup = new EquipmentSpecificationSetup(txtSettingStock.Text, cbSettingZIP.SelectedItem.ToString());

                            BuildingEquipmentSpecification.SetEquipmentSpecification(saveFileDialog.FileName, equipmentSpecificationSetup);

                            Mouse.OverrideCursor = null;
                            }
                        else
                            {
                            message = "Файл шаблона «Спецификации» был удален. Переустановите плагин или обратитесь к разработчику плагина DRAREREX Tools CAD.";
                            System.Windows.MessageBox.Show(message, "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                    }
                else
                    {
                    if (File.Exists(templateOfDrawing))
                        {
                        Mouse.OverrideCursor = Cursors.Wait;
                        BuildingCableMagazine.equipmentsStatements.Clear();
                        BuildingCableMagazine.cablesLoopForStatements.Clear();
                        // Uses the same folder rule as btnOpen_Click with Спецификация.dwg
                        // appended. Because the copy below overwrites, each run in a section
                        // replaces the previous specification file in that folder.
                        string project = ProjectCurrent.ProjectStage == "Р" ? "05" : "04";
                        string initialDirectory = ProjectCurrent.ProjectPath +
                                        "\\" + project + " - Стадия " + ProjectCurrent.ProjectStage +
                                        "\\" + section.ShortName + "\\02 - DWG\\Спецификация.dwg";
                        //Заполняем не заполненные данные с чертежей,
                        //Обрабатываем чертежи
                        // The section folder is created when it is missing, as for a project of
                        // stage П.
                        Directory.CreateDirectory(Path.GetDirectoryName(initialDirectory));
                        File.Copy(templateOfDrawing, initialDirectory, true);
                        // Applies the same per-drawing status rules as the save-dialog branch
                        // above; only the wording of the messages differs.
                        foreach (var drawing in drawingsForProcessing)
                            {
                            var statusDrawing = BuildingCableMagazine.CollectionOfBlocksAndlinesFromDrawing(drawing);
                            if (!statusDrawing)
                                {
                                drawing.StatusMessage = "Файл удален, обработка не возможно.";
                                drawing.IsChanged = true;
                                drawing.ProcessingStatus = false;
                                continue;
                                }
                            if (!BuildingCableMagazine.cablesLoopForStatements[drawing.NameDrawing].Any())//Если чертеж обработан с ошибкой нет кабеля
                                {
                                drawing.StatusMessage = "Чертеж был обработан с ошибкой, кабель не найден. Проверти слой кабеля и попробуйте попытку сново";
                                statusDrawing = false;
                                if (!BuildingCableMagazine.equipmentsStatements[drawing.NameDrawing].Any())
                                    {
                                    drawing.StatusMessage = drawing.StatusMessage + "\nЧертеж был обработан с ошибкой, оборудование не обнаружено.";
                                    statusDrawing = false;
                                    }
                                }
                            else
                            if (!BuildingCableMagazine.equipmentsStatements[drawing.NameDrawing].Any())//Если чертеж обработан с ошибкой нет оборудования
                                {
                                drawing.StatusMessage = "Чертеж был обработан с ошибкой, оборудование не обнаружено.";
                                statusDrawing = false;
                                }
                            else
                                if (statusDrawing
                                && BuildingCableMagazine.equipmentsStatements[drawing.NameDrawing].Any()
                                && BuildingCableMagazine.cablesLoopForStatements[drawing.NameDrawing].Any())//Если чертеж обработан и все хорошо
                                {
                                drawing.StatusMessage = "Чертеж был обработан успешно!!!.";
                                }
                            drawing.IsChanged = true;
                            drawing.ProcessingStatus = statusDrawing;
                            }
                        DataTableDrawing.ItemsSource = drawingsForProcessing;
                        DataTableDrawing.UpdateLayout();

                        // The output path given to the writer is the template copy just made
                        // inside the section folder.
                        EquipmentSpecificationSetup equipmentSpecificationSetup = new EquipmentSpecificationSetup(txtSettingStock.Text, cbSettingZIP.SelectedItem.ToString());

                        BuildingEquipmentSpecification.SetEquipmentSpecification(initialDirectory, equipmentSpecificationSetup);

                        Mouse.OverrideCursor = null;
                        }
                    else
                        {
                        message = "Файл шаблона «Кабельный журнал» был удален. Переустановите плагин или обратитесь к разработчику плагина DRAREREX Tools CAD.";
                        System.Windows.MessageBox.Show(message, "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }

        public void EquipmentSpecification_Updated(object sender, PaletteSetStateEventArgs e)
            {
            }

        /// <summary>
        /// Shows the selected row's name and status message in popupError. The background is green
        /// (214, 247, 195) for success and pink (255, 182, 193) otherwise. Rows that have not been
        /// processed yet, with IsChanged false, open nothing.
        /// </summary>
        private void Error_Click(object sender, RoutedEventArgs e)
            {
            var drawing = DataTableDrawing.SelectedItem as DrawingsForProcessing;
            if (drawing != null && drawing.IsChanged)
                {
                // The popup's child is used as a TextBlock, so its Background and Text carry the
                // colour and the message.
                var border = popupError.Child as System.Windows.Controls.TextBlock;
                if (drawing.ProcessingStatus)
                    border.Background = new SolidColorBrush(Color.FromRgb(214, 247, 195));
                else
                    border.Background = new SolidColorBrush(Color.FromRgb(255, 182, 193));
                border.Text = drawing.NameDrawing + " - " + drawing.StatusMessage;
                popupError.IsOpen = true;
                }
            }

        /// <summary>
        /// Shows row 9 at 29 units (24 + 5) when Да is selected and hides it for Нет. Any other
        /// value leaves the row height unchanged.
        /// </summary>
        private void cbSettingZIP_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            var key = cbSettingZIP.SelectedItem.ToString();
            switch (key)
                {
                case "Нет":
                    Row9.Height = new GridLength(0);
                    break;

                case "Да":
                    Row9.Height = new GridLength(24 + 5);
                    break;
                }
            }
        }
    }
