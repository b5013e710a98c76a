using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;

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
}
