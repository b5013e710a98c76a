/*
 * Shows a grid of formulas and hands back the rows the user picked: Save sets a true DialogResult,
 * and the caller then reads SelectedFormulaList. The Save button's enabled state follows the grid
 * selection, and the window can be dragged by a left click on its body.
 */
using System.Collections.Generic;
using System.Windows;

using System.Windows.Input;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.Infrastructure;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Interaction logic for PredefinedFormulaDialog.xaml
    /// </summary>
    public partial class PredefinedFormulaDialog : Window
    {



        public PredefinedFormulaDialog()
                {
            InitializeComponent();

            Window mainWindow = Window.GetWindow(GlobalSettings.MainWindow);
                    Owner = mainWindow;

                }
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // DragMove throws unless the left button is pressed, hence both checks.
            if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Copies the selected rows in selection order, skipping any item that is not an
        /// EquationInfo; returns an empty list when nothing is selected.
        /// </summary>
        public List<EquationInfo> SelectedFormulaList()
        {
            var returnList = new List<EquationInfo>();
            if (FormulaDataGrid.SelectedItems != null)
            {
                if (FormulaDataGrid.SelectedItems.Count > 0)
                {
                    for (int i=0; i< FormulaDataGrid.SelectedItems.Count; i++)
                    {
                        var formula = FormulaDataGrid.SelectedItems[i] as EquationInfo;
                        if (formula != null)
                        {
                            returnList.Add(formula);
                        }
                    }
                }
            }

            return returnList;
        }

        private void FormulaDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Keeps Save disabled while nothing is selected, so a Save click after any selection
            // change always yields at least one formula.
            if (FormulaDataGrid.SelectedItems == null || FormulaDataGrid.SelectedItems.Count == 0)
            {
                BtnSave.IsEnabled = false;
            }
            else
            {
                BtnSave.IsEnabled = true;
            }
        }
    }



}
