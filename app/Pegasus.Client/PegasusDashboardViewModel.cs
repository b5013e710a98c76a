/*
 * Backs the start screen. Each time the screen is navigated to, it reloads the stored experiments
 * from the data engine client into Experiments and selects the first one. OpenCommand is enabled
 * only while an experiment is selected, and it navigates "ContentRegion" to "CustomRunView" with
 * that experiment. CustomMethodsCommand navigates to "CustomSetup".
 */
using System.Collections.ObjectModel;
using System.Linq;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects.ControlViewObjects.ExperimentTree;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client
{
    /// <summary>
    /// The start screen: the way to the custom methods, and the stored experiments to open.
    /// </summary>
    public class PegasusDashboardViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IDataEngineClient _dataEngineClient;
        private ExperimentTreeNode _selectedExperiment;

        public PegasusDashboardViewModel(IRegionManager regionManager, IDataEngineClient dataEngineClient)
        {
            _regionManager = regionManager;
            _dataEngineClient = dataEngineClient;
            CustomMethodsCommand = new DelegateCommand(() => _regionManager.RequestNavigate("ContentRegion", "CustomSetup", new NavigationParameters()));
            // The predicate is checked again whenever the SelectedExperiment setter raises
            // CanExecuteChanged.
            OpenCommand = new DelegateCommand(OpenExperiment, () => SelectedExperiment != null);
        }

        public ObservableCollection<ExperimentTreeNode> Experiments { get; } = new ObservableCollection<ExperimentTreeNode>();

        public ExperimentTreeNode SelectedExperiment
        {
            get => _selectedExperiment;
            set
            {
                SetProperty(ref _selectedExperiment, value);
                // Without this call, bound controls keep the enabled state from before the
                // selection changed.
                OpenCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand CustomMethodsCommand { get; }

        public DelegateCommand OpenCommand { get; }

        private void OpenExperiment()
        {
            // The experiment is passed under the "LoadedExperiment" key.
            _regionManager.RequestNavigate("ContentRegion", "CustomRunView",
                new NavigationParameters { { "LoadedExperiment", SelectedExperiment.Experiment } });
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The dashboard instance is reused, so clearing first keeps repeated visits from
            // duplicating entries.
            Experiments.Clear();
            foreach (var experiment in _dataEngineClient.GetExperiments())
            {
                Experiments.Add(new ExperimentTreeNode(experiment));
            }

            // This is null when there are no experiments, which leaves Open disabled.
            SelectedExperiment = Experiments.FirstOrDefault();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes the region reuse this instance for every request to the view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
