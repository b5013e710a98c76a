using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// A stored custom method with its audit metadata and tags.
    /// </summary>
    public class CustomMethodData
    {
        public CustomMethodParametersInfo Method { get; set; }

        public string Author { get; set; }

        public DateTime CreationDate { get; set; }

        public List<string> Tags { get; set; } = new List<string>();
    }

    /// <summary>
    /// A stored run: its application type ("Customs"), sub-type (the method kind) and measurements.
    /// </summary>
    public class Experiment
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ApplicationType { get; set; }

        public string ApplicationSubType { get; set; }

        public DateTime CreationDate { get; set; }
    }

    /// <summary>
    /// Client of the data engine. Custom-method requests are answered by events
    /// (ICustomMethodQueryEvent, IAddOrUpdateCustomMethodEvent); experiments are read directly.
    /// </summary>
    public interface IDataEngineClient
    {
        /// <summary>
        /// Whether the data service answers.
        /// </summary>
        bool IsServiceRunning();

        void QueryCustomMethods();

        void AddOrUpdateCustomMethod(CustomMethodData data);

        void DeleteCustomMethod(CustomMethodData data);

        List<Experiment> GetExperiments();

        List<MeasurementTO> GetMeasurements(Guid experimentId);

        /// <summary>
        /// Stores a finished measurement as part of an experiment, storing the experiment first
        /// when it is new.
        /// </summary>
        void AddMeasurement(Experiment experiment, MeasurementTO measurement);
    }
}
