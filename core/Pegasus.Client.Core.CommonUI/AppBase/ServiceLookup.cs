using System;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// Optional services taken from the shell's service locator.
    /// </summary>
    internal static class ServiceLookup
    {
        /// <summary>
        /// Navigation parameter that carries a stored experiment to show.
        /// </summary>
        public const string LoadedExperiment = "LoadedExperiment";

        /// <summary>
        /// The registered instance of T, or null when no locator is set or T is not registered.
        /// </summary>
        public static T TryGet<T>() where T : class
        {
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return null;
            }

            try
            {
                return ServiceLocator.Current.GetInstance<T>();
            }
            catch (ActivationException)
            {
                return null;
            }
        }

        /// <summary>
        /// A logger from the registered ILoggerFactory, or a logger that writes nothing.
        /// </summary>
        public static ILogger CreateLogger(Type type)
        {
            ILoggerFactory factory = TryGet<ILoggerFactory>();
            return factory?.CreateLogger(type.FullName ?? type.Name) ?? NullLogger.Instance;
        }
    }
}
