/*
 * Validates a decimal-places entry given as text and accepts only the integers 0 through 3.
 */
using System.Globalization;
using System.Windows.Controls;
using Pegasus.Client.Core.Resources.Localization;

namespace Pegasus.Client.Modules.CustomMethod
{
    public class MethodValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null, non-string or non-numeric input fails parsing, so "abc", "4" and "-1" get the
            // same message, while "3" passes.
            if (int.TryParse(value as string, out int decimalPlaces))
            {
                if (decimalPlaces < 0 || decimalPlaces > 3)
                {
                    return new ValidationResult(false, Strings.DecimalPointsMustBe);
                }

                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, Strings.DecimalPointsMustBe);
        }
    }
}
