using DataStorage.SharedObjects;
using Pegasus.Client.Core.CommonUI.PlotHelper;

namespace Pegasus.Client.Core.Domain
{
    /// <summary>
    /// Texts used in the rows and headers of the measurement tables.
    /// </summary>
    public static class MeasurementTableRowProcessor
    {
        /// <summary>
        /// Returns the display text of a unit; the same text as CustomUtility gives.
        /// </summary>
        public static string GetCustomMethodUnitsEnumString(CustomMethodUnitsEnum units)
        {
            return CustomUtility.GetCustomMethodUnitsEnumString(units);
        }
    }
}
