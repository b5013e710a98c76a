/*
 * Drives the run screen for custom measurement methods, with a calibration curve chart and result
 * columns that change with the method. OnNavigatedTo reads a chosen method or a loaded experiment
 * from the navigation parameters. From these it sets the application type, whether the curve is
 * shown and whether remeasuring is offered, then titles the chart axes. When the selection
 * changes, guide lines are redrawn on the curve for each selected sample. CustomsHistoryProcessor
 * draws into the same CurveModel and fills DynamicColumnNames through
 * UpdateExperimentWithHistoryData. ResetWhenExit clears this state when the user leaves.
 */
namespace Pegasus.Client.Modules.CustomMethod
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.Extensions.Logging;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Regions;
    using Prism.Services.Dialogs;
    using Core.Messaging;
    using Core.Resources.Localization;
    using Core.ViewObjects;
    using Core.Infrastructure;
    using Core.Infrastructure.Services;
    using Core.CommonUI;
    using Core.CommonUI.Dialogs;
    using Core.CommonUI.PlotHelper;
    using Core.Domain.MeasurementValidation;
    using Core.Domain.MeasurementValidation.Extensions;
    using Core.Resources;
    using Core.ViewObjects.DataExtensions;
    using Core.ViewObjects.ControlViewObjects;
    using Core.ViewObjects.ControlViewObjects.ExperimentTree;
    using OxyPlot;
    using RegionNames = Core.Resources.RegionNames;
    using Common.Contracts.DataEngine;
    using Common.Contracts.Instrument.Data;
    using Common.Contracts.Instrument.TransferObjects;
    using Pegasus.Client.Modules.AppBase;

    public class CustomRunViewModel : ViewModelBase<CustomSpectralData>
    {
        /// <summary>
        /// The method whose parameters give the chart axis titles; while it is null, SetupCurve
        /// builds one from the selected spectral data.
        /// </summary>
        private CustomMethodData _selectedMethod;
        private ObservableCollection<string> _dynamicColumnNames;
        private bool _showCurvePlotView;
        private int _tabSelected;
        private bool isRemeasureVisible;

        #region Properties

        /// <summary>
        /// Created in the constructor; ClearCurve and CustomsHistoryProcessor both work on this
        /// same instance, so clearing empties it rather than replacing it.
        /// </summary>
        public PlotModel CurveModel { get; set; }

        #endregion

        #region Constructors

        public CustomRunViewModel(IDataEngineClient dataEngineClient,
                       IMeasureEngineClient measureEngineClient,
                       IRegionManager regionManager,
                       IEventAggregator eventAggregator,
                       IInformationDialogService informationDialogService,
                       IDialogService dialogService)
            : base(measureEngineClient,
                    regionManager,
                    eventAggregator,
                    dialogService,
                    dataEngineClient)
        {
            // A loaded experiment passed to OnNavigatedTo replaces this value with the
            // experiment's own type.
            ApplicationMajorType = "Customs";
            // SetupCurve and ClearCurve index Axes[0] and Axes[1], and each checks first that the
            // model holds at least two axes.
            CurveModel = ChartObjectFactory.CreateCustomCurvePlotModel();
        }

        #endregion

        #region Commands

        public DelegateCommand ReStandardCommand { get; set; }

        #endregion

        #region Properties

        public CustomMethodData SelectedMethod
        {
            get => _selectedMethod;
            set => SetProperty(ref _selectedMethod, value);
        }

        public ObservableCollection<string> DynamicColumnNames
        {
            // Because the getter creates the collection when it is missing, Clear and AddRange
            // elsewhere never meet null, even after null is assigned.
            get => _dynamicColumnNames ?? (_dynamicColumnNames = new ObservableCollection<string>());
            set => SetProperty(ref _dynamicColumnNames, value);
        }

        public bool ShowCurvePlotView
        {
            get => _showCurvePlotView;
            set => SetProperty(ref _showCurvePlotView, value);
        }

        public int TabSelected
        {
            get => _tabSelected;
            set => SetProperty(ref _tabSelected, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether Remeasure method is visible
        /// </summary>
        public bool IsRemeasureVisible
        {
            get => isRemeasureVisible;
            set => SetProperty(ref isRemeasureVisible, value);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Old annotations are cleared first, so guides from an earlier selection do not stay on
        /// the chart. For example, a selected sample with values [0.42, 3.1] gets guides at X 0.42,
        /// Y 3.1. A sample whose first value is not a double, or that has only one value, draws
        /// nothing.
        /// </summary>
        protected override void UpdatePlotViewsOnSelectionChanged()
        {
            base.UpdatePlotViewsOnSelectionChanged();

            CurveModel.Annotations.Clear();

            if (SelectedSpectralDataList.Any(i => i.IsSample))
            {
                var samples = SelectedSpectralDataList.Where(x => x.IsSample).ToList();
                foreach (var spectralData in samples)
                {
                    var result = spectralData.QuantResultValues;
                    // A sample is drawn from its first two values, X a double and Y a number.
                    if (result.Count > 1 && result[0] is double)
                    {
                        double.TryParse(result[0].ToString(), out var sampleX);
                        bool isParsedY = double.TryParse(result[1].ToString(), out var sampleY);
                        // A Y value that will not parse is skipped, and so is any value equal to
                        // double.MinValue.
                        if (isParsedY && sampleX > double.MinValue && sampleY > double.MinValue)
                        {
                            EquationHelper.AddMeasurementPointGuides(CurveModel, sampleX, sampleY);
                        }
                    }
                }

            }

            // Passing true makes the chart re-read its data as well as redraw.
            CurveModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Empties the series and axis titles and resets zoom but keeps the axes themselves, so
        /// SetupCurve can title them again later.
        /// </summary>
        private void ClearCurve()
        {
            CurveModel.Series.Clear();
            CurveModel.Title = string.Empty;
            if (CurveModel.Axes.Count > 1)
            {
                CurveModel.Axes[0].Title = string.Empty;
                CurveModel.Axes[1].Title = string.Empty;
            }

            CurveModel.ResetAllAxes();
            CurveModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Runs from OnNavigatedTo after the base navigation, so it reads SelectedSpectralData as
        /// the base left it. It returns early with no selection or fewer than two axes.
        /// </summary>
        private void SetupCurve()
        {
            if (SelectedSpectralData == null || CurveModel.Axes.Count <= 1)
            {
                return;
            }

            if (SelectedMethod == null)
            {
                var methodData = new CustomMethodData
                {
                    Method = new DataStorage.SharedObjects.CustomMethodParametersInfo
                    {
                        FormulaList = new System.Collections.Generic.List<DataStorage.SharedObjects.EquationInfo>(),
                        StandardList = new System.Collections.Generic.List<DataStorage.SharedObjects.StandardInfo>()
                    }
                };

                // Load equation related
                if (SelectedSpectralData != null)
                {
                    // The method parameters stored with the selected measurement replace the empty
                    // formula and standard lists built above.
                    methodData.Method = SelectedSpectralData.MethodParametersInfo;
                }

                SelectedMethod = methodData;
            }

            if (SelectedMethod == null) return;

            // The X axis shows the analysis equation's name if there is one, and otherwise
            // absorbance at the wavelength; a wavelength of 540 gives "A(540)". The Y axis shows
            // the result name followed by its units text in parentheses.
            CurveModel.Axes[0].Title = SelectedMethod.Method.AnalysisEquation != null
                ? SelectedMethod.Method.AnalysisEquation.EquationName
                : $"A({SelectedMethod.Method.AnalysisWavelength})";

            CurveModel.Axes[1].Title
                = $"{SelectedMethod.Method.ResultName} ({CustomUtility.GetCustomMethodUnitsEnumString(SelectedMethod.Method.ResultUnits)})";
        }

        #endregion

        #region Overrides of ViewModelBase

        /// <summary>
        /// Display popup dialog asking user to clean and put the next sample
        /// </summary>
        protected override void DisplayPopupAfterMeasure(MeasurementTO measurementTo, bool isAfterBlank)
        {
            // The cuvette variant of the message is used when the global setting is on. The next
            // sample's name is formatted into the chosen message, with the generic sample word
            // used when that name is empty.
            var message = Strings.CleanAndSampleCustomMsgStr;
            if (GlobalSettings.UseCuvette)
            {
                message = Strings.CleanAndSampleCustomMsgStrForCuvette;
            }

            var sampleName = HeaderViewModel.NextSampleName;
            sampleName = string.IsNullOrEmpty(sampleName) ? Strings.strSample : sampleName;
            // The returned dialog call is not awaited, so this method returns before the user
            // responds.
            DialogService.ShowCleanAndSampleDialogAsync(Strings.PrepareInstrumentTitleStr, string.Format(message, sampleName));
        }

        /// <summary>
        /// Called before the navigation to the view represented by this
        /// ViewModel occurs.
        /// </summary>
        /// <param name="continuationCallback">The callback to indicate
        /// you want the navigation to continue.</param>
        public override void ConfirmNavigationRequest(
           NavigationContext navigationContext,
           Action<bool> continuationCallback)
        {
            // Allow navigation to occur.
            continuationCallback.Invoke(true);
        }

        /// <summary>
        /// Acts only when the app processor is a CustomsHistoryProcessor that has a first sample.
        /// It appends that sample's method column names without clearing, and ResetWhenExit is what
        /// empties the list.
        /// </summary>
        public override void UpdateExperimentWithHistoryData(System.Collections.Generic.List<MeasurementTO> measurementTos)
        {
            if (!(AppProcessor is CustomsHistoryProcessor customsHistoryProcessor))
            {
                Logger.LogError("Can not convert app processor to customs history processor.");
                return;
            }

            if (customsHistoryProcessor.FirstSampleSpectralData == null)
            {
                return;
            }

            var methodData = new CustomMethodData { Method = customsHistoryProcessor.FirstSampleSpectralData.MethodParametersInfo };
            // The append runs on the UI thread because the collection raises change notifications
            // as it is modified.
            Core.Infrastructure.Extensions.RunOnUI(() => { DynamicColumnNames.AddRange(methodData.DynamicColumnNames); });
        }

        #endregion

        /// <summary>
        /// Resets tabs, columns and the method on every exit, but only clears the chart when it was shown.
        /// </summary>
        protected override void ResetWhenExit()
        {
            DynamicColumnNames.Clear();
            TabSelected = 0;
            SelectedMethod = null;

            if (!ShowCurvePlotView)
            {
                return;
            }

            ClearCurve();
            ShowCurvePlotView = false;
        }

        /// <summary>
        /// Called when the implementer has navigated to this object's path.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Both parameters may be present. The loaded experiment is handled second, so its
            // application types and the hidden remeasure button win.
            if (navigationContext.Parameters.TryGetValue("SelectedMethod", out object selMethod)
                        && selMethod != null)
            {
                SelectedMethod = selMethod as CustomMethodData;
                // Returning here also skips base.OnNavigatedTo and SetupCurve.
                if (SelectedMethod?.Method == null)
                {
                    Logger.LogError("The selected method does not contains any info");
                    return;
                }

                ShowCurvePlotView = SelectedMethod.Method.IsStandardCurveMethod;
                ApplicationType = SelectedMethod.Method.IsStandardCurveMethod
                    ? "CustomMethodWithStandards"
                    : "CustomMethodWithFormula";
                // Remeasuring is offered only for standard-curve methods that are run live, not
                // for those opened from history.
                IsRemeasureVisible = SelectedMethod.Method.IsStandardCurveMethod && !IsFromHistory;
            }

            if (navigationContext.Parameters.TryGetValue("LoadedExperiment", out Experiment exp)
                   && exp != null)
            {
                ApplicationMajorType = exp.ApplicationType;
                ApplicationType = exp.ApplicationSubType;
                // This only ever turns the curve on; for other subtypes, the value left by the
                // selected method or an earlier visit stays.
                if (exp.ApplicationSubType == "CustomMethodWithStandards")
                {
                    ShowCurvePlotView = true;
                }

                IsRemeasureVisible = false;
            }

            // SetupCurve runs after the base navigation and only when the curve view is on.
            base.OnNavigatedTo(navigationContext);

            if (ShowCurvePlotView)
            {
                SetupCurve();
            }
        }
    }
}
