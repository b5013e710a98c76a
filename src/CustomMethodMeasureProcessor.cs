/*
 * Base measurement processor for custom methods, built on the generic app processor for
 * CustomSpectralData rows and CustomRunViewModel. A blank run is sent with the selected method's
 * wavelength range, the header beam location and the configured pathlength, and the blanking
 * dialog is then shown. Each returned measurement becomes one spectral row. Non-blank rows get
 * their result values from QuantResults: sample rows through the selected method, and standard
 * rows through the row itself, which also refills ConcentrationList and AbsorbanceList for curve
 * plotting in subclasses. On navigation the header and view model are set up from the selected
 * method, and the application type follows whether it is a standard-curve method.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Modules.AppBase.Regions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Subclasses supply the sample command; blank sending, row building and navigation setup are
    /// shared here.
    /// </summary>
    internal abstract class CustomMethodMeasureProcessor : AppMeasureProcessorBase<CustomSpectralData, CustomRunViewModel>
    {
        #region Constructors

        public CustomMethodMeasureProcessor(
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

        protected CustomMethodData SelectedMethod => ConcreteViewModel.SelectedMethod;

        protected PlotModel CurveModel => ConcreteViewModel.CurveModel;

        /// <summary>
        /// Assigned only as an out argument when a standard row is processed, so it stays null
        /// until the first standard result arrives.
        /// </summary>
        protected List<double> ConcentrationList;

        /// <summary>
        /// Filled together with ConcentrationList by the same call, so the two lists describe the
        /// same standards.
        /// </summary>
        protected List<double> AbsorbanceList;

        #endregion

        #region Methods

        public override bool SendBlankMeasureCommand()
        {
            // If the base check fails, no blank request is sent and no dialog is shown.
            if (!base.SendBlankMeasureCommand())
            {
                return false;
            }

            // The method's wavelength bounds are converted to whole numbers because the blank
            // request takes int values.
            int startWavelength = Convert.ToInt32(SelectedMethod.Method.MeasurementStartWavelength);
            int endWavelength = Convert.ToInt32(SelectedMethod.Method.MeasurementEndWavelength);

            MeasureEngineClient.StartCustomMethodBlankMeasurement(
                HeaderViewModel.Location, 
                (int)ConfigurationData.PathlengthChoice, 
                startWavelength, 
                endWavelength, 
                SelectedMethod.Method.IsStandardCurveMethod);

            // The dialog task is not awaited, so true is returned as soon as the dialog has been
            // started.
            DialogService.ShowBlankingDialogAsync();

            return true;
        }

        protected override List<CustomSpectralData> GetSpectralDataList(MeasurementTO measurementTo)
        {
            // The base works with lists, but one transfer object always yields exactly one row
            // here.
            var spectralDataList = new List<CustomSpectralData> { measurementTo.ToCustomSpectralData() };
            
            CustomSpectralData spectralData = spectralDataList.First();
            if (!spectralData.IsBlank)
            {
                // Blank rows keep whatever result values the conversion gave them, since there is
                // nothing to quantify.
                spectralData.QuantResultValues = GetQuantValueList(QuantResults, spectralData);
            }

            return spectralDataList;
        }

        private List<object> GetQuantValueList(Dictionary<string, object> quantResults, CustomSpectralData customSpectralData)
        {
            var quantValues = new List<object>();
            // With no quant results an empty list is returned, so callers never receive null.
            if (quantResults == null)
            {
                return quantValues;
            }

            if (customSpectralData.IsSample)
            {
                // For samples the method fills the list passed in, while for standards the list is
                // replaced by the returned one and the curve lists are overwritten; rows that are
                // neither get an empty list.
                SelectedMethod.GetSampleAnalysisResult(quantResults, quantValues);
            }
            else if (customSpectralData.IsStandard)
            {
                quantValues = customSpectralData.GetStandardAnalysisResult(quantResults, out ConcentrationList, out AbsorbanceList);
            }

            return quantValues;
        }


        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Without a selected method only the base navigation runs, leaving header and columns
            // unchanged.
            if (SelectedMethod == null)
            {
                return;
            }

            HeaderViewModel.ExperimentName = SelectedMethod?.Method.MethodName;
            ConcreteViewModel.DynamicColumnNames = new ObservableCollection<string>(SelectedMethod.DynamicColumnNames);
            ConcreteViewModel.ShowCurvePlotView = SelectedMethod.Method.IsStandardCurveMethod;

            // Standard-curve methods use the standards application type, and all others use the
            // formula type.
            ViewModel.ApplicationType = SelectedMethod.Method.IsStandardCurveMethod
                ? ApplicationType.CustomMethodWithStandards
                : ApplicationType.CustomMethodWithFormula;
        }

        #endregion
        //end class
    }
}
