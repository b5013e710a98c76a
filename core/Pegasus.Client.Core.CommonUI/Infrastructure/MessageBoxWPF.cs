using System.Windows;
using CommonServiceLocator;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.Infrastructure.Services
{
    /// <summary>
    /// Modal message box, shown as the <see cref="DialogNames.MessageBoxDialog"/> dialog of the
    /// IDialogService that ServiceLocator gives (so it is owned by the main window). Returns the
    /// button pressed. Only the overloads that take a <see cref="MessageBoxButton"/> name a WPF type.
    /// </summary>
    public static class MessageBoxWPF
    {
        /// <summary>
        /// The button pressed (the Win32 ids).
        /// </summary>
        public enum MessageBoxResultWPF
        {
            IDOK = 1,
            IDCANCEL = 2,
            IDYES = 6,
            IDNO = 7
        }

        /// <summary>
        /// The icon shown beside the text.
        /// </summary>
        public enum MessageBoxIcon
        {
            None = 0,
            Error = 16,
            Question = 32,
            Warning = 48,
            Exclamation = Warning,
            Information = 64
        }

        /// <summary>
        /// The buttons offered; the values are those of System.Windows.MessageBoxButton.
        /// </summary>
        public enum MessageBoxButtons
        {
            OK = 0,
            OKCancel = 1,
            YesNoCancel = 3,
            YesNo = 4
        }

        /// <summary>
        /// Shows <paramref name="text"/> with an OK button.
        /// </summary>
        public static MessageBoxResultWPF Show(string text)
        {
            return ShowMessage(text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        /// <summary>
        /// Shows <paramref name="text"/> with the given buttons; <paramref name="isError"/> marks it
        /// as an error (error icon).
        /// </summary>
        public static MessageBoxResultWPF Show(string text, string caption, MessageBoxButton button, bool isError)
        {
            return ShowMessage(text, caption, ToButtons(button), isError ? MessageBoxIcon.Error : MessageBoxIcon.None);
        }

        /// <summary>
        /// Shows <paramref name="text"/> with the given buttons and icon; <paramref name="isError"/>
        /// shows the error icon whatever <paramref name="icon"/> is.
        /// </summary>
        public static MessageBoxResultWPF Show(string text, string caption, MessageBoxButton button, MessageBoxIcon icon, bool isError = false)
        {
            return ShowMessage(text, caption, ToButtons(button), isError ? MessageBoxIcon.Error : icon);
        }

        /// <summary>
        /// The WPF-free form of <paramref name="button"/>; the only method that reads the WPF enum.
        /// </summary>
        private static MessageBoxButtons ToButtons(MessageBoxButton button)
        {
            return (MessageBoxButtons)(int)button;
        }

        /// <summary>
        /// Shows the message box dialog modally and maps its result to the button pressed.
        /// </summary>
        private static MessageBoxResultWPF ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var parameters = new DialogParameters
            {
                { MessageBoxDialogViewModel.MessageKey, text ?? string.Empty },
                { MessageBoxDialogViewModel.TitleKey, caption ?? string.Empty },
                { MessageBoxDialogViewModel.ButtonsKey, buttons },
                { MessageBoxDialogViewModel.IconKey, icon },
            };

            IDialogResult result = null;
            var dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
            dialogService.ShowDialog(DialogNames.MessageBoxDialog, parameters, r => result = r);

            return ToResult(result?.Result ?? ButtonResult.None, buttons);
        }

        /// <summary>
        /// The button's Win32 id; a box closed without a button counts as Cancel, or as No (Yes/No)
        /// or OK (OK only) when there is no Cancel button.
        /// </summary>
        private static MessageBoxResultWPF ToResult(ButtonResult result, MessageBoxButtons buttons)
        {
            switch (result)
            {
                case ButtonResult.OK:
                    return MessageBoxResultWPF.IDOK;
                case ButtonResult.Yes:
                    return MessageBoxResultWPF.IDYES;
                case ButtonResult.No:
                    return MessageBoxResultWPF.IDNO;
                case ButtonResult.Cancel:
                    return MessageBoxResultWPF.IDCANCEL;
            }

            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    return MessageBoxResultWPF.IDOK;
                case MessageBoxButtons.YesNo:
                    return MessageBoxResultWPF.IDNO;
                default:
                    return MessageBoxResultWPF.IDCANCEL;
            }
        }
    }
}
