/*
 * Code-behind of the save-as view, which loads its XAML layout.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// The save-as dialog (<see cref="DialogNames.MethodSaveAsDialog"/>).
    /// </summary>
    public partial class MethodSaveAsDialog : UserControl
    {
        public MethodSaveAsDialog()
        {
            InitializeComponent();
            // Each instance creates its own view model, so a new dialog starts with fresh state.
            DataContext = new MethodSaveAsDialogViewModel();
        }
    }
}
