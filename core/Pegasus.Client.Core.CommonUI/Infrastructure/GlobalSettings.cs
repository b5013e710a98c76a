using System.Windows;
using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Common.Contracts.Instrument.Data;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// Application-wide settings, set by the shell at start-up.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// True when the program runs without the security module; signing is then off.
        /// </summary>
        public static bool HasNoSecurity { get; set; }

        public static ISecurityService SecurityService { get; set; }

        /// <summary>
        /// Key of the AES layer of .method files.
        /// </summary>
        public static string AesKey { get; set; }

        public static Window MainWindow { get; set; }

        /// <summary>
        /// True when the instrument measures in a cuvette rather than on the pedestal.
        /// </summary>
        public static bool UseCuvette { get; set; }
    }

    /// <summary>
    /// The instrument configuration the measurements use.
    /// </summary>
    public static class ConfigurationData
    {
        public static PathlengthChoice PathlengthChoice { get; set; } = PathlengthChoice.TenMillimetres;
    }

    /// <summary>
    /// Application (sub-)types of the custom-method runs.
    /// </summary>
    public static class ApplicationType
    {
        public const string Customs = "Customs";

        public const string CustomMethodWithStandards = "CustomMethodWithStandards";

        public const string CustomMethodWithFormula = "CustomMethodWithFormula";
    }
}
