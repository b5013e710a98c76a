using Pegasus.Client.Core.Resources.Localization;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// A method of that name exists: Overwrite closes with OK, "IsOverwrite" true and "MethodName" the
    /// original name (offered only when that name is in "MethodList"); Rename closes with OK,
    /// "IsOverwrite" false and "MethodName" a new name; Cancel with ButtonResult.Cancel.
    /// </summary>
    public class MethodOverwriteConfirmationDialogViewModel : MethodNameDialogViewModelBase
    {
        /// <summary>
        /// A new overwrite confirmation.
        /// </summary>
        public MethodOverwriteConfirmationDialogViewModel()
        {
            Title = Strings.OverwriteTitle;
            OverwriteCommand = new DelegateCommand(Overwrite, () => CanOverwrite);
        }

        /// <summary>
        /// The question shown.
        /// </summary>
        public string Message => string.Format(Strings.strOverwriteMessage, OriginalMethodName);

        /// <summary>
        /// True when a method of the original name exists to be overwritten.
        /// </summary>
        public bool CanOverwrite => MethodList.Contains(OriginalMethodName);

        /// <summary>
        /// Keeps the original name and overwrites the existing method.
        /// </summary>
        public DelegateCommand OverwriteCommand { get; }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            RaisePropertyChanged(nameof(Message));
            RaisePropertyChanged(nameof(CanOverwrite));
            OverwriteCommand.RaiseCanExecuteChanged();
        }

        /// <inheritdoc/>
        protected override IDialogParameters NewNameResult(string methodName)
        {
            return new DialogParameters { { "IsOverwrite", false }, { "MethodName", methodName } };
        }

        private void Overwrite()
        {
            if (CanOverwrite)
            {
                Close(ButtonResult.OK, new DialogParameters { { "IsOverwrite", true }, { "MethodName", OriginalMethodName } });
            }
        }
    }
}
