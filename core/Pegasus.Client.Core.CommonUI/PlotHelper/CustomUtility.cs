using DataStorage.SharedObjects;

namespace Pegasus.Client.Core.CommonUI.PlotHelper
{
    /// <summary>
    /// Display texts of the custom-method units, as the editors' unit lists show them.
    /// </summary>
    public static class CustomUtility
    {
        /// <summary>
        /// Texts of CustomMethodUnitsEnum, indexed by its value (the editors' list).
        /// </summary>
        private static readonly string[] UnitTexts =
        {
            "M", "moles/l", "mM", "\u03BCM", "pmole/\u03BCl", "nM",
            "g/l", "mg/l", "\u03BCg/l", "g/ml", "mg/ml", "\u03BCg/ml", "\u03BCg/\u03BCl", "ng/\u03BCl", "ng/nl",
            "%", "IU"
        };

        /// <summary>
        /// Returns the display text of a unit, e.g. "ng/μl" for ng_µl; an unknown value gives its name.
        /// </summary>
        public static string GetCustomMethodUnitsEnumString(CustomMethodUnitsEnum units)
        {
            int index = (int)units;
            return index >= 0 && index < UnitTexts.Length ? UnitTexts[index] : units.ToString();
        }

        /// <summary>
        /// Returns the short text of a molecular weight unit: "amu", "Da" or "kDa".
        /// </summary>
        public static string GetMoleWeightUnitsEnumString(MoleWeightUnitsEnum units)
        {
            switch (units)
            {
                case MoleWeightUnitsEnum.Amu:
                    return "amu";
                case MoleWeightUnitsEnum.Da:
                    return "Da";
                case MoleWeightUnitsEnum.KDa:
                    return "kDa";
                default:
                    return units.ToString();
            }
        }
    }
}
