namespace Pegasus.Client.Core.Resources
{
    /// <summary>
    /// Names of the Prism regions that the shell defines and the modules navigate in.
    /// </summary>
    public static class RegionNames
    {
        /// <summary>The main window's content region, where module views are shown.</summary>
        public const string ContentRegion = "ContentRegion";
    }
}
