using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Electronic signature dialog: the signer's user name and password, checked with
    /// GlobalSettings.SecurityService, and the reason. In: "Reason" (may be null). Out on OK:
    /// "VerifyResult" (true), "Username", "ReasonString". Cancel closes with ButtonResult.Cancel;
    /// wrong credentials keep the dialog open with an error text.
    /// </summary>
    public class SignDialogViewModel : DialogViewModelBase
    {
        private string _userName = string.Empty;
        private string _reason = string.Empty;
        private string _errorText = string.Empty;

        /// <summary>
        /// A new, empty sign dialog.
        /// </summary>
        public SignDialogViewModel()
        {
            Title = Strings.SignDialogTitle;
            OkCommand = new DelegateCommand(Sign);
            CancelCommand = new DelegateCommand(() => Close(ButtonResult.Cancel));
        }

        /// <summary>
        /// The signer's user name.
        /// </summary>
        public string UserName
        {
            get => _userName;
            set
            {
                if (SetProperty(ref _userName, value ?? string.Empty))
                {
                    ErrorText = string.Empty;
                }
            }
        }

        /// <summary>
        /// The signer's password; set by the view (a PasswordBox does not bind).
        /// </summary>
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// The reason of the signature.
        /// </summary>
        public string Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value ?? string.Empty);
        }

        /// <summary>
        /// Empty, or the text telling that the credentials were not accepted.
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            private set => SetProperty(ref _errorText, value ?? string.Empty);
        }

        /// <summary>
        /// Checks the credentials and closes with the signer and reason when they are valid.
        /// </summary>
        public DelegateCommand OkCommand { get; }

        /// <summary>
        /// Closes with ButtonResult.Cancel.
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Reason = parameters?.GetValue<string>("Reason") ?? string.Empty;
        }

        private void Sign()
        {
            var userName = UserName.Trim();
            var securityService = GlobalSettings.SecurityService;
            if (userName.Length == 0 || securityService == null
                || !securityService.ValidateCredentials(userName, Password ?? string.Empty))
            {
                ErrorText = Strings.strInvalidCredentials;
                return;
            }

            Close(ButtonResult.OK, new DialogParameters
            {
                { "VerifyResult", true },
                { "Username", userName },
                { "ReasonString", Reason },
            });
        }
    }
}
