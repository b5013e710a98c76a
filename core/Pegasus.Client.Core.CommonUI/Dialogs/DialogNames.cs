namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// The names the dialog views are registered under for Prism's IDialogService (the shell
    /// registers each view of Pegasus.Client.Core.CommonUI.Dialogs.Views by its name).
    /// </summary>
    public static class DialogNames
    {
        /// <summary>Electronic signature: user name, password and reason (view Views.SignDialog).</summary>
        public const string SignDialog = "SignDialog";

        /// <summary>Asks for a new, unused method name (view Views.MethodSaveAsDialog).</summary>
        public const string MethodSaveAsDialog = "MethodSaveAsDialog";

        /// <summary>Overwrite an existing method or rename (view Views.MethodOverwriteConfirmationDialog).</summary>
        public const string MethodOverwriteConfirmationDialog = "MethodOverwriteConfirmationDialog";

        /// <summary>The signature log of a method (view Views.SignatureOverviewDialog).</summary>
        public const string SignatureOverviewDialog = "SignatureOverviewDialog";

        /// <summary>An information text with OK (view Views.NotificationDialog).</summary>
        public const string NotificationDialog = "NotificationDialog";

        /// <summary>Non-modal "blanking in progress" popup (view Views.BlankingDialog).</summary>
        public const string BlankingDialog = "BlankingDialog";

        /// <summary>Non-modal "clean and load the next sample" popup (view Views.CleanAndSampleDialog).</summary>
        public const string CleanAndSampleDialog = "CleanAndSampleDialog";

        /// <summary>The message box of MessageBoxWPF (view Views.MessageBoxDialog).</summary>
        public const string MessageBoxDialog = "MessageBoxDialog";
    }
}
