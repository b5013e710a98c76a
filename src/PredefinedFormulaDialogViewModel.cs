/*
 * Supplies the fixed set of formulas offered by the predefined-formula dialog as a bindable list
 * that the dialog's grid can show and select from.
 */
using System.Collections.Generic;
using DataStorage.SharedObjects;
using Prism.Mvvm;

namespace Pegasus.Client.Modules.CustomMethod
{
    public class PredefinedFormulaDialogViewModel : BindableBase
    {
        /// <summary>
        /// Eighteen entries, each with a display name, an equation string built from A(...) and
        /// Path() terms, and a units label. Names are not unique: Cy3 appears twice, differing only
        /// in equation and units, so code that matches entries by EquationName alone cannot tell
        /// them apart. The first entry has an empty Units string.
        /// </summary>
        private List<EquationInfo> _predefinedFormulaList = new List<EquationInfo>{
          new EquationInfo() { EquationName = "A260/A280", Equation = "A(260)/A(280)", Units = "" },
          new EquationInfo() { EquationName = "DNA",       Equation = "A(260) * 50 / Path()", Units = "ng/µl" },
          new EquationInfo() { EquationName = "RNA",       Equation = "A(260) * 40 / Path()", Units = "ng/µl" },
          new EquationInfo() { EquationName = "ssDNA",     Equation = "A(260) * 33 / Path()", Units = "ng/µl" },
          new EquationInfo() { EquationName = "BSA",       Equation = "(A(280) * 10 / 6.7) / Path()", Units = "mg/ml" },
          new EquationInfo() { EquationName = "lgG",       Equation = "(A(280) * 10 / 13.7) / Path()", Units = "mg/ml" },
          new EquationInfo() { EquationName = "Lysozyme",  Equation = "(A(280) * 10 / 26.4) / Path()", Units = "mg/ml" },
          new EquationInfo() { EquationName = "Cy3",       Equation = "(A(550) / 150000) / Path()", Units = "M" },
          new EquationInfo() { EquationName = "Cy3",       Equation = "(A(550) / 150000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Cy5",       Equation = "(A(650) / 250000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Alexa Fluor 488", Equation = "(A(495) / 71000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Alexa Fluor 546", Equation = "(A(556) / 104000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Alexa Fluor 555", Equation = "(A(555) / 150000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Alexa Fluor 594", Equation = "(A(590) / 73000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Alexa Fluor 647", Equation = "(A(650) / 239000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Alexa Fluor 660", Equation = "(A(663) / 132000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Cy3.5",     Equation = "(A(581) / 150000) * (1000000 / Path())", Units = "µM" },
          new EquationInfo() { EquationName = "Cy5.5",     Equation = "(A(675) / 250000) * (1000000 / Path())", Units = "µM" }
        };
        
        /// <summary>
        /// Empty body; the list is filled by the field initializer, which runs before it.
        /// </summary>
        public PredefinedFormulaDialogViewModel()
        {

        }

        /// <summary>
        /// Because this is a List rather than an observable collection, only replacing the whole
        /// list through the setter notifies bindings; adding or removing items in place does not.
        /// </summary>
        public List<EquationInfo> PredefinedFormulaList
        {
            get { return _predefinedFormulaList; }
            set { SetProperty(ref _predefinedFormulaList, value); }
        }

    }
}
