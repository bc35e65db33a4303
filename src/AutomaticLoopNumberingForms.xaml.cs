/*
 * A WPF control that finds control panels in the drawing, reads the loops wired to each one and
 * numbers them. btnSearch_Click fills cbPanel from Utils.GetAllPanels. btnConnect_Click asks
 * Utils.ConnectCableToPanel for the selected panel's loops and shows their length, brand and
 * topology. btnNumbering_Click hands the start numbers and directions to Utils.NumberingLoop. The
 * buttons appear only after the step before them succeeds, so the flow runs search, connect,
 * number. The static Notify event lets StartChangeDocument reset every subscribed instance through
 * changeEventDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using syvavel.Entity;
using syvavel.Helpers;

namespace syvavel
{
    /// <summary>
    /// Логика взаимодействия для AutomaticLoopNumberingForms.xaml
    /// </summary>
    public partial class AutomaticLoopNumberingForms : UserControl
    {
        public AutomaticLoopNumberingForms()
        {
            InitializeComponent();
            // Each constructed control subscribes itself to the static event, so one
            // StartChangeDocument call reaches all of them.
            Notify += changeEventDocument;
        }

        #region [Поля]   
        /// <summary>
        /// Panels from the last search; the same list is cbPanel's ItemsSource.
        /// </summary>
        private List<ControlPanel> controlPanels;
        #endregion
        #region [События]
        /// <summary>
        /// Static, so it is shared by all instances rather than owned by one control.
        /// </summary>
        public static event ChangeEventDocumentHandler Notify;
        public delegate void ChangeEventDocumentHandler();
        #endregion

        /// <summary>
        /// Both direction boxes get the same list, showing Title and returning State as the value.
        /// SelectedIndex 0 is set after Text, so the first item is what ends up selected. Rows 15
        /// and 16 hold the second-beam inputs and start collapsed at height 0.
        /// </summary>
        private void AutomaticLoopNumberingForms_Load(object sender, EventArgs e)
        {
            cbNumberingDirection1.ItemsSource = NumberingDirection.GetNumberingDirections();
            cbNumberingDirection1.DisplayMemberPath = "Title";
            cbNumberingDirection1.SelectedValuePath = "State";
            cbNumberingDirection1.Text = "По умолчанию";
            cbNumberingDirection1.SelectedIndex = 0;
            cbNumberingDirection2.ItemsSource = NumberingDirection.GetNumberingDirections();
            cbNumberingDirection2.DisplayMemberPath = "Title";
            cbNumberingDirection2.SelectedValuePath = "State";
            cbNumberingDirection2.Text = "По умолчанию";
            cbNumberingDirection2.SelectedIndex = 0;
            Row15.Height = new GridLength(0);
            Row16.Height = new GridLength(0);
            btnNumbering.Visibility = Visibility.Hidden;
            btnConnect.Visibility = Visibility.Hidden;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Panels are ordered by NumberPanel through NaturalSortComparer<string>, built with
            // true.
            controlPanels = Utils.GetAllPanels().OrderBy(x => x.NumberPanel, new NaturalSortComparer<string>(true)).ToList();
            cbPanel.ItemsSource = controlPanels;
            cbPanel.DisplayMemberPath = "NumberPanel";
            cbPanel.SelectedValuePath = "BlockRefPanel";
            cbPanel.SelectedIndex = 0;
            ControlPanel select = cbPanel.SelectedItem as ControlPanel;

            txtLength.Text = "0";
            txtCableBrand.Text = "Марка кабеля";
            txtLoop.Text = "Не определена";
            txtStartNumber1.Text = "1";
            txtPanelNumber.Text = "Панель не найдена";
            if (select != null)
            {
                // The panel number is the first digit run in NumberPanel; "ПКП12-3" gives "12".
                // With no digits the text becomes "Нет номера", which btnNumbering_Click checks as
                // a sentinel.
                var matchCollection = Regex.Matches(select.NumberPanel, @"\d+");
                var panelNum = matchCollection.Count == 0 ? "Нет номера" : matchCollection[0].Value;
                txtPanelNumber.Text = panelNum;
            }
            btnNumbering.Visibility = Visibility.Hidden;
            // Connect is offered only when a panel got selected, which means the search list was
            // not empty.
            btnConnect.Visibility = select != null ? Visibility.Visible : Visibility.Hidden;
            cbNumberingDirection1.SelectedIndex = 0;
            Mouse.OverrideCursor = null;
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            ControlPanel select = cbPanel.SelectedItem as ControlPanel;
            if (select != null)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The returned panel's Loop_1 and Loop_2 decide which of the branches below
                // applies.
                var panel = Utils.ConnectCableToPanel(select);
                if (panel.Loop_1 == null && panel.Loop_2 == null)
                {
                    txtLength.Text = "0";
                    txtCableBrand.Text = "Марка кабеля";
                    txtLoop.Text = "Не определена";
                    btnNumbering.Visibility = Visibility.Hidden;
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("Шлейф не найден", "Предупреждение", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
                else if (panel.Loop_1 != null && panel.Loop_2 == null)
                {
                    Row15.Height = new GridLength(0);
                    Row16.Height = new GridLength(0);
                    txtTitkeLoop1.Text = "Начало нумерации";
                    txtRoute1.Text = "Нумерация";
                    string loop = "Кольцо";
                    // A loop with one connection point is labelled as a single beam; any other
                    // count is labelled a ring.
                    if (panel.Loop_1.ConnectionPoints == 1)
                    {
                        loop = "1 лучь";
                    }

                    // Length is rounded to whole units, so 123.6 is shown as "124".
                    txtLength.Text = Math.Round(panel.LoopLength_1, 0).ToString();
                    txtCableBrand.Text = panel.Loop_1.CableBrand;
                    txtLoop.Text = loop;
                    btnNumbering.Visibility = Visibility.Visible;
                    Mouse.OverrideCursor = null;
                }
                else if (panel.Loop_1 != null && panel.Loop_1.ConnectionPoints == 1 && panel.Loop_2 != null)
                {
                    // Two beams: both lengths are joined with " / ", the second direction defaults
                    // to the reverse entry, and rows 15 and 16 open at 29 px for the second start
                    // number.
                    string loop = "2 луча";
                    txtTitkeLoop1.Text = "Начало нумерации (АШ1)";
                    txtRoute1.Text = "Нумерация (АШ1)";
                    txtLength.Text = Math.Round(panel.LoopLength_1, 0) + " / " + Math.Round(panel.LoopLength_2, 0);
                    // The brand is shown once when both loops match; otherwise both are shown, as
                    // in "A / B".
                    txtCableBrand.Text = panel.Loop_1.CableBrand == panel.Loop_2.CableBrand ?
                        panel.Loop_1.CableBrand : panel.Loop_1.CableBrand + " / " + panel.Loop_2.CableBrand;
                    txtLoop.Text = loop;
                    btnNumbering.Visibility = Visibility.Visible;
                    cbNumberingDirection2.Text = "В обратном направлении";
                    Mouse.OverrideCursor = null;
                    Row15.Height = new GridLength(29);
                    Row16.Height = new GridLength(29);
                }
                else if (panel.Loop_1 == null && panel.Loop_2 != null)
                {
                    // Only Loop_2 set is reported as three or more loops on the panel.
                    txtLength.Text = "0";
                    txtCableBrand.Text = "Марка кабеля";
                    txtLoop.Text = "Не определена";
                    btnNumbering.Visibility = Visibility.Hidden;
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("К панели " + panel.NumberPanel + " подключено 3 и более шлейфов", "Предупреждение",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if ((panel.Loop_1 != null && panel.Loop_1.ConnectionPoints >= 2 &&
                          panel.Loop_2 != null) || (panel.Loop_2.ConnectionPoints >= 2))
                {
                    // This branch reports a ring and a beam on the same panel, and numbering stays
                    // hidden.
                    txtLength.Text = "0";
                    txtCableBrand.Text = "Марка кабеля";
                    txtLoop.Text = "Не определена";
                    btnNumbering.Visibility = Visibility.Hidden;
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("К панели " + panel.NumberPanel + " подключено 2 шлейфа по топологии кольцо и луч",
                        "Предупреждение",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void btnNumbering_Click(object sender, RoutedEventArgs e)
        {
            // This compares against the sentinel text written by the search or the selection
            // handler.
            if (txtPanelNumber.Text == "Нет номера")
            {
                MessageBox.Show("Панель не пронумерована.", "Предупреждение", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                btnNumbering.Visibility = Visibility.Hidden;
            }
            else
            {
                ControlPanel select = cbPanel.SelectedItem as ControlPanel;
                if (select != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // If parsing fails, for example on an empty box, the start number is 0.
                    int.TryParse(txtStartNumber1.Text, out int startNumber1);
                    int.TryParse(txtStartNumber2.Text, out int startNumber2);
                    int.TryParse(txtPanelNumber.Text, out int panelNum);
                    // SelectedValue is the item's State, cast to bool; no selection counts as
                    // false.
                    var _1numberingDirection =
                        cbNumberingDirection1.SelectedValue != null && (bool) cbNumberingDirection1.SelectedValue;
                    var _2numberingDirection =
                        cbNumberingDirection2.SelectedValue != null && (bool) cbNumberingDirection2.SelectedValue;
                    var isLoop = false;
                    // Two loops on the selected item switch NumberingLoop into its isLoop mode.
                    if (select.Loop_1 != null && select.Loop_2 != null)
                    {
                        isLoop = true;
                    }

                    Utils.NumberingLoop(isLoop, select, panelNum, startNumber1, _1numberingDirection, startNumber2,
                        _2numberingDirection);
                    // Other listeners are notified first; then this control reloads its own panel
                    // data.
                    ToolbarRubicon.ChangeEvent();
                    Mouse.OverrideCursor = null;
                    changeEventDocument();
                }
            }
        } 

        /// <summary>
        /// Returns the form to its just-searched state after the drawing changes, with connect and
        /// number hidden until the user chooses again.
        /// </summary>
        public void changeEventDocument()
        {
            btnConnect.Visibility = Visibility.Hidden;
            btnNumbering.Visibility = Visibility.Hidden;
            txtPanelNumber.Text = "Панель не найдена";
            // Re-runs the search so the panel list and loop data are rebuilt from the changed
            // drawing; the field resets below follow it, and the panel number stays as the
            // search found it.
            btnSearch_Click(null, null);
            // Search already selected index 0, so this line fires cbPanel_SelectionChanged only if
            // the index actually differs.
            cbPanel.SelectedIndex = 0;
            txtLength.Text = "0";
            txtCableBrand.Text = "Марка кабеля";
            txtLoop.Text = "Не определена";
            Row15.Height = new GridLength(0);
            Row16.Height = new GridLength(0);
            // Restores the single-loop captions that the two-beam branch of btnConnect_Click
            // replaces with its own wording.
            txtTitkeLoop1.Text = "Начало нумерации";
            txtRoute1.Text = "Нумерация";
        }

        /// <summary>
        /// Raises Notify for every subscribed control; with no subscribers the null-conditional
        /// call does nothing.
        /// </summary>
        public static void StartChangeDocument()
        {
            Notify?.Invoke();
        }

        /// <summary>
        /// A new selection recomputes the panel number by the same first-digit-run rule and resets
        /// both start numbers to 1 and the first direction. It hides numbering, so the new panel
        /// must be connected before it can be numbered.
        /// </summary>
        private void cbPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ControlPanel select = cbPanel.SelectedItem as ControlPanel;
            if (select != null)
            {
                var matchCollection = Regex.Matches(select.NumberPanel, @"\d+");
                txtPanelNumber.Text = matchCollection.Count == 0 ? "Нет номера" : matchCollection[0].Value;
                cbNumberingDirection1.SelectedIndex = 0;
                txtStartNumber1.Text = "1";
                txtStartNumber2.Text = "1";
                btnNumbering.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Matches any run of non-digits. Setting Handled to true rejects typed text that contains
        /// one, so "7" goes through while "7a" or "-" is blocked.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9]+");
        private void txtStartNumber1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = _regex.IsMatch(e.Text);
        }
        private void txtStartNumber2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = _regex.IsMatch(e.Text);
        }
    }
}
