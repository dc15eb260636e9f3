/*
 * Decides at startup whether this process is the first copy of the app by means of a GUID-keyed
 * single-instance helper. The first copy subscribes to command lines forwarded by later launches,
 * queues any deep link passed at startup, fills the shared Common settings from version info, user
 * settings and the IoC container, then continues normal WPF startup. A later copy tries to bring
 * the existing window forward, forwards its own command line and shuts down. Forwarded arguments
 * are matched against two URI prefixes: auth-code links raise OnNewAuthCodeRecieved and app links
 * raise OnPureLinksRecieved. Unhandled dispatcher exceptions go to Sentry and are marked handled,
 * and exit disposes the single-instance helper.
 */
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity;
using PelvaTec.Entity.Models;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using Sentry;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Sentry.Protocol;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using PelvaTec.App.Extension;
using Caliburn.Micro;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Concurrent;
using PelvaTec.App.Properties;
using PelvaTec.Infrastructure.Helper;

namespace PelvaTec.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        #region Properties

        /// <summary>
        /// Started when the App type is first initialized, so its elapsed time counts from that
        /// point rather than from any later startup step.
        /// </summary>
        public static Stopwatch stopWatch { get; } = Stopwatch.StartNew();

        private System.Threading.Mutex m_Mutex;

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public static string AppName
        {
            get { return "QuateVik"; }
        }

        /// <summary>
        /// Gets the name of the product/organization.
        /// </summary>
        public static string OrganizationName
        {
            get { return "QuateVik"; }
        }

        /// <summary>
        /// Set to true in OnStartup whenever the first instance is launched with one or more
        /// arguments.
        /// </summary>
        public static bool UpgradeSettings { get; set; } = false;

        #endregion Properties

        public delegate void AddStatusMessageDelegate(string strMessage);

        public delegate void AddStatusPureLinksDelegate(string strMessage);

        public const string DefaultDsn = "https://YOUR_SENTRY_KEY@sentry.io/YOUR_SENTRY_PROJECT_ID";

        private SingleInstance singleInstance;

        [System.Runtime.InteropServices.DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern IntPtr FindWindow(string cls, string win);

        [System.Runtime.InteropServices.DllImport("user32")]
        static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Static, so subscribers receive auth codes from any later launch without holding a
        /// reference to the App instance.
        /// </summary>
        public static event AddStatusMessageDelegate OnNewAuthCodeRecieved;

        public static event AddStatusPureLinksDelegate OnPureLinksRecieved;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Every copy of the app, and PelvaTec.Launcher, must use this same GUID to find the
            // first instance. Builds with different GUIDs would all run as first instances.
            var guid = new Guid("f10cca65-1481-4ddf-bf5b-8a17d5ce25ab");
            this.singleInstance = new SingleInstance(guid);

            if (this.singleInstance.IsFirstInstance)
            {
                this.singleInstance.ArgumentsReceived += singleInstance_ArgumentsReceived;
                this.singleInstance.ListenForArgumentsFromSuccessiveInstances();
                // A null event argument or null Args array makes the lifted comparison false, so
                // startup then proceeds as if no arguments were given.
                if (e?.Args?.Length > 0)
                {
                    UpgradeSettings = true;
                    OnStartupDeepLinks(e.Args);
                }
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                Common.ProductBuildVersion = fileVersionInfo.ProductVersion;
                Common.ProductFileVersion = fileVersionInfo.FileVersion;
                Common.Environment = PelvaTec.App.Properties.Settings.Default.Environment;
                Common.ReleaseType = PelvaTec.App.Properties.Settings.Default.ReleaseType;
                Common.ReleaseTypeCode = PelvaTec.App.Properties.Settings.Default.ReleaseTypeCode;
                Common.ProductVersion = Common.ProductFileVersion + "-" + Common.ReleaseTypeCode + "(" + Common.ProductBuildVersion + ")";
                Common.MuteTracker = PelvaTec.App.Properties.Settings.Default.MuteTracker;
                Common.AppLanguage = PelvaTec.App.Properties.Settings.Default.AppLanguage;
                AutoConnectOptionModel.RecommendedLocationLocalizedDisplayName = PelvaTec.App.Properties.Resources.AutoConnectOptionRecommendedLocation;
                // The returned lambda reads Resources.Culture on each call, so lookups follow the
                // culture set a few lines below.
                Common.Resources.GetString = GetResourceString();

                Common.SettingsProvider = IoC.Get<ISettingsProvider>();

                Common.BrowserLauncher = IoC.Get<IBrowserLauncher>();
                Common.MixpanelService = IoC.Get<IMixpanelService>();

                PelvaTec.Service.Helper.Common.CachedFiles.RemoteConfig = "remoteconfig";

                // The CultureInfo constructor throws for a null or unrecognized name, so
                // AppLanguage must hold a valid culture name.
                PelvaTec.App.Properties.Resources.Culture = new CultureInfo(Common.AppLanguage);

                base.OnStartup(e);

            }
            else
            {
                // Runs before the arguments are forwarded so the existing window is restored and
                // focused for the link it is about to receive.
                ActivateWindow();
                this.singleInstance.PassArgumentsToFirstInstance(Environment.GetCommandLineArgs());

                // Shuts this second copy down without running base.OnStartup.
                Application.Current.Shutdown();
            }
        }

        private static void singleInstance_ArgumentsReceived(object sender, ArgumentsReceivedEventArgs e)
        {
            try
            {

                // The sender forwards Environment.GetCommandLineArgs, whose first element is the
                // executable path, so at least two elements are needed for any link to be present.
                if (e.Args.Length > 1)
                {
                    foreach (var argument in e.Args)
                    {
                        // A case-sensitive prefix match, unlike the startup deep-link check, which
                        // lowercases the argument before matching.
                        if (argument?.StartsWith(URISchemeString) == true)
                        {
                            IoC.Get<IMixpanelService>().SendRetrunWebLogin();

                            var authTokenWithSessionId = argument.Replace(URISchemeString, string.Empty).Split('&').First();
                            OnNewAuthCodeRecieved.Invoke(authTokenWithSessionId);

                        }
                        else if (argument?.StartsWith(URIPureLinksString) == true)
                        {
                            OnPureLinksRecieved?.Invoke(argument.ToLower());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing or from a subscriber is reported through the Sentry
                // helper and does not propagate back to the single-instance helper that raised the
                // event.
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        private const string URISchemeString = "quatevik://home/?code=";
        private const string URIPureLinksString = "quatevik://applinks";

        private static void OnStartupDeepLinks(string[] args)
        {
            try
            {
                // The argument is lowercased before matching, so this prefix check ignores case;
                // only the first matching argument is queued, and it is queued in lowercase.
                var deepLinkUri = args.Where(x => x.ToLower().StartsWith(URIPureLinksString)).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(deepLinkUri))
                {
                    Common.DeepLinksQueue.Enqueue(deepLinkUri.ToLower());
                }
            }
            catch { }
        }

        private static Func<string, string> GetResourceString()
        {
            return resourceName =>
            {
                // Stays empty only when the lookup throws; for a missing name
                // ResourceManager.GetString returns null, and that null is passed on.
                var resourceData = string.Empty;
                try
                {
                    resourceData = PelvaTec.App.Properties.Resources.ResourceManager.GetString(resourceName, PelvaTec.App.Properties.Resources.Culture);
                }
                catch
                {
                }

                return resourceData;
            };
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Initializes the SDK for this single report; disposing the returned handle at the end
            // of the using block flushes and closes it.
            using (SentrySdk.Init(
                options =>
                {
                    options.Dsn = PelvaTec.App.Properties.Settings.Default.SentryDsn;
                    options.AttachStacktrace = true;
                    options.SendDefaultPii = true;
                    options.Environment = Common.Environment;
                    options.Release = Common.ProductVersion;
                }))
            {
                SentrySdk.CaptureException(e.Exception);
            }
            // Marking the exception handled keeps the application running after the report.
            e.Handled = true;
        }

        private static bool ActivateWindow()
        {
            bool success = false;
            // A null class name makes FindWindow match any top-level window whose title is exactly
            // AppName.
            IntPtr hwnd = FindWindow(null, AppName);
            if (hwnd != IntPtr.Zero)
            {
                // The value returned is ShowWindow's result, which reports whether the window was
                // visible before the call rather than whether the call worked.
                success = ShowWindow(hwnd, 9);
                SetForegroundWindow(hwnd);
            }
            return success;
        }

        private static void BringAppToFront()
        {
            Process currentProcess = Process.GetCurrentProcess();
            // Targets every other process with this process's name; a process without a main
            // window supplies a zero handle.
            foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (process.Id != currentProcess.Id)
                {
                    SetForegroundWindow(process.MainWindowHandle);
                }
            }
        }

        public static string SettingsDirectory
        {
            // For example, %LOCALAPPDATA%\QuateVik. The folder name follows OrganizationName.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), OrganizationName); }
        }

        /// <summary>
        /// Releases and closes the mutex only when one is held and disposal is explicit, then
        /// clears the field so a repeated call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                //Release Mutex if owned
                if (m_Mutex != null)
                {
                    m_Mutex.ReleaseMutex();
                    m_Mutex.Close();
                    m_Mutex = null;
                }
            }
        }

        /// <summary>
        /// Release mutex if exists before shutdown
        /// </summary>
        public void Dispose()
        {
            // Relies on OnStartup having already assigned singleInstance.
            this.singleInstance.Dispose();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Good place to release mutex handle before exiting
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Dispose();
            base.OnExit(e);
        }
    }

    /// <summary>
    /// Carries the command-line array forwarded from a later launch to the first instance.
    /// </summary>
    public class ArgumentsReceivedEventArgs : EventArgs
    {
        public string[] Args { get; set; }
    }
}
