/*
 * Analytics event names, one string constant each, whose value is spelled exactly like its
 * constant's name, so the identifier and the text it stands for never differ. The constants stand
 * in ordinal alphabetical order, which scatters the events of one flow through the list; a new one
 * goes in at its sorted place. Being const, each value is copied into the code that uses it when
 * that code is compiled, so a changed value reaches another assembly only once that assembly is
 * rebuilt.
 */
namespace PelvaTec.Service
{
    public static class MixpanelEvents
    {
        /// <summary>
        /// Accept, cancel and view of the switch-to-P2P-location popup form a set of three; sorting
        /// puts the view event near the end.
        /// </summary>
        public const string app_accept_switch_to_p2p_enabled_location_popup = "app_accept_switch_to_p2p_enabled_location_popup";

        public const string app_api_failure = "app_api_failure";

        public const string app_cancel_switch_to_p2p_enabled_location_popup = "app_cancel_switch_to_p2p_enabled_location_popup";

        /// <summary>
        /// The troubleshoot flow has five events: view, start, click_cta, cancel and complete.
        /// </summary>
        public const string app_cancel_troubleshoot = "app_cancel_troubleshoot";

        public const string app_cancelled = "app_cancelled";

        public const string app_change_language = "app_change_language";

        public const string app_clear_notification = "app_clear_notification";

        public const string app_click_addon = "app_click_addon";

        public const string app_click_addon_details = "app_click_addon_details";

        public const string app_click_cta_troubleshoot = "app_click_cta_troubleshoot";

        public const string app_click_grace_period_popup = "app_click_grace_period_popup";

        public const string app_click_login = "app_click_login";

        public const string app_click_notification = "app_click_notification";

        public const string app_click_purchase = "app_click_purchase";

        public const string app_click_refer_a_friend = "app_click_refer_a_friend";

        public const string app_click_retry_fetch_user_details = "app_click_retry_fetch_user_details";

        public const string app_click_setupdevice = "app_click_setupdevice";

        public const string app_complete_troubleshoot = "app_complete_troubleshoot";

        /// <summary>
        /// Ending a dedicated-IP session has four events: the popup view, proceed, done and fail.
        /// </summary>
        public const string app_done_kill_dedicatedip_session = "app_done_kill_dedicatedip_session";

        public const string app_expiry_popup_shown = "app_expiry_popup_shown";

        public const string app_expiry_renew_clicked = "app_expiry_renew_clicked";

        /// <summary>
        /// The fail_ events and app_api_failure are the ones that record errors rather than user
        /// actions.
        /// </summary>
        public const string app_fail_fetch_account_info = "app_fail_fetch_account_info";

        public const string app_fail_fetch_user_details = "app_fail_fetch_user_details";

        public const string app_fail_get_connected_location = "app_fail_get_connected_location";

        public const string app_fail_kill_dedicatedip_session = "app_fail_kill_dedicatedip_session";

        public const string app_feedback_session = "app_feedback_session";

        public const string app_filter_list = "app_filter_list";

        public const string app_launched = "app_launched";

        public const string app_logged_in = "app_logged_in";

        public const string app_logout = "app_logout";

        public const string app_mark_favorite = "app_mark_favorite";

        public const string app_multiple_credentials_found = "app_multiple_credentials_found";

        public const string app_proceed_kill_dedicatedip_session = "app_proceed_kill_dedicatedip_session";

        /// <summary>
        /// Migration has its popup view and proceed; app_request_swap_token sits apart under its
        /// own letter.
        /// </summary>
        public const string app_proceed_migration = "app_proceed_migration";

        /// <summary>
        /// Notifications have five events: receive, view, click, clear and the centre's view.
        /// </summary>
        public const string app_receive_notification = "app_receive_notification";

        public const string app_request_swap_token = "app_request_swap_token";

        public const string app_resume_internet_iks = "app_resume_internet_iks";

        /// <summary>
        /// Web sign-in is recorded as a route out and a return.
        /// </summary>
        public const string app_return_web_login = "app_return_web_login";

        public const string app_route_web_login = "app_route_web_login";

        public const string app_sort_list = "app_sort_list";

        public const string app_start_troubleshoot = "app_start_troubleshoot";

        public const string app_submit_feedback = "app_submit_feedback";

        public const string app_toggle_iks = "app_toggle_iks";

        public const string app_toggle_split = "app_toggle_split";

        public const string app_updated = "app_updated";

        public const string app_view_deeplink_popup = "app_view_deeplink_popup";

        public const string app_view_grace_period_popup = "app_view_grace_period_popup";

        public const string app_view_invalid_deeplink_popup = "app_view_invalid_deeplink_popup";

        public const string app_view_kill_dedicatedip_session_popup = "app_view_kill_dedicatedip_session_popup";

        public const string app_view_migration_popup = "app_view_migration_popup";

        public const string app_view_notification = "app_view_notification";

        public const string app_view_notification_center = "app_view_notification_center";

        public const string app_view_purchase_popup = "app_view_purchase_popup";

        public const string app_view_refer_a_friend = "app_view_refer_a_friend";

        public const string app_view_session_prompt = "app_view_session_prompt";

        public const string app_view_setupdevice = "app_view_setupdevice";

        public const string app_view_switch_to_p2p_enabled_location_popup = "app_view_switch_to_p2p_enabled_location_popup";

        public const string app_view_troubleshoot = "app_view_troubleshoot";
    }
}
