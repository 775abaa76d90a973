/*
 * Tests the sharpwrapi Wrapi object against scan files written through ScanFile, which sets
 * WRAPI_SCAN_FILE before each Wrapi is built. Each test writes tab-separated lines, opens a Wrapi
 * in a using block so it is disposed, and reads its adapters and their networks. Together the
 * tests cover line parsing, derived channel, frequency and mode text, sorting, rereading on
 * Refresh, and frequency-to-channel conversion.
 */
using System.IO;
using sharpwrapi;
using Xunit;

namespace norvivia.Tests
{
    public class WrapiTests
    {
        [Fact]
        public void ListsAdaptersAndTheirNetworksFromTheScan()
        {
            // The comment line and the blank line must add neither an adapter nor a network. The
            // three network lines name two adapters, so the assertions below expect two adapters,
            // with two networks under the first.
            ScanFile.Write(
                "# comment",
                "",
                ScanFile.Line("Adapter A", "Home", "00:1a:2b:3c:4d:5e", -60, 5180000, 8, 1, "RSNA_PSK", "CCMP", 1, 40),
                ScanFile.Line("Adapter A", "Cafe", "00:1B:63:00:00:01", -70, 2412000, 6, 0, "OPEN", "NONE", 0, 0),
                ScanFile.Line("Adapter B", "Far", "00:1B:63:00:00:02", -85, 2437000, 7, 1, "WPA_PSK", "TKIP", 0, 0));
            // The Wrapi is built after the file is written, because the refresh test shows that
            // the scan is read at construction and not on each query.
            using (var wrapi = new Wrapi())
            {
                Assert.Equal(2, wrapi.GetNumWireless());
                var adapter = wrapi.GetAdapter(0) as IWrapiAdapter;
                Assert.Equal("Adapter A", adapter.Description);
                Assert.Equal("Adapter B", wrapi.GetAdapter(1).Description);
                IWrapiNetworkList networks = adapter.GetNetworks();
                Assert.Equal(2, networks.NetworkCount);

                IWrapiNetwork home = networks.GetAt(0);
                // The BSSID is written in lower case and read back in upper case.
                Assert.Equal("00:1A:2B:3C:4D:5E", home.MacAddress);
                Assert.Equal("Home", home.SSID);
                Assert.Equal(-60, home.RSSI);
                Assert.Equal(1u, home.Privacy);
                Assert.Equal(5180000, home.Frequency);
                // 5180000 kHz is 5180 MHz, which is channel 36, the same case as in
                // FrequencyToChannel below.
                Assert.Equal(36, home.PrimaryChannel);
                // A secondary channel of 40 (5200 MHz) marks the network as carrying 802.11n data,
                // so FrequencyS lists both centre frequencies. The cafe network has secondary 0
                // and so gets one frequency.
                Assert.Equal(40, home.SecondaryChannel);
                Assert.True(home.Has11nInformation);
                Assert.Equal("5180, 5200", home.FrequencyS);
                Assert.Equal("Infrastructure", home.NetworkType);
                // The phy field 8 reads as "802.11ac", and 6 reads as "802.11g" for the cafe
                // network.
                Assert.Equal("802.11ac", home.NetworkMode);
                Assert.Equal("RSNA_PSK,CCMP", home.DefaultSecutityAlgorithms);
                Assert.True(home.Connected);

                IWrapiNetwork cafe = networks.GetAt(1);
                Assert.Equal(0u, cafe.Privacy);
                Assert.Equal(1, cafe.PrimaryChannel);
                Assert.False(cafe.Has11nInformation);
                Assert.Equal("2412", cafe.FrequencyS);
                Assert.Equal("802.11g", cafe.NetworkMode);
                Assert.False(cafe.Connected);
            }
        }

        [Fact]
        public void FindsNoAdapterWithoutAScanFile()
        {
            // Deleting the file leaves the variable naming a path that does not exist. Wrapi then
            // reports zero adapters and does not throw.
            string path = ScanFile.Write();
            File.Delete(path);
            using (var wrapi = new Wrapi())
            {
                Assert.Equal(0, wrapi.GetNumWireless());
            }
        }

        [Fact]
        public void SortByRssiPutsTheStrongestFirst()
        {
            ScanFile.Write(
                ScanFile.Line("A", "weak", "00:00:00:00:00:01", -90, 2412000, 6, 1, "WPA", "TKIP", 0, 0),
                ScanFile.Line("A", "strong", "00:00:00:00:00:02", -40, 2412000, 6, 1, "WPA", "TKIP", 0, 0),
                ScanFile.Line("A", "middle", "00:00:00:00:00:03", -65, 2412000, 6, 1, "WPA", "TKIP", 0, 0));
            using (var wrapi = new Wrapi())
            {
                IWrapiNetworkList networks = wrapi.GetAdapter(0).GetNetworks();
                // True sorts in descending order: -40 > -65 > -90. False then sorts SSIDs in
                // ascending order, so "middle" comes before "strong" and "weak".
                networks.SortBy("RSSI", true);
                Assert.Equal(new[] { "strong", "middle", "weak" }, new[] { networks.GetAt(0).SSID, networks.GetAt(1).SSID, networks.GetAt(2).SSID });
                networks.SortBy("SSID", false);
                Assert.Equal("middle", networks.GetAt(0).SSID);
            }
        }

        [Fact]
        public void RefreshSeesAChangedScanFile()
        {
            string path = ScanFile.Write(ScanFile.Line("A", "first", "00:00:00:00:00:01", -50, 2412000, 6, 1, "WPA", "TKIP", 0, 0));
            using (var wrapi = new Wrapi())
            {
                // The file is rewritten after construction, so this Wrapi has already read the
                // first version.
                File.WriteAllLines(path, new[]
                {
                    ScanFile.Line("A", "second", "00:00:00:00:00:02", -50, 2412000, 6, 1, "WPA", "TKIP", 0, 0),
                    ScanFile.Line("B", "third", "00:00:00:00:00:03", -50, 2412000, 6, 1, "WPA", "TKIP", 0, 0)
                });
                Assert.Equal("first", wrapi.GetAdapter(0).GetNetworks().GetAt(0).SSID);
                // Refresh rereads the file, which now names adapters A and B.
                wrapi.Refresh();
                Assert.Equal(2, wrapi.GetNumWireless());
                Assert.Equal("second", wrapi.GetAdapter(0).GetNetworks().GetAt(0).SSID);
            }
        }

        /// <summary>
        /// Expected values: 2437 MHz is (2437-2407)/5 = 6, 2484 MHz is channel 14, 5180 MHz is
        /// (5180-5000)/5 = 36, and 3000 MHz lies outside both bands, giving 0.
        /// </summary>
        [Theory]
        [InlineData(2437, 6)]
        [InlineData(2484, 14)]
        [InlineData(5180, 36)]
        [InlineData(3000, 0)]
        public void FrequencyToChannel(int mhz, int channel)
        {
            // An empty scan file is enough, because conversion needs no networks.
            ScanFile.Write();
            using (var wrapi = new Wrapi())
            {
                Assert.Equal(channel, wrapi.FrequencyToChannel(mhz));
            }
        }
    }
}
