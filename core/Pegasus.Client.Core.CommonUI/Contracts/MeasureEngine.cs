using System;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.Instrument;

namespace Pegasus.Common.Contracts.MeasureEngine
{
    /// <summary>
    /// A custom-method sample or standard measurement request.
    /// </summary>
    public class CustomMethodSettings
    {
        public CustomMethodParametersInfo MethodParamInfo { get; set; }

        public MeasurementLocation BeamPath { get; set; }

        public int CuvettePathLength { get; set; }

        public bool IsStandardMethod { get; set; }

        public DateTime MethodCreateDate { get; set; }

        public string MethodCreator { get; set; }

        public bool IsReCollectStandard { get; set; }

        public bool IsStandard { get; set; }

        public int CurrentLoadStandardId { get; set; }

        public bool IsSample { get; set; }

        public int LastCalibrationIndex { get; set; }
    }

    /// <summary>
    /// Keys of a measurement's quantitative results.
    /// </summary>
    public static class QuantResultKeys
    {
        /// <summary>The curve's X of the measurement: the corrected analysis absorbance or the analysis equation's value (double).</summary>
        public const string XVariable = "XVariable";

        /// <summary>The corrected absorbance at the analysis wavelength (double).</summary>
        public const string Absorbance = "Absorbance";

        /// <summary>The result in the method's result units (double).</summary>
        public const string Result = "Result";

        /// <summary>The values of the method's formulas, in FormulaList order (list of double).</summary>
        public const string FormulaResults = "FormulaResults";

        /// <summary>Whether the standard curve so far is valid (bool).</summary>
        public const string QuantMethodState = "QuantMethodState";

        /// <summary>Coefficients c0, c1, ... of the fitted curve, Y = c0 + c1 X + ... (list of double).</summary>
        public const string CurveCoefficients = "CurveCoefficients";

        /// <summary>R² of the fitted curve (double).</summary>
        public const string R2 = "R2";

        /// <summary>Known concentrations of the standards measured so far, in standard order (list of double).</summary>
        public const string StandardConcentrations = "StandardConcentrations";

        /// <summary>X values of the standards measured so far, in standard order (list of double).</summary>
        public const string StandardAbsorbances = "StandardAbsorbances";
    }
}
