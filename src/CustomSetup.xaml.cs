/*
 * Code-behind for a WPF control that lists methods in a grid and sorts, filters and opens them for
 * editing. Filtering goes to the view model. Sorting is built here from the combo box's selected
 * index and a descending flag kept on the view model. When the control loads, it passes the combo
 * box to the view model and applies the first sort. Text changes re-run the filter and select the
 * first remaining row.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Pegasus.Client.Core.Infrastructure;
using TextBox = System.Windows.Controls.TextBox;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Interaction logic for CustomSetup.xaml
    /// </summary>
    public partial class CustomSetup
    {
        /// <summary>
        /// Property path used for sorting; empty until a selection sets it.
        /// </summary>
        private string sortingTerm = "";

        public CustomSetup()
        {
            InitializeComponent();
        }

        private CustomSetupViewModel ViewModel
        {
            // Null when DataContext is not a CustomSetupViewModel, so handlers that use ?. then do
            // nothing.
            get => DataContext as CustomSetupViewModel;
            set => DataContext = value;
        }

        private void MethodSource_OnFilter(object sender, FilterEventArgs e)
        {
            ViewModel?.Filter(sender, e);
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refreshing the default view runs the Filter handler again for every item, and
            // selecting row 0 keeps a row selected after the list shrinks.
            CollectionViewSource.GetDefaultView(MethodDataGrid.ItemsSource).Refresh();
            if (MethodDataGrid.Items.Count > 0)
            {
                MethodDataGrid.SelectedIndex = 0;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SortingComboBox = SortingComboBox;
            // Applies the first sort; null event args are enough because the handler reads only
            // the sender.
            Selector_OnSelectionChanged(SortingComboBox, null);
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 or any index above 2 leaves sortingTerm as it was, but the sort is still
            // rebuilt.
            switch ((sender as ComboBox)?.SelectedIndex)
            {
                case 0:
                    sortingTerm = "Method.MethodName";
                    break;
                case 1:
                    sortingTerm = "CreationDate";
                    break;
                case 2:
                    sortingTerm = "Author";
                    break;
            }
            UpdateSorting();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.ContextMenu is {} contextMenu)
            {
                contextMenu.PlacementTarget = button;
                contextMenu.IsOpen = true;
            }
            // Marks the click as handled so it stops bubbling to parent elements.
            e.Handled = true;
        }

        private void UpdateSorting()
        {
            // Guards calls made before the grid field has been set.
            if (MethodDataGrid != null)
            {
                var cv = CollectionViewSource.GetDefaultView(MethodDataGrid.ItemsSource);
                // Clearing first keeps one sort key, so switching from Author to CreationDate
                // replaces the key rather than adding a second one.
                cv.SortDescriptions.Clear();
                cv.SortDescriptions.Add(new SortDescription(sortingTerm,
                    ViewModel.SortDescending ? ListSortDirection.Descending : ListSortDirection.Ascending));
                cv.Refresh();
            }
        }

        private void MethodDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Editing opens only with this right, at least one loaded method and a selected
            // method.
            var hasEditingRights = GlobalSettings.SecurityService.IsAccessAllowed("ManageCustomMethods");

            if (ViewModel.LoadedCustomMethods != null &&
                ViewModel.LoadedCustomMethods.Count != 0 &&
                ViewModel.SelectedMethod != null &&
                hasEditingRights)
            {
                ViewModel.EditMethodCommand.Execute();
            }
        }

        private void SortDirectionButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Flips the direction, then sorts again by the current term.
            ViewModel.SortDescending = !ViewModel.SortDescending;
            UpdateSorting();
        }

        private void StandardConcHeaderTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            StandardConcHeaderTextBlock.Text = ViewModel?.StandardConcHeader;
        }
    }
}
