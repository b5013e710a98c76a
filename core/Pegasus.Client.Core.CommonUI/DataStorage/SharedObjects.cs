using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DataStorage.SharedObjects_S;

namespace DataStorage.SharedObjects
{
    /// <summary>
    /// Units of a custom method's result, factor or extinction coefficient. The order is the order
    /// of the unit lists in the editors, whose selected index is cast to this enum. MethodValidation's
    /// molar units pM and fM are the entries listed as "moles/l" and "pmole/μl".
    /// </summary>
    public enum CustomMethodUnitsEnum
    {
        M = 0,
        moles_l = 1,
        pM = moles_l,
        mM = 2,
        uM = 3,
        Micromole = uM,
        pmole_µl = 4,
        fM = pmole_µl,
        nM = 5,
        g_l = 6,
        mg_l = 7,
        µg_l = 8,
        g_ml = 9,
        mg_ml = 10,
        µg_ml = 11,
        µg_µl = 12,
        ng_µl = 13,
        Concentration = ng_µl,
        ng_nl = 14,
        Percent = 15,
        IU = 16
    }

    /// <summary>
    /// Measurement range of a custom method, in the order of the editors' range list.
    /// </summary>
    public enum MeasurementRangeEnum
    {
        UV = 0,
        Ultraviolet = UV,
        MeasRangeUV = UV,
        Visible = 1,
        Vis = Visible,
        MeasRangeVis = Visible,
        UVVis = 2,
        UltravioletVisible = UVVis,
        MeasRangeUVVis = UVVis,
        Custom = 3,
        MeasRangeCustom = Custom
    }

    /// <summary>
    /// Correction applied to the analysis absorbance.
    /// </summary>
    public enum AnalysisCorrectionEnum
    {
        None = 0,
        SinglePoint = 1,
        SinglePointWavelengthCorrection = SinglePoint,
        CUSTOM_ANALYSIS_CORRECTION_SINGLE = SinglePoint,
        SlopingBaseline = 2,
        CUSTOM_ANALYSIS_CORRECTION_MULTI = SlopingBaseline
    }

    /// <summary>
    /// Units of the molecular weight, in the order of the editor's list.
    /// </summary>
    public enum MoleWeightUnitsEnum
    {
        Amu = 0,
        Da = 1,
        KDa = 2,
        mw_units_kDa = KDa
    }

    /// <summary>
    /// One named formula, e.g. "A(260)/A(280)".
    /// </summary>
    public class EquationInfo
    {
        public string EquationName { get; set; }

        public string Equation { get; set; }

        public string Units { get; set; }
    }

    /// <summary>
    /// One calibration standard of a standard-curve method.
    /// </summary>
    public class StandardInfo
    {
        public string StandardId { get; set; }

        public float StandardConcentration { get; set; }
    }

    /// <summary>
    /// One editable row of the standards table: the id and the concentration as text.
    /// </summary>
    public class StandardDisplayInfo : INotifyPropertyChanged
    {
        private string _standardId;
        private string _standardConc;

        public event PropertyChangedEventHandler PropertyChanged;

        public string StandardId
        {
            get => _standardId;
            set => Set(ref _standardId, value);
        }

        public string StandardConc
        {
            get => _standardConc;
            set => Set(ref _standardConc, value);
        }

        private void Set(ref string field, string value, [CallerMemberName] string name = null)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The complete definition of one custom method, as stored and exported.
    /// </summary>
    public class CustomMethodParametersInfo
    {
        public bool IsValid { get; set; }

        public Guid MethodGroupDataId { get; set; }

        public string MethodName { get; set; }

        public string MethodDescription { get; set; }

        public string ResultName { get; set; }

        public CustomMethodUnitsEnum ResultUnits { get; set; }

        public bool IsStandardCurveMethod { get; set; }

        public MeasurementRangeEnum MeasurementRange { get; set; }

        public double MeasurementStartWavelength { get; set; }

        public double MeasurementEndWavelength { get; set; }

        public bool AnalysisWavelengthSelected { get; set; }

        public double AnalysisWavelength { get; set; }

        public EquationInfo AnalysisEquation { get; set; }

        public AnalysisCorrectionEnum AnalysisCorrection { get; set; }

        public double AnalysisCorrectionWavelengthSingle { get; set; }

        public double AnalysisCorrectionWavelengthOne { get; set; }

        public double AnalysisCorrectionWavelengthTwo { get; set; }

        public bool BaselineCorrection { get; set; }

        public double BaselineWavelength { get; set; }

        public bool AutoPathlength { get; set; }

        public bool UseExtCoeff { get; set; }

        public double UserFactor { get; set; }

        public CustomMethodUnitsEnum UserFactorUnits { get; set; }

        public double ExtCoeff { get; set; }

        public CustomMethodUnitsEnum ExtCoeffUnits { get; set; }

        public double MolecularWeight { get; set; }

        public MoleWeightUnitsEnum MolecularWeightUnits { get; set; }

        public List<EquationInfo> FormulaList { get; set; }

        public List<StandardInfo> StandardList { get; set; }

        public CurveTypeEnum CurveType { get; set; }
    }
}
