using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// An information text with OK (<see cref="DialogNames.NotificationDialog"/>).
    /// </summary>
    public partial class NotificationDialog : UserControl
    {
        public NotificationDialog()
        {
            InitializeComponent();
            DataContext = new NotificationDialogViewModel();
        }
    }
}
