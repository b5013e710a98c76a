using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.Domain.MeasurementValidation.Extensions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.MeasureEngine;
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

        /// <summary>
        /// Returns a standard row's values in DynamicColumnNames order: [0] the X, [1] this
        /// standard's known concentration, then the formula values. The out lists hold the curve
        /// points of all standards measured so far, in standard order (StandardConcentrations and
        /// StandardAbsorbances); they are empty, never null, when missing.
        /// </summary>
        public List<object> GetStandardAnalysisResult(Dictionary<string, object> quantResults, out List<double> concentrations, out List<double> absorbances)
        {
            concentrations = quantResults.GetDoubleList(QuantResultKeys.StandardConcentrations);
            absorbances = quantResults.GetDoubleList(QuantResultKeys.StandardAbsorbances);

            var values = new List<object>();
            if (quantResults == null)
            {
                return values;
            }

            new CustomMethodData { Method = MethodParametersInfo }.GetSampleAnalysisResult(quantResults, values);

            if (values[0] is string && StandardIndex >= 0 && StandardIndex < absorbances.Count)
            {
                values[0] = absorbances[StandardIndex];
            }

            var standards = MethodParametersInfo?.StandardList;
            if (StandardIndex >= 0 && StandardIndex < concentrations.Count)
            {
                values[1] = concentrations[StandardIndex];
            }
            else if (standards != null && StandardIndex >= 0 && StandardIndex < standards.Count && standards[StandardIndex] != null)
            {
                QuantResultReader.TryReadDouble(standards[StandardIndex].StandardConcentration, out double known);
                values[1] = known;
            }

            return values;
        }
    }
}
