using System.IO;
using System.Text.Json;
using Pegasus.Client.Stubs;
using Pegasus.Common.Contracts.Instrument.Data;

namespace Pegasus.Client
{
    /// <summary>
    /// The program's settings, read from settings.json beside the program.
    /// </summary>
    public class ClientSettings
    {
        public bool HasNoSecurity { get; set; }

        /// <summary>
        /// Folder of the data engine's store, the signatures and the audit log; relative to the program.
        /// </summary>
        public string DataFolder { get; set; } = "data";

        public string AesKey { get; set; }

        /// <summary>
        /// Key of the signature engine's HMAC.
        /// </summary>
        public string SignatureKey { get; set; }

        public bool UseCuvette { get; set; }

        public PathlengthChoice PathlengthChoice { get; set; } = PathlengthChoice.TenMillimetres;

        /// <summary>
        /// Simulated time of one measurement, in milliseconds.
        /// </summary>
        public int MeasurementTimeMs { get; set; }

        public SecuritySettings Security { get; set; } = new SecuritySettings();

        public static ClientSettings Load(string path)
        {
            return JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(path));
        }
    }
}
