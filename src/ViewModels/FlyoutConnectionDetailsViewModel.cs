/*
 * Drives the connection-details flyout at the bottom of the dashboard. It shows download and
 * upload speeds from speed-test messages, a port-forwarding button whose text and link depend on
 * the account, and a dedicated-IP entry that opens an add-on dialog. Speed results arrive through
 * the event aggregator as OnSpeedMeasurementResponse messages and are kept in two string fields,
 * so a later activation can show them again. Port-forwarding details are fetched each time the
 * tunnel reports Connected, with retries on failure.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.SpeedTest.Enums;

namespace PelvaTec.App.ViewModels
{
    public class FlyoutConnectionDetailsViewModel : FlyoutBaseViewModel, IHandle<OnSpeedMeasurementResponse>
    {
        /// <summary>
        /// Kept alongside the base EventAggregator; after the constructor both refer to the same
        /// instance.
        /// </summary>
        private IEventAggregator _eventAggregator;
        private readonly IPortForwardingDetailsService _pfDetailsService;
        /// <summary>
        /// Holds the last formatted whole-test results, such as "52.3 Mb/s". Both are emptied when
        /// a ping-and-jitter test arrives, so stale figures are not shown again.
        /// </summary>
        string downloadSpeed = string.Empty;
        string uploadSpeed = string.Empty;

        public FlyoutConnectionDetailsViewModel(IEventAggregator eventAggregator, IWindowManager windowManager, GetDedicatedAddOnViewModel dedicatedAddOnViewModel, IMixpanelService mixpanelService, IAtomService atomService, IPortForwardingDetailsService pfDetailsService)
        {
            _eventAggregator = eventAggregator;
            EventAggregator = eventAggregator;
            // Subscribing is what routes speed-measurement messages to Handle; without it the
            // speeds never update.
            _eventAggregator.Subscribe(this);
            Header = "";
            Position = Position.Bottom;
            Theme = FlyoutTheme.Light;
            WindowManager = windowManager;
            MixpanelService = mixpanelService;
            DedicatedAddOnViewModel = dedicatedAddOnViewModel;
            SetDefaultValueOfDownloadAndUploadSpeed();
            _pfDetailsService = pfDetailsService;
            // Each tunnel that comes up fetches the account's port-forwarding details.
            atomService.StatusChanged += status =>
            {
                if (status.CurrentStatus == Entity.Enums.CurrentStatus.Connected)
                {
                    LoadPortForwardingDetails();
                }
            };
        }

        public IWindowManager WindowManager { get; }
        public IMixpanelService MixpanelService { get; }
        private GetDedicatedAddOnViewModel DedicatedAddOnViewModel { get; set; }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        protected override void OnActivate()
        {
            // Speed figures are touched only when network analysis is enabled; otherwise the
            // flyout keeps whatever it showed before.
            if (AtomModel.IsEnableNetworkAnalysis)
            {
                // While a during-connection test is running, the loader stays visible and the last
                // whole-test figures are put back into the labels, but only if both of them exist.
                if (SpeedMeasurementModel.IsDuringConnectionSpeedTestProcessStarted)
                {
                    IsDisplaySpeedMeasurmentLoader = true;
                    SetDefaultValueOfDownloadAndUploadSpeed();

                    if (!string.IsNullOrEmpty(downloadSpeed) && !string.IsNullOrEmpty(uploadSpeed))
                    {
                        DownloadSpeedInMBs = downloadSpeed;
                        UploadSpeedInMBs = uploadSpeed;
                    }
                }
                else
                {
                    IsDisplaySpeedMeasurmentLoader = false;
                }
            }

            base.OnActivate();
        }

        public void OnEnabledPortsClicked()
        {
            // Accounts without port forwarding are sent to the add-on purchase page and all others
            // to the port management page; the link passes through Common.GenerateLink before it
            // opens.
            var url = PortForwardingDetailsStatus == PortForwardingDetailsStatus.NotAvailable
                ? @"https://www.vpnportal.example/applinks/get-port-forwarding-addon?_username__uuid__token_"
                : @"https://www.vpnportal.example/applinks/portforwarding?_username__uuid__token_";

            BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink(url), true);

            // Only the purchase path is reported as an add-on click.
            if (PortForwardingDetailsStatus == PortForwardingDetailsStatus.NotAvailable)
            {
                SendPFAddonClickMixpanelEvent();
            }
        }

        /// <summary>
        /// The ports button shows the forwarded ports, or offers the add-on when the account has
        /// none. A failed call is tried again up to the maximum attempts, in the retry state.
        /// </summary>
        private async void LoadPortForwardingDetails()
        {
            try
            {
                var details = await _pfDetailsService.GetPortForwardingDetails();
                PortForwardingDetailsStatus = details.is_available ? PortForwardingDetailsStatus.Available : PortForwardingDetailsStatus.NotAvailable;
                // For example, ports 8080 and 9000 produce "Enabled ports: 8080, 9000".
                EnabledPortsText = details.is_available ? "Enabled ports: " + string.Join(", ", details.ports) : "Get port forwarding";
                IsPFRetryEnabled = false;
                IsDisplayPortsLoader = false;
            }
            catch (Exception)
            {
                IsPFRetryEnabled = true;
                // The counter is incremented before the comparison, so with a maximum of 3 there
                // are three calls in all: the first and second failures retry and the third stops.
                // Each retry starts at once, with no delay, and is not awaited.
                if (++PFFailedAttemtps < _MAX_PF_ATTEMPTS_COUNT)
                {
                    LoadPortForwardingDetails();
                }
            }
        }

        public void OnIPTypeClicked()
        {
            // A connection that is already on a dedicated IP has nothing to offer, so the click
            // does nothing.
            if (IsDedicated)
            {
                return;
            }

            // A user who is subscribed but not connected through the dedicated IP is told to
            // connect to it instead of being offered the purchase.
            if (IsDedicatedSubscribed)
            {
                MessageBoxExtended.Show(Resources.ConnectToDedicatedIPText, Resources.DedicatedIPHeading, MessageBoxButton.OK, "", false, Resources.OK, "", true, false, false, false, false, false, false);
                return;
            }

            // Opens the add-on dialog at a fixed 550 by 565 size, with no window chrome and no
            // taskbar entry.
            var settings = new Dictionary<string, dynamic>
            {
                { "WindowStyle", WindowStyle.None },
                { "Title", App.AppName },
                { "MaxWidth", 550 },
                { "MaxHeight", 565 },
                { "MinWidth", 550 },
                { "MinHeight", 565 },
                { "ShowInTaskbar", false }
            };
            this.SendDedicatedIPAddonDetailMixpanelEvent();

            // ShowDialog is modal and returns only after the dialog closes.
            WindowManager.ShowDialog(this.DedicatedAddOnViewModel, settings: settings);
        }

        private void SendDedicatedIPAddonDetailMixpanelEvent()
        {
            var mixpanelProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelProperties.Add("addon", "dedicated_ip");
            mixpanelProperties.Add("selected_interface", "connection_details");
            mixpanelProperties.Add("selected_interface_screen", "Dashboard");

            this.MixpanelService.FireEvent(MixpanelEvents.app_click_addon_details, AtomModel.HostingID, mixpanelProperties);
        }

        private void SendPFAddonClickMixpanelEvent()
        {
            var mixpanelProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelProperties.Add("addon", "portforwarding");
            mixpanelProperties.Add("selected_interface", "connection_details");
            mixpanelProperties.Add("selected_interface_screen", "Dashboard");
            this.MixpanelService.FireEvent(MixpanelEvents.app_click_addon, AtomModel.HostingID, mixpanelProperties);
        }

        /// <summary>
        /// Ping-and-jitter messages, whether before or during connection, clear the stored speeds.
        /// Only the pre-connection kind that carries data also saves its download speed as the
        /// user's base speed. Whole-test messages either hide the loader on error, or format and
        /// show both speeds with a " Mb/s" suffix; for example, 48.2 becomes "48.2 Mb/s".
        /// </summary>
        public void Handle(OnSpeedMeasurementResponse message)
        {
            if (message.speedMeasurementType == SpeedMeasurementType.anonymousPingAndJitter ||
                 message.speedMeasurementType == SpeedMeasurementType.anonymousPingAndJitterDuringConnection)
            {
                downloadSpeed = string.Empty;
                uploadSpeed = string.Empty;

                this.SetDefaultValueOfDownloadAndUploadSpeed();

                if (message.speedMeasurementType == SpeedMeasurementType.anonymousPingAndJitter &&
                    message.speedMeasurementData != null)
                {
                    // The base speed is stored together with its measurement time, and
                    // SaveSettings writes both.
                    Common.UserSettings.PreConnectionBaseSpeedOfUser = Convert.ToDouble(message.speedMeasurementData.DownloadSpeedMbs);
                    Common.UserSettings.PreConnectionSpeedMeasurementTime = SpeedMeasurementModel.PreConnectionSpeedMeasurementTime;
                    Common.SaveSettings(true);
                }
            }
            else if (message.speedMeasurementType == SpeedMeasurementType.wholeSpeedTest)
            {
                // On error the labels go back to their defaults, and the stored strings keep their
                // earlier values.
                if (message.IsErrorOccuredDuringSpeedMeasurement)
                {
                    IsDisplaySpeedMeasurmentLoader = false;
                    this.SetDefaultValueOfDownloadAndUploadSpeed();
                    return;
                }

                downloadSpeed = message.speedMeasurementData.DownloadSpeedMbs + " Mb/s";
                uploadSpeed = message.speedMeasurementData.UploadSpeedMbs + " Mb/s";

                DownloadSpeedInMBs = downloadSpeed;
                UploadSpeedInMBs = uploadSpeed;
                IsDisplaySpeedMeasurmentLoader = false;
            }
        }
    }
}
