using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// The blanking popup (<see cref="DialogNames.BlankingDialog"/>); closed by the next popup or the popup layer.
    /// </summary>
    public partial class BlankingDialog : UserControl
    {
        public BlankingDialog()
        {
            InitializeComponent();
            DataContext = new PopupDialogViewModel();
        }
    }
}
