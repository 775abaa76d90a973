/*
 * Wraps one scanned BSS entry as an IWrapiNetwork and turns its raw fields into display values: an
 * upper-case MAC address, channels from the centre frequency, the standard from the PHY type, and
 * a frequency text. WrapiNetworkList keeps these networks in a list that SortBy can reorder by any
 * IWrapiNetwork property named at run time.
 */
using System.Collections.Generic;
using System.Linq;

namespace sharpwrapi
{
    /// <summary>
    /// One network from a scanned BSS entry.
    /// </summary>
    public class WrapiNetwork : IWrapiNetwork
    {
        /// <summary>
        /// The 802.11 standard of each PHY type number.
        /// </summary>
        private static readonly string[] standards = { "", "802.11 FHSS", "DSSS", "", "802.11a", "802.11a", "802.11g", "802.11n", "802.11ac" };

        private sharpwrapi_Win32.WlanBssEntry entry;

        public WrapiNetwork(sharpwrapi_Win32.WlanBssEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>
        /// Upper-casing lets a scan's lower-case BSSID, e.g. 00:1b:63:…, match the upper-case
        /// vendor prefix 00:1B:63.
        /// </summary>
        public string MacAddress { get { return this.entry.Bssid.ToUpperInvariant(); } }
        public string DecodedMacAddress { get { return this.MacAddress; } }
        public string SSID { get { return this.entry.Ssid; } }
        public string DisplaySSID { get { return this.entry.Ssid; } }
        public int RSSI { get { return this.entry.Rssi; } }
        public uint Privacy { get { return this.entry.Privacy; } }
        /// <summary>
        /// Kept in kHz, as the scan gives it; the members below divide by 1000 to get MHz.
        /// </summary>
        public int Frequency { get { return this.entry.CenterFrequency; } }
        public string NetworkType { get { return "Infrastructure"; } }
        public string DefaultSecutityAlgorithms { get { return this.entry.AuthAlgorithm + "," + this.entry.CipherAlgorithm; } }
        /// <summary>
        /// 2437000 kHz gives 2437 MHz and so channel 6; 5180000 gives 5180 MHz and channel 36.
        /// </summary>
        public int PrimaryChannel { get { return Wrapi.ToChannel(this.Frequency / 1000); } }
        public int SecondaryChannel { get { return this.entry.SecondaryChannel; } }
        public bool Connected { get { return this.entry.Connected; } }

        /// <summary>
        /// The two channels' centres in MHz, e.g. "5180, 5200", when there is a secondary channel.
        /// </summary>
        public string FrequencyS
        {
            get
            {
                // A secondary channel of 0 means none, and then only the primary frequency is
                // shown; for channel 40, ToFrequency gives 5000 + 5 × 40 = 5200.
                if (this.SecondaryChannel != 0)
                {
                    return string.Format("{0}, {1}", this.Frequency / 1000, Wrapi.ToFrequency(this.SecondaryChannel));
                }
                return string.Format("{0}", this.Frequency / 1000);
            }
        }

        public string NetworkMode
        {
            get
            {
                int phyType = this.entry.PhyType;
                // PHY type numbers outside the table give an empty mode instead of throwing, as do
                // the table's own empty slots.
                return 0 <= phyType && phyType < standards.Length ? standards[phyType] : "";
            }
        }

        public bool Has11nInformation
        {
            // 802.11ac counts too, so an entry with PHY type 8 has this set.
            get { return this.NetworkMode == "802.11n" || this.NetworkMode == "802.11ac"; }
        }

        public bool HasProfile()
        {
            // Only a connected entry counts as having a profile.
            return this.entry.Connected;
        }

        public void Dispose()
        {
        }
    }

    public class WrapiNetworkList : IWrapiNetworkList
    {
        private List<IWrapiNetwork> networks;

        public WrapiNetworkList(IEnumerable<IWrapiNetwork> networks)
        {
            // ToList runs the network sequence once into a list, so later counts and lookups do
            // not enumerate it again.
            this.networks = networks.ToList();
        }

        public int NetworkCount { get { return this.networks.Count; } }

        public IWrapiNetwork GetAt(int idx)
        {
            return this.networks[idx];
        }

        /// <summary>
        /// Orders by the value of the IWrapiNetwork property of that name; true puts the largest first.
        /// </summary>
        public void SortBy(string propname, bool direction)
        {
            // The property is looked up on the interface, so only IWrapiNetwork's property names
            // apply, and its values must be comparable with one another.
            System.Reflection.PropertyInfo property = typeof(IWrapiNetwork).GetProperty(propname);
            // LINQ ordering is stable, so networks with equal values keep their previous order.
            this.networks = direction
                ? this.networks.OrderByDescending(n => property.GetValue(n, null)).ToList()
                : this.networks.OrderBy(n => property.GetValue(n, null)).ToList();
        }

        public void Dispose()
        {
            this.networks.Clear();
        }
    }
}
