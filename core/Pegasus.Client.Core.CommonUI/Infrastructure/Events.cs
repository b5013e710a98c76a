using Pegasus.Common.Contracts.BaseDefinitions;
using Prism.Events;

namespace Pegasus.Client.Core.Infrastructure.Events
{
    /// <summary>
    /// Tells the shell which application view is active.
    /// </summary>
    public class ApplicationChangeEvent : PubSubEvent<ApplicationViewName>
    {
    }
}

namespace Pegasus.Common.Contracts.BaseDefinitions
{
    /// <summary>
    /// The application views that announce themselves through ApplicationChangeEvent.
    /// </summary>
    public enum ApplicationViewName
    {
        CustomSetupView
    }
}
