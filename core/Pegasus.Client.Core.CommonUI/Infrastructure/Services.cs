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
    /// The shell's file dialog service (nothing asks it for anything yet).
    /// </summary>
    public class FileDialogService : IFileDialogService
    {
    }

    /// <summary>
    /// Dispatching to the UI thread.
    /// </summary>
    public interface IDispatcherService
    {
    }

    /// <summary>
    /// The shell's dispatcher service (nothing asks it for anything yet).
    /// </summary>
    public class DispatcherService : IDispatcherService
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
