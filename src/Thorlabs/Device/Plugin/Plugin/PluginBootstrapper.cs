using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Plugin.EventHandler;
using Unity;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// Builds the plugin's container and makes it the ServiceLocator's current locator.
    /// </summary>
    public class PluginBootstrapper
    {
        private static IUnityContainer container;

        /// <summary>
        /// Registers one EventAggregator and one RibbonContentEventHandler, once per process, since
        /// the view model and the handler keep the first aggregator in static fields. The handler
        /// is built on its first resolve, after the locator is set, because its static fields
        /// resolve the aggregator through the locator.
        /// </summary>
        public void Run()
        {
            if (container != null)
                return;
            container = new UnityContainer();
            container.RegisterInstance(new EventAggregator());
            container.RegisterSingleton<RibbonContentEventHandler>();
            UnityServiceLocatorAdapter locator = new UnityServiceLocatorAdapter(container);
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>
        /// IServiceLocator over a Unity container.
        /// </summary>
        private class UnityServiceLocatorAdapter : ServiceLocatorImplBase
        {
            private readonly IUnityContainer _container;

            public UnityServiceLocatorAdapter(IUnityContainer container)
            {
                _container = container;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return _container.Resolve(serviceType, key);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return _container.ResolveAll(serviceType);
            }
        }
    }
}
