/*
 * Wraps one static Unity container that RegisterContainer fills with the logger, Mixpanel, Sentry
 * and cache instances plus the back-end and VPN services, and every other method reaches that same
 * container. RegisterContainer must run first: until then the field is null and each other method
 * throws NullReferenceException. A second call replaces the container, dropping whatever was
 * registered on the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelvaTec.Core;
using PelvaTec.Core.Interfaces;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Implementations;
using Unity;
using Unity.Lifetime;

namespace PelvaTec.Infrastructure
{
    /// <summary>
    /// The program's container (Unity). Concrete types that nobody registered are built on
    /// request. Each type registration is also kept under the implementation's name, so that
    /// ResolveAll sees every implementation of a service while Resolve gives the last one.
    /// </summary>
    public static class ComponentRegister
    {
        private static IUnityContainer container;

        public static void RegisterContainer()
        {
            container = new UnityContainer();
            var directory = SettingsLocation.Directory;
            // The log file sits in a logs folder under the settings directory, e.g. <settings
            // dir>\logs\QuateVik.log.
            container.RegisterInstance<ILogger>(new Logger(Path.Combine(directory, "logs", "QuateVik.log")));
            container.RegisterInstance<IMixpanelService>(new MixpanelService());
            // The Sentry DSN is read from the app settings once, here, when the instance is built.
            container.RegisterInstance<ISentryService>(new SentryService(App.Properties.Settings.Default.SentryDsn));
            container.RegisterInstance<ICachingService>(new CachingService(Path.Combine(directory, "cache")));

            // Back end and sign-in
            container.RegisterType<IDialerToServerService, DialerToServerService>(new ContainerControlledLifetimeManager());
            // ContainerControlledLifetimeManager keeps one instance per container, built on the
            // first resolve and reused after that.
            container.RegisterType<IOAuth2BaseURLProvider, OAuth2BaseURLProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMigrationService, MigrationService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDislikeReasonsService, DislikeReasonsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ITroubleshootErrorService, TroubleshootErrorService>(new ContainerControlledLifetimeManager());
            container.RegisterType<INotificationsService, NotificationsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDashboardNotificationsService, DashboardNotificationsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPortForwardingDetailsService, PortForwardingDetailsService>(new ContainerControlledLifetimeManager());

            // The VPN
            container.RegisterType<IAtomService, PelvaTec.Service.Implementations.AtomService>(new ContainerControlledLifetimeManager());
        }

        public static void RegisterInstance<TService>(TService instance)
        {
            container.RegisterInstance(instance);
        }

        public static void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            container.RegisterType<TFrom, TTo>();
            // Unity's ResolveAll returns only named registrations, so the copy keyed by FullName
            // is what lists this implementation there; a self-registration (TFrom equals TTo) gets
            // no named copy.
            if (typeof(TFrom) != typeof(TTo))
            {
                // Registering the same implementation again overwrites this keyed entry rather
                // than adding a second one.
                container.RegisterType<TFrom, TTo>(typeof(TTo).FullName);
            }
        }

        /// <summary>
        /// Unlike RegisterType, this adds no named copy, so the implementation does not appear in
        /// ResolveAll.
        /// </summary>
        public static void RegisterTypeSingleton<TFrom, TTo>() where TTo : TFrom
        {
            container.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
        }

        public static T Resolve<T>()
        {
            return container.Resolve<T>();
        }

        public static object Resolve(Type service, string key)
        {
            // A null or empty key falls back to the default registration instead of a lookup by
            // name.
            return string.IsNullOrEmpty(key) ? container.Resolve(service) : container.Resolve(service, key);
        }

        public static IEnumerable<object> ResolveAll(Type service)
        {
            return container.ResolveAll(service);
        }

        public static void BuildUp(object instance)
        {
            // Passes the runtime type rather than object so members of the concrete type are
            // filled; a null instance throws at GetType.
            container.BuildUp(instance.GetType(), instance);
        }
    }
}
