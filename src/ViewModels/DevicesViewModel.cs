/*
 * Builds the setup-on-devices menu screen. On activation it marks the devices tab as active, sends
 * a view event to the analytics service and fills Devices with a fixed list of three entries, each
 * with a title, image path and link. The IsSuccessfull flag is shared by the loaders and makes
 * later activations skip that work once a list has been set. GetListOfDevices is a second loader:
 * it asks the server for the list and, on any non-200 reply, reads the cached
 * "setup-other-devices" JSON instead, and both of its paths end in the same mapping step.
 * Selecting an entry sends a click event and opens its link.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using PelvaTec.App.Extension;
using PelvaTec.App.Models;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using System;
using System.Collections.Generic;
using PelvaTec.Service.Helper;
using System.Diagnostics;
using System.Security.Policy;

namespace PelvaTec.App.ViewModels
{
    public class DevicesViewModel :ConnectionStatus
    {
        IDialerToServerService _dialerToServerService;
        IMixpanelService _mixpanelService;
        ISentryService _sentryService;

        /// <summary>
        /// Starts as an empty collection so the view has a list to bind before the first load; the
        /// loaders replace the whole collection rather than editing this one.
        /// </summary>
        BindableCollection<DevicesModel> _devices = new BindableCollection<DevicesModel>();
        private bool _isShowLoadingDevices;
        /// <summary>
        /// Set to true once a list has been built and to false when a load throws; OnActivate reads
        /// it so a screen that already shows devices is not rebuilt on each visit.
        /// </summary>
        bool IsSuccessfull;
        ICachingService _cachingService { get; }

        public DevicesViewModel(
            IDialerToServerService dialerToServerService,
            IMixpanelService mixpanelService,
            ISentryService sentryService,
            ICachingService cachingService)
        {
            // DisplayName holds an icon path and DisplayItemName the menu label, which together
            // make up this screen's entry in the hamburger menu.
            DisplayName = "/assets/hamburger/ic_menu_device.png";
            DisplayItemName= "SETUP ON DEVICES";
            this.AutomationId = "ic_devices_menu";
            _cachingService = cachingService;

            _dialerToServerService = dialerToServerService;
            _mixpanelService = mixpanelService;
            _sentryService = sentryService;
        }

        protected override  void OnActivate()
        {
            try
            {
                AtomModel.ActiveTab = TabScreen.Setup_Devices;

                // Only the first activation, or one that follows a failed load, sends the view
                // event and rebuilds the list.
                if (!IsSuccessfull)
                {
                    _mixpanelService.SendAppViewSeupDevices();
                    // The loader is shown before the build, and each loader path clears it again,
                    // whether it succeeds or fails.
                    IsShowLoadingDevices = true;
                    GetListOfDevices_Hardcoded();
                }
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        public bool IsShowLoadingDevices
        {
            set { _isShowLoadingDevices = value;
                NotifyOfPropertyChange(() => this.IsShowLoadingDevices);
            }
            get
            {
                return _isShowLoadingDevices;
            }
        }

        public BindableCollection<DevicesModel> Devices
        {
            get
            {
                return _devices;
            }

            set
            {
                _devices = value;
                NotifyOfPropertyChange(() => this.Devices);
            }
        }

        public async void GetListOfDevices()
        {
            try
            {
                // This await sits inside an async void method, so callers cannot wait for the list
                // or see its errors; every failure, including a null reply, lands in the catch
                // below.
                DevicesReply response = await _dialerToServerService.GetSetupOtherDevices();


                // Any code other than 200 falls back to the cached copy of the same list rather
                // than leaving the screen empty.
                if (response.header.response_code == 200)
                {
                    ObjectMapperSetupDevices(response.body);
                }

                else
                {
                    SetupDevicesBody _setupDevicesBody = JsonConvert.DeserializeObject<SetupDevicesBody>(this._cachingService.GetContent("setup-other-devices"));
                    ObjectMapperSetupDevices(_setupDevicesBody);
                }
            }
            catch (Exception ex)
            {
                // Clearing IsSuccessfull lets the next activation try the load again.
                IsShowLoadingDevices = false;
                IsSuccessfull = false;
                _sentryService.LoggingException(ex);
            }
        }

        /// <summary>
        /// Maps each server entry to a DevicesModel, using its light_x1 image. It then hides the
        /// loader, swaps in a new collection and marks the load as done. If setup_devices is null
        /// the loop throws, and the catch in GetListOfDevices handles it.
        /// </summary>
        void ObjectMapperSetupDevices(SetupDevicesBody _setupDevicesBody)
        {
            List<DevicesModel> _listOfDevices = new List<DevicesModel> { };
            foreach (var item in _setupDevicesBody.setup_devices)
            {
                DevicesModel _newDevice = new DevicesModel();
                _newDevice.Title = item.title;
                _newDevice.ImageUri = item.light_x1;
                _newDevice.URL = item.url;

                _listOfDevices.Add(_newDevice);
            }
            IsShowLoadingDevices = false;
            // Assigning a new collection goes through the Devices setter, which raises one change
            // notification instead of one per item.
            Devices = new BindableCollection<DevicesModel>(_listOfDevices);
            IsSuccessfull = true;
        }

        /// <summary>
        /// Builds the three-entry list without calling the server; the entries share one link and
        /// differ only in title and image.
        /// </summary>
        void GetListOfDevices_Hardcoded()
        {
            try
            {

                List<DevicesModel> _listOfDevices = new List<DevicesModel> { };

                DevicesModel _newDevice = new DevicesModel();
                _newDevice.Title = "IOS";
                _newDevice.ImageUri = "/assets/Devices/Device_iOS.png";
                _newDevice.URL = "https://www.vpnvendor.example/vpn-setup/";
                _listOfDevices.Add(_newDevice);

                _newDevice = new DevicesModel();
                _newDevice.Title = "Android";
                _newDevice.ImageUri = "/assets/Devices/Device_Android.png";
                _newDevice.URL = "https://www.vpnvendor.example/vpn-setup/";
                _listOfDevices.Add(_newDevice);

                _newDevice = new DevicesModel();
                _newDevice.Title = "Mac";
                _newDevice.ImageUri = "/assets/Devices/Device_Apple.png";
                _newDevice.URL = "https://www.vpnvendor.example/vpn-setup/";
                _listOfDevices.Add(_newDevice);

                IsShowLoadingDevices = false;
                Devices = new BindableCollection<DevicesModel>(_listOfDevices);
                IsSuccessfull = true;
            }
            catch (Exception ex)
            {

                IsShowLoadingDevices = false;
                IsSuccessfull = false;
                _sentryService.LoggingException(ex);
            }
        }

        /// <summary>
        /// Called from the view with the clicked entry. The entry's title is sent as the analytics
        /// label before its link opens.
        /// </summary>
        public void RedirectSetupDevices(DevicesModel _devicesModel)
        {
            _mixpanelService.SendAppClickSetupDevices(_devicesModel.Title);

            RedirectToBrowser(_devicesModel.URL);
        }

        /// <summary>
        /// A failure to launch the browser is reported, and the click has no visible effect.
        /// </summary>
        void RedirectToBrowser(string url)
        {
            try
            {
                // Process.Start with a URL asks the shell to open it with the default handler for
                // that scheme.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }
    }
}
