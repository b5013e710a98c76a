using Pegasus.Client.Core.Infrastructure;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// A non-modal popup (blanking, clean and load the sample): a title and a message. Only one popup is
    /// up at a time: the newest view model is the current one, which the popup layer closes.
    /// In: "Title", "Message". OK closes with ButtonResult.OK.
    /// </summary>
    public class PopupDialogViewModel : DialogViewModelBase
    {
        private static readonly object _currentLock = new object();
        private static PopupDialogViewModel _current;

        private string _message = string.Empty;

        /// <summary>
        /// A new popup; it becomes the current one (the dialog service creates it as it shows the popup).
        /// </summary>
        public PopupDialogViewModel()
        {
            OkCommand = new DelegateCommand(() => Close(ButtonResult.OK));
            lock (_currentLock)
            {
                _current = this;
            }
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
        /// Closes the popup with ButtonResult.OK.
        /// </summary>
        public DelegateCommand OkCommand { get; }

        /// <summary>
        /// Closes the current popup (on the UI thread), if any.
        /// </summary>
        public static void CloseCurrent()
        {
            PopupDialogViewModel current;
            lock (_currentLock)
            {
                current = _current;
                _current = null;
            }

            if (current != null)
            {
                Extensions.RunOnUI(() => current.Close(ButtonResult.None));
            }
        }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters?.GetValue<string>("Title");
            Message = parameters?.GetValue<string>("Message");
        }

        /// <inheritdoc/>
        public override void OnDialogClosed()
        {
            lock (_currentLock)
            {
                if (ReferenceEquals(_current, this))
                {
                    _current = null;
                }
            }
        }
    }
}
