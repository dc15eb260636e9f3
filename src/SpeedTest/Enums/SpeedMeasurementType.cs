namespace PelvaTec.SpeedTest.Enums
{
    /// <summary>
    /// Which measurement a speed report belongs to.
    /// </summary>
    public enum SpeedMeasurementType
    {
        /// <summary>Ping and base speed outside the tunnel; stored as the user's base speed.</summary>
        anonymousPingAndJitter,
        /// <summary>Ping inside the tunnel, before the full test.</summary>
        anonymousPingAndJitterDuringConnection,
        /// <summary>End of the measurement through the tunnel.</summary>
        DuringConnection,
        /// <summary>End of a measurement of the fastest server while connected.</summary>
        FastestServerDuringConnection,
        /// <summary>End of the measurement before connecting.</summary>
        PreConnection,
        /// <summary>Download and upload through the tunnel, shown in the connection details.</summary>
        wholeSpeedTest
    }
}
