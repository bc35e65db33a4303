/*
 * Hosts a WPF panel inside AutoCAD that gathers DWG drawings into a list, runs each one through
 * BuildingCableMagazine to collect its cables and equipment, and writes the results into a copy of
 * a bundled template drawing. The drawingsForProcessing collection is shared by the open, delete
 * and OK handlers, and it is the grid's ItemsSource. ProjectCurrent decides where files are opened
 * from and saved to. It is read at construction and replaced whenever the project-change event
 * fires; Loaded subscribes to that event. After a run, each row's IsChanged, ProcessingStatus and
 * StatusMessage feed the popup shown by Error_Click.
 */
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

using Autodesk.AutoCAD.Windows;

using syvavel.DataConnection;
using syvavel.Entity;
using syvavel.EventHandlerPlugin;
using syvavel.Helpers;

namespace syvavel
{
    public partial class CableMagazine : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Matches any run of non-digit characters. txtSettingStock_PreviewTextInput rejects input
        /// when it matches, so the stock text box accepts only digits.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9]+");

        /// <summary>
        /// Rows of the drawing grid. btnOpen_Click adds to it, btnDelete_Click removes from it, and
        /// btnOK_Click reads it and writes each row's status. Names are kept unique because
        /// item.NameDrawing is the key for the per-drawing lookups in BuildingCableMagazine.
        /// </summary>
        private ObservableCollection<DrawingsForProcessing> drawingsForProcessing = new ObservableCollection<DrawingsForProcessing>();
        /// <summary>
        /// Snapshot taken when the control is created, and refreshed by
        /// OnActivityStatusChangeProject.
        /// </summary>
        private ProjectDescription ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;

        public CableMagazine()
        {
            InitializeComponent();
        }

        private void btnOpen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog acOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            acOpenFileDialog.Filter = "Чертежы AutoCAD (*.dwg)|*.dwg";
            acOpenFileDialog.Multiselect = true;
            var item = cbSettingSections.SelectedItem as ProjectSectionsWorking;
            // The start folder is set only when a section is selected and a project is active;
            // otherwise the dialog opens at its default folder.
            if (item != null && ProjectCurrent != null)
            {
                // Stage "Р" maps to the folder prefix 05 and any other stage to 04. For example,
                // stage Р with section ShortName X gives ProjectPath\05 - Стадия Р\X\02 - DWG.
                string projectPath = (ProjectCurrent.ProjectStage == "Р") ? "05" : "04";
                string pathDrawings = ProjectCurrent.ProjectPath + "\\" + projectPath + " - Стадия " + ProjectCurrent.ProjectStage + "\\" + item.ShortName + "\\02 - DWG";
                acOpenFileDialog.InitialDirectory = pathDrawings;
            }

