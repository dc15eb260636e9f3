/*
 * Carries out notification and deep-link actions: opening a browser, moving to a screen, opening a
 * members-area page or starting a connection. Navigation and connection are requested by
 * publishing NavigateToRequest and ConnectionRequest messages on the UI thread through the shared
 * IEventAggregator. Whatever subscribes to those messages does the actual work.
 */
using System;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Entity.Enums;
using Caliburn.Micro;

namespace PelvaTec.App.Handlers
{
    public class NotificationDelegates : INotificationDelegates
    {
        public IEventAggregator EventAggregator { get; }

        public NotificationDelegates(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }
        public void OpenUrl(string url)
        {
            // Blank or whitespace-only URLs are ignored.
            if (!string.IsNullOrWhiteSpace(url))
                BrowserHelper.OpenBrowser("", url, true);
        }
        public void OpenScreen(string screen)
        {
            // Unknown screen names map to null, and then nothing is published.
            var viewModelType = GetViewModelTypeForScreen(screen);
            if (viewModelType != null)
                EventAggregator.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = viewModelType,
                    SelectedSettingsTab = GetSettingsTab(screen)
                });
        }
        public void OpenMembersArea(string destination)
        {
            // Only the destination placeholder is replaced here. The resulting template goes
            // through Common.GenerateLink before the browser opens it.
            string initialUrl = "https://www.members.example/applinks/autologin?redirect_to=_destinationSlug__username__uuid__token_".Replace("_destinationSlug_", destination);
            var linkToOpen = Common.GenerateLink(initialUrl);
            BrowserHelper.OpenBrowser("", linkToOpen, true);
        }
        public void Connect(string _country = null, string _protocol = null, string _url = null, bool _isDeepLink = false, bool _intrusive = false)
        {
            // Navigation to the dashboard is published before the connection request, so
            // subscribers receive them in that order. Called with no arguments, every field of the
            // request is null or false.
            EventAggregator.PublishOnUIThread(new NavigateToRequest()
            {
                ViewModelType = typeof(DashboardViewModel)
            });
            EventAggregator.PublishOnUIThread(new ConnectionRequest()
            {
                Country = _country,
                Protocol = _protocol,
                Url = _url,
                IsDeepLinks = _isDeepLink,
                IsIntrusive = _intrusive
            });
        }
        private Type GetViewModelTypeForScreen(string screen)
        {
            Type viewModelType = null;
            switch (screen)
            {
                case "locations":
                    viewModelType = typeof(CountriesConnectViewModel);
                    break;
                case "refer-a-friend":
                    viewModelType = typeof(ReferAFriendViewModel);
                    break;
                case "account-details":
                    viewModelType = typeof(ProfileViewModel);
                    break;
                case "settings":
                    viewModelType = typeof(SettingsViewModel);
                    break;
                // Both settings and protocols open SettingsViewModel; GetSettingsTab picks which
                // tab is shown.
                case "protocols":
                    viewModelType = typeof(SettingsViewModel);
                    break;
                case "support":
                    viewModelType = typeof(SupportViewModel);
                    break;
            }
            return viewModelType;
        }
        private SettingsTab GetSettingsTab(string screen)
        {
            // Every screen other than protocols yields the Settings tab, including screens that
            // open other view models.
            return screen == "protocols" ? SettingsTab.Protocols : SettingsTab.Settings;
        }

        public void Dismiss()
        {
        }
    }
}
