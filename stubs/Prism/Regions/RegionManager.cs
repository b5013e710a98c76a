// Stand-in for Prism (not served here): IRegionManager and RegionManager of Prism.Regions.
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CommonServiceLocator;

namespace Prism.Regions
{
    /// <summary>
    /// Holds the named regions and navigates views in them.
    /// </summary>
    public interface IRegionManager
    {
        /// <summary>The regions, by name.</summary>
        IRegionCollection Regions { get; }

        /// <summary>Navigates <paramref name="regionName"/> to the view named <paramref name="target"/>.</summary>
        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);

        /// <summary>Navigates and reports the outcome to <paramref name="navigationCallback"/>.</summary>
        void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback);
    }

    /// <summary>
    /// Region manager. Navigation to a target reuses the newest view of the region whose type name (or the
    /// name it was created under) is the target and which agrees through INavigationAware.IsNavigationTarget
    /// (a view with no INavigationAware part is reused); otherwise it creates the view through
    /// <c>ServiceLocator.Current.GetInstance&lt;object&gt;(target)</c>. The instance members need no WPF.
    /// In XAML, <c>RegionManager.RegionName</c> on a ContentControl makes it a region of <see cref="Default"/>.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        /// <summary>Attached property naming the region a ContentControl hosts.</summary>
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, RegionHosting.OnAttachmentChanged));

        // Views created by navigation, with the target name they were created for.
        private readonly ConditionalWeakTable<object, string> _navigationNames = new ConditionalWeakTable<object, string>();

        /// <summary>Creates a manager with no regions.</summary>
        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        /// <summary>
        /// The manager that receives the regions declared in XAML. The shell sets it (WPF only) before
        /// its window loads.
        /// </summary>
        public static IRegionManager Default
        {
            get => DefaultHolder.Manager;
            set => DefaultHolder.Manager = value;
        }

        /// <inheritdoc/>
        public IRegionCollection Regions { get; }

        /// <summary>Gets the region name attached to <paramref name="target"/>.</summary>
        public static string GetRegionName(DependencyObject target)
        {
            return (string)target.GetValue(RegionNameProperty);
        }

        /// <summary>Attaches a region name; on a ContentControl this creates the region.</summary>
        public static void SetRegionName(DependencyObject target, string value)
        {
            target.SetValue(RegionNameProperty, value);
        }

        /// <inheritdoc/>
        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
        {
            RequestNavigate(regionName, target, null, navigationParameters);
        }

        /// <inheritdoc/>
        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback)
        {
            RequestNavigate(regionName, target, navigationCallback, null);
        }

        /// <summary>
        /// Navigates: asks the active view to confirm, calls OnNavigatedFrom on it, shows the target view
        /// (reused or created), calls OnNavigatedTo on it, and reports true. A refusal reports false; a
        /// failure reports the exception. Without a callback a failure is only traced.
        /// </summary>
        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(target, navigationParameters);
            Action<NavigationResult> finish = navigationCallback ?? TraceFailure;

            IRegion region;
            try
            {
                region = Regions[regionName];
            }
            catch (Exception ex)
            {
                finish(new NavigationResult(context, ex));
                return;
            }

            var confirm = NavigationParts.Find<IConfirmNavigationRequest>(region.ActiveView);
            if (confirm == null)
            {
                Navigate(region, context, finish);
                return;
            }

            bool answered = false;
            try
            {
                confirm.ConfirmNavigationRequest(context, canNavigate =>
                {
                    answered = true;
                    if (canNavigate)
                    {
                        Navigate(region, context, finish);
                    }
                    else
                    {
                        finish(new NavigationResult(context, false));
                    }
                });
            }
            catch (Exception ex) when (!answered)
            {
                finish(new NavigationResult(context, ex));
            }
        }

        private void Navigate(IRegion region, NavigationContext context, Action<NavigationResult> finish)
        {
            NavigationResult result;
            try
            {
                object view = FindReusableView(region, context) ?? CreateView(context.Target);

                object previous = region.ActiveView;
                if (previous != null)
                {
                    NavigationParts.ForEach<INavigationAware>(previous, aware => aware.OnNavigatedFrom(context));
                }

                region.Add(view);
                region.Activate(view);
                NavigationParts.ForEach<INavigationAware>(view, aware => aware.OnNavigatedTo(context));
                result = new NavigationResult(context, true);
            }
            catch (Exception ex)
            {
                result = new NavigationResult(context, ex);
            }

            finish(result);
        }

        private object FindReusableView(IRegion region, NavigationContext context)
        {
            // The newest matching view wins, so a view just added before RequestNavigate is the one shown.
            foreach (object view in region.Views.Reverse())
            {
                Type type = view.GetType();
                bool named = type.Name == context.Target || type.FullName == context.Target
                    || (_navigationNames.TryGetValue(view, out string name) && name == context.Target);
                if (!named)
                {
                    continue;
                }

                var aware = NavigationParts.Find<INavigationAware>(view);
                if (aware == null || aware.IsNavigationTarget(context))
                {
                    return view;
                }
            }

            return null;
        }

        private object CreateView(string target)
        {
            object view = ServiceLocator.Current.GetInstance<object>(target)
                ?? throw new InvalidOperationException($"No view is registered under the name '{target}'.");
            _navigationNames.AddOrUpdate(view, target);
            return view;
        }

        // Kept outside RegionManager's own statics so that using Default does not register the WPF properties.
        private static class DefaultHolder
        {
            public static IRegionManager Manager;
        }

        private static void TraceFailure(NavigationResult result)
        {
            if (result.Error != null)
            {
                Trace.TraceError($"Navigation to '{result.Context.Target}' failed: {result.Error}");
            }
        }
    }
}
