/*
 * A WPF panel that lets the user pick AutoCAD polylines and a cable from a database list, then
 * writes that cable's data to each picked line as named XData entries. The loader and the search
 * button fill the group combo from Helpers.SQL and keep every cable loop in resultCableLoops.
 * Changing the group filters that list into the cable combo. The select button stores the picked
 * polylines in selectionLine and shows their shared cable mark; OK writes the chosen cable to
 * them.
 */
namespace syvavel.App
{
    using Autodesk.AutoCAD.DatabaseServices;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для LoopCalculatorForm.xaml
    /// </summary>
    public partial class LoopCalculatorForm : UserControl
    {
        public LoopCalculatorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by btnCableSelect_Click, and read by btnOK_Click as the lines to write to;
        /// stays null until the first pick.
        /// </summary>
        List<Autodesk.AutoCAD.DatabaseServices.Polyline> selectionLine;

        /// <summary>
        /// Every cable loop from the database, which cbGroup_SelectionChanged filters by group
        /// code.
        /// </summary>
        List<syvavel.Entity.CableLoopDB> resultCableLoops;

        private void LoopCalculatorForm_Loader(object sender, EventArgs e)
        {
            var lines = AutoCAD_API.GetSelectionItemLine();
            txtCableBrand.Text = "Кабель не выбран";
            btnCableSelect.Visibility = Visibility.Visible;

            if (lines.Any())
            {
                txtCount.Text = lines.Count().ToString();

                List<string> xDataTitle = new List<string>();

                foreach (var _line in lines)
                {
                    var xdataTitle = AutoCAD_API.GetXData(_line.ObjectId, "ITVmarkcable");
                    xDataTitle.Add(xdataTitle);
                }

                // Shows the mark only when every line carries the same one; for marks A, A and B
                // there are two distinct values, so the placeholder text is shown instead.
                txtCableBrand.Text = (xDataTitle.Distinct().Count() > 1) ? "*РАЗЛИЧНЫЕ*" : xDataTitle[0];
            }

            resultCableLoops = Helpers.SQL.GetCableLoops();

            var resultDecodingGroups = Helpers.SQL.GetDecodingGroups();

            cbGroup.ItemsSource = resultDecodingGroups;
            cbGroup.DisplayMemberPath = "TITLE";
            cbGroup.SelectedValuePath = "CODE";
            // First() needs at least one group to be returned, otherwise it throws.
            cbGroup.Text = resultDecodingGroups.First().TITLE;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            txtCableBrand.Text = "Выберите полилинии!";
            txtCount.Text = "0";
            btnOK.Visibility = Visibility.Hidden;

            // Both lists are fetched again, so database changes show up without reopening the
            // panel.
            resultCableLoops.Clear();

            resultCableLoops = Helpers.SQL.GetCableLoops();

            var resultDecodingGroups = Helpers.SQL.GetDecodingGroups();

            cbGroup.ItemsSource = resultDecodingGroups;
            cbGroup.DisplayMemberPath = "TITLE";
            cbGroup.SelectedValuePath = "CODE";
            cbGroup.Text = resultDecodingGroups.First().TITLE;
        }

        private void btnCableSelect_Click(object sender, RoutedEventArgs e)
        {
            selectionLine = AutoCAD_API.SelectionItemLine();
            txtCableBrand.Text = "Кабель не выбран";
            btnOK.Visibility = Visibility.Hidden;
            // OK is shown only when at least one polyline was picked, so an empty pick leaves it
            // hidden.
            if (selectionLine.Any())
            {
                txtCount.Text = selectionLine.Count().ToString();

                List<string> xDataTitle = new List<string>();

                foreach (var _line in selectionLine)
                {
                    var xdataTitle = AutoCAD_API.GetXData(_line.ObjectId, "ITVmarkcable");
                    xDataTitle.Add(xdataTitle);
                }

                txtCableBrand.Text = (xDataTitle.Distinct().Count() > 1) ? "*РАЗЛИЧНЫЕ*" : xDataTitle[0];

                btnOK.Visibility = Visibility.Visible;
            }
        }

        private void cbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbGroup.SelectedValue == null) return;

            // Keeps the loops whose GROUP string equals the selected group's CODE, which is the
            // value path set in the loader.
            cbCabelLoop.ItemsSource = resultCableLoops.Where(x => x.GROUP == cbGroup.SelectedValue.ToString());
            cbCabelLoop.DisplayMemberPath = "MARK";
            cbCabelLoop.SelectedValuePath = "ID";
            // A group with no loops leaves the cable combo empty and skips showing a default mark.
            if (cbCabelLoop.Items.Count == 0) return;
            cbCabelLoop.Text = (cbCabelLoop.Items[0] as syvavel.Entity.CableLoopDB).MARK;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // These five keys are removed from each line before the new values are added, so all
            // five are written again from the chosen loop.
            List<string> xData = new List<string> { "ITVtitlecable", "ITVmarkcable",
                "ITVnumberofcorescable", "ITVconductorareacable", "ITVmanufacturercable" };

            var cableLoop = cbCabelLoop.SelectedItem as syvavel.Entity.CableLoopDB;
            // Nothing is written until both a cable is chosen and polylines have been picked.
            if (cableLoop == null || selectionLine == null) return;

            foreach (var _line in selectionLine)
            {
                foreach (var _xdata in xData)
                {
                    AutoCAD_API.RemoveXdata(_line.ObjectId, _xdata);
                }

                AutoCAD_API.AddXdata(_line.ObjectId, "ITVtitlecable", cableLoop.TITLE);
                AutoCAD_API.AddXdata(_line.ObjectId, "ITVmarkcable", cableLoop.MARK);
                AutoCAD_API.AddXdata(_line.ObjectId, "ITVnumberofcorescable", cableLoop.NUMBEROFCORES.ToString());
                AutoCAD_API.AddXdata(_line.ObjectId, "ITVconductorareacable", cableLoop.CONDUCTORAREA.ToString());
                AutoCAD_API.AddXdata(_line.ObjectId, "ITVmanufacturercable", cableLoop.MANUFACTURER);
            }

            // Hides OK and resets the text boxes, so the next write needs the user to start over.
            btnOK.Visibility = Visibility.Hidden;
            btnCableSelect.Visibility = Visibility.Visible;

            txtCableBrand.Text = "Выберите полилинии!";
            txtCount.Text = "0";
        }
    }
}
