using System;
using System.Windows.Markup;

namespace Pegasus.Client.Core.CommonUI.DevExpress.Extensions
{
    /// <summary>
    /// Gives the resource key of a culture-specific style, for use inside StaticResource:
    /// <c>{StaticResource {dxcploc:DXCultureResource RStyleKey=...}}</c>. The styles live in
    /// DevExpress/Styles.xaml, which the application merges into its resources.
    /// </summary>
    public class DXCultureResource : MarkupExtension
    {
        /// <summary>
        /// The style's key.
        /// </summary>
        public string RStyleKey { get; set; }

        /// <summary>
        /// Returns the key the style is stored under (the key itself: one culture is kept).
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return RStyleKey;
        }
    }
}
