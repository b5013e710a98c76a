// Stand-in for Prism (not served here): the WPF side of Prism.Regions (views' data contexts, ContentControl regions).
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    /// <summary>
    /// Finds the navigation-aware parts of a view: the view itself, then its DataContext when it is a
    /// FrameworkElement. WPF types are touched only for views that are WPF elements.
    /// </summary>
    internal static class NavigationParts
    {
        public static T Find<T>(object view) where T : class
        {
            if (view is T own)
            {
                return own;
            }

            return DataContextOf(view) as T;
        }

        public static void ForEach<T>(object view, Action<T> action) where T : class
        {
            if (view is T own)
            {
                action(own);
            }

            object dataContext = DataContextOf(view);
            if (dataContext is T viewModel && !ReferenceEquals(dataContext, view))
            {
                action(viewModel);
            }
        }

        private static object DataContextOf(object view)
        {
            for (Type type = view?.GetType(); type != null; type = type.BaseType)
            {
                if (type.FullName == "System.Windows.FrameworkElement")
                {
                    return RegionHosting.DataContextOf(view);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// WPF only: turns a ContentControl with an attached region name into a region of a manager.
    /// </summary>
    internal static class RegionHosting
    {
        // The region created for an element, so it is registered once.
        private static readonly DependencyProperty HostedRegionProperty = DependencyProperty.RegisterAttached(
            "HostedRegion", typeof(IRegion), typeof(RegionHosting), new PropertyMetadata(null));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object DataContextOf(object view)
        {
            return ((FrameworkElement)view).DataContext;
        }

        public static void OnAttachmentChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            string name = RegionManager.GetRegionName(element);
            if (!(element is ContentControl host) || string.IsNullOrEmpty(name) || host.GetValue(HostedRegionProperty) != null)
            {
                return;
            }

            var region = new ContentControlRegion(host) { Name = name };
            RegionManager.Default.Regions.Add(region);
            host.SetValue(HostedRegionProperty, region);
        }
    }

    /// <summary>
    /// A region shown by a ContentControl: the active view becomes its Content.
    /// </summary>
    internal sealed class ContentControlRegion : Region
    {
        private readonly ContentControl _host;

        public ContentControlRegion(ContentControl host)
        {
            _host = host;
        }

        protected override void OnActiveViewChanged(object activeView)
        {
            if (_host.Dispatcher.CheckAccess())
            {
                _host.Content = activeView;
            }
            else
            {
                _host.Dispatcher.Invoke(() => _host.Content = activeView);
            }
        }
    }
}
