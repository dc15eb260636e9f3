// Stand-in for Caliburn.Micro 3.x: the bootstrapper that hooks the Application's start-up,
// points IoC at the program's container and shows the root view model in a window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        protected Application Application { get; private set; }

        public void Initialize()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
            Execute.InitializeWithDispatcher();
            if (useApplication)
            {
                Application = Application.Current;
                // No DispatcherUnhandledException handler is hooked here, unlike Caliburn, which
                // routes those to an overridable OnUnhandledException.
                Application.Startup += OnStartup;
                Application.Exit += OnExit;
            }
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Configure();
            ViewLocator.AssemblySource.AddRange(SelectAssemblies().Distinct());
        }

        protected virtual void Configure() { }

        protected virtual IEnumerable<Assembly> SelectAssemblies() => new[] { GetType().Assembly };

        /// <summary>
        /// Asking for IWindowManager tries to create the interface itself and fails; Caliburn's
        /// default swaps in WindowManager first.
        /// </summary>
        protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected virtual void OnExit(object sender, EventArgs e) { }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.Get<TViewModel>(), null, settings);
        }
    }
}
