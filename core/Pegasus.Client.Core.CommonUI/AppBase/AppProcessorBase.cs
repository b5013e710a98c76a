using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// What the measure and history processors share: the services, the view model they work
    /// for, and the measurements shown.
    /// </summary>
    /// <typeparam name="TData">The row type.</typeparam>
    /// <typeparam name="TViewModel">The view model type the processor works for.</typeparam>
    public abstract class AppProcessorBase<TData, TViewModel> : IAppProcessor
        where TData : SpectralData
        where TViewModel : ViewModelBase<TData>
    {
        protected AppProcessorBase(
            IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient)
        {
            MeasureEngineClient = measureEngineClient;
            EventAggregator = eventAggregator;
            DialogService = dialogService;
            DataEngineClient = dataEngineClient;
            Logger = ServiceLookup.CreateLogger(GetType());
        }

        #region Properties

        protected IMeasureEngineClient MeasureEngineClient { get; }

        protected IEventAggregator EventAggregator { get; }

        protected IDialogService DialogService { get; }

        protected IDataEngineClient DataEngineClient { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// The view model the processor works for, as its base type.
        /// </summary>
        protected ViewModelBase<TData> ViewModel { get; private set; }

        /// <summary>
        /// The same view model as its concrete type.
        /// </summary>
        protected TViewModel ConcreteViewModel { get; private set; }

        /// <summary>
        /// The view model's header.
        /// </summary>
        protected HeaderViewModel HeaderViewModel => ViewModel?.HeaderViewModel;

        /// <summary>
        /// The measurements behind the rows.
        /// </summary>
        protected List<MeasurementTO> MeasurementTOs { get; set; } = new List<MeasurementTO>();

        #endregion

        #region IAppProcessor

        /// <summary>
        /// Binds the processor to <paramref name="viewModel"/>, which must be a TViewModel.
        /// </summary>
        public virtual void SetupViewModel<T1>(ViewModelBase<T1> viewModel) where T1 : SpectralData
        {
            if (!(viewModel is TViewModel concreteViewModel))
            {
                throw new ArgumentException($"{GetType().Name} works for a {typeof(TViewModel).Name}.", nameof(viewModel));
            }

            ConcreteViewModel = concreteViewModel;
            ViewModel = concreteViewModel;
        }

        public abstract void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// Clears the measurements, the rows, the selection and the spectrum plot.
        /// </summary>
        public virtual void CleanUp()
        {
            MeasurementTOs.Clear();
            if (ViewModel == null)
            {
                return;
            }

            Extensions.RunOnUI(() =>
            {
                ViewModel.SpectralDataList.Clear();
                ViewModel.SelectedSpectralData = null;
                ViewModel.DrawSelectedSpectra();
            });
        }

        public abstract bool SendBlankMeasureCommand();

        public abstract bool SendSampleMeasureCommand();

        public abstract void DeleteSelectedSamples();

        public virtual bool IsMeasuring => false;

        #endregion
    }
}
