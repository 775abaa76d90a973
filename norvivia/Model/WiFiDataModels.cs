/*
 * Plain data classes bound by the views, plus a factory that turns a polled NetworkItem into a
 * grid row in the chosen display unit.
 */
namespace norvivia.Model
{
    #region Radar Definition
    public class RadarData
    {
        public double SignalStrenth { get; set; }
        public string Name { get; set; }
        public bool IsConnected { get; set; }
        public bool IsLocated { get; set; } 
    }

    #endregion


    #region Networks  Definition

    /// <summary>
    /// FromNetworkItem fills most properties; Channel, ChannelType, Count, AvailableCount and
    /// ChannelWidth keep their defaults there.
    /// </summary>
    public class NetworkGridData
    {
        public string SSID { get; set; }
        public string NetworkMode { get; set; }
        public int SignalStrength { get; set; }
        public int Strength { get; set; }
        public string SignalProgressColor { get; set; }
        public int ProgressMax { get; set; }
        public string Security { get; set; }
        public string Vendor { get; set; }
        public string BSSID { get; set; }
        public int Channel { get; set; }
        public string Channels { get; set; }
        public string Frequency { get; set; }
        public string NetworkType { get; set; }
        public bool IsConnected { get; set; }
        public bool IsSecure { get; set; }
        public string DisplayUnit { get; set; }
        public bool IsChecked { get; set; }
        public bool IsLocated { get; set; }
        public string LocateText { get; set; }
        public int ChannelType { get; set; }
        public int Count { get; set; }
        public int AvailableCount { get; set; }
        public string ChannelWidth { get; set; }
        
        /// <summary>
        /// The row of one listed network, its signal in the display unit: dBm, or percent for any
        /// other unit. Either way the bar runs from -100 dBm to -50 dBm, so that
        /// ProgressForegroundConverter reads the same level from Strength in both units.
        /// </summary>
        public static NetworkGridData FromNetworkItem(NetworkItems.NetworkItem ni, string displayUnit)
        {
            // Any unit other than exactly "dBm", including null, gives percent.
            bool dBm = displayUnit == "dBm";
            // Computed in both units because the bar colour always comes from the percent value.
            int percent = Shared.CalculateRssiInPercent(ni.Rssi);
            // For Rssi -70 in dBm: SignalStrength -70 and Strength 30 out of ProgressMax 50. In
            // percent, both signal fields hold the percent value out of 100. LocateText reads
            // "Locating" only for the located network.
            return new NetworkGridData
            {
                SSID = ni.Ssid,
                NetworkMode = ni.NetworkMode,
                SignalStrength = dBm ? ni.Rssi : percent,
                Strength = dBm ? ni.Rssi + 100 : percent,
                ProgressMax = dBm ? 50 : 100,
                SignalProgressColor = Shared.GetProgressBarColor(percent),
                Security = string.Format("{0} ({1})", Shared.GetAuthAlgorithmTypeName(ni.DefaultAuth), Shared.GetDefaultEncryptionAuth(ni.DefaultEncryption)),
                Vendor = ni.VendorBssid,
                BSSID = ni.Bssid,
                Channels = ni.Channel,
                Frequency = ni.FrequencyS,
                NetworkType = ni.NetworkType,
                IsConnected = ni.Connected,
                IsSecure = ni.IsSecure,
                DisplayUnit = displayUnit,
                IsChecked = ni.Charted,
                IsLocated = ni.LocatedNetwork,
                LocateText = ni.LocatedNetwork ? "Locating" : ""
            };
        }

    }
    #endregion

    #region Glossary Definition
    public class TermDefinition
    {
        public string Term { get; set; }
        public string Definition { get; set; }

    }
    #endregion

    #region System Information Definition
    class ConnectionTest
    {
        public string Test { get; set; }
        public string Address { get; set; }
        public string Summary { get; set; }
        public string Result { get; set; }
        public string BgColor { get; set; }
        public string FgColor { get; set; }
        public bool IsLink { get; set; }
    }
    #endregion

    /// <summary>
    /// Bssid holds a three-byte prefix in "00:11:22" form, compared with the first 8 characters of
    /// a network's MAC address.
    /// </summary>
    public class Vendor
    {
        public string Bssid { get; set; }
        public string VendorName { get; set; }
    }
}
