using Pegasus.Common.Contracts.Instrument;

namespace Pegasus.Client.Core.Infrastructure.Services
{
    /// <summary>
    /// File open and save dialogs of the shell.
    /// </summary>
    public interface IFileDialogService
    {
    }

    /// <summary>
    /// Dispatching to the UI thread.
    /// </summary>
    public interface IDispatcherService
    {
    }

    /// <summary>
    /// Client of the instrument configuration service.
    /// </summary>
    public interface IInstrumentConfigClient
    {
        /// <summary>
        /// Where the instrument measures.
        /// </summary>
        MeasurementLocation Location { get; }
    }
}
