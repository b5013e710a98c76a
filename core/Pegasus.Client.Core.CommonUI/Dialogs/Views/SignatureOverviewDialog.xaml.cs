using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// The signature log of a method (<see cref="DialogNames.SignatureOverviewDialog"/>).
    /// </summary>
    public partial class SignatureOverviewDialog : UserControl
    {
        public SignatureOverviewDialog()
        {
            InitializeComponent();
            DataContext = new SignatureOverviewDialogViewModel();
        }
    }
}
