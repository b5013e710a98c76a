namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// The shell's information dialog service (nothing asks it for anything yet).
    /// </summary>
    public class InformationDialogService : IInformationDialogService
    {
    }
}
