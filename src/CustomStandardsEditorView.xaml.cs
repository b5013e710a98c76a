using System.Windows.Controls;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Interaction logic for CustomStandardsEditorView.xaml. The module's registration sets the DataContext to the view model.
    /// </summary>
    public partial class CustomStandardsEditorView : UserControl
    {
        public CustomStandardsEditorView()
        {
            InitializeComponent();
        }
    }
}
