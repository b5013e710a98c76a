// Stand-in for the instrument configuration service (not available here): reports where the
// instrument measures, as given to the constructor.
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Common.Contracts.Instrument;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// Instrument configuration stand-in.
    /// </summary>
    public class InstrumentConfigClient : IInstrumentConfigClient
    {
        public InstrumentConfigClient(MeasurementLocation location)
        {
            Location = location;
        }

        /// <summary>
        /// Where the instrument measures (Cuvette or Pedestal).
        /// </summary>
        public MeasurementLocation Location { get; }
    }
}
