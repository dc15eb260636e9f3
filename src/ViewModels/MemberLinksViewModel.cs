/*
 * Backs the logged-in member tab. Activating it marks this tab active in the shared AtomModel and
 * publishes a cleared error message. CheckForUpdates runs the injected update view model's
 * AutoUpdate only while no connection is active, sets a busy flag around it, and shows a
 * not-available notice afterwards.
 */
namespace PelvaTec.App.ViewModels
{
    using Caliburn.Micro;
    using Entity.Enums;
    using Entity.Models;
    using Microsoft.Toolkit.Uwp.Notifications;
    using PelvaTec.App.Controls.Notifications;
    using PelvaTec.App.Models;
    using PelvaTec.App.Properties;
    using PelvaTec.App.UserControls;
    using PelvaTec.Entity;
    using PelvaTec.Service.Contracts;
    using System;
    using System.Windows;

    public class MemberLinksViewModel : ConnectionStatus
    {
        private Caliburn.Micro.IEventAggregator _events;
        private ISentryService _sentryService;
        private UpdateViewModel _updateViewModel;
        public MemberLinksViewModel(Service.Contracts.IAtomService atomService, Caliburn.Micro.IEventAggregator events, ISentryService sentryService, UpdateViewModel updateViewModel)
        {
            _sentryService = sentryService;
            // DisplayName is given an image asset path here rather than text.
            DisplayName = "/assets/hamburger/ic_menu_user.png";
            _events = events;
            this._updateViewModel = updateViewModel;
        }
        protected override async void OnActivate()
        {
            try
            {
                // The tab is set before publishing, so the shared model already names this tab
                // when error listeners react; any exception from either step is caught and
                // dropped.
                AtomModel.ActiveTab = TabScreen.LoggedInUser;
                await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
            }
            catch (Exception)
            {
            }
        }
        bool _isLoading = false;
        /// <summary>
        /// The setter raises a change notification on every set, even when the value is unchanged,
        /// so bound busy indicators refresh.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }
        public async void CheckForUpdates()
        {
            // Updates are refused while connected: the user is warned and nothing else changes,
            // including IsLoading.
            if (AtomModel.IsConnected)
            {
                MessageBoxExtended.Show(Resources.CheckForUpdateDisconnectVPN, Resources.Warning, MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
                return;

            }
            IsLoading = true;
            await _updateViewModel.AutoUpdate(true);
            IsLoading = false;
            // UpdateType is read only after AutoUpdate completes, so the notice reflects whatever
            // state that call left.
            if (AtomModel.UpdateType == UpdateType.UnAvailable)
            {
                MessageBoxExtended.Show(Resources.InstallNotAvailableMessage, Resources.InstallNotAvailableHeading, MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
            }
        }
    }

}
