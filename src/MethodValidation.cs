/*
 * Checks a custom measurement-method configuration against a fixed set of rules and builds a
 * tooltip that lists every rule it breaks, alongside small helpers that map enum values to
 * localized display strings. ValidateCustomMethod runs each check independently, appending one
 * indented dash line per failure, and calls the helpers for duplicate standards, equation syntax
 * through QuantEquationValidityChecker, IU compatibility and unit groups. The boolean result comes
 * only from whether anything was appended. Validation also rewrites one field of the method object
 * it is given, so callers should expect that object to change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DataStorage.SharedObjects;
using DataStorage.SharedObjects_S;
using Pegasus.Client.Core.CommonUI.PlotHelper;

namespace Pegasus.Client.Modules.CustomMethod
{
    public static class MethodValidation
    {
        /// <summary>
        /// Tags returned by GetUnitGroupType; only equality between the two values matters, because
        /// IsMolecularWeightRequired compares groups as strings.
        /// </summary>
        public static string UnitsWeightGroup = "WeightBasedUnits";
        public static string UnitsMolarityGroup = "MolarityBasedUnits";

        /// <summary>
        ///     Verify that a passed custom method configuration is valid.  Create tooltip describing results.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="methodValidTooltip">Tool Tip</param>
        /// <returns>Valid</returns>
        public static bool ValidateCustomMethod(CustomMethodParametersInfo method, out string methodValidTooltip)
        {
            // No check sets this to false directly; it is decided at the end from whether
            // methodValidTooltip is non-empty.
            bool valid = true;
            methodValidTooltip = "";

            // Checks do not return early, so the tooltip lists all failures; each message starts
            // with a line break and an indented dash.
            if (string.IsNullOrEmpty(method.MethodName))
            {
                methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.MethodNameEmptyWarning;
            }

            if (string.IsNullOrEmpty(method.ResultName))
            {
                methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.ResultNameEmptyWarning;
            }

            // Both bounds are inclusive: a start of 190 or an end of 850 passes.
            if (method.MeasurementStartWavelength < 190)
            {
                methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.MeasurementWaveRangeStartWaveWarning;
            }

            if (method.MeasurementEndWavelength > 850)
            {
                methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.MeasurementWaveRangeEndWaveWarning;
            }

            // Equal start and end values are rejected as well, so a range of 300 to 300 fails.
            if (method.MeasurementEndWavelength <= method.MeasurementStartWavelength)
            {
                methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.MeasurementWaveRangeWarning;
            }

            // For a standard-curve method with no analysis wavelength selected, the analysis
            // equation is validated instead of the analysis wavelength, which is then not
            // range-checked at all.
            if (method.IsStandardCurveMethod && !method.AnalysisWavelengthSelected)
            {
                if (method.AnalysisEquation != null)
                {
                    var formulaList = new List<EquationInfo> { method.AnalysisEquation };
                    // addNewLine is false so the checker's message follows the AdvancedEquation
                    // label on the same dash line.
                    string eqText = ValidateEquations(method.MeasurementStartWavelength, method.MeasurementEndWavelength, formulaList, false);
                    if (!string.IsNullOrEmpty(eqText))
                    {
                        methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.AdvancedEquation + " " + eqText;
                    }
                }

                // Covers both a missing equation object and an empty equation string;
                // ValidateEquations skips empty strings, so an empty equation gets only this
                // message and not a syntax error as well.
                if (method.AnalysisEquation == null || string.IsNullOrEmpty(method.AnalysisEquation.Equation))
                {
                    methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.AnalysisEquationNotDefined;
                }


            }
            else if (method.AnalysisWavelength < method.MeasurementStartWavelength ||
                     method.AnalysisWavelength > method.MeasurementEndWavelength)
            {
                // Reached by every non-standard-curve method and by standard-curve methods with a
                // selected analysis wavelength; the range is inclusive, e.g. 260 within 220 to 340
                // passes, and the offending wavelength is inserted into the message.
                methodValidTooltip += "\r\n  - " + string.Format(Core.Resources.Localization.Strings.AnalysisWaveOutOfRange, method.AnalysisWavelength);
            }

            // Factor-based methods need a positive value for whichever factor is active: the
            // extinction coefficient when UseExtCoeff is set, otherwise the user factor; zero
            // counts as unset.
            if (!method.IsStandardCurveMethod)
            {
                if (method.UseExtCoeff)
                {
                    if (method.ExtCoeff <= 0)
                    {
                        methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.ExtCoeffRequired;
                    }
                }
                else if (method.UserFactor <= 0)
                {
                    methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.UserFactorRequired;
                }

                // The molecular-weight check runs only when the IU check passes, so at most one
                // unit message is added.
                if (!CheckIuUnitsOk(method.ResultUnits, method.ExtCoeffUnits, method.UserFactorUnits, method.UseExtCoeff))
                {
                    methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.UnitIUWarning;
                }
                else if (IsMolecularWeightRequired(method.ResultUnits, method.ExtCoeffUnits, method.UserFactorUnits, method.UseExtCoeff) && method.MolecularWeight <= 0)
                {
                    // For example, result units of uM with an active factor unit outside the molar
                    // list put the two in different groups, so a molecular weight greater than
                    // zero is required.
                    methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.MoleWeightRequired;
                }
            }

            // A baseline wavelength of zero or less means unset and skips the range test;
            // otherwise it must lie within the measurement range, ends included.
            if (method.BaselineCorrection)
            {
                if (method.BaselineWavelength <= 0)
                {
                    methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.BaselineWaveNotSet;
                }
                else if (method.BaselineWavelength < method.MeasurementStartWavelength ||
                         method.BaselineWavelength > method.MeasurementEndWavelength)
                {
                    methodValidTooltip += "\r\n  - " + string.Format(Core.Resources.Localization.Strings.BaselineWaveOutOfRange, method.BaselineWavelength);
                }
            }

            // Same condition as the equation branch above: such methods have AnalysisCorrection
            // forced to None on the passed object, and no correction wavelengths are checked.
            if (method.IsStandardCurveMethod && !method.AnalysisWavelengthSelected)
            {
                method.AnalysisCorrection = AnalysisCorrectionEnum.None;
            }
            else
            {
                if (method.AnalysisCorrection == AnalysisCorrectionEnum.SinglePoint)
                {
                    // Zero or less is reported as not set; a positive value must lie inside the
                    // measurement range, ends included.
                    if (method.AnalysisCorrectionWavelengthSingle <= 0)
                    {
                        methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.AnalysisCorrectionSingleWaveNotSet;
                    }
                    else if (method.AnalysisCorrectionWavelengthSingle < method.MeasurementStartWavelength ||
                             method.AnalysisCorrectionWavelengthSingle > method.MeasurementEndWavelength)
                    {
                        methodValidTooltip += "\r\n  - " + string.Format(Core.Resources.Localization.Strings.AnalysisCorrSinglePointWaveOutOfRange, method.AnalysisCorrectionWavelengthSingle);
                    }
                }

                if (method.AnalysisCorrection == AnalysisCorrectionEnum.SlopingBaseline)
                {
                    // If either sloping-baseline wavelength is unset, only the not-set messages
                    // are added; ordering and range are checked only once both are positive.
                    if (method.AnalysisCorrectionWavelengthOne <= 0 || method.AnalysisCorrectionWavelengthTwo <= 0)
                    {
                        if (method.AnalysisCorrectionWavelengthOne <= 0)
                        {
                            methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.AnalysisCorrectionStartWaveNotSet;
                        }
                        if (method.AnalysisCorrectionWavelengthTwo <= 0)
                        {
                            methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.AnalysisCorrectionEndWaveNotSet;
                        }
                    }
                    else
                    {
                        // Wavelength one must be strictly below wavelength two, so equal values
                        // fail; this check and both range checks are independent, so one bad pair
                        // can add three messages.
                        if (method.AnalysisCorrectionWavelengthOne >= method.AnalysisCorrectionWavelengthTwo)
                        {
                            methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.AnalysisCorrSlopingBaselineWaveWarning;
                        }

                        if (method.AnalysisCorrectionWavelengthOne < method.MeasurementStartWavelength ||
                             method.AnalysisCorrectionWavelengthOne > method.MeasurementEndWavelength)
                        {
                            methodValidTooltip += "\r\n  - " + string.Format(Core.Resources.Localization.Strings.AnalysisCorrSlopingBaselineStartWaveOutOfRange, method.AnalysisCorrectionWavelengthOne);
                        }

                        if (method.AnalysisCorrectionWavelengthTwo < method.MeasurementStartWavelength ||
                             method.AnalysisCorrectionWavelengthTwo > method.MeasurementEndWavelength)
                        {
                            methodValidTooltip += "\r\n  - " + string.Format(Core.Resources.Localization.Strings.AnalysisCorrSlopingBaselineEndWaveOutOfRange, method.AnalysisCorrectionWavelengthTwo);
                        }
                    }
                }
            }

            if (method.IsStandardCurveMethod)
            {
                // Fallback for any curve type not listed in the switch below.
                int minNumOfStandards = 2;
                // The chosen minimum is reported in the message further down when the standard
                // list is too short.
                switch (method.CurveType)
                {
                    case CurveTypeEnum.Interpolation:
                        minNumOfStandards = 2; // min 2 standards with interpolation
                        break;
                    case CurveTypeEnum.Linear:
                        minNumOfStandards = 2; // min 2 standards with linear fit
                        break;
                    case CurveTypeEnum.LinearThroughZero:
                        minNumOfStandards = 1; // min 1 standards with linear through 0 fit
                        break;
                    case CurveTypeEnum.SecondOrderPoly:
                        minNumOfStandards = 3; // min 3 standards with 2nd order poly fit
                        break;
                    case CurveTypeEnum.SecondOrderPolyThroughZero:
                        minNumOfStandards = 2; // min 2 standards with 2nd order poly through 0 fit.
                        break;
                    case CurveTypeEnum.ThirdOrderPoly:
                        minNumOfStandards = 4; // min 4 standards with 3rd order poly fit
                        break;
                    case CurveTypeEnum.ThirdOrderPolyThroughZero:
                        minNumOfStandards = 3; // min 3 standards with 3rd order poly through 0 fit
                        break;
               }


                // Each duplicate helper reports only the first repeated value it finds, not all of
                // them.
                if (method.StandardList != null)
                {
               
                    string duplicateId = CheckForDuplicateStandardId(method.StandardList);
                    if (!string.IsNullOrEmpty(duplicateId))
                    {
                        methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.strDuplicateStdId + ": " + duplicateId;

                    }

                    string duplicateConc = CheckForDuplicateStandardConcentration(method.StandardList);
                    if (!string.IsNullOrEmpty(duplicateConc))
                    {
                        methodValidTooltip += "\r\n  - " + Core.Resources.Localization.Strings.strDuplicateStdConcentration + ": " + duplicateConc;

                    }
                  

                }


                // A null list counts as zero standards. For example, ThirdOrderPoly with three
                // standards fails 3 < 4, and the message reports 4 together with the curve type's
                // display name.
                if (method.StandardList == null || method.StandardList.Count < minNumOfStandards)
                {
                    string tooltip = "\r\n  - " + string.Format(Core.Resources.Localization.Strings.strNeedMinNumStandards, minNumOfStandards);
                    // also show curve fit type that requires the min number of standards
                    tooltip += ": " + GetCurveFitTypeString(method.CurveType);
                    methodValidTooltip += tooltip;
                }
            }

            // Extra formulas are checked with the default addNewLine, so each rejected one becomes
            // its own dash line naming the equation and its error.
            if (method.FormulaList != null && method.FormulaList.Count > 0)
            {
                string eqText = ValidateEquations(method.MeasurementStartWavelength, method.MeasurementEndWavelength,  method.FormulaList);
                if (!string.IsNullOrEmpty(eqText))
                {
                    methodValidTooltip += eqText;
                }
            }
            
            if (!string.IsNullOrEmpty(methodValidTooltip))
            {
                // Because every message begins with a line break, the header ends up on its own
                // line above the dash lines.
                methodValidTooltip = Core.Resources.Localization.Strings.MethodInvalid + methodValidTooltip;
                valid = false;
            }
            else
            {
                // With no failures the tooltip is replaced by the single MethodValid string.
                methodValidTooltip = Core.Resources.Localization.Strings.MethodValid;
            }

            return valid;
        }


        /// <summary>
        /// Check for standards with duplicate standard ID
        /// </summary>
        /// <param name="standardList"></param>
        /// <returns></returns>
        public static string CheckForDuplicateStandardId(List<StandardInfo> standardList)
        {
            // Returns the ID of the first standard whose ID already occurred earlier, using a
            // linear Contains lookup per item; an empty string means no repeat was found,
            // including for an empty list.
            List<string> standardIdList = new List<string>();
            foreach (var std in standardList)
            {
                if (standardIdList.Contains(std.StandardId))
                {
                    return std.StandardId;
                }

                standardIdList.Add(std.StandardId);
            }

            return "";
        }

        /// <summary>
        /// Check for standards with duplicate standard concentration
        /// </summary>
        /// <param name="standardList"></param>
        /// <returns></returns>
        public static string CheckForDuplicateStandardConcentration(List<StandardInfo> standardList)
        {
            // Concentrations are compared by exact float equality with no tolerance; the first
            // repeat is returned formatted in the current culture, e.g. 2.5 as 2,5 under a
            // comma-decimal culture.
            List<float> standardConcentrationList = new List<float>();
            foreach (var std in standardList)
            {
                if (standardConcentrationList.Contains(std.StandardConcentration))
                {
                    return std.StandardConcentration.ToString(CultureInfo.CurrentCulture);
                }

                standardConcentrationList.Add(std.StandardConcentration);
            }

            return "";
        }

        public static string GetCurveFitTypeString(CurveTypeEnum type)
        {
            // Preset so any curve type not listed below falls back to the linear label.
            string curveFitTypeString = Core.Resources.Localization.Strings.strLinear;
            switch (type)
            {
                case CurveTypeEnum.Interpolation:
                    curveFitTypeString = Core.Resources.Localization.Strings.strInterpolation;
                    break;
                case CurveTypeEnum.Linear:
                    curveFitTypeString = Core.Resources.Localization.Strings.strLinear;
                    break;
                case CurveTypeEnum.LinearThroughZero:
                    curveFitTypeString = Core.Resources.Localization.Strings.strLinearThruZero;
                    break;
                case CurveTypeEnum.SecondOrderPoly:
                    curveFitTypeString = Core.Resources.Localization.Strings.strSecondOrderPoly;
                    break;
                case CurveTypeEnum.SecondOrderPolyThroughZero:
                    curveFitTypeString = Core.Resources.Localization.Strings.strSecondOrderPolyThruZero;
                    break;
                case CurveTypeEnum.ThirdOrderPoly:
                    curveFitTypeString = Core.Resources.Localization.Strings.strThirdOrderPoly;
                    break;
                case CurveTypeEnum.ThirdOrderPolyThroughZero:
                    curveFitTypeString = Core.Resources.Localization.Strings.strThirdOrderPolyThruZero;
                    break;
            }
            return curveFitTypeString;
        }



        /// <summary>
        /// Checks each formula against the given wavelength range with one shared checker and
        /// concatenates an equation-plus-error entry for each one the checker rejects; an empty
        /// result means every formula passed. addNewLine controls whether each entry starts a new
        /// indented dash line, and only the single-equation call in ValidateCustomMethod turns it
        /// off.
        /// </summary>
        public static string ValidateEquations(double startWave, double endWave, List<EquationInfo> formulaList, bool addNewLine = true)
        {
            string returnResult = "";
            QuantEquationValidityChecker checker = new QuantEquationValidityChecker { StartWavelength = startWave, StopWavelength = endWave, UseDisplayRange = true };
            foreach (var formula in formulaList)
            {
                // Reset per formula so a formula with an empty equation, which is never checked,
                // cannot inherit the previous formula's error.
                string errorString = "";
                if (!string.IsNullOrEmpty(formula.Equation))
                {
                    // The checker writes its message into errorString; an empty string counts as a
                    // pass.
                    checker.CheckEquationValidity(formula.Equation, out errorString);
                }

                if (!string.IsNullOrEmpty(errorString))
                {
                    if (addNewLine)
                    {
                        returnResult += "\r\n  - " + formula.Equation + ": " + errorString;
                    }
                    else
                    {
                        returnResult += formula.Equation + ": " + errorString;
                    }
    
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Compares the unit group of the result with that of whichever factor is in use; e.g.
        /// result nM with a factor unit outside the molar list gives different groups, so this
        /// returns true.
        /// </summary>
        public static bool IsMolecularWeightRequired(CustomMethodUnitsEnum resultUnits, CustomMethodUnitsEnum extCoeffUnits, CustomMethodUnitsEnum factorUnits, bool useExtCoeff)
        {
            var resultUnitsGroup = GetUnitGroupType(resultUnits);
            var factorOrExtCoeffUnitsGroup = GetUnitGroupType(useExtCoeff ? extCoeffUnits : factorUnits);
            return resultUnitsGroup != factorOrExtCoeffUnitsGroup;

        }

        /// <summary>
        /// Get the group type: mass-based or molarity-based
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        public static string GetUnitGroupType(CustomMethodUnitsEnum units)
        {
            // Only the six molar units listed map to the molarity group; every other value, IU
            // included, falls to the weight group.
            switch (units)
            {
                case CustomMethodUnitsEnum.M:
                case CustomMethodUnitsEnum.mM:
                case CustomMethodUnitsEnum.uM:
                case CustomMethodUnitsEnum.nM:
                case CustomMethodUnitsEnum.pM:
                case CustomMethodUnitsEnum.fM:
                    return UnitsMolarityGroup;
                default:
                    return UnitsWeightGroup;
            }
        }


        /// <summary>
        /// Result units and factor or extinction coefficient units must either both be IU or both not be IU
        /// </summary>
        /// <param name="resultUnits"></param>
        /// <param name="extCoeffUnits"></param>
        /// <param name="factorUnits"></param>
        /// <param name="useExtCoeff"></param>
        /// <returns></returns>
        public static bool CheckIuUnitsOk(CustomMethodUnitsEnum resultUnits, CustomMethodUnitsEnum extCoeffUnits, CustomMethodUnitsEnum factorUnits, bool useExtCoeff)
        {
            // Equivalent to requiring that the active factor unit is IU exactly when the result
            // unit is IU; e.g. result IU with UseExtCoeff set and extinction units mM returns
            // false.
            bool iuUnitsOk = true;
            if (resultUnits == CustomMethodUnitsEnum.IU)
            {
                if (useExtCoeff)
                {
                    if (extCoeffUnits != CustomMethodUnitsEnum.IU)
                        iuUnitsOk = false;
                }
                else
                {
                    if (factorUnits != CustomMethodUnitsEnum.IU)
                        iuUnitsOk = false;
                }
            }
            else
            {
                if (useExtCoeff)
                {
                    if (extCoeffUnits == CustomMethodUnitsEnum.IU)
                        iuUnitsOk = false;
                }
                else
                {
                    if (factorUnits == CustomMethodUnitsEnum.IU)
                        iuUnitsOk = false;
                }
            }

            return iuUnitsOk;

        }

        /// <summary>
        /// Get the custom method measurement range text.
        /// </summary>
        /// <param name="measurementRange"></param>
        /// <returns></returns>
        public static string GetCustomMeasurementRangeString(MeasurementRangeEnum measurementRange)
        {
            // Any value other than the three named ranges is labelled as a custom range.
            string sMeasurementRange;
            switch (measurementRange)
            {
                case MeasurementRangeEnum.UV:
                    sMeasurementRange = Core.Resources.Localization.Strings.strUvRange;
                    break;
                case MeasurementRangeEnum.UVVis:
                    sMeasurementRange = Core.Resources.Localization.Strings.strUvVisRange;
                    break;
                case MeasurementRangeEnum.Vis:
                    sMeasurementRange = Core.Resources.Localization.Strings.strVisibleRange;
                    break;
                default:
                    sMeasurementRange = Core.Resources.Localization.Strings.strCustomRange;
                    break;
            }
            return sMeasurementRange;
        }

        /// <summary>
        ///  Get the string name associated with the parameter
        /// </summary>
        /// <param name="param">AnalysisCorrectionEnum</param>
        /// <returns></returns>
        public static string GetCustomAnalysisCorrectionString(AnalysisCorrectionEnum param)
        {
            // Stays null for any value outside the three listed cases.
            string analysisCorrectionString = null;
            switch (param)
            {
                case AnalysisCorrectionEnum.None:
                    analysisCorrectionString = Core.Resources.Localization.Strings.strNone;
                    break;
                case AnalysisCorrectionEnum.SinglePoint:
                    analysisCorrectionString = Core.Resources.Localization.Strings.strSinglePoint;
                    break;
                case AnalysisCorrectionEnum.SlopingBaseline:
                    analysisCorrectionString = Core.Resources.Localization.Strings.strSlopingBaseline;
                    break;
            }
            return analysisCorrectionString;
        }

    }
}
