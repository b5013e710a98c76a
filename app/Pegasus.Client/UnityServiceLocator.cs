/*
 * Implements CommonServiceLocator over the Unity container, forwarding single and all-instance
 * lookups to Resolve and ResolveAll.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;

namespace Pegasus.Client
{
    /// <summary>
    /// CommonServiceLocator over the shell's Unity container.
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            // A null key resolves the type's unnamed registration.
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            // Unity's ResolveAll returns named registrations only.
            return _container.ResolveAll(serviceType);
        }
    }
}
