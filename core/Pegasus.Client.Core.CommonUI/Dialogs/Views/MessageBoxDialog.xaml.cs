using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// The message box of MessageBoxWPF (<see cref="DialogNames.MessageBoxDialog"/>).
    /// </summary>
    public partial class MessageBoxDialog : UserControl
    {
        public MessageBoxDialog()
        {
            InitializeComponent();
            DataContext = new MessageBoxDialogViewModel();
        }
    }
}
