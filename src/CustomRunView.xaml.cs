/*
 * Code-behind for the run view's data grids. Selecting rows scrolls the last selected item into
 * view, loading a grid sizes each column to its content, and a right-click on a row refreshes the
 * enabled state of its context menu commands.
 */
using System.Windows.Controls;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Modules.AppBase.Regions;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Interaction logic for CustomRunView.xaml
    /// </summary>
    public partial class CustomRunView : IMeasureView
    {
        public CustomRunView()
        {
            InitializeComponent();
        }

        private void PcDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PcDataGrid.SelectedItem != null)
            {
                // With several rows selected, the last entry in SelectedItems is the one scrolled
                // into view.
                PcDataGrid.ScrollIntoView(PcDataGrid.SelectedItems[PcDataGrid.SelectedItems.Count - 1]);
            }
        }

        private void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is DataGrid grid)
            {
                foreach (var column in grid.Columns)
                {
                    // Setting the width to zero, updating layout and then setting Auto makes each
                    // column measure its current content again instead of keeping an earlier
                    // width.
                    column.Width = 0;
                    grid.UpdateLayout();
                    column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
            }
        }

        private void RightClick_OnHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a row whose context menu is visible is handled, and each item's DelegateCommand
            // re-evaluates CanExecute against the current selection.
            if (sender is DataGridRow row && row.ContextMenu is ContextMenu {Visibility: System.Windows.Visibility.Visible} menu)
            {
                foreach (var item in menu.Items)
                {
                    ((Prism.Commands.DelegateCommand) ((System.Windows.Controls.MenuItem) item).Command)?.RaiseCanExecuteChanged();
                }
            }
        }
    }
}
