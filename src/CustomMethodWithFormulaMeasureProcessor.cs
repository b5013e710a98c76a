/*
 * Processor for custom methods that quantify samples by formula, with no standard curve. The
 * parameterless constructor resolves the six engine and Prism services from the service locator
 * and chains to the injecting constructor. Each sample request packs the selected method, its
 * creation date and author, the header beam location and the configured pathlength into
 * CustomMethodSettings with IsStandardMethod set to false, and sends it under the header's next
 * sample name. Blank runs, result conversion and navigation setup all come from the shared
 * custom-method base.
 */
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CommonServiceLocator;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Client.Modules.CustomMethod
{
    class CustomMethodWithFormulaMeasureProcessor : CustomMethodMeasureProcessor
    {
        #region Constructors

        /// <summary>
        /// Used where the processor is created without injection; every dependency is taken from
        /// ServiceLocator.Current.
        /// </summary>
        public CustomMethodWithFormulaMeasureProcessor()
            : this(
                  ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                  ServiceLocator.Current.GetInstance<IRegionManager>(),
                  ServiceLocator.Current.GetInstance<IEventAggregator>(),
                  ServiceLocator.Current.GetInstance<IDialogService>(),
                  ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                  ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public CustomMethodWithFormulaMeasureProcessor(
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

        #region Methods

        /// <summary>
        /// No standard or calibration fields are set, because formula methods need no curve.
        /// </summary>
        public override bool SendSampleMeasureCommand()
        {
            var methodSettings = new CustomMethodSettings
            {
                MethodParamInfo = SelectedMethod.Method,
                BeamPath = HeaderViewModel.Location,
                CuvettePathLength = (int)ConfigurationData.PathlengthChoice,
                IsStandardMethod = false,
                MethodCreateDate = SelectedMethod.CreationDate,
                MethodCreator = SelectedMethod.Author
            };

            // The request is only started here, and true is returned without waiting for results.
            MeasureEngineClient.StartCustomMethodSampleMeasurement(methodSettings, HeaderViewModel.NextSampleName);

            return true;
        }

        #endregion
        //end class
    }
}
