namespace PelvaTec.SpeedTest
{
    public class SpeedMeasurement
    {
        public string DownloadSpeedMbs { get; set; }

        public string UploadSpeedMbs { get; set; }
    }
}
