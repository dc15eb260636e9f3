/*
 * Snapshot of a connection's status: the current status and where the connect came from, the
 * location and IPs, and the sent and received byte counts with their unit texts. It also holds the
 * error state and flags for the fastest-server lookup, reconnect on launch, IKS and UTB.
 */
using System.Collections.Generic;
using PelvaTec.Entity.Enums;

namespace PelvaTec.Entity.Models
{
    public class StatusModel
    {
        public int BytesRecieved { get; set; }

        public int BytesSent { get; set; }

        public string City { get; set; }

        public ConnectingFrom ConnectingFrom { get; set; }

        public string Country { get; set; }

        public CurrentStatus CurrentStatus { get; set; }

        public string ErrorCode { get; set; }

        public bool ErrorOccured { get; set; }

        public string Flag { get; set; }

        public string Ip { get; set; }

        public bool IsFastestServerAvailable { get; set; }

        public bool IsFavorite { get; set; }

        public bool IsFetchingFastestServer { get; set; }

        public bool IsFromReconnectOnLaunch { get; set; }

        public bool IsIksEnable { get; set; }

        public bool IsIpUpdate { get; set; }

        public bool IsUTBOccured { get; set; }

        public string MeasureUnitRcv { get; set; }

        public string MeasureUnitSent { get; set; }

        /// <summary>
        /// Analytics properties with the same shape as
        /// MixpanelProperties.MixPanelPropertiesDictionary; null until a caller sets it.
        /// </summary>
        public Dictionary<string, object> MixPanelPropertiesDictionary { get; set; }

        public string ServeIP { get; set; }

        public string StatusString { get; set; }
    }
}
