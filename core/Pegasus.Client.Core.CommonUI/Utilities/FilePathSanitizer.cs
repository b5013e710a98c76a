using System.IO;
using System.Linq;
using System.Text;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// Makes names safe to use as file names.
    /// </summary>
    public static class FilePathSanitizer
    {
        /// <summary>
        /// Characters Windows refuses in file names; added to the platform's own set, which on Linux
        /// holds only '/' and '\0'.
        /// </summary>
        private static readonly char[] WindowsInvalidChars = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

        /// <summary>
        /// Returns the name without the characters that are invalid in a file name on this
        /// platform or on Windows (including control characters). Null gives null.
        /// </summary>
        public static string RemoveIllegalCharFromFileName(string name)
        {
            if (name == null)
            {
                return null;
            }

            var invalid = Path.GetInvalidFileNameChars();
            var builder = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (!char.IsControl(c) && !invalid.Contains(c) && !WindowsInvalidChars.Contains(c))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }
    }
}
