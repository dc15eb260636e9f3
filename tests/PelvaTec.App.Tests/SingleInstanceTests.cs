using System;
using System.Threading;
using PelvaTec.App;
using PelvaTec.Infrastructure.Helper;
using Xunit;

namespace PelvaTec.App.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void SecondInstanceArgumentsReachTheFirst()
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

                var args = new[] { "QuateVik.exe", "quatevik://home/?code=abc123&session=1", "quatevik://applinks/connect?country=de" };
                second.PassArgumentsToFirstInstance(args);

                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(args, received.Args);
            }
        }

        [Fact]
        public void DisposedFirstInstanceFreesTheName()
        {
            var guid = Guid.NewGuid();
            var first = new SingleInstance(guid);
            first.ListenForArgumentsFromSuccessiveInstances();
            first.Dispose();

            using (var next = new SingleInstance(guid))
            {
                Assert.True(next.IsFirstInstance);
            }
        }
    }
}
