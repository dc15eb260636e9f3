using System.Collections.Generic;
using System.Reflection;
using PelvaTec.Entity.Models;
using Xunit;

namespace PelvaTec.App.Tests
{
    public class EnumSpellingTests
    {
        private static bool IsAddedWithFilters(LocationModel location, params LocationFilter[] activeFilters)
        {
            var method = typeof(PelvaTec.App.Extension.Extension).GetMethod("IsAddedWithFilters", BindingFlags.NonPublic | BindingFlags.Static);
            return (bool)method.Invoke(null, new object[] { location, new List<LocationFilter>(activeFilters) });
        }

        /// <summary>
        /// A favourite saved under the Tor and quantum-resistant filters (ApplyFilter sets its
        /// flags) matches the active filters whether they came from the filter toggles or from the
        /// restored settings, and only when the same set is active.
        /// </summary>
        [Fact]
        public void FavouriteMatchesActiveFiltersInAnySpelling()
        {
            var favourite = new LocationModel { AddedWithTorFilter = true, AddedWithQRFilter = true, AddedWithP2pFilter = false };

            Assert.True(IsAddedWithFilters(favourite, LocationFilter._TORServer, LocationFilter._QRServer));
            Assert.True(IsAddedWithFilters(favourite, LocationFilter.QUANTUM, LocationFilter.TOR));
            Assert.False(IsAddedWithFilters(favourite, LocationFilter.TorServers));
            Assert.False(IsAddedWithFilters(favourite, LocationFilter._TORServer, LocationFilter._QRServer, LocationFilter._P2PServer));
        }
    }
}
