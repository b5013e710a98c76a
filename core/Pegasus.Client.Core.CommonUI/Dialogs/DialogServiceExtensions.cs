using System;
using System.Threading.Tasks;
using Pegasus.Client.Core.Resources.Localization;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// The client's dialogs, opened by name (<see cref="DialogNames"/>) through Prism's IDialogService.
    /// The modal ones call their callback before they return.
    /// </summary>
    public static class DialogServiceExtensions
    {
        /// <summary>
        /// Electronic signature (modal). In: "Reason". Out: "VerifyResult" (bool), "Username",
        /// "ReasonString"; ButtonResult.Cancel when cancelled.
        /// </summary>
        public static void ShowSignDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            dialogService.ShowDialog(DialogNames.SignDialog, parameters ?? new DialogParameters(), callback);
        }

        /// <summary>
        /// Asks for a new method name (modal). In: "MethodList" (List&lt;string&gt;),
        /// "OriginalMethodName". Out: ButtonResult.OK with "MethodName".
        /// </summary>
        public static void ShowMethodSaveAsDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            dialogService.ShowDialog(DialogNames.MethodSaveAsDialog, parameters ?? new DialogParameters(), callback);
        }

        /// <summary>
        /// A method of that name exists (modal): overwrite or rename. In: "MethodList",
        /// "OriginalMethodName". Out: ButtonResult.OK with "IsOverwrite" (bool) and "MethodName".
        /// </summary>
        public static void ShowMethodOverwriteConfirmationDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            dialogService.ShowDialog(DialogNames.MethodOverwriteConfirmationDialog, parameters ?? new DialogParameters(), callback);
        }

        /// <summary>
        /// The signature log (modal). In: "Title", "Name", "Signatures" (List&lt;SignatureEntry&gt;),
        /// "Signed" (bool).
        /// </summary>
        public static void ShowSignatureOverviewDialog(this IDialogService dialogService, IDialogParameters parameters)
        {
            dialogService.ShowDialog(DialogNames.SignatureOverviewDialog, parameters ?? new DialogParameters(), null);
        }

        /// <summary>
        /// An information text with OK (modal).
        /// </summary>
        public static void ShowNotification(this IDialogService dialogService, string title, string message, Action<IDialogResult> callback = null)
        {
            var parameters = new DialogParameters
            {
                { "Title", title ?? string.Empty },
                { "Message", message ?? string.Empty },
            };
            dialogService.ShowDialog(DialogNames.NotificationDialog, parameters, callback);
        }

        /// <summary>
        /// The "blanking" popup (non-modal; replaces the current popup). The task completes when it closes.
        /// </summary>
        public static Task<IDialogResult> ShowBlankingDialogAsync(this IDialogService dialogService)
        {
            return ShowPopup(dialogService, DialogNames.BlankingDialog, Strings.BlankingTitle, Strings.BlankingMessage);
        }

        /// <summary>
        /// The "clean and load the next sample" popup (non-modal; replaces the current popup). The task
        /// completes when it closes.
        /// </summary>
        public static Task<IDialogResult> ShowCleanAndSampleDialogAsync(this IDialogService dialogService, string title, string message)
        {
            return ShowPopup(dialogService, DialogNames.CleanAndSampleDialog, title, message);
        }

        /// <summary>
        /// Closes the popup currently shown, if any.
        /// </summary>
        public static void ClosePopupLayer(this IDialogService dialogService)
        {
            PopupDialogViewModel.CloseCurrent();
        }

        private static Task<IDialogResult> ShowPopup(IDialogService dialogService, string name, string title, string message)
        {
            dialogService.ClosePopupLayer();

            var closed = new TaskCompletionSource<IDialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var parameters = new DialogParameters
            {
                { "Title", title ?? string.Empty },
                { "Message", message ?? string.Empty },
            };
            dialogService.Show(name, parameters, result => closed.TrySetResult(result));
            return closed.Task;
        }
    }
}