            // Any result other than Cancel is taken as a confirmed selection of one or more files.
            if (acOpenFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                string[] selectedFiles = acOpenFileDialog.FileNames;
                foreach (string file in selectedFiles)
                {
                    DrawingsForProcessing newDrawing = new DrawingsForProcessing()
                    {
                        NameDrawing = System.IO.Path.GetFileNameWithoutExtension(file),
                        FullPath = file,
                        ProcessingStatus = false,
                        IsChanged = false,
                    };

                    // Duplicates are judged by file name without extension, not by full path.
                    // Picking C:\a\plan.dwg and then D:\b\plan.dwg keeps only the first, because
                    // btnOK_Click looks results up by that name.
                    if (!drawingsForProcessing.Any(x => x.NameDrawing == newDrawing.NameDrawing))
                        drawingsForProcessing.Add(newDrawing);
                }
                // Reassigning the same collection keeps the grid bound after the first pick; later
                // Adds reach the grid through ObservableCollection change notifications.
                DataTableDrawing.ItemsSource = drawingsForProcessing;
                DataTableDrawing.UpdateLayout();
            }
        }

        private void btnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataTableDrawing.SelectedItems.Count != 0 && drawingsForProcessing != null && drawingsForProcessing.Any())
            {
                List<DrawingsForProcessing> itemsToRemove = new List<DrawingsForProcessing>();
                // The selection is copied first because removing rows from the bound collection
                // also drops them from SelectedItems, and that collection would otherwise change
                // while it is being enumerated.
                foreach (var item in DataTableDrawing.SelectedItems)
                {
                    itemsToRemove.Add(item as DrawingsForProcessing);
                }
                foreach (DrawingsForProcessing item in itemsToRemove)
                {
                    drawingsForProcessing.Remove(item);
                }
            }
            DataTableDrawing.ItemsSource = drawingsForProcessing;
            DataTableDrawing.UpdateLayout();
        }

        private void txtSettingStock_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled cancels the input. Typing "7" leaves Handled false and the digit is
            // entered, while "a" matches the pattern and is dropped.
            e.Handled = _regex.IsMatch(e.Text);
        }

        private void CableMagazine_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription even if Loaded
            // fires more than once for this control.
            EventSingleton<EventHandlerProject>.Instance.EventHandlerActivityStatusChangeProject -= this.OnActivityStatusChangeProject;
            EventSingleton<EventHandlerProject>.Instance.EventHandlerActivityStatusChangeProject +=
                   new EventHandler<object>(this.OnActivityStatusChangeProject);

            // Only "Обобщённый" can stay selected, because cbSettingView_SelectionChanged sends
            // any choice of "Подробный" back to index 1.
            var objListDevision = new System.Collections.Generic.List<string>() { "Подробный", "Обобщённый" };
            cbSettingView.ItemsSource = objListDevision;
            cbSettingView.Text = "Обобщённый";

            // The beams option has a single entry, "Нет".
            var objListConsideBeams = new System.Collections.Generic.List<string>() { "Нет" };
            cbSettingConsiderBeams.ItemsSource = objListConsideBeams;
            cbSettingConsiderBeams.Text = "Нет";

            if (ProjectCurrent != null)
            {
                txtTitel.Text = "«Кабельный журнал» проект - " + ProjectCurrent.NamePath;
                cbSettingSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
                cbSettingSections.DisplayMemberPath = "ShortName";
                if (ProjectCurrent.ProjectSectionsWorkingCollection.Any())
                    cbSettingSections.Text = ProjectCurrent.ProjectSectionsWorkingCollection.First().ShortName;
            }
            else
            {
                // Row6 is collapsed to zero height while no project is active and is restored to
                // 29 by OnActivityStatusChangeProject once a project is active. Row8 is collapsed
                // in both cases.
                Row6.Height = new System.Windows.GridLength(0);
            }
            Row8.Height = new System.Windows.GridLength(0);
        }

        /// <summary>
        /// Rereads the active project and repeats Loaded's setup of the title and section list, or
        /// clears the title and hides Row6 when no project is active. It replaces the field
        /// snapshot, so later Open and OK clicks use the new project's paths.
        /// </summary>
        public void OnActivityStatusChangeProject(object sender, Object e)
        {
            ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;
            if (ProjectCurrent != null)
            {
                txtTitel.Text = "«Кабельный журнал» проект - " + ProjectCurrent.NamePath;
                cbSettingSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
                cbSettingSections.DisplayMemberPath = "ShortName";
                if (ProjectCurrent.ProjectSectionsWorkingCollection.Any())
                    cbSettingSections.Text = ProjectCurrent.ProjectSectionsWorkingCollection.First().ShortName;
                Row6.Height = new System.Windows.GridLength(29);
            }
            else
            {
                Row6.Height = new System.Windows.GridLength(0);
                txtTitel.Text = "«Кабельный журнал»";
            }
            Row8.Height = new System.Windows.GridLength(0);
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The template is looked up beside the plugin assembly under Resources\Templates. Each
            // branch checks that it exists just before copying it.
            string assemblyLocation = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string templateOfDrawing = assemblyLocation + "\\Resources\\Templates\\CableMagazine (template).dwg";
            string message = "Чертежи не выбраны.";

            ProjectSectionsWorking sectionWork = cbSettingSections.SelectedItem as ProjectSectionsWorking;
            // There are three outcomes. An empty list only shows a warning. A missing project or
            // unselected section asks whether to save to a path the user chooses. Otherwise the
            // journal is written into the project's section folder.
            if (drawingsForProcessing != null && !drawingsForProcessing.Any())
            {
                System.Windows.MessageBox.Show(message, "Предупреждение",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            else if (ProjectCurrent == null || sectionWork == null)
            {
                message = "Активных проектов или разделов нет.\n" +
                    "Вы можете создать проект и сделать его активным в меню «Оформление» - «Менеджер проектов». Сформированный кабельный журнал автоматически попадет в папку проекта.\n" +
                    "Вы можете продолжить, указав путь формирования кабельного журнала. Продолжить?";
                MessageBoxResult result = System.Windows.MessageBox.Show(message, "Предупреждение",
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
                // Only an explicit No ends the handler; Yes goes on to the save dialog.
                if (result != System.Windows.MessageBoxResult.No)
                {
                    System.Windows.Forms.SaveFileDialog saveFileDialogCable = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialogCable.Filter = "Чертеж AutoCAD (*.dwg)|*.dwg";
                    if (saveFileDialogCable.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        if (System.IO.File.Exists(templateOfDrawing))
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            // Overwrite is true, so any existing file at the chosen path is
                            // replaced by a fresh template before it is filled.
                            System.IO.File.Copy(templateOfDrawing, saveFileDialogCable.FileName, true);
                            // Both static dictionaries are emptied first so that results from an
                            // earlier run cannot be found under a reused drawing name.
                            BuildingCableMagazine.equipmentsStatements.Clear();
                            BuildingCableMagazine.cablesLoopForStatements.Clear();
                            foreach (DrawingsForProcessing item in drawingsForProcessing)
                            {
                                // When this returns true, the lookups below expect an entry under
                                // item.NameDrawing in both dictionaries.
                                bool procesDrawing = BuildingCableMagazine.CollectionOfBlocksAndlinesFromDrawing(item);
                                // A drawing that could not be read has no entry under
                                // item.NameDrawing in either dictionary, so it is reported before
                                // the lookups below.
                                if (!procesDrawing)
                                {
                                    item.StatusMessage = "Файл удален, обработка не возможно.";
                                    item.IsChanged = true;
                                    item.ProcessingStatus = false;
                                    continue;
                                }
                                // The status depends on what was found. No cables gives the cable
                                // message, with the equipment message appended when equipment is
                                // also missing. Cables but no equipment gives the equipment
                                // message alone. When both are found, procesDrawing stays true and
                                // the success message is set.
                                if (!BuildingCableMagazine.cablesLoopForStatements[item.NameDrawing].Any())
                                {
                                    item.StatusMessage = "Чертёж был обработан с ошибкой, кабель не найден. Проверти слой кабеля и попробуйте попытку сново";
                                    procesDrawing = false;
                                    if (!BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any())
                                    {
                                        item.StatusMessage += "\nЧертёж был обработан с ошибкой, оборудование не обнаружено.";
                                        procesDrawing = false;
                                    }
                                }
                                else
                                {
                                    if (!BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any())
                                    {
                                        item.StatusMessage = "Чертёж был обработан с ошибкой, оборудование не обнаружено.";
                                        procesDrawing = false;
                                    }
                                    else
                                    {
                                        if (procesDrawing && BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any()
                                            && BuildingCableMagazine.cablesLoopForStatements[item.NameDrawing].Any())
                                        {
                                            item.StatusMessage = "Чертёж обработан успешно.";
                                        }
                                    }
                                }
                                // IsChanged marks the row as processed, which Error_Click requires
                                // before it shows the popup; ProcessingStatus chooses the popup
                                // colour.
                                item.IsChanged = true;
                                item.ProcessingStatus = procesDrawing;
                            }

                            DataTableDrawing.ItemsSource = drawingsForProcessing;
                            DataTableDrawing.UpdateLayout();

                            // SelectedItem?.ToString() yields null when a combo box has nothing
                            // selected. In this branch the section may be unselected, so the first
                            // argument can be null.
                            CableMagazineSetup setupCB = new CableMagazineSetup(cbSettingSections.SelectedItem?.ToString(), cbSettingView.SelectedItem?.ToString(), cbSettingConsiderBeams.SelectedItem?.ToString(), txtSettingStock.Text);
                            // Fills the copied template at the chosen path with the gathered data.
                            // The wait cursor set above is cleared only after this call returns.
                            BuildingCableMagazine.CableMagazineFilling(saveFileDialogCable.FileName, setupCB);
                            Mouse.OverrideCursor = null;
                        }
                        else
                        {
                            message = "Файл шаблона «Кабельного журнала» был удален. Переустановите плагин или обратитесь к разработчику плагина DRAREREX Tools CAD.";
                            System.Windows.MessageBox.Show(message, "Предупреждение",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (File.Exists(templateOfDrawing))
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    BuildingCableMagazine.equipmentsStatements.Clear();
                    BuildingCableMagazine.cablesLoopForStatements.Clear();

                    // Uses the same stage mapping as btnOpen_Click. In this branch the output is
                    // КЖ.dwg in the section's DWG folder, and any earlier journal there is
                    // replaced by the overwriting copy.
                    string projectPath = (ProjectCurrent.ProjectStage == "Р") ? "05" : "04";
                    string destinationPath = ProjectCurrent.ProjectPath + "\\" + projectPath + " - Стадия " + ProjectCurrent.ProjectStage + "\\" + sectionWork.ShortName + "\\02 - DWG\\КЖ.dwg";
                    // The section folder is created when it is missing, as for a project of stage П.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    File.Copy(templateOfDrawing, destinationPath, true);
                    foreach (DrawingsForProcessing item in drawingsForProcessing)
                    {
                        // Follows the same status rules as the save-dialog branch above; only the
                        // message texts differ slightly.
                        bool procesDrawing = BuildingCableMagazine.CollectionOfBlocksAndlinesFromDrawing(item);
                        if (!procesDrawing)
                        {
                            item.StatusMessage = "Файл удален, обработка не возможно.";
                            item.IsChanged = true;
                            item.ProcessingStatus = false;
                            continue;
                        }

                        if (!BuildingCableMagazine.cablesLoopForStatements[item.NameDrawing].Any())
                        {
                            item.StatusMessage = "Чертеж был обработан с ошибкой, кабель не найден. Проверти слой кабеля и попробуйте попытку сново";
                            procesDrawing = false;
                            if (!BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any())
                            {
                                item.StatusMessage += "\nЧертеж был обработан с ошибкой, оборудование не обнаружено.";
                                procesDrawing = false;
                            }
                        }
                        else
                        {
                            if (!BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any())
                            {
                                item.StatusMessage = "Чертеж был обработан с ошибкой, оборудование не обнаружено.";
                                procesDrawing = false;
                            }
                            else
                            {
                                if (procesDrawing && BuildingCableMagazine.equipmentsStatements[item.NameDrawing].Any()
                                    && BuildingCableMagazine.cablesLoopForStatements[item.NameDrawing].Any())
                                {
                                    item.StatusMessage = "Чертеж был обработан успешно!!!.";
                                }
                            }
                        }
                        item.IsChanged = true;
                        item.ProcessingStatus = procesDrawing;
                    }

                    DataTableDrawing.ItemsSource = drawingsForProcessing;
                    DataTableDrawing.UpdateLayout();

                    CableMagazineSetup setupCB = new CableMagazineSetup(cbSettingSections.SelectedItem?.ToString(), cbSettingView.SelectedItem?.ToString(), cbSettingConsiderBeams.SelectedItem?.ToString(), txtSettingStock.Text);

                    BuildingCableMagazine.CableMagazineFilling(destinationPath, setupCB);
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    message = "Файл шаблона «Кабельный журнал» был удален. Переустановите плагин или обратитесь к разработчику плагина DRAREREX Tools CAD.";
                    System.Windows.MessageBox.Show(message, "Предупреждение",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
            }
        }

        public void CableMagazine_Updated(object sender, PaletteSetStateEventArgs e)
        {

        }

        private void Error_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DrawingsForProcessing currentItem = this.DataTableDrawing.SelectedItem as DrawingsForProcessing;
            // Rows not yet processed have IsChanged false and open no popup, since btnOK_Click has
            // not set their StatusMessage.
            if (currentItem != null && currentItem.IsChanged)
            {
                var txtError = this.popupError.Child as System.Windows.Controls.TextBlock;
                // Green background for a drawing where both cables and equipment were found, pink
                // for any failure.
                if (currentItem.ProcessingStatus)
                    txtError.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(214, 247, 195));
                else
                    txtError.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 182, 193));
                // Produces, for example, "plan - " followed by that row's status message.
                txtError.Text = currentItem.NameDrawing + " - " + currentItem.StatusMessage;
                this.popupError.IsOpen = true;
            }
        }

        private void cbSettingView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing "Подробный" shows an information box and resets the selection to index 1,
            // which is "Обобщённый" in the list set in Loaded. The reset raises this handler
            // again, and that second call changes nothing.
            if (cbSettingView.SelectedItem.ToString() == "Подробный")
            {
                string message = "Данная возможность кабельного журнала в разработке.";
                System.Windows.MessageBox.Show(message, "Информация",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                cbSettingView.SelectedIndex = 1;
            }
        }
    }
}
