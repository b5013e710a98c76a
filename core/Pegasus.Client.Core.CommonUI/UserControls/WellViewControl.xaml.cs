using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.UserControls
{
    /// <summary>
    /// Shows the measuring position (HeaderViewModel.Location).
    /// </summary>
    public partial class WellViewControl : UserControl
    {
        public WellViewControl()
        {
            InitializeComponent();
        }
    }
}
