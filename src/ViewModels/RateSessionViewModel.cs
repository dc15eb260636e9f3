/*
 * Drives a dialog where the user rates a session by picking a dislike reason and, when needed,
 * typing a comment. The reason list comes from the dislike-reasons service whenever the screen
 * activates or its view loads. SetReason and the Comment setter raise the notifications that
 * recompute CanSubmit, IsRequired and Watermark. Submit stores the reason on AtomModel, fires an
 * analytics event and sends a ticket built from the reason title and comment, then closes with
 * true, or with false if anything throws. Cancel clears the stored reason, fires the same event
 * with submit false and closes with false.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System;

namespace PelvaTec.App.ViewModels
{
    public class RateSessionViewModel : ConnectionStatus
    {
        private ISentryService _sentryService;
        private IMixpanelService _mixpanelService;
        private IDialerToServerService _dialerToServerService;
        private bool _isLoading;
        private bool _OnLoad;
        private DislikeReasonModel _dislikeReason;
        private string _comment = string.Empty;

        private BindableCollection<DislikeReasonModel> _rateSessionModel = new BindableCollection<DislikeReasonModel>();
        public RateSessionViewModel(ISentryService sentryService, IMixpanelService mixpanelService, IDialerToServerService dialerToServerService, IDislikeReasonsService dislikeReasonsService)
        {
            _sentryService = sentryService;
            _mixpanelService = mixpanelService;
            _dialerToServerService = dialerToServerService;
            DislikeReasonsService = dislikeReasonsService;
            NotifyOfPropertyChange(() => CanSubmit);
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                NotifyOfPropertyChange(() => Comment);
                NotifyOfPropertyChange(() => CanSubmit);
                NotifyOfPropertyChange(() => IsRequired);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; NotifyOfPropertyChange(() => IsLoading); }
        }

        public bool OnLoad
        {
            get { return _OnLoad; }
            set { _OnLoad = value; NotifyOfPropertyChange(() => OnLoad); }
        }

        /// <summary>
        /// Needs a chosen reason, plus a non-blank comment only when that reason requires one. For
        /// a required reason, a comment of "  " keeps this false; an optional reason allows an
        /// empty comment.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                return DislikeReason != null && (!DislikeReason.IsReasonRequired || !string.IsNullOrWhiteSpace(Comment));
            }
        }

        public bool IsRequired =>
            DislikeReason?.IsReasonRequired == true;

        /// <summary>
        /// Placeholder text of the chosen reason with surrounding whitespace removed, or null when
        /// there is no reason or no placeholder.
        /// </summary>
        public string Watermark
        {
            get
            {
                return DislikeReason?.Placeholder?.Trim();
            }
        }

        public BindableCollection<DislikeReasonModel> RateSession
        {
            get { return _rateSessionModel; }
            set { _rateSessionModel = value; NotifyOfPropertyChange(() => RateSession); }
        }

        public DislikeReasonModel DislikeReason
        {
            get
            {
                return _dislikeReason;
            }
            // Private, so selection goes through SetReason, which adds the CanSubmit and
            // IsRequired notifications this setter does not raise.
            private set
            {
                _dislikeReason = value;
                NotifyOfPropertyChange(() => Watermark);
            }
        }

        public IDislikeReasonsService DislikeReasonsService { get; }

        public void SetReason(DislikeReasonModel reason)
        {
            DislikeReason = reason;
            NotifyOfPropertyChange(() => CanSubmit);
            NotifyOfPropertyChange(() => IsRequired);
        }

        public async void Submit()
        {
            try
            {
                // Stored first, so the selection stays on AtomModel even if the analytics call or
                // the ticket request throws.
                AtomModel.DislikeReason = DislikeReason;
                SendToMixpanel(true);
                // Reason title in brackets followed by the comment: reason "Slow" with comment
                // "lag" gives "[Slow]lag", and a null reason gives "[]" followed by the comment.
                var message = $"[{DislikeReason?.Title}]{(!string.IsNullOrEmpty(Comment) ? Comment : string.Empty)}";
                IsLoading = true;
                // Chained assignment: IsActive on a new ring is set to true, and that same value
                // is assigned to OnLoad.
                OnLoad = new MahApps.Metro.Controls.ProgressRing().IsActive = true;
                await _dialerToServerService.CreateTicketInZendesk(message);
                OnLoad = new MahApps.Metro.Controls.ProgressRing().IsActive = false;
                IsLoading = false;
                TryClose(true);
            }
            catch (Exception ex)
            {
                // Any failure, including one from the analytics call, is logged, the loading flags
                // are reset and the dialog closes with false.
                _sentryService.LoggingException(ex);
                OnLoad = new MahApps.Metro.Controls.ProgressRing().IsActive = false;
                IsLoading = false;
                TryClose(false);
            }
        }

        public void Cancel()
        {
            try
            {
                // Clears the reason left by an earlier selection. Exceptions from this block are
                // ignored, so the close below always runs.
                AtomModel.DislikeReason = null;
                SendToMixpanel(false);
            }
            catch (Exception ex)
            {
            }

            TryClose(false);
        }
        /// <summary>
        /// Builds the app_feedback_session event properties. Type is "rating" when DoAchieved is 1
        /// and "DO" otherwise, and prompt-type depends on IsConnected. Connection details are added
        /// only when non-empty. Comment, submit flag, reason title and pre-connection location are
        /// always added, even when null.
        /// </summary>
        private void SendToMixpanel(bool submit)
        {
            var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;

            if (DoAchieved == 1)
            {
                dictionary.Add("type", "rating");
            }
            else
            {
                dictionary.Add("type", "DO");
            }
            if (IsConnected)
            {
                dictionary.Add("prompt-type", "in-session");
            }
            else
            {
                dictionary.Add("prompt-type", "popup");
            }
            if (!string.IsNullOrEmpty(AtomModel.SelectedProtocol))
            {
                dictionary.Add("selected_protocol_name", AtomModel.SelectedProtocol);
            }
            if (!string.IsNullOrEmpty(AtomModel.ServerAddress))
            {
                dictionary.Add("server_dns", AtomModel.ServerAddress);
            }
            if (!string.IsNullOrEmpty(AtomModel.ServerIP))
            {
                dictionary.Add("server_ip", AtomModel.ServerIP);
            }
            if (!string.IsNullOrEmpty(AtomModel.DialedProtocol))
            {
                dictionary.Add("dialed_protocol_name", AtomModel.DialedProtocol);
            }
            dictionary.Add("comment", Comment);
            dictionary.Add("submit", submit);
            dictionary.Add("reason", DislikeReason?.Title);
            dictionary.Add("selected_location", AtomModel.BeforeConnectionLocation);
            _mixpanelService.FireEvent(MixpanelEvents.app_feedback_session, AtomModel.HostingID, dictionary);
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            GetDislikeReasons();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            GetDislikeReasons();
        }

        /// <summary>
        /// Replaces the whole collection, so each activation or view load reloads the reasons and
        /// raises the RateSession notification.
        /// </summary>
        private void GetDislikeReasons()
        {
            RateSession = new BindableCollection<DislikeReasonModel>(
                DislikeReasonsService.GetDislikeReasons());
        }
    }
}
