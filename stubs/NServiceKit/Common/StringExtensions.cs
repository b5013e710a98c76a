// Stand-in for NServiceKit (not served here): NServiceKit.Common's string extensions.
namespace NServiceKit.Common
{
    /// <summary>
    /// Extension methods on strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>True when <paramref name="value"/> is null or empty.</summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
