namespace PelvaTec.SpeedTest
{
    /// <summary>
    /// Result of a speed measurement, in Mbit/s as text in the current culture's number format.
    /// </summary>
    public class SpeedMeasurement
    {
        public string DownloadSpeedMbs { get; set; }

        public string UploadSpeedMbs { get; set; }
    }
}
