using System.Windows;
using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// The electronic signature dialog (<see cref="DialogNames.SignDialog"/>).
    /// </summary>
    public partial class SignDialog : UserControl
    {
        public SignDialog()
        {
            InitializeComponent();
            DataContext = new SignDialogViewModel();
        }

        /// <summary>
        /// A PasswordBox does not bind, so the password is handed to the view model here.
        /// </summary>
        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is SignDialogViewModel viewModel)
            {
                viewModel.Password = PasswordInput.Password;
            }
        }
    }
}
