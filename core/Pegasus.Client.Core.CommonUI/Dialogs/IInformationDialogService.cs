namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Information dialogs of the shell.
    /// </summary>
    public interface IInformationDialogService
    {
    }
}
