using System.Windows;
using System.Windows.Controls;
using Pegasus.Client.Core.Resources.Localization;

namespace Pegasus.Client.Core.CommonUI.UserControls
{
    /// <summary>
    /// A short text on how measurements are balanced: against the last blank
    /// (<see cref="IsNewMeasC2M"/> true) or after a blank still to be measured.
    /// </summary>
    public partial class BalanceInformationControl : UserControl
    {
        /// <summary>
        /// True when each new measurement is referenced to the last blank.
        /// </summary>
        public static readonly DependencyProperty IsNewMeasC2MProperty = DependencyProperty.Register(
            nameof(IsNewMeasC2M), typeof(bool), typeof(BalanceInformationControl),
            new PropertyMetadata(false, OnIsNewMeasC2MChanged));

        public BalanceInformationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when each new measurement is referenced to the last blank.
        /// </summary>
        public bool IsNewMeasC2M
        {
            get => (bool)GetValue(IsNewMeasC2MProperty);
            set => SetValue(IsNewMeasC2MProperty, value);
        }

        private static void OnIsNewMeasC2MChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BalanceInformationControl)d).BalanceText.Text = (bool)e.NewValue
                ? Strings.strBalanceEachMeasurement
                : Strings.strBalanceBlankFirst;
        }
    }
}
