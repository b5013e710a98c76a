using System;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Shared part of the dialog view models: the title and closing with a result.
    /// </summary>
    public abstract class DialogViewModelBase : BindableBase, IDialogAware
    {
        private string _title = string.Empty;

        /// <inheritdoc/>
        public event Action<IDialogResult> RequestClose;

        /// <inheritdoc/>
        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value ?? string.Empty);
        }

        /// <inheritdoc/>
        public virtual bool CanCloseDialog()
        {
            return true;
        }

        /// <inheritdoc/>
        public virtual void OnDialogClosed()
        {
        }

        /// <inheritdoc/>
        public abstract void OnDialogOpened(IDialogParameters parameters);

        /// <summary>
        /// Asks the dialog service to close the dialog with the given button and parameters.
        /// </summary>
        protected void Close(ButtonResult result, IDialogParameters parameters = null)
        {
            RequestClose?.Invoke(new DialogResult(result, parameters));
        }
    }
}
