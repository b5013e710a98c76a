using Pegasus.Client.Core.ViewObjects;
using Prism.Regions;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// The processor behind a run view model: a measure processor for a live run or a history
    /// processor for a stored experiment.
    /// </summary>
    public interface IAppProcessor
    {
        /// <summary>
        /// Binds the processor to the view model it works for.
        /// </summary>
        void SetupViewModel<T1>(ViewModelBase<T1> viewModel) where T1 : SpectralData;

        /// <summary>
        /// Starts the processor's work for the navigation.
        /// </summary>
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// Ends the processor's work and clears what it loaded.
        /// </summary>
        void CleanUp();

        /// <summary>
        /// Starts a blank measurement; false when refused.
        /// </summary>
        bool SendBlankMeasureCommand();

        /// <summary>
        /// Starts a sample (or standard) measurement; false when refused.
        /// </summary>
        bool SendSampleMeasureCommand();

        /// <summary>
        /// Removes the view model's selected rows.
        /// </summary>
        void DeleteSelectedSamples();

        /// <summary>
        /// True while a measurement sent by the processor has not arrived.
        /// </summary>
        bool IsMeasuring { get; }
    }
}
