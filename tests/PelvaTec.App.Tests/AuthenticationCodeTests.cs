using System.Collections.Generic;
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using Xunit;

namespace PelvaTec.App.Tests
{
    public class AuthenticationCodeTests
    {
        private class Published : IHandle<OnLoginWithGrantCodeRequest>, IHandle<OnViewActivateLoginScreenOnCancelRequest>
        {
            public List<object> Messages { get; } = new List<object>();
            public void Handle(OnLoginWithGrantCodeRequest message) => Messages.Add(message);
            public void Handle(OnViewActivateLoginScreenOnCancelRequest message) => Messages.Add(message);
        }

        [Fact]
        public void TypedCodeIsSentEmptyIsNotAndCancelGoesBack()
        {
            var events = new EventAggregator();
            var published = new Published();
            events.Subscribe(published);
            var screen = new AuthenticationCodeViewModel(events);

            screen.Login();
            Assert.False(screen.CanLogin);
            Assert.Empty(published.Messages);

            screen.AuthenticationCode = " abc123 ";
            screen.Login();
            Assert.Equal("abc123", Assert.IsType<OnLoginWithGrantCodeRequest>(Assert.Single(published.Messages)).GrantCode);

            screen.Cancel();
            Assert.IsType<OnViewActivateLoginScreenOnCancelRequest>(published.Messages[1]);
            Assert.False(screen.CanLogin);
        }
    }
}
