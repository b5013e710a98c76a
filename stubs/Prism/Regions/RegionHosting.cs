// Stand-in for Prism (not served here): the WPF side of Prism.Regions (views' data contexts, ContentControl regions).
using System;
using System.Diagnostics;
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
            if (!(element is ContentControl host))
            {
                return;
            }

            if (!TryRegister(host))
            {
                // No manager yet (Default not set): try again once the element has loaded.
                host.Loaded -= OnHostLoaded;
                host.Loaded += OnHostLoaded;
            }
        }

        private static void OnHostLoaded(object sender, RoutedEventArgs args)
        {
            var host = (ContentControl)sender;
            host.Loaded -= OnHostLoaded;
            if (!TryRegister(host))
            {
                Trace.TraceWarning($"Region '{RegionManager.GetRegionName(host)}' has no region manager: set RegionManager.Default or attach RegionManager.RegionManager.");
            }
        }

        // Registers the host's region; false when the name is set but no manager is known yet.
        private static bool TryRegister(ContentControl host)
        {
            string name = RegionManager.GetRegionName(host);
            if (string.IsNullOrEmpty(name) || host.GetValue(HostedRegionProperty) != null)
            {
                return true;
            }

            IRegionManager manager = RegionManager.GetRegionManager(host) ?? RegionManager.Default;
            if (manager == null)
            {
                return false;
            }

            var region = new ContentControlRegion(host) { Name = name };
            manager.Regions.Add(region);
            host.SetValue(HostedRegionProperty, region);
            return true;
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
