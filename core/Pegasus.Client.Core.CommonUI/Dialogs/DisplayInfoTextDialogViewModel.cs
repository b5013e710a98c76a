using CommonServiceLocator;
using Pegasus.Client.Core.Resources.Localization;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Shows a text in an information dialog: set <see cref="TextToDisplay"/>, then execute
    /// <see cref="DisplayInfoTextDialogCommand"/> (the IDialogService comes from ServiceLocator).
    /// </summary>
    public class DisplayInfoTextDialogViewModel : BindableBase
    {
        private string _textToDisplay = string.Empty;

        /// <summary>
        /// A new view model with no text.
        /// </summary>
        public DisplayInfoTextDialogViewModel()
        {
            DisplayInfoTextDialogCommand = new DelegateCommand(Display);
        }

        /// <summary>
        /// The text to show.
        /// </summary>
        public string TextToDisplay
        {
            get => _textToDisplay;
            set => SetProperty(ref _textToDisplay, value ?? string.Empty);
        }

        /// <summary>
        /// Shows <see cref="TextToDisplay"/> in a notification dialog titled "Information".
        /// </summary>
        public DelegateCommand DisplayInfoTextDialogCommand { get; }

        private void Display()
        {
            ServiceLocator.Current.GetInstance<IDialogService>().ShowNotification(Strings.Information, TextToDisplay);
        }
    }
}
