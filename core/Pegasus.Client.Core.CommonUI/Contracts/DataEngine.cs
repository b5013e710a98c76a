using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Client.Core.Domain.MeasurementValidation.Extensions;
using Pegasus.Common.Contracts.MeasureEngine;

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

        /// <summary>
        /// Headers of the dynamic result columns, in the order of the row values: [0] the curve's X
        /// (the analysis equation's name, or "A(λ)"), [1] "ResultName (units)", then "Name (Units)"
        /// per formula in FormulaList order ("Name" when the formula has no units). Empty without a method.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> DynamicColumnNames
        {
            get
            {
                var names = new List<string>();
                if (Method == null)
                {
                    return names;
                }

                names.Add(!string.IsNullOrEmpty(Method.AnalysisEquation?.EquationName)
                    ? Method.AnalysisEquation.EquationName
                    : $"A({Method.AnalysisWavelength})");
                names.Add($"{Method.ResultName} ({CustomUtility.GetCustomMethodUnitsEnumString(Method.ResultUnits)})");
                foreach (var formula in Method.FormulaList ?? new List<EquationInfo>())
                {
                    string name = formula?.EquationName ?? string.Empty;
                    names.Add(string.IsNullOrEmpty(formula?.Units) ? name : $"{name} ({formula.Units})");
                }

                return names;
            }
        }

        /// <summary>
        /// Fills quantValues (cleared first) with a sample's row values in DynamicColumnNames order:
        /// [0] the X (XVariable, else Absorbance), [1] the Result, then one value per formula from
        /// FormulaResults. Values are doubles; a missing value is an empty string so positions hold.
        /// Null results leave the list empty.
        /// </summary>
        public void GetSampleAnalysisResult(Dictionary<string, object> quantResults, List<object> quantValues)
        {
            if (quantValues == null)
            {
                return;
            }

            quantValues.Clear();
            if (quantResults == null)
            {
                return;
            }

            if (quantResults.TryGetDouble(QuantResultKeys.XVariable, out double x)
                || quantResults.TryGetDouble(QuantResultKeys.Absorbance, out x))
            {
                quantValues.Add(x);
            }
            else
            {
                quantValues.Add(string.Empty);
            }

            quantValues.Add(quantResults.TryGetDouble(QuantResultKeys.Result, out double result) ? (object)result : string.Empty);

            var formulaResults = quantResults.GetDoubleList(QuantResultKeys.FormulaResults);
            int formulaCount = Method?.FormulaList?.Count ?? formulaResults.Count;
            for (int i = 0; i < formulaCount; i++)
            {
                quantValues.Add(i < formulaResults.Count ? (object)formulaResults[i] : string.Empty);
            }
        }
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
