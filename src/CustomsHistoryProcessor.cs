/*
 * Loads a stored custom-method experiment and draws its calibration curve into the run view
 * model's chart. Each stored measurement becomes one custom spectral data item. Once the data is
 * loaded, one standard is chosen to read the curve from, and every standard's values are rewritten
 * to an absorbance and result pair. The curve line, standard points and sample points are then
 * plotted. SetupViewModel must run before the data loads, because CurveModel is read through the
 * cached CustomRunViewModel. Navigation sets the application type from the selected experiment and
 * shows the curve only for the standards subtype.
 */
namespace Pegasus.Client.Modules.CustomMethod
{
    using System.Collections.Generic;
    using System.Linq;
    using CommonServiceLocator;
    using Prism.Events;
    using Prism.Regions;
    using Prism.Services.Dialogs;
    using Core.Messaging;
    using Core.ViewObjects;
    using Core.Domain.DataExtraction;
    using Core.CommonUI.PlotHelper;
    using Common.Contracts.DataEngine;
    using Core.ViewObjects.DataExtensions;
    using Common.Contracts.Instrument.TransferObjects;
    using OxyPlot;
    using Pegasus.Client.Modules.AppBase;

    internal class CustomsHistoryProcessor : AppHistoryProcessorBase<CustomSpectralData, ViewModelBase<CustomSpectralData>>
    {
        #region Fields

        /// <summary>
        /// Typed reference to the run view model, cached by SetupViewModel.
        /// </summary>
        private CustomRunViewModel _customRunViewModel;

        #endregion

        #region Properties

        protected CustomRunViewModel CustomRunViewModel { get => _customRunViewModel; set => _customRunViewModel = value; }

        protected PlotModel CurveModel => CustomRunViewModel.CurveModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves every dependency from the global service locator and passes it on to the main
        /// constructor.
        /// </summary>
        public CustomsHistoryProcessor()
            : this(ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                ServiceLocator.Current.GetInstance<IRegionManager>(),
                ServiceLocator.Current.GetInstance<IEventAggregator>(),
                ServiceLocator.Current.GetInstance<IDialogService>(),
                ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public CustomsHistoryProcessor(IMeasureEngineClient measureEngineClient,
                             IRegionManager regionManager,
                             IEventAggregator eventAggregator,
                             IDialogService dialogService,
                             IDataEngineClient dataEngineClient,
                             ISignatureEngineClient signatureEngineClient)
            : base(
                measureEngineClient,
                regionManager,
                eventAggregator,
                dialogService,
                dataEngineClient,
                signatureEngineClient)
        {
        }

        #endregion

        /// <summary>
        /// The base stores the view model first. The cast happens only while no reference is
        /// cached, so later calls keep the first one, and a view model that is not a
        /// CustomRunViewModel leaves it null for the next call to retry.
        /// </summary>
        public override void SetupViewModel<T1>(ViewModelBase<T1> viewModel)
        {
            base.SetupViewModel(viewModel);
            if (CustomRunViewModel != null)
            {
                return;
            }

            CustomRunViewModel = ViewModel as CustomRunViewModel;
        }

        protected override List<CustomSpectralData> GetSpectralDataList()
        {
            // Yields one item per stored measurement, in the same order.
            return MeasurementTOs.Select(measurementTo => measurementTo.ToCustomSpectralData()).ToList();
        }

        protected override void UpdatePlotViewsOnDataLoaded()
        {
            base.UpdatePlotViewsOnDataLoaded();

            // The curve is shown only when at least one standard exists; without one the method
            // returns and no sample points are drawn either.
            CustomRunViewModel.ShowCurvePlotView = CustomRunViewModel.SpectralDataList.Any(i => i.IsStandard);
            if (!CustomRunViewModel.ShowCurvePlotView)
            {
                return;
            }

            // Sorted by index, so Last() below is the standard with the highest index.
            var standards = CustomRunViewModel.SpectralDataList.Where(x => x.IsStandard).OrderBy(x => x.StandardIndex).ToList();

            // Without samples the curve is read from the last standard, which holds them all.
            var calibrationIndex = standards.Last().StandardIndex;
            if (CustomRunViewModel.SpectralDataList.Any(x => x.IsSample))
            {
                // The standard to read the curve from is chosen by the first sample's last
                // calibration index, with negative values treated as 0; where that standard was
                // deleted, the last one is read.
                calibrationIndex = CustomRunViewModel.SpectralDataList.First(x => x.IsSample).LastCalibrationIndex;
                if (calibrationIndex < 0)
                {
                    calibrationIndex = 0;
                }
            }

            // For example, with standards 0, 1 and 2 and a first sample whose last calibration
            // index is 1, standard 1 is read; had standard 1 been deleted, standard 2 would be
            // read.
            var calibrationStandard = standards.FirstOrDefault(x => x.StandardIndex == calibrationIndex) ?? standards.Last();
            // Gives the analysis result along with matching lists of absorbances and results. If
            // either the result or one of the lists is empty, nothing is plotted.
            var result = calibrationStandard.GetStandardAnalysisResult(calibrationStandard.QuantResultList, out List<double> customResultDataList, out List<double> absDataList);
            if (result.Count == 0)
                return;

            if (absDataList.Count == 0 || customResultDataList.Count == 0)
            {
                return;
            }

            // Each standard's values are replaced with [absorbance, result] at its standard index, so
            // the two returned lists need an entry for every standard index.
            for (var i = 0; i < standards.Count; i++)
            {
                // Clearing first makes the pair replace the old values rather than add to them. A
                // standard with index 2 gets [absDataList[2], customResultDataList[2]].
                standards[i].QuantResultValues.Clear();
                standards[i].QuantResultValues.Add(absDataList[standards[i].StandardIndex]);
                standards[i].QuantResultValues.Add(customResultDataList[standards[i].StandardIndex]);
            }

            // The curve line comes from the chosen standard's results and the first sample's
            // method parameters, and the scatter points come from every standard's pair.
            EquationHelper.AddStandardVectorData(CurveModel, calibrationStandard.QuantResultList, FirstSampleSpectralData.MethodParametersInfo);
            EquationHelper.AddStandardScatterPoints(CurveModel, customResultDataList, absDataList);

            var datas = new List<object>();

            var samples = ViewModel.SpectralDataList.Where(x => x.IsSample).ToList();
            foreach (var spectralData in samples)
            {
                // One list is reused, so it is cleared for each sample.
                datas.Clear();
                datas.AddRange(spectralData.QuantResultValues);
                // Sample values are read as an X, Y pair.
                if (datas.Count > 1 && double.TryParse(datas[0].ToString(), out var sampleX) && double.TryParse(datas[1].ToString(), out var sampleY))
                {
                    // Only samples with a positive X are plotted; an X of 0 or less is skipped.
                    if (sampleX > 0)
                    {
                        EquationHelper.AddSampleScatterPoints(CurveModel, sampleX, sampleY);
                    }
                }
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            // After cleanup, UpdateExperimentWithHistoryData in the run view model finds no first
            // sample and adds no columns until one is set again.
            FirstSampleSpectralData = null;
        }

        /// <summary>
        /// Called when the navigation has occurred and this implementer is the
        /// most recently active view associated with the region.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The run view model takes its application type from the experiment's subtype, and the
            // curve is shown only for "CustomMethodWithStandards".
            ViewModel.ApplicationType = SelectedExperiment.ApplicationSubType;
            CustomRunViewModel.ShowCurvePlotView = ViewModel.ApplicationType ==
                                                   "CustomMethodWithStandards";
        }
    }
}
