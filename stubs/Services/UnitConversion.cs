// Stand-in for the measure engine (not available here): conversion of a concentration between the
// custom-method units (molar, mass and IU).
using DataStorage.SharedObjects;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// Converts concentrations between CustomMethodUnitsEnum units.
    /// </summary>
    internal static class UnitConversion
    {
        private enum Kind
        {
            Molar,
            Mass,
            InternationalUnits
        }

        /// <summary>
        /// <paramref name="value"/> in <paramref name="from"/> expressed in <paramref name="to"/>.
        /// Molar ↔ molar and mass ↔ mass by powers of ten; molar ↔ mass through the molecular weight
        /// in g/mol; % is g/100 ml; IU converts only to IU. NaN when the units do not convert.
        /// </summary>
        public static double Convert(double value, CustomMethodUnitsEnum from, CustomMethodUnitsEnum to, double molecularWeight)
        {
            if (from == to)
            {
                return value;
            }

            Describe(from, out Kind fromKind, out double fromScale);
            Describe(to, out Kind toKind, out double toScale);
            if (fromKind == Kind.InternationalUnits || toKind == Kind.InternationalUnits)
            {
                return fromKind == toKind ? value : double.NaN;
            }

            // In mol/l or g/l.
            double baseValue = value * fromScale;
            if (fromKind != toKind)
            {
                if (!(molecularWeight > 0))
                {
                    return double.NaN;
                }

                baseValue = fromKind == Kind.Molar ? baseValue * molecularWeight : baseValue / molecularWeight;
            }

            return baseValue / toScale;
        }

        /// <summary>
        /// The kind of a unit and its size in mol/l (molar) or g/l (mass).
        /// </summary>
        private static void Describe(CustomMethodUnitsEnum unit, out Kind kind, out double scale)
        {
            kind = Kind.Mass;
            switch (unit)
            {
                case CustomMethodUnitsEnum.M:
                case CustomMethodUnitsEnum.moles_l:
                    kind = Kind.Molar;
                    scale = 1;
                    break;
                case CustomMethodUnitsEnum.mM:
                    kind = Kind.Molar;
                    scale = 1e-3;
                    break;
                case CustomMethodUnitsEnum.uM:
                case CustomMethodUnitsEnum.pmole_µl:
                    kind = Kind.Molar;
                    scale = 1e-6;
                    break;
                case CustomMethodUnitsEnum.nM:
                    kind = Kind.Molar;
                    scale = 1e-9;
                    break;
                case CustomMethodUnitsEnum.g_l:
                case CustomMethodUnitsEnum.mg_ml:
                case CustomMethodUnitsEnum.µg_µl:
                case CustomMethodUnitsEnum.ng_nl:
                    scale = 1;
                    break;
                case CustomMethodUnitsEnum.mg_l:
                case CustomMethodUnitsEnum.µg_ml:
                case CustomMethodUnitsEnum.ng_µl:
                    scale = 1e-3;
                    break;
                case CustomMethodUnitsEnum.µg_l:
                    scale = 1e-6;
                    break;
                case CustomMethodUnitsEnum.g_ml:
                    scale = 1e3;
                    break;
                case CustomMethodUnitsEnum.Percent:
                    scale = 10;
                    break;
                default:
                    kind = Kind.InternationalUnits;
                    scale = 1;
                    break;
            }
        }
    }
}
