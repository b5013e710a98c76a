using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// Helpers for running work on the UI thread and filling collections.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Runs the action synchronously on the UI thread; exceptions pass through. Runs it at once
        /// when already on the UI thread or when no WPF application is running.
        /// </summary>
        public static void RunOnUI(this Action action)
        {
            if (!IsWpfLoaded())
            {
                action();
                return;
            }

            RunOnApplicationDispatcher(action);
        }

        /// <summary>
        /// Runs the action synchronously on the dispatcher's thread; exceptions pass through.
        /// </summary>
        public static void RunOnUI(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.Invoke(action);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// WPF's assemblies are loaded only where a WPF application can run, so checking for them
        /// first keeps this class usable where they are missing.
        /// </summary>
        private static bool IsWpfLoaded()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunOnApplicationDispatcher(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                action();
                return;
            }

            dispatcher.RunOnUI(action);
        }
    }
}
