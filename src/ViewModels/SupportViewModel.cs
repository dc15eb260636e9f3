/*
 * Drives the support screen, which shows an FAQ web page and a form for sending a support ticket.
 * Activation clears any error banner, reads the freemium flag and, unless the FAQ already loaded,
 * restarts loading by resetting WebUri. IsSuccessful switches between the browser, the loading
 * panel and the failure panel through the flags and texts that IsShowLoadingFailureFAQ notifies.
 * Typed text reaches Comment through OnTextChanged, and CanSubmit gates SubmitQuery. SubmitQuery
 * sets IsLoading during the ticket request, then either shows the ticket number or publishes an
 * error banner.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using PelvaTec.App.Models;
using PelvaTec.App.UserControls;
using PelvaTec.App.ViewModels.Login;
using PelvaTec.App.Views.Login;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System;
using System.Windows;

namespace PelvaTec.App.ViewModels
{
    public class SupportViewModel : ConnectionStatus
    {
        private IEventAggregator _events;
        private ISentryService _sentryService;
        private IDialerToServerService _dialerToServerService;
        private bool _isShowLoadingFAQ, _isShowLoadingFailureFAQ;
        private bool _IsFirstItemSelected = true;
        private string _webUri, _comment = string.Empty;
        private bool _isSuccessful;
        private bool _isLoading;
        private bool _isShowTicketDetails;
        private string _ticketNumber;
        public SupportViewModel(IEventAggregator events, ISentryService sentryService, IDialerToServerService dialerToServerService)
        {
            // DisplayName is set to the menu icon path; DisplayItemName and AutomationId label the
            // menu entry.
            DisplayName = "/assets/hamburger/ic_menu_support.png";
            DisplayItemName = "SUPPORT";
            AutomationId = "ic_support_menu";
            _events = events;
            _sentryService = sentryService;
            _dialerToServerService = dialerToServerService;
            NotifyOfPropertyChange(() => CanSubmit);
        }


        protected override async void OnActivate()
        {
            AtomModel.ActiveTab = TabScreen.SUPPORT;
            await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });
            // Treated as freemium when no login reply or body is available.
            IsFreemium = Common.loginReply?.body?.IsFreemium ?? true;
            IsFirstItemSelected = true;
            // Skipped after a successful load, so returning to the tab keeps the page already
            // shown.
            if (!IsSuccessful)
            {
                IsShowLoadingFAQ = true;
                IsShowLoadingFailureFAQ = false;
                // Setting WebUri to empty before the generated URL means bound views see it change
                // twice, even when the URL is the same as before.
                WebUri = string.Empty;
                WebUri = Common.GenerateFaqUrlAndAddParams("https://help.example/faq");
            }

        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        public bool IsFirstItemSelected
        {
            get { return _IsFirstItemSelected; }
            set { this._IsFirstItemSelected = value; NotifyOfPropertyChange("IsFirstItemSelected"); }
        }

        public bool IsShowLoadingFAQ
        {
            get
            {
                return _isShowLoadingFAQ;
            }
            set
            {
                _isShowLoadingFAQ = value;
                NotifyOfPropertyChange(() => IsShowLoadingFAQ);
                NotifyOfPropertyChange(() => IsShowBrowserFAQ);
            }
        }

        public bool IsShowLoadingFailureFAQ
        {
            get
            {
                return _isShowLoadingFailureFAQ;
            }
            set
            {
                _isShowLoadingFailureFAQ = value;
                NotifyOfPropertyChange(() => IsShowLoadingFailureFAQ);
                NotifyOfPropertyChange(() => IsShowRingFAQ);
                NotifyOfPropertyChange(() => HeadingFAQs);
                NotifyOfPropertyChange(() => DescriptionFAQs);
                NotifyOfPropertyChange(() => ImageFAQs);
            }
        }

        /// <summary>
        /// The ring shows while loading and hides once loading has failed; IsShowLoadingFailureFAQ
        /// raises its notification.
        /// </summary>
        public bool IsShowRingFAQ
        {
            get
            {
                return !IsShowLoadingFailureFAQ;
            }
        }

        /// <summary>
        /// The browser is visible only when the loading panel is not.
        /// </summary>
        public bool IsShowBrowserFAQ
        {
            get
            {
                return !IsShowLoadingFAQ;
            }
        }

        /// <summary>
        /// Heading, description and image all use the loading variant while IsShowLoadingFailureFAQ
        /// is false and the failure variant when it is true.
        /// </summary>
        public string HeadingFAQs
        {
            get
            {
                return IsShowLoadingFailureFAQ == false ? Properties.Resources.LoadingFAQs : Properties.Resources.LoadingFAQsFailure;
            }
        }

        public string DescriptionFAQs
        {
            get
            {
                return IsShowLoadingFailureFAQ == false ? Properties.Resources.LoadingFAQsDescription : Properties.Resources.LoadingFAQsDescriptionFailure;
            }
        }

        public string ImageFAQs
        {
            get
            {
                return IsShowLoadingFailureFAQ == false ? "pack://application:,,,/assets/faq-background-loading.png" : "pack://application:,,,/assets/faq-background-failure.png";
            }
        }

        public string WebUri
        {
            get { return _webUri; }
            set { _webUri = value; NotifyOfPropertyChange(() => WebUri); }
        }

        /// <summary>
        /// True hides both the loading and failure panels so the browser shows. False turns both
        /// on, giving the loading panel with failure texts and no ring.
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return _isSuccessful;
            }
            set
            {
                _isSuccessful = value;
                NotifyOfPropertyChange(() => IsSuccessful);
                if (value == true)
                {
                    IsShowLoadingFAQ = false;
                    IsShowLoadingFailureFAQ = false;
                }
                else
                {
                    IsShowLoadingFAQ = true;
                    IsShowLoadingFailureFAQ = true;
                }
            }
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; NotifyOfPropertyChange(() => Comment); NotifyOfPropertyChange(() => CanSubmit); }
        }

        /// <summary>
        /// Reading this has a side effect: when a non-blank comment can be submitted, it hides the
        /// last ticket details. After a successful submit clears the comment, the details therefore
        /// stay visible until the user types again. A comment of "   " trims to empty and returns
        /// false.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                if (!string.IsNullOrEmpty(Comment?.Trim()) && !IsLoading)
                {
                    IsShowTicketDetails = false;
                    return true;
                }

                return false;
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; NotifyOfPropertyChange(() => IsLoading); NotifyOfPropertyChange(() => CanEdit); NotifyOfPropertyChange(() => CanSubmit); }
        }

        /// <summary>
        /// The text box is editable only while no request is in flight.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                if (IsLoading)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsShowTicketDetails
        {
            get { return _isShowTicketDetails; }
            set { _isShowTicketDetails = value; NotifyOfPropertyChange(() => IsShowTicketDetails); }
        }

        public string TicketNumber
        {
            get { return _ticketNumber; }
            set { _ticketNumber = value; NotifyOfPropertyChange(() => TicketNumber); }
        }
        /// <summary>
        /// Text typed during a request is dropped, but CanSubmit is raised regardless so the button
        /// state refreshes.
        /// </summary>
        public void OnTextChanged(string updatedText)
        {
            if (CanEdit)
            {
                this.Comment = updatedText;
            }
            this.NotifyOfPropertyChange("CanSubmit");
        }

        public async void SubmitQuery()
        {
            try
            {
                // Trial logins get the premium prompt instead of a ticket.
                if (Common.LoginType == LoginType.Trial)
                {
                    Common.ShowBuyPremium();
                    return;
                }

                // Returns early when the comment is blank or a request is already running.
                if (!CanSubmit)
                {
                    return;
                }

                IsLoading = true;
                var ticketReply = await _dialerToServerService.CreateTicketInZendesk(Comment);
                // Success needs a reply, response code 200 and status "success" in any letter
                // case. A reply without a header or body throws and is handled in the catch block.
                if (ticketReply != null && ticketReply.header.response_code == 200 && ticketReply.body.status.ToLower() == "success")
                {
                    TicketNumber = ticketReply.body.ticket_id;
                    IsShowTicketDetails = true;
                    // Clearing the comment after IsShowTicketDetails is set re-evaluates CanSubmit
                    // with an empty comment, which returns false without hiding the details.
                    Comment = string.Empty;
                    IsLoading = false;

                    MessageBoxExtended.Show(
                        string.Format(Properties.Resources.SupportTicketCreated, TicketNumber),
                        Properties.Resources.SupportTicketHeading,
                        MessageBoxButton.OK,
                        "", false, "", Properties.Resources.OK,
                        true, false, false, false, false, false, false);

                    return;
                }

                // Any other reply leaves the comment in place and shows the error banner.
                IsLoading = false;

                await _events.PublishOnUIThreadAsync(new OnErrorMessage()
                {
                    IsError = true,
                    Message = "Combo Privacy VPN is unable to process your request at the moment. Please try again in a moment!",
                    BackgroundColor = "#FFD5D5",
                    ShowCloseButton = true
                });
            }
            catch (Exception ex)
            {
                // The exception is logged, then the same error banner as for an unsuccessful reply
                // is published.
                _sentryService.LoggingException(ex);
                IsLoading = false;
                await _events.PublishOnUIThreadAsync(new OnErrorMessage()
                {
                    IsError = true,
                    Message = "Combo Privacy VPN is unable to process your request at the moment. Please try again in a moment!",
                    BackgroundColor = "#FFD5D5",
                    ShowCloseButton = true
                });
                IsLoading = false;
            }
        }
    }
}
