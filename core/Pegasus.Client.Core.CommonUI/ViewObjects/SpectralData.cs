using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;
using Prism.Mvvm;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// One measured row of a run: its name and spectrum.
    /// </summary>
    public class SpectralData : BindableBase
    {
        /// <summary>
        /// Id of the measurement the row was made from.
        /// </summary>
        public Guid Id { get; set; }

        public int Index { get; set; }

        public string SampleName { get; set; }

        public DateTime MeasuredAt { get; set; }

        public double[] Wavelengths { get; set; }

        public double[] Absorbances { get; set; }
    }

    /// <summary>
    /// One row of a custom-method run: a blank, a standard or a sample with its result values.
    /// </summary>
    public class CustomSpectralData : SpectralData
    {
        private List<object> _quantResultValues = new List<object>();

        public bool IsBlank { get; set; }

        public bool IsStandard { get; set; }

        public bool IsSample { get; set; }

        public int StandardIndex { get; set; }

        public int LastCalibrationIndex { get; set; }

        public CustomMethodParametersInfo MethodParametersInfo { get; set; }

        /// <summary>
        /// The stored quantitative results of the measurement.
        /// </summary>
        public Dictionary<string, object> QuantResultList { get; set; }

        /// <summary>
        /// The table values, in the order of the dynamic columns.
        /// </summary>
        public List<object> QuantResultValues
        {
            get => _quantResultValues;
            set => SetProperty(ref _quantResultValues, value);
        }

        public string R2 { get; set; }

        public string Absorbance { get; set; }

        public string XVariable { get; set; }
    }
}
