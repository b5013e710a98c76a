using Pegasus.Client.Core.Infrastructure.Services;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// The message box MessageBoxWPF shows. In: "Title", "Message", "Buttons"
    /// (MessageBoxWPF.MessageBoxButtons), "Icon" (MessageBoxWPF.MessageBoxIcon). Each button closes
    /// with its ButtonResult (OK, Cancel, Yes, No).
    /// </summary>
    public class MessageBoxDialogViewModel : DialogViewModelBase
    {
        internal const string TitleKey = "Title";
        internal const string MessageKey = "Message";
        internal const string ButtonsKey = "Buttons";
        internal const string IconKey = "Icon";

        private string _message = string.Empty;
        private MessageBoxWPF.MessageBoxButtons _buttons = MessageBoxWPF.MessageBoxButtons.OK;
        private MessageBoxWPF.MessageBoxIcon _icon = MessageBoxWPF.MessageBoxIcon.None;

        /// <summary>
        /// A new box with an OK button.
        /// </summary>
        public MessageBoxDialogViewModel()
        {
            OkCommand = new DelegateCommand(() => Close(ButtonResult.OK));
            CancelCommand = new DelegateCommand(() => Close(ButtonResult.Cancel));
            YesCommand = new DelegateCommand(() => Close(ButtonResult.Yes));
            NoCommand = new DelegateCommand(() => Close(ButtonResult.No));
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
        /// The icon kind.
        /// </summary>
        public MessageBoxWPF.MessageBoxIcon Icon
        {
            get => _icon;
            private set
            {
                if (SetProperty(ref _icon, value))
                {
                    RaisePropertyChanged(nameof(IconText));
                }
            }
        }

        /// <summary>
        /// A symbol for the icon, or empty for none.
        /// </summary>
        public string IconText
        {
            get
            {
                switch (Icon)
                {
                    case MessageBoxWPF.MessageBoxIcon.Error:
                        return "\u2716";
                    case MessageBoxWPF.MessageBoxIcon.Question:
                        return "?";
                    case MessageBoxWPF.MessageBoxIcon.Warning:
                        return "\u26A0";
                    case MessageBoxWPF.MessageBoxIcon.Information:
                        return "\u2139";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>True when the box has an OK button.</summary>
        public bool IsOkVisible => _buttons == MessageBoxWPF.MessageBoxButtons.OK || _buttons == MessageBoxWPF.MessageBoxButtons.OKCancel;

        /// <summary>True when the box has a Cancel button.</summary>
        public bool IsCancelVisible => _buttons == MessageBoxWPF.MessageBoxButtons.OKCancel || _buttons == MessageBoxWPF.MessageBoxButtons.YesNoCancel;

        /// <summary>True when the box has Yes and No buttons.</summary>
        public bool IsYesNoVisible => _buttons == MessageBoxWPF.MessageBoxButtons.YesNo || _buttons == MessageBoxWPF.MessageBoxButtons.YesNoCancel;

        /// <summary>Closes with ButtonResult.OK.</summary>
        public DelegateCommand OkCommand { get; }

        /// <summary>Closes with ButtonResult.Cancel.</summary>
        public DelegateCommand CancelCommand { get; }

        /// <summary>Closes with ButtonResult.Yes.</summary>
        public DelegateCommand YesCommand { get; }

        /// <summary>Closes with ButtonResult.No.</summary>
        public DelegateCommand NoCommand { get; }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters?.GetValue<string>(TitleKey);
            Message = parameters?.GetValue<string>(MessageKey);
            Icon = parameters?.GetValue<MessageBoxWPF.MessageBoxIcon>(IconKey) ?? MessageBoxWPF.MessageBoxIcon.None;
            _buttons = parameters?.GetValue<MessageBoxWPF.MessageBoxButtons>(ButtonsKey) ?? MessageBoxWPF.MessageBoxButtons.OK;
            RaisePropertyChanged(nameof(IsOkVisible));
            RaisePropertyChanged(nameof(IsCancelVisible));
            RaisePropertyChanged(nameof(IsYesNoVisible));
        }
    }
}
