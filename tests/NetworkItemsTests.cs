/*
 * Checks NetworkItems and NetworkGridData end to end: each test writes a scan file through
 * ScanFile, builds NetworkItems with a small vendor list, and asserts on the resulting items, grid
 * rows, CSV lines, vendor file or signal history. The scan file and Data/oui.txt are shared by all
 * the tests, so each test writes the scan it needs first, and the vendor-file test puts the file
 * back afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using norvivia.Model;
using Xunit;

namespace norvivia.Tests
{
    public class NetworkItemsTests
    {
        /// <summary>
        /// Prefixes are upper case and colon-separated; the comma in the first name is the one the
        /// CSV test expects to be replaced, and that test also checks that this shared list stays
        /// unchanged.
        /// </summary>
        internal static readonly List<Vendor> Vendors = new List<Vendor>
        {
            new Vendor { Bssid = "00:03:93", VendorName = "Apple, Inc." },
            new Vendor { Bssid = "00:1B:63", VendorName = "Apple" },
            new Vendor { Bssid = "00:50:F2", VendorName = "Microsoft" }
        };

        /// <summary>
        /// Adapter A sees a connected 5 GHz network with a secondary channel, a stronger one and an
        /// open one; adapter B sees the connected network's access point again and a hidden network.
        /// </summary>
        internal static void WriteTwoAdapterScan()
        {
            // Fields follow the scan file's order: adapter, SSID, BSSID, RSSI in dBm, centre
            // frequency in kHz, PHY type, privacy, auth, cipher, connected flag and secondary
            // channel.
            ScanFile.Write(
                ScanFile.Line("Adapter A", "Strong", "00:50:F2:00:00:03", -45, 2437000, 7, 1, "WPA_PSK", "TKIP", 0, 0),
                ScanFile.Line("Adapter A", "Cafe", "00:1b:63:00:00:01", -70, 2412000, 6, 0, "OPEN", "NONE", 0, 0),
                ScanFile.Line("Adapter A", "Home", "00:03:93:00:00:02", -60, 5180000, 8, 1, "RSNA_PSK", "CCMP", 1, 40),
                ScanFile.Line("Adapter B", "Home", "00:03:93:00:00:02", -65, 5180000, 8, 1, "RSNA_PSK", "CCMP", 0, 40),
                ScanFile.Line("Adapter B", " ", "00:50:F2:00:00:04", -90, 2462000, 6, 1, "RSNA", "CCMP", 0, 0));
        }

        [Fact]
        public void ListsTheScannedNetworksConnectedFirstThenStrongest()
        {
            WriteTwoAdapterScan();
            using (var networkItems = new NetworkItems(Vendors))
            {
                networkItems.Refresh(0, 5, Vendors);

                List<NetworkItems.NetworkItem> items = networkItems.Items;
                // The connected network comes first, then the rest by RSSI across both adapters:
                // -60, then -45, -65, -70 and -90; the blank SSID is shown as <Non-broadcasted>.
                Assert.Equal(new[] { "Home", "Strong", "Home", "Cafe", "<Non-broadcasted>" }, items.Select(ni => ni.Ssid));
                Assert.Equal(new[] { -60, -45, -65, -70, -90 }, items.Select(ni => ni.Rssi));

                NetworkItems.NetworkItem home = items[0];
                Assert.True(home.Connected);
                Assert.Equal("Adapter A", home.AdapterName);
                Assert.Equal("Apple, Inc.", home.VendorBssid);
                // 5180 MHz is channel 36, and the secondary channel 40 follows it.
                Assert.Equal("36, 40", home.Channel);
                Assert.Equal("5180, 5200", home.FrequencyS);
                Assert.Equal(5180, home.Frequency);
                Assert.Equal("RSNA_PSK", home.DefaultAuth);
                Assert.Equal("CCMP", home.DefaultEncryption);
                Assert.Equal("802.11ac", home.NetworkMode);
                Assert.True(home.IsSecure);
                // Cafe's lower-case 00:1b:63 still finds the Apple entry.
                Assert.Equal("Apple", items[3].VendorBssid);
                Assert.Equal("1", items[3].Channel);
                Assert.False(items[3].IsSecure);

                // There are four SSIDs (Home, Strong, Cafe and the hidden one) and four BSSIDs,
                // because Home's access point is seen by both adapters but counted once.
                Assert.Equal(4, networkItems.UniqueSsidCount);
                Assert.Equal(4, networkItems.UniqueBssidCount);
                Assert.Equal(new[] { "Adapter A", "Adapter B" }, networkItems.Adapters);
            }
        }

        [Fact]
        public void GridRowsShowTheSignalInTheDisplayUnit()
        {
            WriteTwoAdapterScan();
            using (var networkItems = new NetworkItems(Vendors))
            {
                networkItems.Refresh(0, 5, Vendors);
                NetworkItems.NetworkItem home = networkItems.Items[0];

                // The same -60 dBm network gives 40 with a bar maximum of 50 in dBm, but 80 out of
                // 100 in percent.
                NetworkGridData dBm = NetworkGridData.FromNetworkItem(home, "dBm");
                Assert.Equal(-60, dBm.SignalStrength);
                Assert.Equal(40, dBm.Strength);
                Assert.Equal(50, dBm.ProgressMax);
                // Auth and cipher become readable text: RSNA_PSK with CCMP reads as WPA2/PSK
                // (AES-CCMP), and OPEN with NONE as Open (None).
                Assert.Equal("WPA2/PSK (AES-CCMP)", dBm.Security);
                Assert.Equal("Apple, Inc.", dBm.Vendor);
                Assert.Equal("36, 40", dBm.Channels);
                Assert.True(dBm.IsConnected);

                NetworkGridData percent = NetworkGridData.FromNetworkItem(home, "Percent");
                Assert.Equal(80, percent.SignalStrength);
                Assert.Equal(80, percent.Strength);
                Assert.Equal(100, percent.ProgressMax);
                Assert.Equal("Green", percent.SignalProgressColor);

                NetworkGridData cafe = NetworkGridData.FromNetworkItem(networkItems.Items[3], "Percent");
                Assert.Equal("Open (None)", cafe.Security);
                Assert.Equal("Red", cafe.SignalProgressColor);
            }
        }

        [Fact]
        public void ReadsTheOuiFileIntoVendors()
        {
            string path = Path.GetTempFileName();
            // Lines are prefix$name with dashes; the blank line is skipped, and the dashes come
            // back as colons.
            File.WriteAllLines(path, new[] { "00-03-93$Apple, Inc.", "", "F0-9F-C2$Ubiquiti Networks Inc." });

            List<Vendor> vendors = NetworkItems.ReadOuiFile(path);

            Assert.Equal(new[] { "00:03:93", "F0:9F:C2" }, vendors.Select(v => v.Bssid));
            Assert.Equal(new[] { "Apple, Inc.", "Ubiquiti Networks Inc." }, vendors.Select(v => v.VendorName));
            File.Delete(path);
            // A missing file gives an empty list rather than an exception.
            Assert.Empty(NetworkItems.ReadOuiFile(path));
        }

        [Fact]
        public void AVendorFoundOnlineIsAppendedToTheOuiFileAndReadBack()
        {
            string original = File.ReadAllText("Data/oui.txt");
            try
            {
                NetworkItems.UpdateOuiFile("AA:BB:CC", "Example Vendor");
                Vendor added = NetworkItems.ReadOuiFile("Data/oui.txt").Last();
                Assert.Equal("AA:BB:CC", added.Bssid);
                Assert.Equal("Example Vendor", added.VendorName);
                Assert.EndsWith("AA-BB-CC$Example Vendor" + System.Environment.NewLine, File.ReadAllText("Data/oui.txt"));
            }
            finally
            {
                // Restoring the shipped file keeps the added vendor out of the other tests and out
                // of later runs.
                File.WriteAllText("Data/oui.txt", original);
            }
        }

        [Fact]
        public void TheShippedOuiFileNamesTheSampleScansVendors()
        {
            List<Vendor> vendors = NetworkItems.ReadOuiFile("Data/oui.txt");
            ScanFile.Write(File.ReadAllLines("../../../../stubs/wlan-scan.txt"));
            using (var networkItems = new NetworkItems(vendors))
            {
                networkItems.Refresh(0, 5, vendors);
                Assert.Equal(7, networkItems.Items.Count);
                // Every one of the sample's seven networks must find a vendor in the shipped file,
                // with none falling back to Unknown.
                Assert.DoesNotContain(networkItems.Items, ni => ni.VendorBssid == "Unknown");
            }
        }
        private static string[] Export(List<Vendor> vendors)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before the bytes are read, so everything is flushed;
                // MemoryStream.ToArray still works after the stream is closed.
                using (var writer = new StreamWriter(stream))
                {
                    NetworkItems.csvExport(writer, vendors);
                }
                // Either line ending is accepted, so the final newlines show up as trailing empty
                // strings.
                return System.Text.Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);
            }
        }

        [Fact]
        public void CsvExportWritesEveryAdaptersNetworksWithoutStrayCommas()
        {
            WriteTwoAdapterScan();
            using (var networkItems = new NetworkItems(Vendors))
            {
                string[] lines = Export(Vendors);

                Assert.Equal("Connected,SSID,Signal(dBm),Network Mode,Security,Vendor,BSSID,Channel,Frequency,Network Type,Adapter Description", lines[0]);
                // The Security column holds the cipher, and channels and frequencies use | instead
                // of a comma, e.g. 36|40 and 5180|5200.
                Assert.Equal("False,Strong,-45,802.11n,TKIP,Microsoft,00:50:F2:00:00:03,6,2437,Infrastructure,Adapter A", lines[1]);
                // Commas inside values become spaces, so "Apple, Inc." is written as "Apple  Inc."
                // and the row keeps its eleven columns.
                Assert.Equal("True,Home,-60,802.11ac,CCMP,Apple  Inc.,00:03:93:00:00:02,36|40,5180|5200,Infrastructure,Adapter A", lines[3]);
                // A blank line separates Adapter A's three networks from Adapter B's two.
                Assert.Equal("", lines[4]);
                Assert.Equal("False,<Non-broadcasted>,-90,802.11g,CCMP,Microsoft,00:50:F2:00:00:04,11,2462,Infrastructure,Adapter B", lines[6]);
                // The file ends with two line breaks, which leave two empty strings after the
                // split.
                Assert.Equal(new[] { "", "" }, lines.Skip(7));
                Assert.Equal("Apple, Inc.", Vendors[0].VendorName);

                // Without a vendor list, as when Data/oui.txt is missing, the vendor column is empty.
                Assert.Equal("False,Strong,-45,802.11n,TKIP,,00:50:F2:00:00:03,6,2437,Infrastructure,Adapter A", Export(new List<Vendor>())[1]);
            }
        }

        [Fact]
        public void LocatingScansOnlyTheSelectedAdapterAndChartsOnlyTheLocatedNetwork()
        {
            WriteTwoAdapterScan();
            using (var networkItems = new NetworkItems(Vendors))
            {
                // Charting is cleared first, so only the located network can appear in the
                // history.
                networkItems.clearChartingSetup();
                networkItems.LocateSSID = "Home";
                networkItems.LocateBSSID = "00:03:93:00:00:02";
                // Index 1 is Adapter B, so only its two networks are listed, with the located Home
                // first.
                networkItems.Refresh(1, 5, Vendors);

                Assert.Equal(new[] { "Adapter B", "Adapter B" }, networkItems.Items.Select(ni => ni.AdapterName));
                Assert.True(networkItems.Items[0].LocatedNetwork);
                Assert.False(networkItems.Items[1].LocatedNetwork);
                // The located network is charted on its own, named by SSID and then BSSID, with
                // the value in dBm that Adapter B saw.
                NetworkItems.HistoryItem point = Assert.Single(networkItems.RssiHistory);
                Assert.Equal("Home 00:03:93:00:00:02", point.Name);
                Assert.Equal(-65, point.Value);

                networkItems.LocateSSID = null;
                networkItems.LocateBSSID = null;
                // Without a locate target the adapter index no longer limits the scan, so all five
                // networks come back and none is marked.
                networkItems.Refresh(1, 5, Vendors);
                Assert.Equal(5, networkItems.Items.Count);
                Assert.DoesNotContain(networkItems.Items, ni => ni.LocatedNetwork);
            }
        }

        [Fact]
        public void ChartingFillsAndClearingEmptiesTheHistory()
        {
            // Twelve networks, Net10 to Net21, on adapter A with RSSI -40 - i, so Net10 is the
            // strongest at -50 and Net21 the weakest at -61.
            ScanFile.Write(Enumerable.Range(10, 12).Select(i => ScanFile.Line("A", "Net" + i, "00:50:F2:00:00:" + i, -40 - i, 2412000, 6, 1, "WPA", "TKIP", 0, 0)).ToArray());
            using (var networkItems = new NetworkItems(Vendors))
            {
                networkItems.clearChartingSetup();
                networkItems.Refresh(0, 5, Vendors);
                Assert.Empty(networkItems.RssiHistory);

                // Sorted by strength, index 5 is Net15 at -55 dBm; its charting flag carries over
                // into the refreshed items.
                networkItems.Items[5].Charted = true;
                networkItems.Refresh(0, 5, Vendors);
                Assert.Equal(new[] { "Net15 00:50:F2:00:00:15" }, networkItems.RssiHistory.Select(h => h.Name));
                Assert.True(networkItems.Items[5].Charted);

                networkItems.UsePercent = true;
                // Switching to percent changes how stored points read: Net15's -55 dBm now reads
                // as 90.
                Assert.Equal(90, networkItems.RssiHistory[0].Value);

                networkItems.addAllNetworks();
                networkItems.Refresh(0, 5, Vendors);
                // With all twelve charted, only ten fresh points appear at Time 0, while Net15's
                // earlier point has aged by the 5-second interval.
                Assert.Equal(10, networkItems.RssiHistory.Count(h => h.Time == 0));
                Assert.Single(networkItems.RssiHistory, h => h.Time == 5);

                networkItems.clearChartingSetup();
                // Clearing empties the history and also unsets charting, so the next refresh adds
                // nothing.
                Assert.Empty(networkItems.RssiHistory);
                networkItems.Refresh(0, 5, Vendors);
                Assert.Empty(networkItems.RssiHistory);
            }
        }
    }
}
