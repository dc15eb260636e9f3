using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using Stubs.Backend;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>The account's dialogs and screens.</summary>
    public class AccountTests
    {
        private readonly IDialerToServerService dialer;

        public AccountTests()
        {
            TestApp.Start();
            dialer = IoC.Get<IDialerToServerService>();
        }

        /// <summary>
        /// Both add-on buttons ask the dashboard to buy; the dashboard's purchase engine gets
        /// the store's unpaid answer and shows the add-on popup instead of refreshing add-ons.
        /// </summary>
        [Fact]
        public async Task AddOnPurchaseIsAnsweredUnpaid()
        {
            var account = await TestApp.SignIn();
            using (var published = new Published())
            {
                IoC.Get<GetDedicatedAddOnViewModel>().GetDedicatedAddOn();
                IoC.Get<PasswordManagerAddOnViewModel>().GetPwmAddOn();
                var purchases = published.Of<OnPurchaseAddon>().Select(x => x.AddonType).ToList();
                Assert.Equal(new[] { AddonType.dedicated_ip, AddonType.purekeep }, purchases.ToArray());

                foreach (var addon in purchases)
                    IoC.Get<IAddonPurchaseEngine>().Purchase(addon);

                Assert.Equal(2, TestApp.Windows.Shown.OfType<GetAddonViewModel>().Count(x => x.EnableCloseButton));
                Assert.Empty(published.Of<RefreshAddonDetails>());
            }
            var clicks = await TestApp.Tracked(MixpanelEvents.app_click_addon, account.VpnUsers[0].Username, 2);
            Assert.Equal(new[] { "dedicated_ip", "pure_keep" }, clicks.Select(x => (string)x.Property("addon")).OrderBy(x => x));
        }

        [Fact]
        public async Task ReferAFriendFetchesTheLinkFromTheBackEnd()
        {
            var account = await TestApp.SignIn();
            AtomModel.Profile = await dialer.GetUserProfile();
            Common.IsInitiatedByUser = true;
            var screen = IoC.Get<ReferAFriendViewModel>();
            screen.Activate();

            // What Copy link and Send e-mail do before the clipboard or the mail program (WPF, a
            // process): the link, fetched once and kept on the profile.
            var getLink = typeof(ReferAFriendViewModel).GetMethod("GetLink", BindingFlags.NonPublic | BindingFlags.Instance);
            var link = await (Task<string>)getLink.Invoke(screen, null);
            Assert.EndsWith("/refer/" + account.ReferralCode, link);
            Assert.Equal(link, AtomModel.Profile.body.ReferralLink);

            var view = Assert.Single(await TestApp.Tracked(MixpanelEvents.app_view_refer_a_friend, AtomModel.Username));
            Assert.Equal("Menu button", view.Property("selected_interface"));
        }

        /// <summary>
        /// The screen opens with its fixed list; its back-end variant lists the stand-in's set-up
        /// pages.
        /// </summary>
        [Fact]
        public async Task DevicesListTheSetupPages()
        {
            await TestApp.SignIn();
            var screen = IoC.Get<DevicesViewModel>();
            screen.Activate();
            Assert.Equal(new[] { "IOS", "Android", "Mac" }, screen.Devices.Select(x => x.Title));
            Assert.Single(await TestApp.Tracked(MixpanelEvents.app_view_setupdevice, AtomModel.Username));

            screen.GetListOfDevices();
            Assert.True(await TestApp.Eventually(() => screen.Devices.Any(x => x.Title == "iOS")));
            Assert.Equal(TestApp.Backend.State.SetupDevices.Select(x => x.Url), screen.Devices.Select(x => x.URL));
        }

        /// <summary>
        /// The help screen shows the FAQ for this version and takes a request; SubmitQuery's
        /// call (its success box is WPF) files the ticket for the account and VPN username.
        /// </summary>
        [Fact]
        public async Task HelpRequestBecomesATicket()
        {
            var account = await TestApp.SignIn();
            var help = IoC.Get<SupportViewModel>();
            Assert.IsType<FenlatecHelpViewModel>(help);
            help.Activate();
            Assert.StartsWith("https://help.example/faq?version=" + Common.ProductVersion, help.WebUri);

            help.OnTextChanged("  ");
            Assert.False(help.CanSubmit);
            help.OnTextChanged("The VPN drops every hour");
            Assert.True(help.CanSubmit);

            var reply = await dialer.CreateTicketInZendesk(help.Comment);
            var ticket = Assert.Single(TestApp.Tickets(account.VpnUsers[0].Username));
            Assert.Equal(reply.body.ticket_id, ticket.Id);
            Assert.Equal("The VPN drops every hour", ticket.Message);
            Assert.Equal(account.Email, ticket.Email);
        }

        /// <summary>
        /// A reason that needs a comment blocks Submit until there is one; Submit files the
        /// rating as a ticket and reports it, Cancel reports it as not submitted.
        /// </summary>
        [Fact]
        public async Task RatingIsSubmittedOrCancelled()
        {
            await TestApp.SignIn();
            var user = AtomModel.Username;
            var rating = IoC.Get<RateSessionViewModel>();
            rating.Activate();
            Assert.Equal(TestApp.Backend.State.DislikeReasons.Select(x => x.Title), rating.RateSession.Select(x => x.Title));

            rating.SetReason(rating.RateSession.Single(x => x.IsReasonRequired));
            Assert.False(rating.CanSubmit);
            rating.Comment = "drops";
            rating.Submit();
            Assert.True(await TestApp.Eventually(() => TestApp.Tickets(user).Count == 1));
            Assert.Equal("[Other]drops", TestApp.Tickets(user)[0].Message);

            IoC.Get<RateSessionViewModel>().Cancel();
            Assert.Null(AtomModel.DislikeReason);
            var reports = await TestApp.Tracked(MixpanelEvents.app_feedback_session, user, 2);
            Assert.Equal(new object[] { false, true }, reports.Select(x => x.Property("submit")).OrderBy(x => x));
            Assert.Equal("Other", reports.Single(x => Equals(x.Property("submit"), true)).Property("reason"));
        }

        /// <summary>
        /// The expired-account prompt as the window manager shows it (MessageBoxViewer's own
        /// first step is WPF): Renew closes with true and opens the renewal page, the other
        /// buttons close with false.
        /// </summary>
        [Fact]
        public void ExpiredPromptAnswersWithThePressedButton()
        {
            var viewer = IoC.Get<IMessageBoxViewer>();
            TestApp.Windows.User = model => ((MessageBoxViewModel)model).SecondaryButton();
            Assert.Equal(MessageBoxResponse.Secondary, viewer.ShowAccountExpiredMessage("Renew to keep going"));
            Assert.Equal("Renew to keep going", ((MessageBoxViewModel)TestApp.Windows.Shown.Last()).Message);
            Assert.Empty(TestApp.Browser.Opened);

            TestApp.Windows.User = model => ((MessageBoxViewModel)model).PrimaryButton();
            Assert.Equal(MessageBoxResponse.Primary, viewer.ShowAccountExpiredMessage(null));
            Assert.Equal(Properties.Resources.AccountExpiredMessage, ((MessageBoxViewModel)TestApp.Windows.Shown.Last()).Message);
            Assert.StartsWith("https://www.vpnplatform.example/applinks/home", Assert.Single(TestApp.Browser.Opened));
        }

        [Fact]
        public async Task UpdateCheckComparesTheRunningVersionWithTheFeed()
        {
            var update = IoC.Get<UpdateViewModel>();
            var running = UpdateViewModel.RunningVersion;
            var releases = TestApp.Backend.State.Releases;
            lock (TestApp.Backend.State.Sync)
                releases.Clear();
            await update.AutoUpdate(true);
            Assert.Equal(UpdateType.UnAvailable, AtomModel.UpdateType);

            lock (TestApp.Backend.State.Sync)
                releases.Add(new Release { Channel = "PRODUCTION", Version = running, Url = "https://www.softvendor.example/download" });
            await update.AutoUpdate(true);
            Assert.Equal(UpdateType.NoUpdate, AtomModel.UpdateType);

            lock (TestApp.Backend.State.Sync)
                releases.Add(new Release { Channel = "PRODUCTION", Version = new Version(running.Major, running.Minor + 1, 0), Url = "https://www.softvendor.example/download" });
            Properties.Settings.Default.AutoUpdate = false;
            try
            {
                await update.AutoUpdate(false);
                Assert.Equal(UpdateType.None, AtomModel.UpdateType);
            }
            finally
            {
                Properties.Settings.Default.AutoUpdate = true;
            }
            // While connected the newer release waits for the disconnect.
            AtomModel.IsConnected = true;
            await update.AutoUpdate(true);
            Assert.Equal(UpdateType.AutoUpateApp, AtomModel.UpdateType);
        }
    }
}
