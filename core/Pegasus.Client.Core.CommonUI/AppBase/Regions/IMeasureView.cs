namespace Pegasus.Client.Modules.AppBase.Regions
{
    /// <summary>
    /// Marks a view as the measuring screen of an application (a run view).
    /// </summary>
    public interface IMeasureView
    {
    }
}
