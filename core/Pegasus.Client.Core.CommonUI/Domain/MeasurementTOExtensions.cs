/*
 * Converts a MeasurementTO into a CustomSpectralData table row. It copies the fields, turns three
 * stored quant results into text and computes the row values by measurement kind. Numbers are read
 * through the tolerant QuantResultReader, so a missing key or null results give empty text instead
 * of an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pegasus.Client.Core.Domain.MeasurementValidation.Extensions;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    /// <summary>
    /// Turns stored or received measurements into table rows.
    /// </summary>
    public static class MeasurementTOExtensions
    {
        /// <summary>
        /// Builds the row of a custom-method measurement: identity, kind, standard indexes, method,
        /// stored quant results, spectrum, the R²/absorbance/X texts and the row values computed from
        /// the stored results (samples: GetSampleAnalysisResult; standards: GetStandardAnalysisResult;
        /// blanks: none). Index is left 0.
        /// </summary>
        public static CustomSpectralData ToCustomSpectralData(this MeasurementTO measurementTo)
        {
            if (measurementTo == null)
            {
                // Only the measurement is required; its QuantResults may be null.
                throw new ArgumentNullException(nameof(measurementTo));
            }

            var quantResults = measurementTo.QuantResults;
            var data = new CustomSpectralData
            {
                Id = measurementTo.Id,
                SampleName = measurementTo.SampleName,
                IsBlank = measurementTo.IsBlank,
                IsStandard = measurementTo.IsStandard,
                IsSample = measurementTo.IsSample,
                StandardIndex = measurementTo.StandardIndex,
                LastCalibrationIndex = measurementTo.LastCalibrationIndex,
                MethodParametersInfo = measurementTo.MethodParametersInfo,
                QuantResultList = quantResults,
                Wavelengths = measurementTo.Wavelengths,
                Absorbances = measurementTo.Absorbances,
                R2 = FormatValue(quantResults, QuantResultKeys.R2, "F4"),
                Absorbance = FormatValue(quantResults, QuantResultKeys.Absorbance, "F3"),
                XVariable = FormatValue(quantResults, QuantResultKeys.XVariable, "F3")
            };

            var values = new List<object>();
            // Blanks and measurements without stored results keep an empty value list.
            if (!data.IsBlank && quantResults != null)
            {
                // Sample is tested first, so a measurement flagged as both sample and standard
                // takes the sample path.
                if (data.IsSample)
                {
                    // A throwaway CustomMethodData carries the method, and the existing list is
                    // passed in; whatever the call adds becomes the row's values.
                    new CustomMethodData { Method = data.MethodParametersInfo }.GetSampleAnalysisResult(quantResults, values);
                }
                else if (data.IsStandard)
                {
                    // The standard path replaces the list with the returned one, and both out
                    // values are discarded.
                    values = data.GetStandardAnalysisResult(quantResults, out _, out _);
                }
            }

            data.QuantResultValues = values;
            return data;
        }

        private static string FormatValue(Dictionary<string, object> quantResults, string key, string format)
        {
            // Formats in the current culture: an R² of 0.99876 with "F4" gives "0.9988", or
            // "0,9988" where a comma is the decimal separator. A stored text "0.5" with "F3" gives
            // "0.500".
            return quantResults.TryGetDouble(key, out double value)
                ? value.ToString(format, CultureInfo.CurrentCulture)
                : string.Empty;
        }
    }
}
