/*
 * Drives a WPF window for browsing, creating, activating and deleting project descriptions, and
 * for editing the list of sections within a project. The ProjectCurrent field is the object every
 * handler reads, and it is also the DataContext. Handlers replace it rather than change it in
 * place, and after any change to which project is active they reload it from
 * ProjectConnection.Instance and refill the project grid from SQL.GetProjectDescription. Adding or
 * removing a section only changes the in-memory collection and sets changingSectionsProject;
 * btnEditProtjec_Click later writes that collection to the database and to disk. Load has to run
 * before the collapse toggle, because it records the column width that expanding restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Forms;

using syvavel.Entity;
using syvavel.Helpers;
using syvavel.Properties;
using syvavel.DataConnection;
using syvavel.EventHandlerPlugin;
using System.Text.RegularExpressions;

namespace syvavel
{
    public partial class ProjectDescriptionForm : Window
    {
        /// <summary>
        /// The project shown and edited by the form, and the binding source set as DataContext;
        /// each handler that swaps it also resets DataContext, or the fields would stay bound to
        /// the old object.
        /// </summary>
        private ProjectDescription ProjectCurrent;

        /// <summary>
        /// True while the project list panel is collapsed. Load sets it to the opposite of the
        /// saved setting, so the toggle call at the end of Load flips it back to the saved value
        /// and applies the matching layout.
        /// </summary>
        private bool CollapseProject;
        /// <summary>
        /// Designed width of Colomn0, restored when the panel is expanded again.
        /// </summary>
        private GridLength gridLength;

        /// <summary>
        /// Set when a section is added or removed; only btnEditProtjec_Click clears it, after
        /// writing the sections.
        /// </summary>
        private bool changingSectionsProject = false;
        public ProjectDescriptionForm()
        {
            InitializeComponent();
        }

        private void ProjectDescriptionForm_Load(object sender, System.EventArgs e)
        {
            // Меняем цвет выделения на Gray
            Resources["BackgroundSelection"] = System.Windows.Media.Color.FromRgb(92, 92, 92);
            // Read before the toggle call at the end of Load can shrink the column to 30, so the
            // full width is kept.
            gridLength = Colomn0.Width;

            cbSections.ItemsSource = SQL.GetSections().OrderBy(x => x.Title);
            cbSections.DisplayMemberPath = "Title";

            // These two display strings are compared as literals elsewhere to map to stage codes
            // "Р" and "П"; renaming one means changing those comparisons too.
            cbProjectStage.Items.Add("Рабочая документация");
            cbProjectStage.Items.Add("Проектная документация");

            Activate();

            DataTableProject.ItemsSource = SQL.GetProjectDescription();

            // Inverted on purpose; see the field comment for CollapseProject.
            CollapseProject = !Settings.Default.StatusCollapseProject;

            cbProjectStage.Text = "Рабочая документация";

            // With an active project the form opens in edit mode (Edit button shown); otherwise it
            // opens in new-project mode (Add button shown).
            if (ProjectConnection.Instance.ProjectCurrent != null)
            {
                ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;
                DataContext = ProjectCurrent;
                // Only the code "Р" maps to working documentation; any other value, null included,
                // shows project documentation.
                cbProjectStage.Text = ProjectCurrent.ProjectStage == "Р" ? "Рабочая документация" : "Проектная документация";
                DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection.OrderBy(x => x.Title);
                txtTitel.Text = "Описание активного проекта";
                btnEditProject.Visibility = Visibility.Visible;
                btnAddProject.Visibility = Visibility.Hidden;
            }
            else
            {
                ProjectCurrent = new ProjectDescription();
                DataContext = ProjectCurrent;
                txtTitel.Text = "Описание нового проекта";
                btnEditProject.Visibility = Visibility.Hidden;
                btnAddProject.Visibility = Visibility.Visible;
            }

            // Восстанавливаем сохранённое состояние панели проектов
            btnCollapseProject_Click(null, null);
        }


        // Новый проект, просто очищаем форму от старых данных старого проекта
        private void btnNewProject_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other resets, the sections grid is bound to the new collection without
            // sorting.
            ProjectCurrent = new ProjectDescription();
            DataContext = ProjectCurrent;
            txtTitel.Text = "Описание нового проекта";
            cbProjectStage.Text = "Рабочая документация";
            DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
            btnEditProject.Visibility = Visibility.Hidden;
            btnAddProject.Visibility = Visibility.Visible;
        }

        // Сохранение и запись в базу данных
        private void btnEditProtjec_Click(object sender, RoutedEventArgs e)
        {
            // A project without ProjectId has not been created yet, so nothing is saved. This
            // handler writes only the section set, and only when it changed.
            if (ProjectCurrent != null && !string.IsNullOrWhiteSpace(ProjectCurrent.ProjectId))
            {
                // если изменился состав разделов
                if (changingSectionsProject)
                {
                    // Every stored section row is deleted, then rows are inserted again from the
                    // in-memory collection. Deleting first keeps rows from being duplicated; the
                    // folder step runs after the database holds the new set.
                    SQL.ProjectSectionsDelete(ProjectCurrent);
                    SQL.ProjectSectionsCreate(ProjectCurrent);
                    ProjectDirectory.CreatingProjectSections(ProjectCurrent);
                    // Reached only if the three calls return without an exception, so a failed
                    // save leaves the flag set and the next click tries again.
                    changingSectionsProject = false;
                }
            }
        }

        // НАЗНАЧИТЬ ПУТЬ СОЗДАНИЯ ПРОЕКТА
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms folder dialog, used from WPF through System.Windows.Forms.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (ProjectCurrent != null && ProjectCurrent.ProjectPath != null)
                dialog.SelectedPath = ProjectCurrent.ProjectPath;

            dialog.Description = "Указать путь до директории где будет создан проект и все необходимые папки. \nВАЖНО. Указанная директория должна быть с полным доступом на редактирование.";
            dialog.ShowNewFolderButton = false;

            // The text box wins over the project path unless it still shows the placeholder "Путь
            // не указан", so a folder picked earlier for a new project is offered again.
            if (txtPath.Text != "Путь не указан")
            {
                dialog.SelectedPath = txtPath.Text;
            }

            // On Cancel the field reverts to the project path, keeps the path already chosen for a
            // new project, or shows the placeholder when there is no project.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                txtPath.Text = dialog.SelectedPath;
            else
                txtPath.Text = ProjectCurrent != null ? ProjectCurrent.ProjectPath ?? txtPath.Text : "Путь не указан";
        }

        // ДОБАВИТЬ НОВЫЙ РАЗДЕЛ В ПРОЕКТ
        private void btnAddSections_Click(object sender, RoutedEventArgs e)
        {
            // Null when nothing is selected in the combo box.
            var section = cbSections.SelectedItem as SectionsStages;

            if (section == null)
            {
                // popupError is expected to hold a TextBlock; all the popup messages in this form
                // are written into it.
                TextBlock txt = popupError.Child as TextBlock;
                txt.Text = "Раздел проекта не выбран.";
                popupError.IsOpen = true;
                return;
            }

            if (ProjectCurrent != null)
            {
                // The collection is created on first use so that a blank project can receive
                // sections.
                if (ProjectCurrent.ProjectSectionsWorkingCollection == null)
                {
                    ProjectCurrent.ProjectSectionsWorkingCollection = new List<ProjectSectionsWorking>();
                }

                // Duplicates are detected by ShortName, not Title. Adding the same section twice
                // shows the popup and leaves changingSectionsProject as it was.
                if (ProjectCurrent.ProjectSectionsWorkingCollection.FirstOrDefault(x => x.ShortName == section.ShortName) == null)
                {
                    ProjectCurrent.ProjectSectionsWorkingCollection.Add(new ProjectSectionsWorking
                    {
                        ShortName = section.ShortName,
                        ProjectId = ProjectCurrent.ProjectId,
                        Title = section.Title
                    });

                    changingSectionsProject = true;
                }
                else
                {
                    TextBlock txt = popupError.Child as TextBlock;
                    txt.Text = "Раздел проекта " + section.ShortName + " уже добавлен.";
                    popupError.IsOpen = true;
                }

                // ItemsSource is set again to a new sorted query so the grid shows the added item
                // in Title order.
                DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection.OrderBy(x => x.Title);
            }
        }

        // ОТКРЫТЬ ПАПКУ РАЗДЕЛА
        private void btnOpenSections_Click(object sender, RoutedEventArgs e)
        {
            var section = DataTableSections.SelectedItem as ProjectSectionsWorking;
            if (section == null) return;
            // Folder layout: ProjectPath\<05|04> - Стадия <code>\<ShortName>. For example,
            // ProjectPath "D:\P\A", stage "Р" and section "АР" give "D:\P\A\05 - Стадия Р\АР";
            // stage "П" gives "04 - Стадия П".
            var projectStage = ProjectCurrent.ProjectStage == "Р" ? "05" : "04";
            string path = ProjectCurrent.ProjectPath + "\\" + projectStage + " - Стадия " + ProjectCurrent.ProjectStage + "\\" + section.ShortName;

            if (System.IO.Directory.Exists(path))
            {
                // Opening a directory path this way shows the folder through the shell.
                Process.Start(path);
            }
            else
            {
                TextBlock txt = popupError.Child as TextBlock;
                txt.Text = "Проект не создан или не сохранены изменения. Папки с разделом не существует.";
                popupError.IsOpen = true;
            }
        }

        // УДАЛИТЬ РАЗДЕЛ
        private void btnDeleteSections_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, Remove receives null and removes nothing, but the flag is
            // still set, so the next save rewrites the same sections.
            var section = DataTableSections.SelectedItem as ProjectSectionsWorking;
            ProjectCurrent.ProjectSectionsWorkingCollection.Remove(section);
            DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection.OrderBy(x => x.Title);
            changingSectionsProject = true;
        }

        // ИЗМЕНЕНИЕ ПАКЕТА РАЗДЕЛОВ
        private void cbSections_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The ?. skips the call while the button field is still null.
            btnAddSections?.Focus();
        }

        /// <summary>
        /// The collapsed state narrows the column to 30, hides the list, splitter, title and New
        /// button, and shows FrameBorder. The expanded state restores gridLength and reverses each
        /// visibility.
        /// </summary>
        private void btnCollapseProject_Click(object sender, RoutedEventArgs e)
        {
            if (!CollapseProject)
            {
                Colomn0.Width = new GridLength(30);
                txtTitleProject.Visibility = Visibility.Hidden;
                DataTableProject.Visibility = Visibility.Hidden;
                splitProject.Visibility = Visibility.Hidden;
                borderProject.Visibility = Visibility.Hidden;

                FrameBorder.Visibility = Visibility.Visible;
                btnNewProject.Visibility = Visibility.Hidden;

                CollapseProject = true;
            }
            else
            {
                Colomn0.Width = gridLength;
                txtTitleProject.Visibility = Visibility.Visible;
                DataTableProject.Visibility = Visibility.Visible;
                splitProject.Visibility = Visibility.Visible;
                borderProject.Visibility = Visibility.Visible;

                FrameBorder.Visibility = Visibility.Hidden;
                btnNewProject.Visibility = Visibility.Visible;

                CollapseProject = false;
            }
        }

        // Закрытие окна, сохраняем настройки пользователя
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saved here and read back at the next Load to restore the panel.
            Properties.Settings.Default.StatusCollapseProject = CollapseProject;
            Properties.Settings.Default.Save();
        }

        // ИЗМЕНЕНИЕ СТАДИИ ПРОЕКТА
        private void cbProjectStage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same focus move as the section combo box; choosing a stage changes no data until the
            // project is created.
            btnAddSections?.Focus();
        }

        // СОЗДАНИЕ НОВОГО ПРОЕКТА
        private void btnAddProtjec_Click(object sender, RoutedEventArgs e)
        {
            string mess = "";

            // Path is checked before name, and only one warning is shown per click.
            if (string.IsNullOrWhiteSpace(txtPath.Text))
            {
                mess = "Путь создания проекта не указано.";
                System.Windows.MessageBox.Show(mess, "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (string.IsNullOrWhiteSpace(txtNamePath.Text))
            {
                mess = "Укажите имя проекта";
                System.Windows.MessageBox.Show(mess, "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                ProjectCurrent.NamePath = txtNamePath.Text;
                // For example, path "D:\Work" and name "House" give ProjectPath "D:\Work\House".
                ProjectCurrent.ProjectPath = txtPath.Text + "\\" + txtNamePath.Text;
                ProjectCurrent.Number = txtNumber.Text;
                ProjectCurrent.Status = 0;
                // Maps the selected display string back to the code that the rest of the form
                // compares against.
                ProjectCurrent.ProjectStage = cbProjectStage.SelectedItem.ToString() == "Рабочая документация" ? "Р" : "П";
                // A new Guid marks the project as created; from now on btnEditProtjec_Click will
                // save its sections.
                ProjectCurrent.ProjectId = Guid.NewGuid().ToString();
                ProjectCurrent.DataCreation = DateTime.Now.ToString("dd.MM.yyyy");

                mess = "Сделать активным данный проект?";

                // On Yes, the active project (if any) is set to status 0 first, then this one gets
                // status 1. On No, the status stays 0 and the active project is unchanged.
                if (System.Windows.MessageBox.Show(mess, "Вопрос", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (ProjectConnection.Instance.ProjectCurrent != null)
                    {
                        ProjectConnection.Instance.ChangeProjectCurrent(ProjectConnection.Instance.ProjectCurrent.ProjectId, 0);
                        ProjectCurrent.Status = 1;
                    }
                    else
                    {
                        ProjectCurrent.Status = 1;
                    }
                }

                // The project row is inserted before its section rows; sections are written only
                // if some were added.
                SQL.ProjectCreate(ProjectCurrent);

                if (ProjectCurrent.ProjectSectionsWorkingCollection != null && ProjectCurrent.ProjectSectionsWorkingCollection.Any())
                    SQL.ProjectSectionsCreate(ProjectCurrent);

                // Kept because ProjectCurrent is replaced below by whatever is active. When the
                // user answered No, that is a different project or none, yet the folders must
                // still be made for the one just created.
                var createdProject = ProjectCurrent;

                ProjectConnection.Instance.GetProjectCurrent();
                ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;
                DataTableProject.ItemsSource = SQL.GetProjectDescription();

                DataContext = ProjectCurrent;

                if (ProjectCurrent != null)
                    cbProjectStage.Text = ProjectCurrent.ProjectStage == "Р" ? "Рабочая документация" : "Проектная документация";
                else
                    cbProjectStage.Text = "Рабочая документация";

                // The sections grid is rebound only when the active project has sections;
                // otherwise it keeps its previous ItemsSource.
                if (ProjectCurrent != null && ProjectCurrent.ProjectSectionsWorkingCollection != null && ProjectCurrent.ProjectSectionsWorkingCollection.Any())
                    DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection.OrderBy(x => x.Title);

                if (ProjectCurrent != null)
                {
                    txtTitel.Text = "Описание активного проекта";
                    btnEditProject.Visibility = Visibility.Visible;
                    btnAddProject.Visibility = Visibility.Hidden;
                }
                else
                {
                    // No project is active, so the form starts a blank new project again.
                    ProjectCurrent = new ProjectDescription();
                    DataContext = ProjectCurrent;
                    DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
                    txtTitel.Text = "Описание нового проекта";
                }

                // Folders are created last, after the database rows and the UI refresh.
                ProjectDirectory.CreatingProjectDirectory(createdProject);
            }
        }

        // CМЕНА СТАТУСА
        private void btnChangeOfStatus_Click(object sender, RoutedEventArgs e)
        {
            // Three cases. If the selected project is the active one, its status flips. If no
            // project is active, the selected one flips. Otherwise the active one flips, then the
            // selected one. For example, with A active (1) and B selected (0), A becomes 0 and B
            // becomes 1.
            var pr = DataTableProject.SelectedItem as ProjectDescription;
            if (pr == null) return;

            if (ProjectConnection.Instance.ProjectCurrent != null && ProjectConnection.Instance.ProjectCurrent.ProjectId.Equals(pr.ProjectId))
            {
                ProjectConnection.Instance.ChangeProjectCurrent(pr.ProjectId, ProjectConnection.Instance.ProjectCurrent.Status == 0 ? 1 : 0);
                DataTableProject.ItemsSource = SQL.GetProjectDescription();
            }
            else
            {
                if(ProjectConnection.Instance.ProjectCurrent == null)
                {
                    ProjectConnection.Instance.ChangeProjectCurrent(pr.ProjectId, pr.Status == 0 ? 1 : 0);
                    DataTableProject.ItemsSource = SQL.GetProjectDescription();
                }
                else
                {
                    ProjectConnection.Instance.ChangeProjectCurrent(ProjectConnection.Instance.ProjectCurrent.ProjectId, ProjectConnection.Instance.ProjectCurrent.Status == 0 ? 1 : 0);
                    ProjectConnection.Instance.ChangeProjectCurrent(pr.ProjectId, pr.Status == 0 ? 1 : 0);
                    DataTableProject.ItemsSource = SQL.GetProjectDescription();
                }
            }

            // The active project is read again after the writes, so the form shows the outcome
            // rather than the selection.
            ProjectConnection.Instance.GetProjectCurrent();

            if (ProjectConnection.Instance.ProjectCurrent != null)
            {
                ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;
                DataContext = ProjectCurrent;
                cbProjectStage.Text = ProjectCurrent.ProjectStage == "Р" ? "Рабочая документация" : "Проектная документация";
                DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection.OrderBy(x => x.Title);
                txtTitel.Text = "Описание активного проекта";
                btnEditProject.Visibility = Visibility.Visible;
                btnAddProject.Visibility = Visibility.Hidden;
            }
            else
            {
                ProjectCurrent = new ProjectDescription();
                DataContext = ProjectCurrent;
                DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
                txtTitel.Text = "Описание нового проекта";
                btnEditProject.Visibility = Visibility.Hidden;
                btnAddProject.Visibility = Visibility.Visible;
            }

            // Notifies subscribers with the new ProjectCurrent, which is a blank project when none
            // is active.
            EventSingleton<EventHandlerProject>.Instance.OnActivityStatusChangeProject(null, ProjectCurrent);
        }

        // УДАЛЕНИЕ ПРОЕКТА
        private void btnDeleteProject_Click(object sender, RoutedEventArgs e)
        {
            var pr = DataTableProject.SelectedItem as ProjectDescription;
            if (pr == null) return;
            string mess = "Удалить проект - " + pr.NamePath + "?" + "\n*Папки проекта и вся информация физически не удаляется с дисков. Удаление происходит только в базе данных проектов.";
            if (System.Windows.MessageBox.Show(mess, "Вопрос", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // Removes the project row and then its section rows; folders on disk are left as they
            // are, as the prompt says.
            SQL.ProjectDelete(pr);

            SQL.ProjectSectionsDelete(pr);

            DataTableProject.ItemsSource = SQL.GetProjectDescription();

            // The form is first reset to a blank new project, then switched to the active project
            // if one remains after the deletion.
            ProjectCurrent = new ProjectDescription();
            DataContext = ProjectCurrent;
            DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection;
            txtTitel.Text = "Описание нового проекта";
            btnEditProject.Visibility = Visibility.Hidden;
            btnAddProject.Visibility = Visibility.Visible;

            ProjectConnection.Instance.GetProjectCurrent();

            if (ProjectConnection.Instance.ProjectCurrent != null)
            {
                ProjectCurrent = ProjectConnection.Instance.ProjectCurrent;
                DataContext = ProjectCurrent;
                cbProjectStage.Text = ProjectCurrent.ProjectStage == "Р" ? "Рабочая документация" : "Проектная документация";
                DataTableSections.ItemsSource = ProjectCurrent.ProjectSectionsWorkingCollection.OrderBy(x => x.Title);
                txtTitel.Text = "Описание активного проекта";
                btnEditProject.Visibility = Visibility.Visible;
                btnAddProject.Visibility = Visibility.Hidden;
            }
        }

        // Обработчик выдающий предупреждение при введении не правильных симоволов
        private void txtNamePath_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so a forbidden character never reaches
            // the box; any allowed input closes the popup.
            e.Handled = _invalidCharactersRegex.IsMatch(e.Text);
            if (e.Handled)
            {
                TextBlock txt = popupError.Child as TextBlock;
                txt.Text = "Имя папки проекта не должно содержать следующих знаков:\n\" \\ / : * ? < > | ";
                popupError.IsOpen = true;
            }
            else
            {
                popupError.IsOpen = false;
            }
        }

        /// <summary>
        /// A character class of the nine characters " \ / : * ? &lt; &gt; |. Regex.Escape keeps the
        /// backslash and the metacharacters literal inside the brackets.
        /// </summary>
        private static readonly Regex _invalidCharactersRegex = new Regex("[" + Regex.Escape(@"""\/:*?<>|") + "]");
    }
}
