using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.UserControls
{
    /// <summary>
    /// The header's texts: experiment name, measurement information and error (binds HeaderViewModel).
    /// </summary>
    public partial class MeasureInformationControl : UserControl
    {
        public MeasureInformationControl()
        {
            InitializeComponent();
        }
    }
}
