using System;

namespace PelvaTec.Entity.Models
{
    /// <summary>
    /// State of the speed measurements, shared by the VPN service and the screens.
    /// </summary>
    public class SpeedMeasurementModel
    {
        /// <summary>
        /// How long a pre-connection base speed stays valid.
        /// </summary>
        private static readonly TimeSpan PreConnectionSpeedCacheLifetime = TimeSpan.FromDays(1);

        /// <summary>
        /// True when no pre-connection measurement time is known or it is older than
        /// <see cref="PreConnectionSpeedCacheLifetime"/>. The time is kept in UTC.
        /// </summary>
        public static bool IsCacheTimeExpired
        {
            get
            {
                return !PreConnectionSpeedMeasurementTime.HasValue
                    || DateTime.UtcNow - PreConnectionSpeedMeasurementTime.Value.ToUniversalTime() > PreConnectionSpeedCacheLifetime;
            }
        }

        /// <summary>
        /// A pre-connection measurement is running.
        /// </summary>
        public static bool IsConnectionSpeedTestProcessStarted { get; set; }

        /// <summary>
        /// A measurement through the tunnel is running.
        /// </summary>
        public static bool IsDuringConnectionSpeedTestProcessStarted { get; set; }

        /// <summary>
        /// The user's download speed without the VPN, in Mbit/s.
        /// </summary>
        public static double PreConnectionBaseSpeedOfUser { get; set; }

        /// <summary>
        /// When the base speed was measured (UTC).
        /// </summary>
        public static DateTime? PreConnectionSpeedMeasurementTime { get; set; }
    }
}
