using System.Windows;

namespace Pegasus.Client.Core.CommonUI.UserControls
{
    /// <summary>
    /// Resource that carries a binding into places outside the visual tree, such as DataGrid column
    /// headers and visibility: declared in a view's resources with Data="{Binding}", it inherits the
    /// view's DataContext, and the column binds with Source={StaticResource ...}, Path=Data.X.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// The object handed on, usually the view's DataContext.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object handed on.
        /// </summary>
        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
