using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// An information text with an OK button. In: "Title", "Message". OK closes with ButtonResult.OK.
    /// </summary>
    public class NotificationDialogViewModel : DialogViewModelBase
    {
        private string _message = string.Empty;

        /// <summary>
        /// A new, empty notification.
        /// </summary>
        public NotificationDialogViewModel()
        {
            OkCommand = new DelegateCommand(() => Close(ButtonResult.OK));
        }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Message
        {
            get => _message;
            private set => SetProperty(ref _message, value ?? string.Empty);
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public DelegateCommand OkCommand { get; }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters?.GetValue<string>("Title");
            Message = parameters?.GetValue<string>("Message");
        }
    }
}
