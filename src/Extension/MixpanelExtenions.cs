/*
 * Wraps each analytics event the app sends through IMixpanelService in a named extension method.
 * Every method starts from a new MixpanelProperties dictionary, adds the event's own properties
 * and fires the matching MixpanelEvents value against AtomModel.HostingID. Several methods set
 * username to null through the indexer, which replaces any username in the base dictionary or adds
 * the key; the other keys are inserted with Add. Enum arguments are sent as their member names via
 * ToString.
 */
using PelvaTec.App.Models;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;

namespace PelvaTec.App.Extension
{
    public static class MixpanelExtenions
    {
        /// <summary>
        /// Records the LoginVia member name under login_via and sends username as null.
        /// </summary>
        public static void SendClickLogin(this IMixpanelService mixpanelService, LoginVia via)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("login_via", via.ToString());
            dictionary["username"] = null;
            // FireEvent receives the event, the hosting ID read from AtomModel at call time, and
            // the assembled dictionary.
            mixpanelService.FireEvent(MixpanelEvents.app_click_login, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// The route and return web-login events add nothing to the base properties except a null
        /// username.
        /// </summary>
        public static void SendRouteWebLogin(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary["username"] = null;

            mixpanelService.FireEvent(MixpanelEvents.app_route_web_login, AtomModel.HostingID, dictionary);
        }
        public static void SendRetrunWebLogin(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary["username"] = null;
            mixpanelService.FireEvent(MixpanelEvents.app_return_web_login, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// The nullable source and action are sent as null when absent and otherwise as their
        /// member names. Reason, code and grant code are passed through unchanged, including null.
        /// Method is not nullable, so it is always sent as a member name.
        /// </summary>
        public static void SendFailFetchUserDetails(this IMixpanelService mixpanelService, string reason, string code, MigrationMethod method, FetchUserDetailsSource? source, FetchUserDetailsAction? action, string grantCode)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("reason", reason);
            dictionary.Add("code", code);
            dictionary.Add("method", method.ToString());
            dictionary.Add("source", source?.ToString());
            dictionary.Add("grant_code", grantCode);
            dictionary.Add("action", action?.ToString());
            dictionary["username"] = null;
            mixpanelService.FireEvent(MixpanelEvents.app_fail_fetch_user_details, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// Sends the deep-link URL unchanged under url.
        /// </summary>
        public static void SendViewInvalidDeepLinkPopup(this IMixpanelService mixpanelService, string url)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("url", url);
            mixpanelService.FireEvent(MixpanelEvents.app_view_invalid_deeplink_popup, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// Reports the deep-link action string shown in the popup under action.
        /// </summary>
        public static void SendViewDeepLinkPopup(this IMixpanelService mixpanelService, string action)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("action", action);
            mixpanelService.FireEvent(MixpanelEvents.app_view_deeplink_popup, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// The filter list arrives already formatted as one string and is sent as it is under
        /// selected_filters_list.
        /// </summary>
        public static void SendAppFilterList(this IMixpanelService mixpanelService, string listOfFilters)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("selected_filters_list", listOfFilters);
            mixpanelService.FireEvent(MixpanelEvents.app_filter_list, AtomModel.HostingID, dictionary);
        }
        public static void SendClickRetryFetchUserDetails(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            // Like the web-login events, the retry click sends a null username and nothing else.
            dictionary["username"] = null;
            mixpanelService.FireEvent(MixpanelEvents.app_click_retry_fetch_user_details, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// The view and click purchase events send the same email and via properties but fire
        /// different events: app_view_purchase_popup here and app_click_purchase below.
        /// </summary>
        public static void SendViewPurchasePopup(this IMixpanelService mixpanelService, string email, PurchasePopupVia via)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("email", email);
            dictionary.Add("via", via.ToString());
            mixpanelService.FireEvent(MixpanelEvents.app_view_purchase_popup, AtomModel.HostingID, dictionary);
        }
        public static void SendClickPurchasePopup(this IMixpanelService mixpanelService, string email, PurchasePopupVia via)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("email", email);
            dictionary.Add("via", via.ToString());
            mixpanelService.FireEvent(MixpanelEvents.app_click_purchase, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// Called with no optional arguments, it reports the WelcomeScreen interface and the
        /// profile reason.
        /// </summary>
        public static void SendLogout(this IMixpanelService mixpanelService, SelectedInterfaceScreen selectedInterface = SelectedInterfaceScreen.WelcomeScreen, LogoutReason reason = LogoutReason.profile)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("selected_interface_screen", selectedInterface.ToString());
            dictionary.Add("reason", reason.ToString());
            mixpanelService.FireEvent(MixpanelEvents.app_logout, AtomModel.HostingID, dictionary);
        }

        /// <summary>
        /// The login_via key carries the current AtomModel.Username, not a LoginVia value. The
        /// proceed event below sends the same pair.
        /// </summary>
        public static void SendAppViewMigrationPopup(this IMixpanelService mixpanelService, MigrationMethod method)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("login_via", AtomModel.Username);
            dictionary.Add("method", method.ToString());

            mixpanelService.FireEvent(MixpanelEvents.app_view_migration_popup, AtomModel.HostingID, dictionary);
        }
        public static void SendAppProceedMigration(this IMixpanelService mixpanelService, MigrationMethod method)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("login_via", AtomModel.Username);
            dictionary.Add("method", method.ToString());

            mixpanelService.FireEvent(MixpanelEvents.app_proceed_migration, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// The setup-devices view event and the API-failure event send only the base properties.
        /// </summary>
        public static void SendAppViewSeupDevices(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelService.FireEvent(MixpanelEvents.app_view_setupdevice, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// The device type string is sent unchanged under setup_devicetype.
        /// </summary>
        public static void SendAppClickSetupDevices(this IMixpanelService mixpanelService, string setup_devicetype)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("setup_devicetype", setup_devicetype);
            mixpanelService.FireEvent(MixpanelEvents.app_click_setupdevice, AtomModel.HostingID, dictionary);
        }
        public static void SendAppApiFailure(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelService.FireEvent(MixpanelEvents.app_api_failure, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// Sends the active screen's member name and the addon type string with the app_click_addon
        /// event.
        /// </summary>
        public static void SendAddonsDetail(this IMixpanelService mixpanelService, SelectedInterfaceScreen activeScreen, string addonType)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            dictionary.Add("selected_interface_screen", activeScreen.ToString());
            dictionary.Add("addon", addonType);
            mixpanelService.FireEvent(MixpanelEvents.app_click_addon, AtomModel.HostingID, dictionary);
        }
        public static void SendAppRequestSwapToken(this IMixpanelService mixpanelService, string username)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            // Username is written only when it has non-whitespace content. Otherwise the base
            // dictionary's username entry, if any, is left as it is.
            if (username.IsStringNotNullorEmptyorWhitespace())
            {
                dictionary["username"] = username;
            }
            mixpanelService.FireEvent(MixpanelEvents.app_request_swap_token, AtomModel.HostingID, dictionary);
        }
        /// <summary>
        /// The three P2P popup events (view, accept, cancel) send only the base properties and
        /// differ only in the event fired.
        /// </summary>
        public static void SendAppViewSwitchToP2PEnabledLocationPopup(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelService.FireEvent(MixpanelEvents.app_view_switch_to_p2p_enabled_location_popup, AtomModel.HostingID, dictionary);
        }
        public static void SendAppAcceptSwitchToP2PEnabledLocationPopup(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelService.FireEvent(MixpanelEvents.app_accept_switch_to_p2p_enabled_location_popup, AtomModel.HostingID, dictionary);
        }
        public static void SendAppCancelSwitchToP2PEnabledLocationPopup(this IMixpanelService mixpanelService)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelService.FireEvent(MixpanelEvents.app_cancel_switch_to_p2p_enabled_location_popup, AtomModel.HostingID, dictionary);
        }
    }
}
