using System;
using System.Collections.Generic;
using System.IO;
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
using PelvaTec.Descifrar.Infrastructure;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.Tests
{
    /// <summary>
    /// Fills the container the way Bootstrapper.Configure does (Mono cannot load the Bootstrapper
    /// class itself: it overrides a WPF signature) and sets up what App.OnStartup sets, with the
    /// settings in a temporary folder and windows recorded instead of shown.
    /// </summary>
    internal static class TestApp
    {
        private static readonly object gate = new object();
        private static bool started;

        public static RecordingWindowManager Windows { get; } = new RecordingWindowManager();

        public static void Start()
        {
            lock (gate)
            {
                if (started)
                    return;
                started = true;
                SettingsLocation.Directory = Path.Combine(Path.GetTempPath(), "quatevik-tests-" + Guid.NewGuid().ToString("N"));

                ComponentRegister.RegisterContainer();
                ComponentRegister.RegisterInstance<IWindowManager>(Windows);
                ComponentRegister.RegisterInstance<IEventAggregator>(new EventAggregator());
                ComponentRegister.RegisterInstance<IMessageBoxViewer>(new MessageBoxViewer());
                ComponentRegister.RegisterInstance<IFactory>(new AunthenticationManagerFactory());
                ComponentRegister.RegisterInstance<ISymmetricManager>(new SymmetricManager());
                ComponentRegister.RegisterInstance<ISettingsProvider>(new SettingsProvider(ComponentRegister.Resolve<ISymmetricManager>()));
                ComponentRegister.RegisterInstance<IBrowserLauncher>(new InAppBrowserLauncher());
                ComponentRegister.RegisterType<INotificationDelegates, NotificationDelegates>();
                ComponentRegister.RegisterType<NotificationCenter.Infrastructure.Handlers.INotificationLifecycleHandler, Handlers.NotificationLifecycleHandler>();
                ComponentRegister.RegisterTypeSingleton<SplashViewModel, SplashViewModel>();
                ComponentRegister.RegisterTypeSingleton<AuthenticationViewModel, AuthViewModel>();
                ComponentRegister.RegisterType<DashboardViewModel, DashboardViewModel>();
                ComponentRegister.RegisterType<QuickConnectViewModel, FenlatecQuickConnectViewModel>();
                ComponentRegister.RegisterType<DevicesViewModel, FenlatecDevicesViewModel>();
                ComponentRegister.RegisterType<SettingsViewModel, AboutSettingsViewModel>();
                ComponentRegister.RegisterType<SettingsViewModel, FenlatecSettingsViewModel>();
                ComponentRegister.RegisterType<SupportViewModel, FenlatecHelpViewModel>();
                ComponentRegister.RegisterType<IAddonPurchaseEngine, AddonPurchaseEngine>();
                ComponentRegister.RegisterType<IPureLinkEngine, PureLinkEngine>();
                ComponentRegister.RegisterType<IActionProcessorFactory, ActionProcessorFactory>();
                ComponentRegister.RegisterType<IActionHandler, ConnectActionHandler>();
                ComponentRegister.RegisterTypeSingleton<ICommonProperties, CommonProperties>();

                IoC.GetInstance = ComponentRegister.Resolve;
                IoC.GetAllInstances = ComponentRegister.ResolveAll;
                IoC.BuildUp = ComponentRegister.BuildUp;

                Common.SettingsProvider = IoC.Get<ISettingsProvider>();
                Common.BrowserLauncher = IoC.Get<IBrowserLauncher>();
                Common.MixpanelService = IoC.Get<IMixpanelService>();
            }
        }
    }

    /// <summary>Records the dialogs a job opens in place of WPF windows.</summary>
    internal class RecordingWindowManager : IWindowManager
    {
        public List<object> Shown { get; } = new List<object>();

        public Func<object, bool?> Answer { get; set; } = model => null;

        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            lock (Shown)
                Shown.Add(rootModel);
            return Answer(rootModel);
        }

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            lock (Shown)
                Shown.Add(rootModel);
        }
    }
}
