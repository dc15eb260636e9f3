using System;
using System.Threading;
using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Infrastructure.Helper;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>J2 second launch, J4 app links.</summary>
    public class StartTests
    {
        public StartTests()
        {
            TestApp.Start();
        }

        [Fact]
        public void SecondLaunchHandsItsArgumentsToTheFirst()
        {
            var guid = Guid.NewGuid();
            using (var first = new SingleInstance(guid))
            using (var second = new SingleInstance(guid))
            {
                Assert.True(first.IsFirstInstance);
                Assert.False(second.IsFirstInstance);

                ArgumentsReceivedEventArgs received = null;
                var done = new ManualResetEventSlim();
                first.ArgumentsReceived += (sender, e) => { received = e; done.Set(); };
                first.ListenForArgumentsFromSuccessiveInstances();

                var args = new[] { "QuateVik.exe", "quatevik://home/?code=abc123&session=1", "quatevik://applinks/connect/de" };
                second.PassArgumentsToFirstInstance(args);

                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(args, received.Args);
            }
        }

        [Fact]
        public void LaunchAfterTheFirstCopyClosedIsFirst()
        {
            var guid = Guid.NewGuid();
            var first = new SingleInstance(guid);
            first.ListenForArgumentsFromSuccessiveInstances();
            first.Dispose();

            using (var next = new SingleInstance(guid))
                Assert.True(next.IsFirstInstance);
        }

        /// <summary>
        /// The shell hands the lowercased link to the engine; the dashboard gets the navigation
        /// and then the connection request.
        /// </summary>
        [Fact]
        public void AppLinkAsksTheDashboardToConnect()
        {
            using (var published = new Published())
            {
                IoC.Get<IPureLinkEngine>().Process("quatevik://applinks/connect/de/wireguard/1");

                Assert.Equal(typeof(DashboardViewModel), Assert.Single(published.Of<NavigateToRequest>()).ViewModelType);
                var request = Assert.Single(published.Of<ConnectionRequest>());
                Assert.Equal("de", request.Country);
                Assert.Equal("wireguard", request.Protocol);
                Assert.True(request.IsDeepLinks);
                Assert.True(request.IsIntrusive);
                Assert.Equal("quatevik://applinks/connect/de/wireguard/1", request.Url);
            }
        }
    }
}
