// Stand-in for the measure engine (not available here): the quant results of one spectrum under a
// custom method (corrections, analysis absorbance or equation, formulas, factor or extinction
// coefficient with unit conversion).
using System;
using System.Collections.Generic;
using System.Linq;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// The values computed from one measured spectrum and the method.
    /// </summary>
    internal class QuantCalculation
    {
        private readonly CustomMethodParametersInfo _method;
        private readonly double[] _wavelengths;
        private readonly double _pathLengthCm;

        /// <summary>
        /// Applies the method's baseline correction to the spectrum and computes X, the analysis
        /// absorbance and the formula values.
        /// </summary>
        public QuantCalculation(CustomMethodParametersInfo method, double[] wavelengths, double[] absorbances, double pathLengthCm)
        {
            _method = method;
            _wavelengths = wavelengths;
            _pathLengthCm = pathLengthCm;
            Absorbances = absorbances.ToArray();

            if (method.BaselineCorrection)
            {
                // A baseline wavelength outside the spectrum (an invalid method) leaves it uncorrected.
                double baseline = AbsorbanceAt(method.BaselineWavelength);
                if (!double.IsNaN(baseline))
                {
                    Absorbances = Absorbances.Select(a => a - baseline).ToArray();
                }
            }

            AnalysisAbsorbance = CorrectedAnalysisAbsorbance();
            X = method.IsStandardCurveMethod && !method.AnalysisWavelengthSelected
                ? Evaluate(method.AnalysisEquation?.Equation)
                : AnalysisAbsorbance;
            FormulaResults = (method.FormulaList ?? new List<EquationInfo>()).Select(f => Evaluate(f?.Equation)).ToList();
        }

        /// <summary>
        /// The spectrum after the baseline correction.
        /// </summary>
        public double[] Absorbances { get; }

        /// <summary>
        /// The absorbance at the analysis wavelength after the analysis correction.
        /// </summary>
        public double AnalysisAbsorbance { get; }

        /// <summary>
        /// The curve's X: the analysis absorbance, or the analysis equation's value.
        /// </summary>
        public double X { get; }

        /// <summary>
        /// The values of the method's formulas in FormulaList order (NaN where one fails).
        /// </summary>
        public List<double> FormulaResults { get; }

        /// <summary>
        /// The (baseline-corrected) absorbance at a wavelength; NaN outside the spectrum.
        /// </summary>
        public double AbsorbanceAt(double wavelength)
        {
            return SimulatedSpectrophotometer.AbsorbanceAt(_wavelengths, Absorbances, wavelength);
        }

        /// <summary>
        /// XVariable, Absorbance and FormulaResults.
        /// </summary>
        public Dictionary<string, object> CommonResults()
        {
            return new Dictionary<string, object>
            {
                { QuantResultKeys.XVariable, X },
                { QuantResultKeys.Absorbance, AnalysisAbsorbance },
                { QuantResultKeys.FormulaResults, FormulaResults.ToList() }
            };
        }

        /// <summary>
        /// The result of a formula method in its ResultUnits: X × UserFactor / path (cm) in the
        /// factor's units, or X / (ExtCoeff × path (cm)) in the coefficient's units, converted.
        /// </summary>
        public double FormulaMethodResult()
        {
            double concentration;
            CustomMethodUnitsEnum units;
            if (_method.UseExtCoeff)
            {
                concentration = _method.ExtCoeff != 0 ? X / (_method.ExtCoeff * _pathLengthCm) : double.NaN;
                units = _method.ExtCoeffUnits;
            }
            else
            {
                concentration = X * _method.UserFactor / _pathLengthCm;
                units = _method.UserFactorUnits;
            }

            return UnitConversion.Convert(concentration, units, _method.ResultUnits, _method.MolecularWeight);
        }

        private double CorrectedAnalysisAbsorbance()
        {
            double absorbance = AbsorbanceAt(_method.AnalysisWavelength);
            switch (_method.AnalysisCorrection)
            {
                case AnalysisCorrectionEnum.SinglePoint:
                    return absorbance - AbsorbanceAt(_method.AnalysisCorrectionWavelengthSingle);
                case AnalysisCorrectionEnum.SlopingBaseline:
                    double one = _method.AnalysisCorrectionWavelengthOne;
                    double two = _method.AnalysisCorrectionWavelengthTwo;
                    double atOne = AbsorbanceAt(one);
                    double atTwo = AbsorbanceAt(two);
                    double line = two == one
                        ? atOne
                        : atOne + (atTwo - atOne) * (_method.AnalysisWavelength - one) / (two - one);
                    return absorbance - line;
                default:
                    return absorbance;
            }
        }

        /// <summary>
        /// An equation's value on this spectrum; NaN when it is empty or fails to evaluate.
        /// </summary>
        private double Evaluate(string equation)
        {
            if (string.IsNullOrWhiteSpace(equation))
            {
                return double.NaN;
            }

            try
            {
                return QuantEquationValidityChecker.Evaluate(equation, AbsorbanceAt, _pathLengthCm);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    }
}
