using Pegasus.Common.Contracts.DataEngine;

namespace Pegasus.Client.Core.ViewObjects.ControlViewObjects.ExperimentTree
{
    /// <summary>
    /// A stored experiment as the experiment list shows it.
    /// </summary>
    public class ExperimentTreeNode
    {
        public ExperimentTreeNode(Experiment experiment)
        {
            Experiment = experiment;
        }

        public Experiment Experiment { get; }

        public string DisplayName => $"{Experiment.Name} ({Experiment.CreationDate:g})";
    }
}
