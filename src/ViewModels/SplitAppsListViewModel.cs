using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using Microsoft.Win32;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Dialog for picking the programs whose traffic split tunnelling handles. It lists the
    /// programs already chosen (ticked) and the installed ones; Done saves the ticked ones and
    /// tells SettingsViewModel through OnSelectSpecificApplication.
    /// </summary>
    public class SplitAppsListViewModel : Screen
    {
        #region Fields

        /// <summary>
        /// Where Windows lists installed programs, for the machine and for the current user.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private readonly IEventAggregator _events;
        private BindableCollection<ApplicationListModel> _applications = new BindableCollection<ApplicationListModel>();

        #endregion Fields

        #region Constructor

        public SplitAppsListViewModel(IEventAggregator events)
        {
            _events = events;
        }

        #endregion Constructor

        #region Properties

        public BindableCollection<ApplicationListModel> Applications
        {
            get { return _applications; }
            set
            {
                _applications = value;
                NotifyOfPropertyChange(() => Applications);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The list is built on each opening from the saved selection and the installed programs.
        /// The saved entries are copied, so closing without Done leaves them as they were.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            var selected = (Common.UserSettings?.SelectedApps ?? new List<ApplicationListModel>())
                .Select(x => new ApplicationListModel { Name = x.Name, Path = x.Path, IsSelected = true });
            Applications = new BindableCollection<ApplicationListModel>(MergeApplications(selected, GetInstalledApplications()));
        }

        /// <summary>
        /// Saves the ticked programs, publishes them to the settings screen and closes. Saving
        /// comes first, because SettingsViewModel reads AtomModel.SelectedAppsForSplit from
        /// Common.UserSettings.
        /// </summary>
        public async void Done()
        {
            var selected = Applications.Where(x => x.IsSelected).ToList();

            Common.UserSettings.SelectedApps = selected;
            Common.SaveSettings(true);

            await _events.PublishOnUIThreadAsync(new OnSelectSpecificApplication()
            {
                Applications = new BindableCollection<ApplicationListModel>(selected)
            });
            TryClose(true);
        }

        public void CloseView()
        {
            TryClose(false);
        }

        /// <summary>
        /// The chosen programs first, then the installed ones that are not among them (same path,
        /// case ignored), each group by name.
        /// </summary>
        private static List<ApplicationListModel> MergeApplications(IEnumerable<ApplicationListModel> selected, IEnumerable<ApplicationListModel> installed)
        {
            var result = selected
                .Where(x => !string.IsNullOrWhiteSpace(x.Path))
                .GroupBy(x => x.Path, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            var known = new HashSet<string>(result.Select(x => x.Path), StringComparer.OrdinalIgnoreCase);
            result.AddRange(installed
                .Where(x => known.Add(x.Path))
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// Programs from the uninstall keys (64- and 32-bit machine view, and the current user)
        /// whose DisplayIcon points at an executable that exists. System components and updates
        /// are left out.
        /// </summary>
        private static IEnumerable<ApplicationListModel> GetInstalledApplications()
        {
            var applications = new List<ApplicationListModel>();
            var roots = new[]
            {
                new { Hive = RegistryHive.LocalMachine, View = RegistryView.Registry64 },
                new { Hive = RegistryHive.LocalMachine, View = RegistryView.Registry32 },
                new { Hive = RegistryHive.CurrentUser, View = RegistryView.Default }
            };

            foreach (var root in roots)
            {
                try
                {
                    using (var baseKey = RegistryKey.OpenBaseKey(root.Hive, root.View))
                    using (var uninstall = baseKey.OpenSubKey(UninstallKey))
                    {
                        if (uninstall == null)
                        {
                            continue;
                        }

                        foreach (var name in uninstall.GetSubKeyNames())
                        {
                            using (var entry = uninstall.OpenSubKey(name))
                            {
                                var application = ReadApplication(entry);
                                if (application != null)
                                {
                                    applications.Add(application);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A hive or view this system or user cannot read adds nothing.
                }
            }

            return applications;
        }

        private static ApplicationListModel ReadApplication(RegistryKey entry)
        {
            if (entry == null)
            {
                return null;
            }

            var displayName = entry.GetValue("DisplayName") as string;
            var displayIcon = entry.GetValue("DisplayIcon") as string;
            var isSystemComponent = Convert.ToInt32(entry.GetValue("SystemComponent") ?? 0) == 1;
            var isUpdate = entry.GetValue("ParentKeyName") != null;
            if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(displayIcon) || isSystemComponent || isUpdate)
            {
                return null;
            }

            var path = ExecutablePathFromIcon(displayIcon);
            if (path == null)
            {
                return null;
            }

            return new ApplicationListModel { Name = displayName.Trim(), Path = path };
        }

        /// <summary>
        /// DisplayIcon holds a path, often quoted and often followed by ",index". Only an existing
        /// .exe is taken.
        /// </summary>
        private static string ExecutablePathFromIcon(string displayIcon)
        {
            var path = displayIcon.Trim();
            var comma = path.LastIndexOf(',');
            if (comma > 0 && int.TryParse(path.Substring(comma + 1).Trim(), out _))
            {
                path = path.Substring(0, comma);
            }
            path = Environment.ExpandEnvironmentVariables(path.Trim().Trim('"'));

            if (!path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || !File.Exists(path))
            {
                return null;
            }
            return path;
        }

        #endregion Methods
    }
}
