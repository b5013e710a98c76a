using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// One finished measurement as the measure engine reports and the data engine stores it.
    /// </summary>
    public class MeasurementTO
    {
        public Guid Id { get; set; }

        public Guid ExperimentId { get; set; }

        public string SampleName { get; set; }

        public bool IsBlank { get; set; }

        public bool IsStandard { get; set; }

        public bool IsSample { get; set; }

        public int StandardIndex { get; set; }

        public int LastCalibrationIndex { get; set; }

        public CustomMethodParametersInfo MethodParametersInfo { get; set; }

        /// <summary>
        /// The quantitative results, under the keys of QuantResultKeys.
        /// </summary>
        public Dictionary<string, object> QuantResults { get; set; }

        public double[] Wavelengths { get; set; }

        public double[] Absorbances { get; set; }
    }
}
