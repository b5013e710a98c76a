using System.Collections.Generic;
using System.Linq;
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
    /// Base of the processor that shows a stored experiment ("LoadedExperiment"): it loads the
    /// stored measurements into rows. A stored experiment takes no measurements and no deletions.
    /// </summary>
    /// <typeparam name="TData">The row type.</typeparam>
    /// <typeparam name="TViewModel">The view model type the processor works for.</typeparam>
    public abstract class AppHistoryProcessorBase<TData, TViewModel> : AppProcessorBase<TData, TViewModel>
        where TData : SpectralData
        where TViewModel : ViewModelBase<TData>
    {
        protected AppHistoryProcessorBase(
            IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        /// <summary>
        /// The experiment shown.
        /// </summary>
        protected Experiment SelectedExperiment { get; set; }

        /// <summary>
        /// The row of the experiment's first sample; without samples, its first row that is not a
        /// blank; null when there is none.
        /// </summary>
        public TData FirstSampleSpectralData { get; protected set; }

        /// <summary>
        /// Loads the experiment: its measurements, their rows (on the UI thread), FirstSampleSpectralData,
        /// the plots, the view model's UpdateExperimentWithHistoryData, and selects FirstSampleSpectralData
        /// (or the first row).
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            navigationContext.Parameters.TryGetValue(ServiceLookup.LoadedExperiment, out Experiment experiment);
            SelectedExperiment = experiment;
            HeaderViewModel.ExperimentName = experiment?.Name;

            MeasurementTOs = (experiment == null ? null : DataEngineClient.GetMeasurements(experiment.Id))
                             ?? new List<MeasurementTO>();

            List<TData> rows = GetSpectralDataList();
            Extensions.RunOnUI(() =>
            {
                ViewModel.SpectralDataList.Clear();
                ViewModel.SpectralDataList.AddRange(rows);
            });

            // Rows and measurements share their Id, so the stored kind of each row is read from its measurement.
            TData firstSample = FirstRowOf(rows, measurementTo => measurementTo.IsSample);
            FirstSampleSpectralData = firstSample ?? FirstRowOf(rows, measurementTo => !measurementTo.IsBlank);

            UpdatePlotViewsOnDataLoaded();
            ViewModel.UpdateExperimentWithHistoryData(MeasurementTOs);

            Extensions.RunOnUI(() => ViewModel.SelectedSpectralData = FirstSampleSpectralData ?? rows.FirstOrDefault());
        }

        /// <summary>
        /// Clears the loaded experiment, its measurements and rows, and the spectrum plot.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();
            SelectedExperiment = null;
            FirstSampleSpectralData = null;
        }

        /// <summary>
        /// A stored experiment takes no measurements: always false.
        /// </summary>
        public override bool SendBlankMeasureCommand()
        {
            return false;
        }

        /// <summary>
        /// A stored experiment takes no measurements: always false.
        /// </summary>
        public override bool SendSampleMeasureCommand()
        {
            return false;
        }

        /// <summary>
        /// A stored experiment is shown as stored: nothing is removed.
        /// </summary>
        public override void DeleteSelectedSamples()
        {
        }

        /// <summary>
        /// The rows made from MeasurementTOs.
        /// </summary>
        protected abstract List<TData> GetSpectralDataList();

        /// <summary>
        /// Redraws the plots after the rows were loaded; the base redraws the spectrum plot.
        /// </summary>
        protected virtual void UpdatePlotViewsOnDataLoaded()
        {
            Extensions.RunOnUI(() => ViewModel.DrawSelectedSpectra());
        }

        private TData FirstRowOf(List<TData> rows, System.Func<MeasurementTO, bool> kind)
        {
            return MeasurementTOs
                .Where(kind)
                .Select(measurementTo => rows.FirstOrDefault(row => row.Id == measurementTo.Id))
                .FirstOrDefault(row => row != null);
        }
    }
}
