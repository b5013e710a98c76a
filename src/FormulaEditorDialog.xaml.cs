/*
 * Runs a modal editor for one named equation, bound to a FormulaEditorViewModel, that checks the
 * name and equation text and writes any problems straight into the ErrorMessage element. Save
 * closes the dialog with a true DialogResult only when that text ends up empty, and once an error
 * is showing, each text edit re-runs the check so the message updates live.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Modules.CustomMethod.Properties;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Interaction logic for FormulaEditorDialog.xaml
    /// </summary>
    public partial class FormulaEditorDialog: Window
    { 
        public FormulaEditorDialog(FormulaEditorViewModel vm)
        {
            // Set before InitializeComponent so the XAML bindings resolve against this view model
            // as soon as they are created.
            ViewModel = vm;

            InitializeComponent();

            Window mainWindow = Window.GetWindow(GlobalSettings.MainWindow);
            Owner = mainWindow;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // DragMove throws unless the left button is down, hence both checks.
            if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        FormulaEditorViewModel ViewModel
        {
            // Returns null if DataContext is replaced by anything other than a
            // FormulaEditorViewModel; ValidateEquation reads StartWave and EndWave through it.
            get { return DataContext as FormulaEditorViewModel; }
            set { DataContext = value; }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-validates only while an error is displayed, so no messages appear during typing
            // until a save attempt has produced one.
            if (ErrorMessage?.Text != null && ErrorMessage.Text.Length > 0)
            {
                ValidateEquation();
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            ValidateEquation();
            if (string.IsNullOrEmpty(ErrorMessage.Text))
            {
                DialogResult = true;
                Close();
            }
        }

        public void ValidateEquation()
        {

            // Overwrites any earlier message, so each run starts from fresh error text; a name
            // error and the equation result are then joined with a newline.
            ErrorMessage.Text = EquationNameTextBox.Text.Length == 0 ? Strings.NameError : string.Empty;

            if (EquationTextBox.Text.Length > 0)
            {
                string errorString;
                QuantEquationValidityChecker checker = new QuantEquationValidityChecker { StartWavelength = ViewModel.StartWave, StopWavelength = ViewModel.EndWave, UseDisplayRange = true };
                checker.CheckEquationValidity(EquationTextBox.Text, out errorString);

                if (ErrorMessage.Text.Length == 0)
                    ErrorMessage.Text = errorString;
                else
                    ErrorMessage.Text += "\n" + errorString;
            }
            else
                ErrorMessage.Text += (ErrorMessage.Text.Length == 0 ? "" : "\n") + Strings.EquationNameEmpty;
        }
    }
}
