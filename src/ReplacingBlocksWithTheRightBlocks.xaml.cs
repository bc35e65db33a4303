/*
 * Provides a panel that swaps existing blocks in the drawing for a chosen block from a catalogue.
 * Utils.blocksDescriptionPanel maps a group name to block descriptions with a display Name, a
 * block NameBlock and a source PathBlocks. BlocksDelete supplies the names and references of
 * blocks that are candidates for replacement. OK loads the chosen definition from file, adds a new
 * block for each matching old reference, and can delete the old references. It then updates
 * attributes and reruns the search, so the replace list reflects the new state of the drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using syvavel.Command;
using syvavel.Entity;
using syvavel.Helpers;

namespace syvavel
{
    /// <summary>
    /// Логика взаимодействия для ReplacingBlocksWithTheRightBlocks.xaml
    /// </summary>
    public partial class ReplacingBlocksWithTheRightBlocks : UserControl
    {
        public ReplacingBlocksWithTheRightBlocks()
        {
            InitializeComponent();
        }

        void ReplacingBlocksWithTheRightBlocks_Loaded(object sender, RoutedEventArgs e)
        {
            // "ППК" must be a key of Utils.blocksDescriptionPanel and match the group item in the
            // XAML.
            cbBlockGroup.Text = "ППК";

            // Fills the insert list with display names of the initial group and selects the first
            // entry.
            var blocksInsert = Utils.blocksDescriptionPanel["ППК"].Select(x => x.Name).ToList();

            cbBlockInsert.ItemsSource = blocksInsert;
            cbBlockInsert.SelectedIndex = 0;
            // OrderBy is lazy, so Any() and the combo box each run the sort over the same name
            // sequence.
            var blocksDeletes = BlocksDelete.GetNameBlocksDeletes().OrderBy(x => x);

            cbBlockReplace.Visibility = Visibility.Hidden;
            btnOK.Visibility = Visibility.Hidden;

            if (blocksDeletes.Any())
            {
                cbBlockReplace.ItemsSource = blocksDeletes;
                cbBlockReplace.SelectedIndex = 0;

                cbBlockReplace.Visibility = Visibility.Visible;
                btnOK.Visibility = Visibility.Visible;
            }

            // Defaults to deleting the replaced blocks after insertion.
            cbQuestion.Text = "Да";
        }

        void cbBlockGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Group items are read as TextBlock elements, and their Text is the dictionary key.
            TextBlock laySelected = cbBlockGroup.SelectedItem as TextBlock;

            List<string> blocksInsert = Utils.blocksDescriptionPanel[laySelected.Text].Select(x => x.Name).ToList();

            cbBlockInsert.ItemsSource = blocksInsert;
            cbBlockInsert.SelectedIndex = 0;
        }

        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            var nameDelete = cbBlockReplace.SelectedItem.ToString();
            var nameReplacing = cbBlockInsert.SelectedItem.ToString();
            // The delete choice is also read as TextBlock text and compared with "Да" further
            // down.
            var isDelete = (cbQuestion.SelectedItem as TextBlock).Text;

            TextBlock laySelected = cbBlockGroup.SelectedItem as TextBlock;

            var blockDescription = Utils.blocksDescriptionPanel[laySelected.Text].FirstOrDefault(x => x.Name == nameReplacing);

            List<BlocksDelete> blocksData = BlocksDelete.GetBlocksDeletes();
            // Filters by name lazily, over a list fetched once; both the foreach and ToList below
            // see the same matches.
            IEnumerable<BlocksDelete> blockDelete = blocksData.Where(x => x.Name == nameDelete);


            // An existing record under this block name is passed to RenameBlockTableRecord before
            // the definition is inserted from PathBlocks.
            BlockTableRecord m = Utils.CheckBlockInModel(blockDescription.NameBlock);

            if (m != null)
            {
                Utils.RenameBlockTableRecord(m);
            }


            Utils.InsertBlockFromFile(blockDescription.NameBlock, blockDescription.PathBlocks);

            // Looked up again so m refers to the record present after the file insert, not the one
            // found before.
            m = Utils.CheckBlockInModel(blockDescription.NameBlock);

            // Every old reference with the selected name gets a new block added alongside it
            // through AddBlockModel.
            foreach (var item in blockDelete)
            {
                Utils.AddBlockModel(m, item.BlockRef);
            }

            if(isDelete == "Да")
            {
                Utils.DeleteBlock(blockDelete.ToList());
            }

            RibbonCommandHandlerInsertBlock.UpdateAtt(blockDescription.NameBlock);

            // Reruns the search so names of deleted blocks leave the replace list, and the
            // controls hide if none remain.
            btnSearch_Click(null, null);

            Mouse.OverrideCursor = null;
        }

        void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Repeats the candidate listing from the load handler: the controls stay hidden unless
            // at least one name exists.
            var blocksDeletes = BlocksDelete.GetNameBlocksDeletes().OrderBy(x => x);

            cbBlockReplace.Visibility = Visibility.Hidden;
            btnOK.Visibility = Visibility.Hidden;

            if (blocksDeletes.Any())
            {
                cbBlockReplace.ItemsSource = blocksDeletes;
                cbBlockReplace.SelectedIndex = 0;

                cbBlockReplace.Visibility = Visibility.Visible;
                btnOK.Visibility = Visibility.Visible;
            }
            Mouse.OverrideCursor = null;
        }
    }
}
