/*
 * Sets up Caliburn.Micro on top of the ComponentRegister container. The constructor passes true to
 * the base class, which ties the bootstrapper to the WPF Application, and then calls Initialize,
 * which runs Configure. Configure creates the container, registers shared service instances, view
 * models, engines and handlers, and then lets the base class finish. The GetInstance,
 * GetAllInstances and BuildUp overrides route Caliburn's and IoC's lookups to ComponentRegister,
 * SelectAssemblies adds one more assembly to Caliburn's search for views and view models, and
 * startup shows ShellViewModel as the root window.
 */
using Caliburn.Micro;
using NotificationCenter.Controls.ViewModels;
using PelvaTec.App.Engine;
using PelvaTec.App.Factory;
using PelvaTec.App.Handlers;
using PelvaTec.App.Helper;
using PelvaTec.App.Interface;
using PelvaTec.App.ViewModels;
using PelvaTec.Core.Factory;
using PelvaTec.Core.Interfaces;
using PelvaTec.Descifrar;
using PelvaTec.Descifrar.Infrastructure;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace PelvaTec.App
{
    public class Bootstrapper : BootstrapperBase
    {
        private const string Unique = "QuateVik";

        public Bootstrapper() : base(true)
        {
            Initialize();
        }

        protected override void Configure()
        {
            // Must run first, because every later registration and Resolve call goes through the
            // container it creates.
            ComponentRegister.RegisterContainer();

            ComponentRegister.RegisterInstance<IWindowManager>(new WindowManager());
            ComponentRegister.RegisterInstance<IEventAggregator>(new EventAggregator());
            ComponentRegister.RegisterInstance<IMessageBoxViewer>(new MessageBoxViewer());
            ComponentRegister.RegisterInstance<IFactory>(new AunthenticationManagerFactory());
            ComponentRegister.RegisterInstance<ISymmetricManager>(new SymmetricManager());
            // Resolves the symmetric manager registered on the line above, so these two
            // registrations must stay in this order.
            ComponentRegister.RegisterInstance<ISettingsProvider>(new SettingsProvider(ComponentRegister.Resolve<ISymmetricManager>()));
            ComponentRegister.RegisterInstance<IBrowserLauncher>(new InAppBrowserLauncher());
            ComponentRegister.RegisterType<INotificationDelegates, NotificationDelegates>();
            ComponentRegister.RegisterType<NotificationCenter.Infrastructure.Handlers.INotificationLifecycleHandler, Handlers.NotificationLifecycleHandler>();

            ComponentRegister.RegisterTypeSingleton<SplashViewModel, SplashViewModel>();
            ComponentRegister.RegisterTypeSingleton<AuthenticationViewModel, AuthViewModel>();

            ComponentRegister.RegisterType<DashboardViewModel, DashboardViewModel>();
            ComponentRegister.RegisterType<QuickConnectViewModel, FenlatecQuickConnectViewModel>();
            ComponentRegister.RegisterType<CountriesConnectViewModel, CountriesConnectViewModel>();
            ComponentRegister.RegisterType<NotificationsViewModel, NotificationsViewModel>();

            ComponentRegister.RegisterType<DevicesViewModel, FenlatecDevicesViewModel>();

            // SettingsViewModel is registered twice with different implementations, so a caller
            // asking for all instances of it through GetAllInstances is served by ResolveAll.
            ComponentRegister.RegisterType<SettingsViewModel, AboutSettingsViewModel>();
            ComponentRegister.RegisterType<SettingsViewModel, FenlatecSettingsViewModel>();

            ComponentRegister.RegisterType<ConnectionStatusViewModel, ConnectionStatusViewModel>();
            ComponentRegister.RegisterType<MemberLinksViewModel, MemberLinksViewModel>();
            ComponentRegister.RegisterType<CountryStatusViewModel, CountryStatusViewModel>();
            ComponentRegister.RegisterType<UpdateViewModel, UpdateViewModel>();

            ComponentRegister.RegisterType<BackgroundWorker, BackgroundWorker>();
            ComponentRegister.RegisterType<RateSessionViewModel, RateSessionViewModel>();

            ComponentRegister.RegisterType<ProfileViewModel, ProfileViewModel>();
            ComponentRegister.RegisterType<SupportViewModel, FenlatecHelpViewModel>();

            ComponentRegister.RegisterType<ReferAFriendViewModel, ReferAFriendViewModel>();

            ComponentRegister.RegisterType<SwitchAccountViewModel, SwitchAccountViewModel>();

            ComponentRegister.RegisterType<FlyoutConnectionDetailsViewModel, FlyoutConnectionDetailsViewModel>();
            ComponentRegister.RegisterType<GetDedicatedAddOnViewModel, GetDedicatedAddOnViewModel>();
            ComponentRegister.RegisterType<MessageBoxViewModel, MessageBoxViewModel>();

            ComponentRegister.RegisterType<DummyViewModel, DummyViewModel>();
            ComponentRegister.RegisterType<NotificationViewModel, NotificationViewModel>();

            ComponentRegister.RegisterType<AuthenticationCodeViewModel, AuthenticationCodeViewModel>();
            ComponentRegister.RegisterType<IAddonPurchaseEngine, AddonPurchaseEngine>();
            ComponentRegister.RegisterType<IPureLinkEngine, PureLinkEngine>();
            ComponentRegister.RegisterType<IActionProcessorFactory, ActionProcessorFactory>();
            ComponentRegister.RegisterType<IActionHandler, ConnectActionHandler>();
            ComponentRegister.RegisterType<GetAddonViewModel, GetAddonViewModel>();
            ComponentRegister.RegisterType<ChannelsViewModel, ChannelsViewModel>();
            // DevicesViewModel was already mapped to FenlatecDevicesViewModel earlier in
            // Configure; both registrations of this service need to be considered when changing
            // either one.
            ComponentRegister.RegisterType<DevicesViewModel, DevicesViewModel>();
            ComponentRegister.RegisterTypeSingleton<ICommonProperties, CommonProperties>();

            // Called after all registrations so the base setup runs against a filled container.
            base.Configure();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Resolves ShellViewModel through GetInstance and opens its view as the main window
            // before base startup runs.
            DisplayRootViewFor<ShellViewModel>();
            base.OnStartup(sender, e);
        }

        protected override object GetInstance(Type service, string key)
        {
            // Backs IoC.Get, including the lookups App.OnStartup makes for the settings provider,
            // browser launcher and Mixpanel service.
            return ComponentRegister.Resolve(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            // Backs IoC.GetAll and any request for every registered implementation of a service.
            return ComponentRegister.ResolveAll(service);
        }

        protected override void BuildUp(object instance)
        {
            // Backs IoC.BuildUp, injecting into an object the container did not create.
            ComponentRegister.BuildUp(instance);
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            var collection = base.SelectAssemblies().ToList();
            // Caliburn looks for views and view models only in the selected assemblies, so the
            // assembly holding DummyViewModel is added to the base list.
            collection.Add(typeof(DummyViewModel).Assembly);

            return collection;
        }
    }
}
