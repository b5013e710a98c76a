// Stand-in for Prism (not served here): IDialogAware, IDialogService and DialogService of Prism.Services.Dialogs.
using System;
using System.Windows;
using System.Windows.Data;
using CommonServiceLocator;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Implemented by a dialog view's DataContext.
    /// </summary>
    public interface IDialogAware
    {
        /// <summary>The dialog window's title.</summary>
        string Title { get; }

        /// <summary>Invoked by the view model to close the dialog with a result.</summary>
        event Action<IDialogResult> RequestClose;

        /// <summary>Answers whether the dialog may close now.</summary>
        bool CanCloseDialog();

        /// <summary>Called after the dialog closed.</summary>
        void OnDialogClosed();

        /// <summary>Called when the dialog opens, with the caller's parameters.</summary>
        void OnDialogOpened(IDialogParameters parameters);
    }

    /// <summary>
    /// Shows dialogs by name.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>Shows the dialog without waiting; <paramref name="callback"/> gets its result when it closes.</summary>
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);

        /// <summary>Shows the dialog modally; <paramref name="callback"/> gets its result before this returns.</summary>
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    /// <summary>
    /// Shows the view registered under the dialog's name (<c>ServiceLocator.Current.GetInstance&lt;object&gt;(name)</c>)
    /// in a new window owned by the main window. The view's DataContext (or the view) must be IDialogAware;
    /// closing by the window's X gives <see cref="ButtonResult.None"/>. Runs on the application's UI thread.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <inheritdoc/>
        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            OnUiThread(() => ShowWindow(name, parameters, callback, false));
        }

        /// <inheritdoc/>
        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            OnUiThread(() => ShowWindow(name, parameters, callback, true));
        }

        private static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        private static void ShowWindow(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool modal)
        {
            object view = ServiceLocator.Current.GetInstance<object>(name);
            if (!(view is FrameworkElement element))
            {
                throw new InvalidOperationException($"The dialog '{name}' is not a FrameworkElement.");
            }

            if (!((element.DataContext ?? element) is IDialogAware aware))
            {
                throw new InvalidOperationException($"The DataContext of dialog '{name}' does not implement IDialogAware.");
            }

            var window = new Window
            {
                Content = element,
                DataContext = aware,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));

            Window owner = Application.Current?.MainWindow;
            if (owner != null && !ReferenceEquals(owner, window) && owner.IsLoaded)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            IDialogResult result = null;
            Action<IDialogResult> requestClose = requested =>
            {
                result = requested;
                window.Close();
            };

            window.Loaded += (s, e) => aware.OnDialogOpened(parameters ?? new DialogParameters());
            window.Closing += (s, e) =>
            {
                if (!aware.CanCloseDialog())
                {
                    e.Cancel = true;
                    result = null;
                }
            };
            window.Closed += (s, e) =>
            {
                aware.RequestClose -= requestClose;
                aware.OnDialogClosed();
                window.Content = null;
                window.DataContext = null;
                callback?.Invoke(result ?? new DialogResult());
            };
            aware.RequestClose += requestClose;

            if (modal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }
    }
}
