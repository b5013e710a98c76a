/*
 * Creates one Unity container and the services shared across the program. A single EventAggregator
 * goes both into the container and into the data, measure and signature engine clients, so their
 * events reach subscribers resolved from the container. The one data engine client is also passed
 * to the measure and signature clients. After the registrations, settings are copied into the
 * GlobalSettings and ConfigurationData statics, and the ServiceLocator is set last, before the
 * container is returned to App.
 */
using System;
using System.IO;
using CommonServiceLocator;
using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Modules.CustomMethod;
using Pegasus.Client.Stubs;
using Pegasus.Common.Contracts.Instrument;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;

namespace Pegasus.Client
{
    /// <summary>
    /// Builds the container with the shell's services, the stand-ins and the module's processors,
    /// sets GlobalSettings and the ServiceLocator. Views and dialogs are registered by the App.
    /// </summary>
    public static class Bootstrapper
    {
        public static IUnityContainer CreateContainer(ClientSettings settings, string baseFolder)
        {
            var container = new UnityContainer();
            // Path.Combine returns DataFolder unchanged when it is rooted; otherwise the default
            // "data" becomes baseFolder joined with "data".
            var dataFolder = Path.Combine(baseFolder, settings.DataFolder);

            var eventAggregator = new EventAggregator();
            var dataEngine = new DataEngineClient(eventAggregator, dataFolder);
            var securityService = new SecurityService(settings.Security, Path.Combine(dataFolder, "audit.log"));

            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IDialogService, DialogService>();
            container.RegisterInstance<IDataEngineClient>(dataEngine);
            // MeasurementTimeMs becomes a TimeSpan, so 1500 gives 1.5 seconds; a settings file
            // without the field gives 0.
            container.RegisterInstance<IMeasureEngineClient>(new MeasureEngineClient(eventAggregator, dataEngine, TimeSpan.FromMilliseconds(settings.MeasurementTimeMs)));
            container.RegisterInstance<ISignatureEngineClient>(new SignatureEngineClient(eventAggregator, dataEngine, settings.SignatureKey, dataFolder));
            container.RegisterInstance<ISecurityService>(securityService);
            // UseCuvette true selects Cuvette; false selects Pedestal.
            container.RegisterInstance<IInstrumentConfigClient>(new InstrumentConfigClient(settings.UseCuvette ? MeasurementLocation.Cuvette : MeasurementLocation.Pedestal));
            container.RegisterSingleton<IFileDialogService, FileDialogService>();
            container.RegisterSingleton<IDispatcherService, DispatcherService>();
            container.RegisterSingleton<IInformationDialogService, InformationDialogService>();
            // The module's processors go into this same container, next to the services they
            // depend on.
            CustomMethodModule.RegisterProcessors(container);

            GlobalSettings.HasNoSecurity = settings.HasNoSecurity;
            // This is the same instance registered above, so the container and GlobalSettings
            // share one security service.
            GlobalSettings.SecurityService = securityService;
            GlobalSettings.AesKey = settings.AesKey;
            GlobalSettings.UseCuvette = settings.UseCuvette;
            ConfigurationData.PathlengthChoice = settings.PathlengthChoice;

            // The provider captures this container; each access to ServiceLocator.Current creates
            // a new UnityServiceLocator wrapping it.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            return container;
        }
    }
}
