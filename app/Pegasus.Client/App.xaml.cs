/*
 * Reads settings.json from the program's folder, has the Bootstrapper build the Unity container,
 * and then adds the custom-method module's types, the dialogs and the dashboard view. Only after
 * that does it resolve the region manager, show the main window and navigate its "ContentRegion"
 * to the dashboard. Every registration has to be in place before that navigation, because the
 * navigation resolves the view by the name it was registered under.
 */
using System;
using System.IO;
using System.Windows;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Dialogs.Views;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Modules.CustomMethod;
using Prism.Regions;
using Unity;

namespace Pegasus.Client
{
    /// <summary>
    /// Starts the program: the container, the module, the dialogs, the main window and the dashboard.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var baseFolder = AppContext.BaseDirectory;
            var container = Bootstrapper.CreateContainer(ClientSettings.Load(Path.Combine(baseFolder, "settings.json")), baseFolder);
            new CustomMethodModule().RegisterTypes(container);
            RegisterDialogs(container);
            // ContainerControlledLifetimeManager keeps one instance per container, so every
            // navigation to the dashboard gets the same view and view model.
            container.RegisterFactory<object>(nameof(PegasusDashboardView),
                c => new PegasusDashboardView { DataContext = c.Resolve<PegasusDashboardViewModel>() }, new Unity.Lifetime.ContainerControlledLifetimeManager());

            var regionManager = container.Resolve<IRegionManager>();
            // The container's region manager is stored here before the main window is constructed
            // and shown.
            RegionManager.Default = regionManager;
            var mainWindow = new MainWindow();
            GlobalSettings.MainWindow = mainWindow;
            MainWindow = mainWindow;
            mainWindow.Show();
            // The target name matches the key registered above, so the region resolves that single
            // dashboard instance.
            regionManager.RequestNavigate("ContentRegion", nameof(PegasusDashboardView), new NavigationParameters());
        }

        /// <summary>
        /// A new view, with its view model, each time a dialog opens.
        /// </summary>
        private static void RegisterDialogs(IUnityContainer container)
        {
            // These registrations have no lifetime manager, so Unity builds a new dialog each time
            // its DialogNames key is resolved as object.
            container.RegisterType<object, SignDialog>(DialogNames.SignDialog);
            container.RegisterType<object, MethodSaveAsDialog>(DialogNames.MethodSaveAsDialog);
            container.RegisterType<object, MethodOverwriteConfirmationDialog>(DialogNames.MethodOverwriteConfirmationDialog);
            container.RegisterType<object, SignatureOverviewDialog>(DialogNames.SignatureOverviewDialog);
            container.RegisterType<object, NotificationDialog>(DialogNames.NotificationDialog);
            container.RegisterType<object, BlankingDialog>(DialogNames.BlankingDialog);
            container.RegisterType<object, CleanAndSampleDialog>(DialogNames.CleanAndSampleDialog);
            container.RegisterType<object, MessageBoxDialog>(DialogNames.MessageBoxDialog);
        }
    }
}
