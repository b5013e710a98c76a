using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.UserControls
{
    /// <summary>
    /// The run's buttons: Re-measure (standards runs), Delete, Blank, Measure and End, bound to the run view model's commands.
    /// </summary>
    public partial class CustomMethodButtonControl : UserControl
    {
        public CustomMethodButtonControl()
        {
            InitializeComponent();
        }
    }
}
