/*
 * Holds the editable name, equation text, units and error message of one formula for the editor
 * dialog, plus the wavelength range that the dialog passes to the equation checker.
 */
using Prism.Mvvm;

namespace Pegasus.Client.Modules.CustomMethod
{
    public class FormulaEditorViewModel : BindableBase
    {
        /// <summary>
        /// Plain fields, not notifying properties: set once by the constructor and read by
        /// FormulaEditorDialog.ValidateEquation.
        /// </summary>
        public double StartWave;
        public double EndWave;
        public FormulaEditorViewModel(double startWave, double endWave)
        {
            StartWave = startWave;
            EndWave = endWave;
        }

        private string _equationName;
        public string EquationName
        {
            get { return _equationName; }
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set { SetProperty(ref _equationName, value); }
        }

        private string _equationText;
        public string EquationText
        {
            get { return _equationText; }
            set
            {
                SetProperty(ref _equationText, value);
            }
        }

        private string _equationUnits;
        public string EquationUnits
        {
            get { return _equationUnits; }
            set { SetProperty(ref _equationUnits, value); }
        }

        private string _errorMessageText;
        public string ErrorMessageText
        {
            get { return _errorMessageText; }
            set { SetProperty(ref _errorMessageText, value); }
        }
    }


}
