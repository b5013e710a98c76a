using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using NanoDropOne.Clients.Core.Interfaces.Security;
using OxyPlot;
using OxyPlot.Axes;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Core.ViewObjects.DataExtensions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using AppTypes = Pegasus.Client.Core.Infrastructure.ApplicationType;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// Base of a run view model: the rows of the run, their selection and spectra, the header,
    /// the Blank/Measure/End/Delete commands, and the processor that does the work (a measure
    /// processor for a live run, a history processor for a stored experiment).
    /// </summary>
    /// <typeparam name="T">The row type.</typeparam>
    public abstract class ViewModelBase<T> : BindableBase, INavigationAware, IConfirmNavigationRequest
        where T : SpectralData
    {
        /// <summary>
        /// The view End returns to: the shell's start page.
        /// </summary>
        private const string EndNavigationTarget = "PegasusDashboardView";

        private string _applicationMajorType;
        private string _applicationType;
        private T _selectedSpectralData;
        private bool _isFromHistory;
        private bool _isRunOpen;
        private string _tabItem1Header;
        private string _tabItem2Header;
        private string _tabItem3Header;
        private bool _showStandardsView;
        private bool _showDynamicColumn = true;
        private int _lastRowNumber;
        private int _removedRowPosition = -1;
        private int _removedRowNumber;

        /// <summary>
        /// Creates the view model with its header; the header's shell services are taken from the
        /// service locator when registered.
        /// </summary>
        protected ViewModelBase(
            IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient)
        {
            RegionManager = regionManager;
            DialogService = dialogService;
            Logger = ServiceLookup.CreateLogger(GetType());

            HeaderViewModel = new HeaderViewModel(
                regionManager,
                ServiceLookup.TryGet<ISecurityService>(),
                eventAggregator,
                ServiceLookup.TryGet<IFileDialogService>(),
                ServiceLookup.TryGet<IDispatcherService>(),
                ServiceLookup.TryGet<IInstrumentConfigClient>());

            SpectralDataList = new ObservableCollection<T>();
            SpectralDataList.CollectionChanged += NumberRows;
            SelectedSpectralDataList = new ObservableCollection<T>();
            SpectrumModel = CreateSpectrumModel();

            BlankCommand = new DelegateCommand(() => AppProcessor?.SendBlankMeasureCommand(), CanMeasure);
            MeasureCommand = new DelegateCommand(MeasureSample, CanMeasure);
            EndCommand = new DelegateCommand(End, () => _isRunOpen);
            DeleteCommand = new DelegateCommand(() => AppProcessor?.DeleteSelectedSamples(), CanDelete);
            HeaderViewModel.EndCommand = EndCommand;

            TabItem1Header = Strings.strResultsTab;
            TabItem2Header = Strings.strCurveTab;
            TabItem3Header = Strings.strSpectrumTab;
        }

        #region Services

        protected IRegionManager RegionManager { get; }

        protected IDialogService DialogService { get; }

        protected ILogger Logger { get; }

        #endregion

        #region Properties

        /// <summary>
        /// The application family, e.g. "Customs"; names the history processor.
        /// </summary>
        public string ApplicationMajorType
        {
            get => _applicationMajorType;
            set => SetProperty(ref _applicationMajorType, value);
        }

        /// <summary>
        /// The kind of run, e.g. "CustomMethodWithStandards"; names the measure processor.
        /// </summary>
        public string ApplicationType
        {
            get => _applicationType;
            set
            {
                if (SetProperty(ref _applicationType, value))
                {
                    ShowStandardsView = value == AppTypes.CustomMethodWithStandards;
                }
            }
        }

        /// <summary>
        /// True while the view shows a stored experiment (the navigation carried "LoadedExperiment").
        /// Set when the navigation arrives, before any override of OnNavigatedTo runs.
        /// </summary>
        public bool IsFromHistory
        {
            get => _isFromHistory;
            private set => SetProperty(ref _isFromHistory, value);
        }

        /// <summary>
        /// The processor chosen for the current navigation, or null.
        /// </summary>
        public IAppProcessor AppProcessor { get; private set; }

        public HeaderViewModel HeaderViewModel { get; }

        /// <summary>
        /// The rows of the run, numbered in Index as they are added.
        /// </summary>
        public ObservableCollection<T> SpectralDataList { get; }

        /// <summary>
        /// The selected row. Setting it updates SelectedSpectralDataList, then the plots.
        /// </summary>
        public T SelectedSpectralData
        {
            get => _selectedSpectralData;
            set
            {
                if (!SetProperty(ref _selectedSpectralData, value))
                {
                    return;
                }

                SelectedSpectralDataList.Clear();
                if (value != null)
                {
                    SelectedSpectralDataList.Add(value);
                }

                UpdatePlotViewsOnSelectionChanged();
                RaiseCanExecuteChanged(DeleteCommand);
            }
        }

        /// <summary>
        /// The selected rows (never null).
        /// </summary>
        public ObservableCollection<T> SelectedSpectralDataList { get; }

        /// <summary>
        /// The spectra of the selected rows: wavelength against absorbance.
        /// </summary>
        public PlotModel SpectrumModel { get; }

        public string TabItem1Header
        {
            get => _tabItem1Header;
            set => SetProperty(ref _tabItem1Header, value);
        }

        public string TabItem2Header
        {
            get => _tabItem2Header;
            set => SetProperty(ref _tabItem2Header, value);
        }

        public string TabItem3Header
        {
            get => _tabItem3Header;
            set => SetProperty(ref _tabItem3Header, value);
        }

        /// <summary>
        /// Whether the standards columns (R², absorbance, X value) are shown: true for standards runs.
        /// </summary>
        public bool ShowStandardsView
        {
            get => _showStandardsView;
            set => SetProperty(ref _showStandardsView, value);
        }

        /// <summary>
        /// Whether the result columns are shown.
        /// </summary>
        public bool ShowDynamicColumn
        {
            get => _showDynamicColumn;
            set => SetProperty(ref _showDynamicColumn, value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Measures a blank.
        /// </summary>
        public DelegateCommand BlankCommand { get; }

        /// <summary>
        /// Measures the next sample (or standard).
        /// </summary>
        public DelegateCommand MeasureCommand { get; }

        /// <summary>
        /// Ends the run and returns to the start page; also HeaderViewModel.EndCommand.
        /// </summary>
        public DelegateCommand EndCommand { get; }

        /// <summary>
        /// Removes the selected rows from a live run.
        /// </summary>
        public DelegateCommand DeleteCommand { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Starts a sample measurement through the processor, at once.
        /// </summary>
        public void MeasureSample()
        {
            AppProcessor?.SendSampleMeasureCommand();
        }

        /// <summary>
        /// Redraws SpectrumModel from the selected rows.
        /// </summary>
        protected internal void DrawSelectedSpectra()
        {
            SpectrumModel.Series.Clear();
            foreach (T spectralData in SelectedSpectralDataList)
            {
                SpectrumModel.Series.Add(spectralData.ToSpectrumSeries());
            }

            SpectrumModel.ResetAllAxes();
            SpectrumModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Called after the selection changed; the base redraws the spectrum plot.
        /// </summary>
        protected virtual void UpdatePlotViewsOnSelectionChanged()
        {
            DrawSelectedSpectra();
        }

        /// <summary>
        /// Called by the measure processor after each measurement has been added and drawn, e.g.
        /// to prompt for the next sample. The base does nothing.
        /// </summary>
        protected internal virtual void DisplayPopupAfterMeasure(MeasurementTO measurementTo, bool isAfterBlank)
        {
        }

        /// <summary>
        /// Called by the history processor after a stored experiment's rows have been loaded. The
        /// base does nothing.
        /// </summary>
        public virtual void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
        }

        /// <summary>
        /// Called when the run ends (End, or leaving the view), after the processor's CleanUp, to
        /// reset the derived view model's own state. The base does nothing.
        /// </summary>
        protected internal virtual void ResetWhenExit()
        {
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Picks the processor for this navigation ({ApplicationType}MeasureProcessor for a live run,
        /// {ApplicationMajorType}HistoryProcessor for a stored experiment), sets it up with this
        /// view model and hands the navigation to it.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsFromHistory = CarriesExperiment(navigationContext);

            // A run not ended by End or by leaving the view is closed before the next one starts.
            if (_isRunOpen)
            {
                AppProcessor?.CleanUp();
            }

            HeaderViewModel.Reset();

            string processorName = IsFromHistory
                ? $"{ApplicationMajorType}HistoryProcessor"
                : $"{ApplicationType}MeasureProcessor";
            try
            {
                AppProcessor = ServiceLocator.Current.GetInstance<IAppProcessor>(processorName);
            }
            catch (ActivationException ex)
            {
                Logger.LogError(ex, "No processor is registered under the name {ProcessorName}.", processorName);
                AppProcessor = null;
                _isRunOpen = false;
                RaiseCommandsCanExecuteChanged();
                return;
            }

            AppProcessor.SetupViewModel(this);
            _isRunOpen = true;
            AppProcessor.OnNavigatedTo(navigationContext);
            RaiseCommandsCanExecuteChanged();
        }

        /// <summary>
        /// The one view model serves every navigation to its view.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Leaving the view ends the run, so its processor stops taking measurements and the next
        /// run starts from a clean state.
        /// </summary>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            EndRun();
        }

        /// <summary>
        /// Lets the navigation go on.
        /// </summary>
        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback?.Invoke(true);
        }

        /// <summary>
        /// Navigation comes in through the interface: IsFromHistory is set here first, so that an
        /// override of OnNavigatedTo already sees the current navigation before it calls the base.
        /// </summary>
        void INavigationAware.OnNavigatedTo(NavigationContext navigationContext)
        {
            IsFromHistory = CarriesExperiment(navigationContext);
            OnNavigatedTo(navigationContext);
        }

        #endregion

        #region Private

        private static bool CarriesExperiment(NavigationContext navigationContext)
        {
            return navigationContext?.Parameters != null
                   && navigationContext.Parameters.TryGetValue(ServiceLookup.LoadedExperiment, out Experiment experiment)
                   && experiment != null;
        }

        private static PlotModel CreateSpectrumModel()
        {
            var model = new PlotModel();
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = Strings.strWavelengthNm });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = Strings.strProteinAbsorbance });
            return model;
        }

        private bool CanMeasure()
        {
            return _isRunOpen && !IsFromHistory && AppProcessor?.IsMeasuring != true;
        }

        private bool CanDelete()
        {
            return _isRunOpen && !IsFromHistory && SelectedSpectralDataList.Count > 0 && AppProcessor?.IsMeasuring != true;
        }

        private void End()
        {
            EndRun();
            RegionManager?.RequestNavigate(RegionNames.ContentRegion, EndNavigationTarget, result =>
            {
                if (result.Error != null)
                {
                    Logger.LogError(result.Error, "Could not return to {View} after the run ended.", EndNavigationTarget);
                }
            });
        }

        /// <summary>
        /// Ends an open run: the processor's CleanUp, then ResetWhenExit.
        /// </summary>
        private void EndRun()
        {
            if (!_isRunOpen)
            {
                return;
            }

            _isRunOpen = false;
            AppProcessor?.CleanUp();
            ResetWhenExit();
            RaiseCommandsCanExecuteChanged();
        }

        internal void RaiseCommandsCanExecuteChanged()
        {
            RaiseCanExecuteChanged(BlankCommand);
            RaiseCanExecuteChanged(MeasureCommand);
            RaiseCanExecuteChanged(EndCommand);
            RaiseCanExecuteChanged(DeleteCommand);
        }

        private static void RaiseCanExecuteChanged(DelegateCommand command)
        {
            if (command != null)
            {
                Extensions.RunOnUI(command.RaiseCanExecuteChanged);
            }
        }

        /// <summary>
        /// Numbers the rows as they come: each new row gets the next number, except a row put at the
        /// position of the row removed just before (a re-measured standard replacing the old one),
        /// which keeps that row's number. Clearing the list starts again at 1.
        /// </summary>
        private void NumberRows(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    _lastRowNumber = 0;
                    _removedRowPosition = -1;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _removedRowPosition = e.OldStartingIndex;
                    _removedRowNumber = e.OldItems.Cast<T>().First().Index;
                    break;
                case NotifyCollectionChangedAction.Replace:
                    ((T)e.NewItems[0]).Index = ((T)e.OldItems[0]).Index;
                    break;
                case NotifyCollectionChangedAction.Add:
                    bool replacesRemoved = e.NewItems.Count == 1 && e.NewStartingIndex == _removedRowPosition;
                    foreach (T row in e.NewItems)
                    {
                        row.Index = replacesRemoved ? _removedRowNumber : ++_lastRowNumber;
                    }

                    _removedRowPosition = -1;
                    break;
            }
        }

        #endregion
    }
}
