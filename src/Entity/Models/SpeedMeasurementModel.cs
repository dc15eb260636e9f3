namespace PelvaTec.Entity.Models
{
    public class SpeedMeasurementModel
    {
        public static bool IsCacheTimeExpired { get; set; }

        public static bool IsConnectionSpeedTestProcessStarted { get; set; }

        public static bool IsDuringConnectionSpeedTestProcessStarted { get; set; }

        public static double PreConnectionBaseSpeedOfUser { get; set; }

        public static object PreConnectionSpeedMeasurementTime { get; set; }
    }
}
