namespace Pegasus.Common.Contracts.Instrument
{
    /// <summary>
    /// Where the instrument measures: on the pedestal or in a cuvette.
    /// </summary>
    public enum MeasurementLocation
    {
        Pedestal = 0,
        Cuvette = 1
    }
}

namespace Pegasus.Common.Contracts.Instrument.Data
{
    /// <summary>
    /// Path-length choice of the instrument; the value is the path length in millimetres.
    /// </summary>
    public enum PathlengthChoice
    {
        OneMillimetre = 1,
        TwoMillimetres = 2,
        FiveMillimetres = 5,
        TenMillimetres = 10
    }
}
