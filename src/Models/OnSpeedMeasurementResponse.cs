/*
 * Holds an error flag, a SpeedMeasurement and a SpeedMeasurementType, each settable independently
 * of the others.
 */
using PelvaTec.SpeedTest;
using PelvaTec.SpeedTest.Enums;

namespace PelvaTec.App.Models
{
    public class OnSpeedMeasurementResponse
    {
        public bool IsErrorOccuredDuringSpeedMeasurement { get; set; }

        public SpeedMeasurement speedMeasurementData { get; set; }

        public SpeedMeasurementType speedMeasurementType { get; set; }
    }
}
