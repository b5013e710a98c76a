using System;
using CommonServiceLocator;
using Pegasus.Client.Core.Messaging;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// Checks used to tell the user when a background service is not available.
    /// </summary>
    public static class TroubleShootHelper
    {
        /// <summary>
        /// Whether the data service answers. False when no data engine client can be had from the
        /// service locator or when asking it throws.
        /// </summary>
        public static bool CheckDataServiceRunning()
        {
            try
            {
                if (!ServiceLocator.IsLocationProviderSet)
                {
                    return false;
                }

                var client = ServiceLocator.Current.GetInstance<IDataEngineClient>();
                return client != null && client.IsServiceRunning();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
