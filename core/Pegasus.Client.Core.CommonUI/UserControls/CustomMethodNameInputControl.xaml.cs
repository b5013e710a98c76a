using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.UserControls
{
    /// <summary>
    /// The header's sample naming: name base, sample index and auto naming (binds HeaderViewModel).
    /// </summary>
    public partial class CustomMethodNameInputControl : UserControl
    {
        public CustomMethodNameInputControl()
        {
            InitializeComponent();
        }
    }
}
