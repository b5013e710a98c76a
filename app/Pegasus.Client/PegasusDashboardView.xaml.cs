using System.Windows.Controls;

namespace Pegasus.Client
{
    /// <summary>
    /// Interaction logic for PegasusDashboardView.xaml
    /// </summary>
    public partial class PegasusDashboardView : UserControl
    {
        public PegasusDashboardView()
        {
            InitializeComponent();
        }
    }
}
