using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// Overwrite or rename a method whose name exists (<see cref="DialogNames.MethodOverwriteConfirmationDialog"/>).
    /// </summary>
    public partial class MethodOverwriteConfirmationDialog : UserControl
    {
        public MethodOverwriteConfirmationDialog()
        {
            InitializeComponent();
            DataContext = new MethodOverwriteConfirmationDialogViewModel();
        }
    }
}
