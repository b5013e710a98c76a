/*
 * Processor for custom methods that build a calibration curve from standards before measuring
 * samples. A run first measures each standard defined in the method, then quantifies samples
 * against the curve, and any standard may be measured again while no sample exists. Private fields
 * carry the run state between calls. SendSampleMeasureCommand decides between standard and sample
 * using the standard count and the re-measure flag. UpdateDataAfterMeasure adds or replaces rows
 * and reads curve validity from QuantResults. The header and plot updates then switch the naming
 * from standards to samples and draw curve and sample points. CleanUp resets the counters and the
 * plot for a new run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CommonServiceLocator;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Modules.AppBase.Regions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Extensions = Pegasus.Client.Core.Infrastructure.Extensions;

namespace Pegasus.Client.Modules.CustomMethod
{
    class CustomMethodWithStandardsMeasureProcessor : CustomMethodMeasureProcessor
    {
        #region Constructors & Destructor

        public CustomMethodWithStandardsMeasureProcessor()
            : this(
                  ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                  ServiceLocator.Current.GetInstance<IRegionManager>(),
                  ServiceLocator.Current.GetInstance<IEventAggregator>(),
                  ServiceLocator.Current.GetInstance<IDialogService>(),
                  ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                  ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public CustomMethodWithStandardsMeasureProcessor(
            IMeasureEngineClient measureEngineClient, 
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService, 
            IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient) : base(
                  measureEngineClient,
                  regionManager,
                  eventAggregator,
                  dialogService, 
                  dataEngineClient,
                  signatureEngineClient)
        {
        }

        #endregion

        #region Properties and Fields

        /// <summary>
        /// The number of standards the method defines, which is the target that _standardCount
        /// counts up to.
        /// </summary>
        private int StandardNumber => SelectedMethod.Method.StandardList.Count;

        /// <summary>
        /// Sent as CurrentLoadStandardId: either the next new zero-based position or the
        /// StandardIndex of the row being measured again.
        /// </summary>
        private int _nextStandardIndex;

        /// <summary>
        /// Set by the re-measure command and cleared once base measurement handling has run, so
        /// only one measurement is treated as a re-measure.
        /// </summary>
        private bool _isReStandard;

        /// <summary>
        /// Counts new standard rows only; replacing a row during a re-measure does not raise it.
        /// </summary>
        private int _standardCount;

        /// <summary>
        /// Starts true and is overwritten from the QuantMethodState result after each standard; a
        /// value that does not parse as a bool leaves it false.
        /// </summary>
        private bool _isStandardValid = true;

        /// <summary>
        /// Null until the standards are complete with a valid curve, then the StandardIndex of the
        /// standard that completed them.
        /// </summary>
        private int? _calibratedStandardIndex;

        /// <summary>
        /// The existing row that a re-measured standard will replace in the list.
        /// </summary>
        private CustomSpectralData _deprecatedSpectralData;

        #endregion

        #region Methods

        public override void SetupViewModel<T1>(ViewModelBase<T1> viewModel)
        {
            base.SetupViewModel(viewModel);

            // The command is created once, so later setups keep the same instance and its
            // CanExecute wiring.
            if (ConcreteViewModel.ReStandardCommand != null)
            {
                return;
            }

            ConcreteViewModel.ReStandardCommand = new DelegateCommand(ReMeasureStandard, CanReMeasureStandard);
        }

        private bool CanReMeasureStandard()
        {
            // Re-measuring is allowed only before any sample exists, while a standard is selected and
            // no measurement is running. This keeps the curve from changing under quantified samples.
            return !ViewModel.SpectralDataList.Any(i => i.IsSample) && ViewModel.SelectedSpectralData != null && ViewModel.SelectedSpectralData.IsStandard && !IsMeasuring;
        }

        /// <summary>
        /// The flag must be set before MeasureSample, because SendSampleMeasureCommand reads it to
        /// send a standard re-collection.
        /// </summary>
        private void ReMeasureStandard()
        {
            _isReStandard = true;
            ViewModel.MeasureSample();
        }

        public override bool SendSampleMeasureCommand()
        {
            var methodSettings = new CustomMethodSettings
            {
                MethodParamInfo = SelectedMethod.Method,
                BeamPath = HeaderViewModel.Location,
                IsStandardMethod = SelectedMethod.Method.IsStandardCurveMethod,
                CuvettePathLength = (int)ConfigurationData.PathlengthChoice,
                MethodCreateDate = SelectedMethod.CreationDate,
                MethodCreator = SelectedMethod.Author
            };


            string sampleName = HeaderViewModel.NextSampleName;
            // For example, with three standards and two measured, 2 < 3 so a standard is sent;
            // with all three measured, only a pending re-measure sends one.
            if (IsSendingStandard())
            {
                // A re-measure with no row selected sends nothing and returns false.
                if (_isReStandard && ViewModel.SelectedSpectralData == null)
                {
                    return false;
                }

                if (_isReStandard)
                {
                    // The re-measured standard keeps its original index and name, so the engine
                    // and the list treat it as the same standard.
                    _nextStandardIndex = ViewModel.SelectedSpectralData.StandardIndex;
                    sampleName = ViewModel.SelectedSpectralData.SampleName;

                    _deprecatedSpectralData = ViewModel.SelectedSpectralData;
                }
                else
                {
                    // New standards use the current count as their zero-based id: the first is 0,
                    // the second 1.
                    _nextStandardIndex = _standardCount;
                    _deprecatedSpectralData = null;
                }

                methodSettings.IsReCollectStandard = _isReStandard;
                methodSettings.IsStandard = true;
                methodSettings.CurrentLoadStandardId = _nextStandardIndex;
            }
            else
            {
                // Samples are refused while the curve is invalid, and the header shows the reason.
                if (!_isStandardValid)
                {
                    HeaderViewModel.MeasurementInfo = Strings.strCurveInvalid;
                    Logger.LogError("Standard is invalid.");
                    return false;
                }

                methodSettings.IsSample = true;
                if (!_calibratedStandardIndex.HasValue)
                {
                    // With no calibrated index yet, the last defined standard is used, for example
                    // index 3 when the method has four standards.
                    methodSettings.LastCalibrationIndex = StandardNumber - 1;
                }
                else
                {
                    methodSettings.LastCalibrationIndex = _calibratedStandardIndex.Value;
                }
            }

            MeasureEngineClient.StartCustomMethodSampleMeasurement(methodSettings, sampleName);

            return true;
        }

        protected override void PreDeleteSample()
        {
            foreach (CustomSpectralData spectralData in ViewModel.SelectedSpectralDataList.ToList())
            {
                // Points are removed only when the first two result values exist and parse as
                // numbers, which are the x and y used when plotting; a blank row holds none.
                if (spectralData.QuantResultValues.Count < 2)
                {
                    continue;
                }

                bool isSuccessX = double.TryParse(spectralData.QuantResultValues[0].ToString(), out double x);
                bool isSuccessY = double.TryParse(spectralData.QuantResultValues[1].ToString(), out double y);
                if (isSuccessX && isSuccessY)
                {
                    // Annotations are cleared as well, so guide lines to a deleted point do not
                    // remain.
                    CurveModel.RemoveSampleScatterPoints(x, y);
                    CurveModel.Annotations.Clear();
                }
            }

            // Deleting rows can change whether the run may be ended, so the End command re-checks
            // its state.
            HeaderViewModel.EndCommand?.RaiseCanExecuteChanged();
        }

        private bool IsSendingStandard()
        {
            return _standardCount < StandardNumber || _isReStandard;
        }

        private bool IsStandardCompleted()
        {
            // Completion needs every defined standard measured and the latest validity result
            // true.
            return _standardCount == StandardNumber && _isStandardValid;
        }

        protected override void UpdateExperimentWithMeasurementData(bool isAfterBlank, MeasurementTO measurementTo)
        {
            base.UpdateExperimentWithMeasurementData(isAfterBlank, measurementTo);
            // The flag is cleared only after the base update has run.
            _isReStandard = false;
        }

        protected override void UpdateDataAfterMeasure()
        {
            MeasurementTOs.Add(CurrentMeasurementTo);

            // The processed row becomes CurrentSpectralData, which the header and plot updates
            // read afterwards.
            var spectralDataList = GetSpectralDataList(CurrentMeasurementTo);
            CurrentSpectralData = spectralDataList.First();

            Extensions.RunOnUI(() =>
            {
                // Once all standards are in and the curve is invalid, a message is shown and an
                // exception aborts this update, unless a re-measured standard replaces its row.
                if (_standardCount == StandardNumber && !_isStandardValid && !_isReStandard)
                {
                    HeaderViewModel.MeasurementInfo = Strings.strCurveInvalid;

                    Logger.LogInformation(Strings.strCurveInvalid ?? string.Empty);
                    Extensions.RunOnUI(() =>
                    {
                        MessageBoxWPF.Show(HeaderViewModel.MeasurementInfo);
                    });

                    throw new Exception(Strings.strCurveInvalid);
                }
                
                if (_isReStandard)
                {
                    int index = ViewModel.SpectralDataList.IndexOf(_deprecatedSpectralData);
                    ViewModel.SpectralDataList.RemoveAt(index);
                    ViewModel.SpectralDataList.Insert(index, CurrentSpectralData);
                    // Returning here skips the count increment, so a replacement never counts as a
                    // new standard.
                    ViewModel.SelectedSpectralData = CurrentSpectralData;

                    return;
                }

                // increment standard index counter after the first standard data obtained so that the replace process won't replace a previous standard data
                if (CurrentSpectralData.IsStandard)
                {
                    _standardCount++;
                }

                ViewModel.SpectralDataList.AddRange(spectralDataList);
            });

            // Validity is read after every standard, including a re-measured one, so a good
            // re-measure can make an invalid curve valid again.
            if (CurrentSpectralData.IsStandard && QuantResults.ContainsKey("QuantMethodState"))
            {
                bool.TryParse(QuantResults["QuantMethodState"].ToString(), out _isStandardValid);
            }

            // For example, with three standards the third valid result stores that standard's
            // index as the one samples are calibrated against.
            if (CurrentSpectralData.IsStandard && IsStandardCompleted())
            {
                _calibratedStandardIndex = CurrentSpectralData.StandardIndex;
            }
        }

        protected override void UpdateHeaderStateAfterMeasure(bool isAfterBlank)
        {
            base.UpdateHeaderStateAfterMeasure(isAfterBlank);

            if (isAfterBlank)
            {
                // After a blank, the name base switches to standards only when a name is set, it
                // is not the blank name, and the standards are not yet done.
                if (string.IsNullOrEmpty(HeaderViewModel.NameBase) || 
                    HeaderViewModel.NameBase == Strings.strBlank || 
                    IsStandardCompleted())
                {
                    return;
                }

                HeaderViewModel.NameBase = Strings.strStandard;
                HeaderViewModel.NameBaseEnabled = false;
                return;
            }

            // Sample measurements leave the header as the base set it.
            if (!CurrentSpectralData.IsStandard)
            {
                return;
            }

            if (IsStandardCompleted())
            {
                // Once the curve is complete, naming moves to samples starting at index 1, or to
                // an empty base when auto naming is off.
                HeaderViewModel.NameBase = HeaderViewModel.IsAutoNamingChecked ? 
                    Strings.strSample : 
                    string.Empty;

                HeaderViewModel.SampleIndex = 1;
                HeaderViewModel.NameBaseEnabled = true;

                DialogService.ClosePopupLayer();

                HeaderViewModel.MeasurementInfo = Strings.strCurveValid;
                Extensions.RunOnUI(() =>
                {
                    MessageBoxWPF.Show(HeaderViewModel.MeasurementInfo);
                });

                return;
            }

            if (_isReStandard)
            {
                // A re-measured standard reuses its old name, so the sample index is stepped back
                // by one.
                HeaderViewModel.SampleIndex--;
            }

            HeaderViewModel.NameBase = Strings.strStandard;
            HeaderViewModel.NameBaseEnabled = false;
        }

        protected override void UpdatePlotViewsOnDataLoaded()
        {
            base.UpdatePlotViewsOnDataLoaded();

            if (CurrentSpectralData.IsStandard)
            {
                // ConcentrationList and AbsorbanceList were refilled for this standard when its
                // result values were read.
                CurveModel.AddStandardVectorData(QuantResults, SelectedMethod.Method);
                CurveModel.AddStandardScatterPoints(ConcentrationList, AbsorbanceList);
            }

            if (CurrentSpectralData.IsSample && !CurrentSpectralData.IsStandard && CurrentSpectralData.QuantResultValues.Count >= 2)
            {
                double.TryParse(CurrentSpectralData.QuantResultValues[0].ToString(), out double x);
                bool isSuccessY = double.TryParse(CurrentSpectralData.QuantResultValues[1].ToString(), out double y);
                // A failed x parse gives 0 and fails x > 0, so x needs no separate success flag; y
                // must parse and not equal double.MinValue.
                if (x > 0 && isSuccessY && y > double.MinValue)
                {
                    CurveModel.AddSampleScatterPoints(x, y);
                    CurveModel.Annotations.Clear();
                    CurveModel.AddMeasurementPointGuides(x, y);
                }
            }

            // The plot is redrawn with data refreshed, and the axes are then updated through the
            // chart factory delegate.
            CurveModel.InvalidatePlot(true);
            ChartObjectFactory.AxisChangedDelegate(CurveModel);
        }

        public override void CleanUp()
        {
            base.CleanUp();

            // Counters and flags go back to their start values, so the next run begins again with
            // the first standard.
            _standardCount = 0;
            _isStandardValid = true;
            _isReStandard = false;

            ConcentrationList?.Clear();
            AbsorbanceList?.Clear();

            CurveModel.Series.Clear();
            CurveModel.Title = string.Empty;
            // Axis titles are cleared only when at least two axes exist, so the two index accesses
            // stay in range.
            if (CurveModel.Axes.Count > 1)
            {
                CurveModel.Axes[0].Title = string.Empty;
                CurveModel.Axes[1].Title = string.Empty;
            }

            CurveModel.ResetAllAxes();
            CurveModel.InvalidatePlot(true);
        }

        #endregion
        //end class
    }
}
