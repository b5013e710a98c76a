using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// Base of a live run's processor. Derived classes send the measurements; while the view model
    /// is active (from OnNavigatedTo to CleanUp) each finished measurement arrives through
    /// MeasurementReceivedEvent and goes through UpdateExperimentWithMeasurementData: the data,
    /// then the header, then the plots, then the view model's popup.
    /// </summary>
    /// <typeparam name="TData">The row type.</typeparam>
    /// <typeparam name="TViewModel">The view model type the processor works for.</typeparam>
    public abstract class AppMeasureProcessorBase<TData, TViewModel> : AppProcessorBase<TData, TViewModel>, IAppProcessor
        where TData : SpectralData
        where TViewModel : ViewModelBase<TData>
    {
        private readonly object _measureGate = new object();
        private SubscriptionToken _measurementSubscription;
        private bool _isMeasuring;
        private int _receivedCount;

        protected AppMeasureProcessorBase(
            IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        #region Properties

        /// <summary>
        /// The quantitative results of the measurement being handled (may be null).
        /// </summary>
        protected Dictionary<string, object> QuantResults { get; set; }

        /// <summary>
        /// The measurement being handled.
        /// </summary>
        protected MeasurementTO CurrentMeasurementTo { get; private set; }

        /// <summary>
        /// The row made from the measurement being handled.
        /// </summary>
        protected TData CurrentSpectralData { get; set; }

        public override bool IsMeasuring
        {
            get
            {
                lock (_measureGate)
                {
                    return _isMeasuring;
                }
            }
        }

        #endregion

        #region Sending

        /// <summary>
        /// The check before a blank: refuses (false) while the processor is not set up for an active
        /// view model or a measurement is still running. Sends nothing; derived classes send after it.
        /// </summary>
        public override bool SendBlankMeasureCommand()
        {
            return IsReadyToMeasure();
        }

        bool IAppProcessor.SendBlankMeasureCommand()
        {
            return SendMeasurement(SendBlankMeasureCommand);
        }

        bool IAppProcessor.SendSampleMeasureCommand()
        {
            return SendMeasurement(SendSampleMeasureCommand);
        }

        /// <summary>
        /// Sends through <paramref name="send"/> when ready, then counts the measurement as running
        /// until its result arrives (unless it arrived during the send).
        /// </summary>
        private bool SendMeasurement(Func<bool> send)
        {
            if (!IsReadyToMeasure())
            {
                return false;
            }

            int receivedBefore;
            lock (_measureGate)
            {
                receivedBefore = _receivedCount;
            }

            if (!send())
            {
                return false;
            }

            lock (_measureGate)
            {
                if (_receivedCount == receivedBefore)
                {
                    _isMeasuring = true;
                }
            }

            ViewModel.RaiseCommandsCanExecuteChanged();
            return true;
        }

        private bool IsReadyToMeasure()
        {
            lock (_measureGate)
            {
                return ViewModel != null && _measurementSubscription != null && !_isMeasuring;
            }
        }

        #endregion

        #region Navigation and clean-up

        /// <summary>
        /// Starts taking the finished measurements.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_measurementSubscription == null)
            {
                _measurementSubscription = EventAggregator.GetEvent<MeasurementReceivedEvent>().Subscribe(OnMeasurementReceived);
            }
        }

        /// <summary>
        /// Stops taking measurements, ends the engine's run and clears the measurements, rows,
        /// current data, results and the spectrum plot.
        /// </summary>
        public override void CleanUp()
        {
            if (_measurementSubscription != null)
            {
                EventAggregator.GetEvent<MeasurementReceivedEvent>().Unsubscribe(_measurementSubscription);
                _measurementSubscription = null;
            }

            lock (_measureGate)
            {
                _isMeasuring = false;
            }

            MeasureEngineClient.EndRun();
            base.CleanUp();
            CurrentMeasurementTo = null;
            CurrentSpectralData = null;
            QuantResults = null;
        }

        #endregion

        #region Measurement hooks

        /// <summary>
        /// The rows made from one measurement.
        /// </summary>
        protected abstract List<TData> GetSpectralDataList(MeasurementTO measurementTo);

        /// <summary>
        /// Takes one finished measurement into the run: UpdateDataAfterMeasure, then
        /// UpdateHeaderStateAfterMeasure, then UpdatePlotViewsOnDataLoaded, then the view model's
        /// DisplayPopupAfterMeasure.
        /// </summary>
        protected virtual void UpdateExperimentWithMeasurementData(bool isAfterBlank, MeasurementTO measurementTo)
        {
            UpdateDataAfterMeasure();
            UpdateHeaderStateAfterMeasure(isAfterBlank);
            UpdatePlotViewsOnDataLoaded();
            ViewModel.DisplayPopupAfterMeasure(measurementTo, isAfterBlank);
        }

        /// <summary>
        /// Keeps the measurement, makes its rows and appends them to the view model's rows.
        /// </summary>
        protected virtual void UpdateDataAfterMeasure()
        {
            MeasurementTOs.Add(CurrentMeasurementTo);

            List<TData> spectralDataList = GetSpectralDataList(CurrentMeasurementTo);
            CurrentSpectralData = spectralDataList.First();

            Extensions.RunOnUI(() => ViewModel.SpectralDataList.AddRange(spectralDataList));
        }

        /// <summary>
        /// Moves the naming on: after a blank the default blank name becomes the sample name; after
        /// any other measurement the sample number goes up by one.
        /// </summary>
        protected virtual void UpdateHeaderStateAfterMeasure(bool isAfterBlank)
        {
            if (isAfterBlank)
            {
                if (HeaderViewModel.NameBase == Strings.strBlank)
                {
                    HeaderViewModel.NameBase = Strings.strSample;
                }

                return;
            }

            HeaderViewModel.SampleIndex++;
        }

        /// <summary>
        /// Shows the new measurement: selects its row (which draws its spectrum), or redraws the
        /// spectrum plot when it is already selected or not in the list.
        /// </summary>
        protected virtual void UpdatePlotViewsOnDataLoaded()
        {
            Extensions.RunOnUI(() =>
            {
                TData current = CurrentSpectralData;
                if (current != null
                    && !ReferenceEquals(ViewModel.SelectedSpectralData, current)
                    && ViewModel.SpectralDataList.Contains(current))
                {
                    ViewModel.SelectedSpectralData = current;
                    return;
                }

                ViewModel.DrawSelectedSpectra();
            });
        }

        #endregion

        #region Deleting

        /// <summary>
        /// Called before the selected rows are removed. The base does nothing.
        /// </summary>
        protected virtual void PreDeleteSample()
        {
        }

        /// <summary>
        /// Removes the selected rows and their measurements, also from the stored experiment, after
        /// PreDeleteSample. If a hook throws, nothing more is removed and the error is logged.
        /// </summary>
        public override void DeleteSelectedSamples()
        {
            if (ViewModel == null)
            {
                return;
            }

            List<TData> rows = ViewModel.SelectedSpectralDataList.ToList();
            if (rows.Count == 0)
            {
                return;
            }

            try
            {
                PreDeleteSample();

                Extensions.RunOnUI(() =>
                {
                    foreach (TData row in rows)
                    {
                        ViewModel.SpectralDataList.Remove(row);
                    }

                    ViewModel.SelectedSpectralData = null;
                });

                var ids = new HashSet<Guid>(rows.Select(row => row.Id));
                MeasurementTOs.RemoveAll(measurementTo => ids.Contains(measurementTo.Id));
                foreach (Guid id in ids)
                {
                    DataEngineClient.DeleteMeasurement(id);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "The selected rows could not be deleted.");
            }
        }

        #endregion

        /// <summary>
        /// Handles one finished measurement on the UI thread; what a hook throws is logged, and the
        /// rest of that measurement's update is skipped.
        /// </summary>
        private void OnMeasurementReceived(MeasurementTO measurementTo)
        {
            lock (_measureGate)
            {
                _receivedCount++;
                _isMeasuring = false;
            }

            ViewModel.RaiseCommandsCanExecuteChanged();
            if (measurementTo == null)
            {
                return;
            }

            Extensions.RunOnUI(() =>
            {
                try
                {
                    CurrentMeasurementTo = measurementTo;
                    QuantResults = measurementTo.QuantResults;
                    UpdateExperimentWithMeasurementData(measurementTo.IsBlank, measurementTo);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "The measurement {SampleName} could not be added to the run.", measurementTo.SampleName);
                }
            });
        }
    }
}
