/*
 * Gives the devices screen three platform actions (iOS, Android, Mac). Each one builds a
 * DevicesModel with a title, an image path and a setup page address, then passes it to the
 * inherited RedirectSetupDevices, which acts on it. All three use the same setup page and differ
 * only in title and image. Any exception is logged through the Sentry helper and not rethrown, so
 * the click handler returns normally.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.Service.Contracts;
using System;
using System.Windows;
using Common = PelvaTec.App.Common;
using DevicesModel = PelvaTec.App.Models.DevicesModel;


namespace PelvaTec.App.ViewModels
{  
    public class FenlatecDevicesViewModel : DevicesViewModel
    {
        #region Constructor
        

        /// <summary>
        /// Adds no logic of its own and hands all four services to the base view model unchanged.
        /// </summary>
        public FenlatecDevicesViewModel(IDialerToServerService dialerToServerService, IMixpanelService mixpanelService, ISentryService sentryService,ICachingService cachingService) : base(dialerToServerService, mixpanelService, sentryService, cachingService)
        {
           
        }
        #endregion Constructor

        #region Functions
        public void SetupIOS()
        {
            try
            {
                DevicesModel devicesModel = new DevicesModel();

                devicesModel.Title = "IOS";
                devicesModel.ImageUri = "/assets/Devices/Device_iOS.png";
                devicesModel.URL = "https://www.vendor.example/vpn-setup/";

                // The model is built fresh on each click, so no state is kept between clicks.
                RedirectSetupDevices(devicesModel);
            }
            catch (Exception ex)
            { PelvaTec.Service.Helper.Sentry.LoggingException(ex); }
        }

        public void SetupAndroid()
        {
            try
            {
                DevicesModel devicesModel = new DevicesModel();

                devicesModel.Title = "Android";
                devicesModel.ImageUri = "/assets/Devices/Device_Android.png";
                devicesModel.URL = "https://www.vendor.example/vpn-setup/";

                RedirectSetupDevices(devicesModel);
            }
            catch (Exception ex)
            { PelvaTec.Service.Helper.Sentry.LoggingException(ex); }
        }

        /// <summary>
        /// The image path points at the Apple asset rather than a Mac-specific one, while the title
        /// stays "Mac".
        /// </summary>
        public void SetupMac()
        {
            try
            {
                DevicesModel devicesModel = new DevicesModel();

                devicesModel.Title = "Mac";
                devicesModel.ImageUri = "/assets/Devices/Device_Apple.png";
                devicesModel.URL = "https://www.vendor.example/vpn-setup/";
                RedirectSetupDevices(devicesModel);
            }
            catch (Exception ex)
            { PelvaTec.Service.Helper.Sentry.LoggingException(ex); }
        }
        #endregion Functions
    }
}
