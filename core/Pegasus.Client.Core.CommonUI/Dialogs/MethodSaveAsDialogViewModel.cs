using Pegasus.Client.Core.Resources.Localization;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Save-as dialog: OK closes with ButtonResult.OK and "MethodName", a new name.
    /// </summary>
    public class MethodSaveAsDialogViewModel : MethodNameDialogViewModelBase
    {
        /// <summary>
        /// A new save-as dialog.
        /// </summary>
        public MethodSaveAsDialogViewModel()
        {
            Title = Strings.SaveAsTitle;
        }

        /// <inheritdoc/>
        protected override IDialogParameters NewNameResult(string methodName)
        {
            return new DialogParameters { { "MethodName", methodName } };
        }
    }
}
