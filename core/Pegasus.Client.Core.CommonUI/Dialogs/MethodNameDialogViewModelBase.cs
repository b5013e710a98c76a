using System.Collections.Generic;
using Pegasus.Client.Core.Resources.Localization;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Shared part of the save-as and overwrite dialogs: a new method name that is not empty, at most
    /// <see cref="MaxMethodNameLength"/> characters long and not in "MethodList".
    /// In: "MethodList" (List&lt;string&gt;), "OriginalMethodName" (string).
    /// </summary>
    public abstract class MethodNameDialogViewModelBase : DialogViewModelBase
    {
        /// <summary>
        /// The longest method name stored.
        /// </summary>
        public const int MaxMethodNameLength = 50;

        private string _methodName = string.Empty;
        private string _errorText = string.Empty;

        /// <summary>
        /// Sets up the commands.
        /// </summary>
        protected MethodNameDialogViewModelBase()
        {
            NewNameCommand = new DelegateCommand(AcceptNewName, () => IsNewNameValid);
            CancelCommand = new DelegateCommand(() => Close(ButtonResult.Cancel));
        }

        /// <summary>
        /// The names already in use.
        /// </summary>
        public List<string> MethodList { get; private set; } = new List<string>();

        /// <summary>
        /// The name the method has now.
        /// </summary>
        public string OriginalMethodName { get; private set; } = string.Empty;

        /// <summary>
        /// The new name being typed.
        /// </summary>
        public string MethodName
        {
            get => _methodName;
            set
            {
                if (SetProperty(ref _methodName, value ?? string.Empty))
                {
                    Validate();
                }
            }
        }

        /// <summary>
        /// Why the new name cannot be taken, or empty.
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            private set => SetProperty(ref _errorText, value ?? string.Empty);
        }

        /// <summary>
        /// True when the new name can be taken.
        /// </summary>
        public bool IsNewNameValid => ErrorText.Length == 0;

        /// <summary>
        /// Takes the new name (OK of save-as, Rename of the overwrite dialog); enabled while it is valid.
        /// </summary>
        public DelegateCommand NewNameCommand { get; }

        /// <summary>
        /// Closes with ButtonResult.Cancel.
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            MethodList = parameters?.GetValue<List<string>>("MethodList") ?? new List<string>();
            OriginalMethodName = parameters?.GetValue<string>("OriginalMethodName") ?? string.Empty;
            RaisePropertyChanged(nameof(MethodList));
            RaisePropertyChanged(nameof(OriginalMethodName));

            _methodName = OriginalMethodName;
            RaisePropertyChanged(nameof(MethodName));
            Validate();
        }

        /// <summary>
        /// The parameters handed back with a new name.
        /// </summary>
        protected abstract IDialogParameters NewNameResult(string methodName);

        private void AcceptNewName()
        {
            if (IsNewNameValid)
            {
                Close(ButtonResult.OK, NewNameResult(MethodName.Trim()));
            }
        }

        private void Validate()
        {
            var name = MethodName.Trim();
            if (name.Length == 0)
            {
                ErrorText = Strings.strNameEmpty;
            }
            else if (name.Length > MaxMethodNameLength)
            {
                ErrorText = string.Format(Strings.strNameTooLong, MaxMethodNameLength);
            }
            else if (MethodList.Contains(name))
            {
                ErrorText = "\"" + name + "\" " + Strings.MethodNameAlreadyExist;
            }
            else
            {
                ErrorText = string.Empty;
            }

            RaisePropertyChanged(nameof(IsNewNameValid));
            NewNameCommand.RaiseCanExecuteChanged();
        }
    }
}
