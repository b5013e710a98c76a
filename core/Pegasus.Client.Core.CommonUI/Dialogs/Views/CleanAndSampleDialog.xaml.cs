/*
 * Code-behind of the clean-and-sample popup view, which loads its XAML layout.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs.Views
{
    /// <summary>
    /// The clean-and-load-the-sample popup (<see cref="DialogNames.CleanAndSampleDialog"/>).
    /// </summary>
    public partial class CleanAndSampleDialog : UserControl
    {
        public CleanAndSampleDialog()
        {
            InitializeComponent();
            // Each instance gets its own new PopupDialogViewModel, so no state is shared between
            // openings.
            DataContext = new PopupDialogViewModel();
        }
    }
}
