namespace PelvaTec.SpeedTest.Enums
{
    public enum SpeedMeasurementType
    {
        anonymousPingAndJitter,
        anonymousPingAndJitterDuringConnection,
        DuringConnection,
        FastestServerDuringConnection,
        PreConnection,
        wholeSpeedTest
    }
}
