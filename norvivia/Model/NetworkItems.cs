/*
 * Polls wireless adapters through the sharpwrapi library, turning each network of an accepted
 * adapter into a NetworkItem for display and keeping a rolling RSSI history for the networks being
 * charted. update drives each poll: a filter chooses adapters and the networks that feed history,
 * each poll fills one RssiSnapshot, and the snapshots are flattened into RssiHistory with times
 * counted back from the newest. Charting is held in a chartSetup list that the DefaultFilter
 * shares. The list changes through each item's ChartedChanged event and is capped by evicting the
 * weakest entry. The builder, poll counter and history limit are static and so shared by every
 * instance. The file also exports scans to CSV, keeps an OUI vendor file and opens the shell's
 * wireless-networks view for an adapter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace norvivia.Model
{
    public class NetworkItems : IDisposable
    {
        /// <summary>
        /// Created on first use by getBuilder and shared by all instances; Dispose disposes it and
        /// sets it back to null so the next getBuilder call builds a fresh one.
        /// </summary>
        static private sharpwrapi.Wrapi _builder = null;
        private List<NetworkItem>   items = new List<NetworkItem>();
        private List<string>        adapters = new List<string>();
        /// <summary>
        /// Poll counter, advanced once per update and reset to 0 by ResetHistory; being static,
        /// every instance advances and resets the same counter.
        /// </summary>
        private static int tick = 0;
        /// <summary>
        /// Snapshots, oldest first; once the count reaches MaxHistory, each update recycles the
        /// oldest and appends it again, so the count holds there instead of growing.
        /// </summary>
        private List<RssiSnapshot>  rssiHistory = new List<RssiSnapshot>();        
        /// <summary>
        /// History length limit, read through MaxHistory; static, so changing it on one instance
        /// changes it for all.
        /// </summary>
        internal static int maxHistory = 100;

        /// <summary>
        /// One poll's readings: the HistoryItem of each network recorded in that poll, with a Time
        /// that update rewrites on every poll.
        /// </summary>
        public class RssiSnapshot
        {
            private int                     time                = 0;
            public int Time
            {
                get
                {
                    return this.time;
                }
                set
                {
                    this.time = value;
                }
            }
            private List<HistoryItem>       rssiValues          = new List<HistoryItem>();
            public List<HistoryItem> RssiValues
            {
                get
                {
                    return this.rssiValues;
                }
                set
                {
                    this.rssiValues = value;
                }
            }

            public RssiSnapshot(int t)
            {
                this.time = t;
            }
        }

        /// <summary>
        /// One network's RSSI reading in one snapshot; the raw reading is stored and only the Value
        /// getter converts it.
        /// </summary>
        public class HistoryItem
        {
            private string ssid;
            private string bssid;
            private int value;
            private int time;
            private bool usePercent;
            private string adapterName;

            public HistoryItem(string s, int v)
            {
                this.Ssid = s;
                this.Value = v;
            }

            public bool UsePercent
            {
                get
                {
                    return this.usePercent;
                }
                set
                {
                    this.usePercent = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.ssid + " " + this.Bssid;
                }
            }

            public string Bssid
            {
                get
                {
                    return this.bssid;
                }
                set
                {
                    this.bssid = value;
                }
            }

            public int Time
            {
                get
                {
                    return this.time;
                }
                set
                {
                    this.time = value;
                }
            }

            public string Ssid
            {
                get
                {
                    return this.ssid;
                }
                set
                {
                    this.ssid = value;
                }
            }

            /// <summary>
            /// Keeps the raw reading and converts on read, so toggling UsePercent switches an item
            /// between units without losing data; the percent form is Shared.GetRssiDoublePercent
            /// truncated to int.
            /// </summary>
            public int Value
            {
                get
                {
                    if (this.UsePercent)
                    {
                        return (int)Shared.GetRssiDoublePercent(this.value);
                    }
                    return this.value;
                }
                set
                {
                    this.value = value;
                }
            }

            public string AdapterName
            {
                get
                {
                    return this.adapterName;
                }
                set
                {
                    this.adapterName = value;
                }
            }
        }

        private List<int>           historyCounts = new List<int>();
        /// <summary>
        /// Flattened readings of every snapshot, oldest snapshot first, rebuilt at the end of each
        /// update; it holds the same HistoryItem objects as the snapshots.
        /// </summary>
        private List<HistoryItem>   allRssi = new List<HistoryItem>();
        public  List<HistoryItem>   RssiHistory
        {
            get
            {
                return this.allRssi;
            }
        }

        private bool usePercent = false;
        /// <summary>
        /// Pushes the unit to every item already in RssiHistory, and addToRssiHistory copies it
        /// onto each new item, so old and new readings agree.
        /// </summary>
        public  bool UsePercent
        {
            get
            {
                return this.usePercent;
            }

            set
            {
                this.usePercent = value;
                foreach (var ha in allRssi)
                {
                    ha.UsePercent = value;
                }
            }
        }

        /// <summary>
        /// Empties each snapshot's list before dropping the snapshots, then clears the flattened
        /// list and restarts the static tick at 0, so the next update counts as the first poll.
        /// </summary>
        public void ResetHistory()
        {
            foreach (var snapshot in this.rssiHistory)
            {
                snapshot.RssiValues.Clear();
            }

            this.rssiHistory.Clear();
            this.allRssi.Clear();           
            NetworkItems.tick = 0;
        }

        /// <summary>
        /// Records one network's reading in the snapshot being filled, tagged with its SSID, BSSID,
        /// adapter and the current unit.
        /// </summary>
        private void addToRssiHistory(RssiSnapshot snapshot, string adapterName, sharpwrapi.IWrapiNetwork network, int pollTimeoutSec)
        {
            HistoryItem hi = new HistoryItem(network.SSID, network.RSSI);
            hi.Bssid = network.MacAddress;
            hi.AdapterName = adapterName;
            // Provisional value only; after the snapshot is appended, update rewrites the time of
            // every item in history.
            hi.Time = (NetworkItems.tick - 1) * pollTimeoutSec;
            hi.UsePercent = this.UsePercent;
            snapshot.RssiValues.Add(hi);
        }

        public List<string> Adapters
        {
            get
            {
                return adapters;
            }
            set
            {
                adapters = value;
            }
        }

        /// <summary>
        /// Creates the shared builder lazily. If construction throws, the exception is logged and
        /// null is returned, and the next call tries again because _builder is still null.
        /// </summary>
        static public sharpwrapi.Wrapi getBuilder()
        {
            try
            {
                if (_builder == null)
                {
                    _builder = new sharpwrapi.Wrapi();
                }
            }
            catch (Exception e)
            {
                LogLine("Exception loading sharpwrapi: " + e.ToString());
            }

            return _builder;
        }

        /// <summary>
        /// Appends a line of the form "[timestamp] - message" to inspector-exceptionlog.txt in the
        /// folder from Path.GetTempPath, opening and closing the file on each call; disposing the
        /// writer also closes its FileStream.
        /// </summary>
        public static void LogLine(string logline)
        {
            using(System.IO.StreamWriter writer = new System.IO.StreamWriter(new System.IO.FileStream(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "inspector-exceptionlog.txt"), System.IO.FileMode.Append, System.IO.FileAccess.Write)))
            {
                var s = string.Format("[{0}] - {1}", DateTime.Now, logline);
                writer.WriteLine(s);
            }
        }


        /// <summary>
        /// Cuts the calling assembly's file location at the last occurrence of its simple name,
        /// leaving the folder: "...\bin\App.exe" with name "App" gives "...\bin\". Any failure,
        /// such as the name not occurring so that Remove gets -1, falls back to the AppDomain base
        /// directory.
        /// </summary>
        private static string getAssemblyPath()
        {
            try
            {
                string full = System.Reflection.Assembly.GetCallingAssembly().Location;
                string path = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
                return full.Remove(full.LastIndexOf(path));
            }
            catch (Exception)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// Counts from the latest update: distinct raw SSIDs and distinct MAC addresses across all
        /// accepted adapters.
        /// </summary>
        private int uniqueSsidCount = 0;
        public int UniqueSsidCount { get { return uniqueSsidCount; } }
        private int uniqueBssidCount = 0;
        public int UniqueBssidCount { get { return uniqueBssidCount; } }

        public List<NetworkItem> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }

        /// <summary>
        /// Installs a DefaultFilter that shares this instance's chartSetup list, so the filter sees
        /// charting changes without copying. It then runs a first poll on adapter 0 with a 5-second
        /// interval. Any exception from that poll, including one caused by a builder that failed to
        /// load, is swallowed, so construction still succeeds.
        /// </summary>
        public NetworkItems(List<Vendor> vendorList)
        {
            NetworkItems.DefaultFilter filter = new NetworkItems.DefaultFilter(this);
            filter.ChartingSetup = chartSetup;
            this.Filter = filter;
            try
            {
                this.update(0, 5, vendorList);
            }
            catch (Exception)
            {
            }
        }


        public int MaxHistory
        {
            get { return NetworkItems.maxHistory; }
            set { NetworkItems.maxHistory = value; }
        }

        private string locateSSID = null;
        public string LocateSSID
        {
            get { return this.locateSSID; }
            set { this.locateSSID = value; }
        }

        private string locateBSSID = null;
        public string LocateBSSID
        {
            get { return this.locateBSSID; }
            set { this.locateBSSID = value; }
        }

        /// <summary>
        /// Locate mode is on when either value is set, but setLocateNetwork marks a network only
        /// when both the BSSID and the SSID match.
        /// </summary>
        internal bool isLocateMode()
        {
            return this.LocateBSSID != null || this.LocateSSID != null;
        }

        public NetworkFilter Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                this.filter = value;
            }
        }

        #region Filtering and charting control

        private NetworkFilter filter;

        /// <summary>
        /// Consulted by update: accept once per adapter before its networks are read, then
        /// contributesToHistory for that adapter's networks during a normal poll, that is outside
        /// locate mode and without addAllNetworks.
        /// </summary>
        public interface NetworkFilter
        {
            bool accept(int idx, sharpwrapi.IWrapiAdapter adapter, int selectedAdapterIdx);
            bool contributesToHistory(NetworkItem ni, sharpwrapi.IWrapiNetwork network);
        }

        /// <summary>
        /// Identifies a charted network by SSID and BSSID; rssi is the strength when it was charted
        /// and is what addChartItem compares when evicting.
        /// </summary>
        public class ChartItem
        {
            public string ssid;
            public string bssid;
            public int rssi;

            public ChartItem(string _ssid, string _bssid, int _rssi)
            {
                this.ssid = _ssid;
                this.bssid = _bssid;
                this.rssi = _rssi;
            }
        }

        List<ChartItem> chartSetup = new List<ChartItem>();

        /// <summary>
        /// Set by addAllNetworks and cleared at the end of the next update, so it affects one poll
        /// only.
        /// </summary>
        bool add_all_networks = false;

        /// <summary>
        /// Stateful filter: accept records the adapter index and the selected index, and
        /// contributesToHistory reads them, so its answer applies to the adapter most recently
        /// passed to accept.
        /// </summary>
        internal class DefaultFilter : NetworkItems.NetworkFilter
        {
            NetworkItems items;
            int adapterIndex = 0;
            int sel = 0;
            private List<NetworkItems.ChartItem> chartingSetup = new List<ChartItem>();

            public DefaultFilter(NetworkItems _items)
            {
                this.items = _items;
            }

            /// <summary>
            /// In locate mode only the selected adapter is polled; otherwise every adapter is.
            /// </summary>
            public bool accept(int idx, sharpwrapi.IWrapiAdapter adapter, int selected)
            {
                this.adapterIndex = idx;
                this.sel = selected;
                return !items.isLocateMode() || idx == selected;
            }

            /// <summary>
            /// Only networks of the selected adapter feed history. In locate mode only the located
            /// network counts. Otherwise a connected network, or one whose SSID and BSSID match a
            /// chartingSetup entry, counts and is marked charted without raising ChartedChanged.
            /// </summary>
            public bool contributesToHistory(NetworkItem ni, sharpwrapi.IWrapiNetwork network)
            {
                if (adapterIndex != sel)
                {
                    return false;
                }
                if (items.isLocateMode())
                {
                    return ni.LocatedNetwork;
                }

                if (ni.Connected)
                {
                    ni.SetCharted(true);
                    return true;
                }

                foreach (var item in this.chartingSetup)
                {
                    if (ni.Ssid == item.ssid && ni.Bssid == item.bssid)
                    {
                        ni.SetCharted(true);
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// NetworkItems sets this to its own chartSetup list, so entries added or removed there
            /// are matched here.
            /// </summary>
            internal List<NetworkItems.ChartItem> ChartingSetup
            {
                get
                {
                    return this.chartingSetup;
                }
                set
                {
                    this.chartingSetup = value;
                }
            }

        }

        /// <summary>
        /// Scratch lists used only inside update to count distinct SSIDs and BSSIDs; emptied again
        /// once the counts are taken.
        /// </summary>
        private List<string> uniqueSSID = new List<string>();
        private List<string> uniqueBSSID = new List<string>();

        /// <summary>
        /// Raised by NetworkItem.Charted when the value actually changes.
        /// </summary>
        public delegate void ChartedChangedHandler(NetworkItem item, bool oldValue, bool newValue);

        /// <summary>
        /// One network as seen by one adapter in one poll; update builds fresh items on every poll.
        /// </summary>
        public class NetworkItem
        {
            private string adapterName = null;
            private bool connected = false;

            /// <summary>
            /// update subscribes onChartingChanged here, so setting Charted from outside adds the
            /// network to chartSetup or removes it.
            /// </summary>
            public ChartedChangedHandler ChartedChanged;

            private bool charted = false;
            public bool Charted
            {
                get
                {
                    return this.charted;
                }

                set
                {
                    // Fires only on a real change, so setting the same value twice does not add or
                    // remove a chart entry twice.
                    if (this.charted != value)
                    {
                        bool oldValue = this.charted;
                        this.charted = value;
                        if (this.ChartedChanged != null)
                        {
                            this.ChartedChanged(this, oldValue, value);
                        }
                    }
                }
            }

            private bool locatedNetwork = false;
            public bool LocatedNetwork
            {
                get
                {
                    return this.locatedNetwork;
                }

                set
                {
                    this.locatedNetwork = value;
                }
            }


            public bool Connected
            {
                get
                {
                    return this.connected;
                }
                set
                {
                    this.connected = value;
                }
            }

            public string AdapterName
            {
                get
                {
                    return this.adapterName;
                }
                set
                {
                    this.adapterName = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.ssid + " " + this.bssid;
                }
            }

            public bool IsSecure { get; set; }

            private string ssid;
            public string Ssid
            {
                get
                {
                    return this.ssid;
                }
                set
                {
                    this.ssid = value;
                }
            }

            private string defaultAuth;
            public string DefaultAuth
            {
                get
                {
                    return this.defaultAuth;
                }
                set
                {
                    this.defaultAuth = value;
                }
            }

            private string defaultEncryption;
            public string DefaultEncryption
            {
                get
                {
                    return this.defaultEncryption;
                }
                set
                {
                    this.defaultEncryption = value;
                }
            }

            private int rssi;
            public int Rssi
            {
                get
                {
                    return this.rssi;
                }
                set
                {
                    this.rssi = value;
                }
            }

            private string channel;
            public string Channel
            {
                get
                {
                    return this.channel;
                }

                set
                {
                    this.channel = value;
                }
            }

            private int frequency;
            public int Frequency
            {
                get
                {
                    return this.frequency;
                }

                set
                {
                    this.frequency = value;
                }
            }

            private string frequencyS;
            public string FrequencyS
            {
                get
                {
                    return this.frequencyS;
                }

                set
                {
                    this.frequencyS = value;
                }
            }

            private string bssid;
            public string Bssid
            {
                get
                {
                    return this.bssid;
                }

                set
                {
                    this.bssid = value;
                }
            }

            private string vendorBssid;
            public string VendorBssid
            {
                get
                {
                    return this.vendorBssid;
                }

                set
                {
                    this.vendorBssid = value;
                }
            }

            private string networkMode;
            public string NetworkMode
            {
                get
                {
                    return this.networkMode;
                }
                set
                {
                    this.networkMode = value;
                }
            }


            /// <summary>
            /// Sets the flag without raising ChartedChanged, so the poll can mark items charted
            /// without changing chartSetup.
            /// </summary>
            internal void SetCharted(bool value)
            {
                this.charted = value;
            }

            private string networkType;
            public string NetworkType
            {
                get
                {
                    return this.networkType;
                }

                set
                {
                    this.networkType = value;
                }
            }

            /// <summary>
            /// Builds an item from one library network. Vendor lookup uses the first 8 characters
            /// of the MAC address, e.g. "00:11:22" from "00:11:22:33:44:55". A prefix missing from
            /// vendorList is resolved through Shared.GetVendorName, added to vendorList and
            /// appended to the OUI file, so later lookups in the same list hit directly.
            /// </summary>
            internal static NetworkItem FromNetwork(sharpwrapi.IWrapiNetwork network, string adapterName, List<Vendor> vendorList)
            {
                NetworkItem ni = new NetworkItem();
                ni.AdapterName = adapterName;
                ni.Ssid = network.SSID;
                // A blank or whitespace-only SSID is shown as "<Non-broadcasted>"; the unique-SSID
                // count and locate matching in update use the raw SSID instead.
                if (ni.Ssid.Trim().Length == 0)
                {
                    ni.Ssid = "<Non-broadcasted>";
                }
                ni.Rssi = network.RSSI;
                // Only a Privacy value of exactly 1 counts as secure.
                ni.IsSecure = network.Privacy == 1;

                // The first comma-separated part is the authentication and the second the
                // encryption, "None" when there is no second part: "A,B" gives A and B, "A" gives
                // A and None. Parts after the second are ignored.
                string[] algorithms = network.DefaultSecutityAlgorithms.Split(new char[] { ',' });
                if (algorithms != null && algorithms.Length > 0)
                {
                    ni.DefaultAuth = algorithms[0];
                    ni.DefaultEncryption = algorithms.Length > 1 ? algorithms[1] : "None";
                }

                ni.Bssid = network.MacAddress;
                string macAddress = ni.bssid.Substring(0, 8);
                if (vendorList != null && vendorList.Count > 0)
                {
                    var vendor = vendorList.Where(x => x.Bssid == macAddress).FirstOrDefault();
                    if (vendor != null)
                    {
                        ni.vendorBssid = vendor.VendorName;
                    }
                    else
                    {
                        ni.vendorBssid = Shared.GetVendorName(ni.bssid);

                        if (string.IsNullOrEmpty(ni.VendorBssid))
                            ni.VendorBssid = "Unknown";
                        else
                        {
                            // Caches the prefix in the caller's list and writes it to the file on
                            // a background task, so the scan does not wait for the file write.
                            vendorList.Add(new Vendor() { Bssid = macAddress, VendorName = ni.VendorBssid });
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                UpdateOuiFile(macAddress, ni.VendorBssid));
                        }
                    }
                }
                // Integer division by 1000, e.g. 5180000 becomes 5180; getNetworkChannel and
                // getNetworkFrequency apply the same division.
                ni.Frequency = network.Frequency / 1000;
                ni.FrequencyS = getNetworkFrequency(network);
                ni.Channel = getNetworkChannel(network);
                ni.NetworkMode = network.NetworkMode;
                ni.NetworkType = network.NetworkType;

                return ni;
            }

        }



        /// <summary>
        /// Adds a chart entry. When more than 10 exist, it first evicts the one with the lowest
        /// recorded rssi, together with its history. With 10 entries nothing is evicted and the
        /// list grows to 11; from then on each add evicts one, so the list stays at 11. On a tie,
        /// the first entry with the lowest value goes.
        /// </summary>
        private void addChartItem(string ssid, string bssid, int rssi)
        {
            if (this.chartSetup.Count > 10)
            {
                ChartItem weakest = null;
                foreach (var t in this.chartSetup)
                {
                    if (weakest == null)
                    {
                        weakest = t;
                        continue;
                    }
                    else
                    {
                        if (t.rssi < weakest.rssi)
                            weakest = t;
                    }
                }

                if (weakest != null)
                {
                    this.chartSetup.Remove(weakest);
                    this.removeHistoryData(weakest.ssid, weakest.bssid);
                }
            }
            this.chartSetup.Add(new ChartItem(ssid, bssid, rssi));
        }

        /// <summary>
        /// Removes the first entry with matching SSID and BSSID, and its history. Returning right
        /// after Remove keeps the foreach from advancing over the modified list, which would throw
        /// InvalidOperationException.
        /// </summary>
        private void removeChartItem(string ssid, string bssid)
        {
            foreach (var item in this.chartSetup)
            {
                if (ssid == item.ssid && bssid == item.bssid)
                {
                    this.chartSetup.Remove(item);
                    this.removeHistoryData(item.ssid, item.bssid);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces each snapshot's list with a filtered copy that drops readings matching both
        /// SSID and BSSID. RssiHistory keeps the dropped readings until the next update rebuilds
        /// it.
        /// </summary>
        private void removeHistoryData(string ssid, string bssid)
        {
            foreach (var snapshot in this.rssiHistory)
            {
                var temp = new List<HistoryItem>();
                foreach (var item in snapshot.RssiValues)
                {
                    if (item.Bssid != bssid || item.Ssid != ssid)
                    {
                        temp.Add(item);
                    }
                }

                snapshot.RssiValues = temp;
            }
        }

        /// <summary>
        /// Drops every chart entry and wipes history. The shared list is cleared rather than
        /// replaced, so DefaultFilter still sees it. The next connected network can then be charted
        /// automatically again.
        /// </summary>
        public void clearChartingSetup()
        {
            this.chartSetup.Clear();
            this.ResetHistory();
            autoChartConnected = true;
        }

        /// <summary>
        /// Makes the next update chart up to 10 networks through the Charted setter, which adds
        /// them to chartSetup.
        /// </summary>
        internal void addAllNetworks()
        {
            this.add_all_networks = true;
        }

        /// <summary>
        /// Keeps chartSetup in step with Charted changes raised by items of the current poll.
        /// </summary>
        private void onChartingChanged(NetworkItem item, bool oldValue, bool newValue)
        {
            if (newValue)
            {
                this.addChartItem(item.Ssid, item.Bssid, item.Rssi);
            }
            else
            {
                this.removeChartItem(item.Ssid, item.Bssid);
            }
        }

        #endregion


        /// <summary>
        /// Static, and cleared after the first connected network is auto-charted, so auto-charting
        /// happens once across all instances until clearChartingSetup sets it again.
        /// </summary>
        public static bool autoChartConnected = true;

        /// <summary>
        /// One poll. tick is advanced first so that addToRssiHistory sees the current value. Items
        /// and Adapters are rebuilt from scratch and history gains one snapshot.
        /// </summary>
        public void update(int selectedAdapter, int pollTimeoutSec, List<Vendor> vendorList)
        {
            NetworkItems.tick++;

            items.Clear();
            adapters.Clear();

            RssiSnapshot snapshot = null;
            // Once history is full, the oldest snapshot is recycled as the new one instead of
            // allocating, so the count holds at MaxHistory; its Time here is provisional and
            // rewritten below.
            if (rssiHistory.Count >= this.MaxHistory)
            {
                snapshot = rssiHistory[0];
                rssiHistory.RemoveAt(0);
                snapshot.RssiValues.Clear();
                snapshot.Time = NetworkItems.tick - 1;
            }
            else
            {
                snapshot = new RssiSnapshot(NetworkItems.tick);
            }

            int numWireless = NetworkItems.getBuilder().GetNumWireless();
            this.uniqueSSID.Clear();
            this.uniqueBSSID.Clear();
            int added_networks = 0;

            for (int i = 0; i < numWireless; i++)
            {
                sharpwrapi.IWrapiAdapter adapter = NetworkItems.getBuilder().GetAdapter(i);
                // accept must run before contributesToHistory for this adapter, because
                // DefaultFilter stores the adapter and selected indexes in it. A rejected adapter
                // adds nothing to Adapters, Items or history.
                if (!filter.accept(i, adapter, selectedAdapter))
                {
                    continue;
                }

                string adapterName = adapter.Description;
                adapters.Add(adapterName);
                sharpwrapi.IWrapiNetworkList networks = adapter.GetNetworks();
                // This order decides which networks reach history first and which fall under the
                // 10-network limit when adding all networks; Items is sorted again below.
                networks.SortBy("RSSI", true);
                int numNetworks = networks.NetworkCount;
                for (int j = 0; j < numNetworks; j++)
                {
                    sharpwrapi.IWrapiNetwork network = networks.GetAt(j);
                    NetworkItem ni = NetworkItem.FromNetwork(network, adapterName, vendorList);
                    this.setLocateNetwork(network, ni);
                    // Subscribed before any Charted assignment below, so the Charted = true of the
                    // add-all branch reaches onChartingChanged and adds the network to chartSetup.
                    ni.ChartedChanged += new ChartedChangedHandler(this.onChartingChanged);
                    ni.Connected = network.Connected;


                    bool notDuplicate = true;
                    // Raw SSIDs and MAC addresses are collected across all accepted adapters, so a
                    // network seen by two adapters counts once.
                    if (!this.uniqueSSID.Contains(network.SSID))
                    {
                        this.uniqueSSID.Add(network.SSID);
                    }
                    if (!this.uniqueBSSID.Contains(network.MacAddress))
                    {
                        this.uniqueBSSID.Add(network.MacAddress);
                    }

                    if (ni.Connected)
                    {
                        notDuplicate = true;
                    }
                    if (notDuplicate || ni.LocatedNetwork)
                    {
                        // The first connected network after start or clearChartingSetup is marked
                        // charted once; no event is raised, so chartSetup is unchanged.
                        if (ni.Connected && autoChartConnected)
                        {
                            autoChartConnected = false;
                            ni.SetCharted(true);
                        }

                        // In a normal poll the filter picks which networks feed history. After
                        // addAllNetworks, the first 10 networks across all adapters are charted
                        // instead. They go through the Charted setter, which raises ChartedChanged
                        // and puts them in chartSetup, so the filter keeps them on later polls.
                        if (!this.isLocateMode())
                        {
                            if (!this.add_all_networks)
                            {
                                if (this.Filter.contributesToHistory(ni, network))
                                {
                                    ni.SetCharted(true);
                                    this.addToRssiHistory(snapshot, adapterName, network, pollTimeoutSec);
                                }
                            }
                            else
                            {
                                if (added_networks < 10)
                                {
                                    ni.Charted = true;
                                    this.addToRssiHistory(snapshot, adapterName, network, pollTimeoutSec);
                                    added_networks++;
                                }
                            }
                        }

                        // In locate mode only the located network is recorded; outside locate mode
                        // LocatedNetwork stays false, so this adds nothing.
                        if (ni.LocatedNetwork)
                        {
                            ni.SetCharted(true);
                            this.addToRssiHistory(snapshot, adapterName, network, pollTimeoutSec);
                        }
                    }

                    if (ni.Connected)
                    {
                        items.Insert(0, ni);
                    }
                    else
                    {
                        items.Add(ni);
                    }
                }
            }

            this.uniqueSsidCount = this.uniqueSSID.Count;
            this.uniqueBssidCount = this.uniqueBSSID.Count;
            this.uniqueSSID.Clear();
            this.uniqueBSSID.Clear();

            // Only a connected element at index 0 is held out of the sort and put back in front. The
            // rest is ordered strongest first.
            NetworkItem connectedItem = null;
            if (0 < items.Count && items[0].Connected)
            {
                connectedItem = items[0];
                items.RemoveAt(0);
            }
            items.Sort(RssiCompare);

            if (connectedItem != null)
            {
                items.Insert(0, connectedItem);
            }

            rssiHistory.Add(snapshot);
            this.allRssi.Clear();
            // Rewrites times as seconds before the newest poll. With 3 snapshots and a 5-second
            // interval, the oldest gets 10, the next 5 and the newest 0. Every item in a snapshot
            // gets that snapshot's time, and RssiHistory is refilled oldest first.
            int time = (Math.Min(NetworkItems.maxHistory, this.rssiHistory.Count) - 1) * pollTimeoutSec;
            foreach (var h in rssiHistory)
            {
                foreach (var ih in h.RssiValues)
                {
                    ih.Time = time;
                }
                h.Time = time;
                this.allRssi.AddRange(h.RssiValues);
                time -= pollTimeoutSec;
            }
            this.add_all_networks = false;

            GC.Collect();
        }

        /// <summary>
        /// Orders strongest first: for a = -70 and b = -40, a is weaker, so 1 is returned and -70
        /// sorts after -40. Equal values compare as 0, and List.Sort is not stable, so their order
        /// may change.
        /// </summary>
        private static int RssiCompare(NetworkItem a, NetworkItem b)
        {
            if (a.Rssi == b.Rssi)
            {
                return 0;
            }

            if (a.Rssi < b.Rssi)
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Compares with the raw library SSID, not the "&lt;Non-broadcasted&gt;" substitute, so
        /// LocateSSID must hold the raw value.
        /// </summary>
        private void setLocateNetwork(sharpwrapi.IWrapiNetwork network, NetworkItem ni)
        {
            if (this.isLocateMode())
            {
                if (this.LocateBSSID == network.MacAddress && locateSSID == network.SSID)
                {
                    ni.LocatedNetwork = true;
                }
            }
        }

        /// <summary>
        /// With 11n information and a nonzero secondary channel, the result is "primary,
        /// secondary", e.g. "36, 40". Otherwise the builder maps the frequency divided by 1000 to a
        /// single channel. csvExport splits the two on the comma.
        /// </summary>
        public static string getNetworkChannel(sharpwrapi.IWrapiNetwork network)
        {
            if (network.Has11nInformation && network.SecondaryChannel != 0)
                return string.Format("{0}, {1}", network.PrimaryChannel, network.SecondaryChannel);
            else
                return string.Format("{0}", getBuilder().FrequencyToChannel(network.Frequency / 1000));
        }

        /// <summary>
        /// Uses the library's FrequencyS text in the same case where getNetworkChannel reports two
        /// channels, otherwise the frequency divided by 1000.
        /// </summary>
        public static string getNetworkFrequency(sharpwrapi.IWrapiNetwork network)
        {
            if (network.Has11nInformation && network.SecondaryChannel != 0)
                return network.FrequencyS;
            else
                return string.Format("{0}", network.Frequency / 1000);
        }

        /// <summary>
        /// Same poll as update, preceded by the builder's Refresh; the constructor polls without
        /// it.
        /// </summary>
        public void Refresh(int selectedAdapter, int pollTimeoutSec, List<Vendor> vendorList)
        {
            NetworkItems.getBuilder().Refresh();

            this.update(selectedAdapter, pollTimeoutSec, vendorList);
        }

        private bool bDisposed = false;
        /// <summary>
        /// Runs once; later calls do nothing. The builder is static, so disposing one instance
        /// disposes it for every instance.
        /// </summary>
        public void Dispose()
        {
            if (!this.bDisposed)
            {
                this.bDisposed = true;
                this.Adapters.Clear();
                this.Items.Clear();
                this.ResetHistory();

                NetworkItems.getBuilder().Dispose();
                _builder = null;
            }
        }

        // BEGIN displaying configuration dialogs based on connection name

        private class NetConDef
        {
            /// <summary>
            /// Together with props, one connection from the sharing manager's enumeration;
            /// getConnectionForName matches on props.Name.
            /// </summary>
            public NETCONLib.INetConnection connection;
            public NETCONLib.INetConnectionProps props;
            public NetConDef(NETCONLib.INetConnection connection, NETCONLib.INetConnectionProps props)
            {
                this.connection = connection;
                this.props = props;
            }
        }

        /// <summary>
        /// Rebuilt from scratch by updateConnectionDefinitions on each ShowNetworkConnectionDialog
        /// call.
        /// </summary>
        private static List<NetConDef> connection_defs = new List<NetConDef>();
        private static void updateConnectionDefinitions()
        {
            connection_defs.Clear();
            // Creates the COM object registered under this CLSID and uses it as an
            // INetSharingManager to enumerate every connection with its properties.
            Type sharingManagerType = Type.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B"));
            NETCONLib.INetSharingManager sharingManager = (NETCONLib.INetSharingManager)Activator.CreateInstance(sharingManagerType);
            IEnumerator enumerator = sharingManager.EnumEveryConnection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                NETCONLib.INetConnection connection = (NETCONLib.INetConnection)enumerator.Current;
                NETCONLib.INetConnectionProps props = sharingManager.get_NetConnectionProps(connection);
                connection_defs.Add(new NetConDef(connection, props));
            }
        }
        /// <summary>
        /// Returns the first definition whose connection name equals name exactly, or null;
        /// updateConnectionDefinitions must have run first.
        /// </summary>
        private static NetConDef getConnectionForName(string name)
        {
            foreach (var def in NetworkItems.connection_defs)
            {
                if (def.props.Name == name)
                {
                    return def;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the wireless-networks view for the adapter whose device name is name. It finds the
        /// Control Panel item named "Network Connections", then the connection in it whose
        /// properties report that device name, and runs its "&amp;View Available Wireless Networks"
        /// verb. Folder, item and verb are matched by exact display text. Returns false if any is
        /// not found, and true only once the verb has run.
        /// </summary>
        public static bool ShowNetworkConnectionDialog(string name)
        {
            Type shellType = Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"));
            Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(shellType);
            Shell32.Folder rootFolder = shell.NameSpace(Shell32.ShellSpecialFolderConstants.ssfCONTROLS);
            Shell32.Folder conFolder = null;
            Shell32.FolderItem conFolderItem = null;
            foreach (Shell32.FolderItem fi in rootFolder.Items())
            {
                if ("Network Connections" == fi.Name)
                {
                    conFolder = fi.GetFolder as Shell32.Folder;
                    break;
                }
            }
            if (conFolder == null)
            {
                return false;
            }

            Shell32.FolderItems conItems = conFolder.Items();
            // Refreshed here so folder items are matched against the current connection list.
            NetworkItems.updateConnectionDefinitions();
            foreach (Shell32.FolderItem fi in conItems)
            {
                NetworkItems.NetConDef def = NetworkItems.getConnectionForName(fi.Name);
                if (def != null)
                {
                    if (def.props.DeviceName == name)
                    {
                        conFolderItem = fi;
                        break;
                    }
                }

            }

            if (conFolderItem == null)
            {
                return false;
            }

            foreach (Shell32.FolderItemVerb verb in conFolderItem.Verbs())
            {
                if (verb.Name == "&View Available Wireless Networks")
                {
                    verb.DoIt();
                    return true;
                }
            }

            return false;
        }

        // END displaying configuration dialogs based on connection name



        private static string sep = ",";

        /// <summary>
        /// Writes a fresh scan of every adapter, with no filter or sorting: one CSV row per network
        /// and a blank line after each adapter's block. Building items through FromNetwork can also
        /// add new vendors to vendorList and to the OUI file.
        /// </summary>
        internal static void csvExport(System.IO.StreamWriter writer, List<Vendor> vendorList)
        {
            sharpwrapi.IWrapiAdapter currentItem = null;
            sharpwrapi.IWrapiNetworkList networks = null;
            int numWireless = NetworkItems.getBuilder().GetNumWireless();
            writer.WriteLine("Connected,SSID,Signal(dBm),Network Mode,Security,Vendor,BSSID,Channel,Frequency,Network Type,Adapter Description");
            for (int nwc = 0; nwc < numWireless; nwc++)
            {
                currentItem = NetworkItems.getBuilder().GetAdapter(nwc);
                networks = currentItem.GetNetworks();
                string adapterName = currentItem.Description;
                int numNetworks = networks.NetworkCount;
                for (int nnc = 0; nnc < numNetworks; nnc++)
                {
                    sharpwrapi.IWrapiNetwork currentNetwork = networks.GetAt(nnc);
                    NetworkItem ni = NetworkItem.FromNetwork(currentNetwork, adapterName, vendorList);
                    ni.Connected = currentNetwork.Connected;

                    string channels = "";
                    // Two channels come as "36, 40"; joining the trimmed parts with "|" gives
                    // "36|40" and keeps the row at its column count. Only the first two parts are
                    // kept, and the frequency text below gets the same treatment.
                    var chs = ni.Channel.Split(new char[] { ',' });
                    if (chs.Length > 0)
                    {
                        channels = chs[0].Trim();
                        if (chs.Length > 1)
                        {
                            channels += "|";
                            channels += chs[1].Trim();
                        }
                    }

                    string frequencies = "";
                    var frs = ni.FrequencyS.Split(new char[] { ',' });
                    if (frs.Length > 0)
                    {
                        frequencies = frs[0].Trim();
                        if (frs.Length > 1)
                        {
                            frequencies += "|";
                            frequencies += frs[1].Trim();
                        }
                    }

                    // Commas in SSIDs and vendor names become spaces for the same reason. Without a
                    // vendor list the vendor stays null and its column empty.
                    if (ni.VendorBssid != null && ni.VendorBssid.Contains(","))
                    {
                        ni.VendorBssid = ni.VendorBssid.Replace(",", " ");
                    }

                    // The Security column holds the encryption part of the security pair; the
                    // authentication part is not written.
                    writer.WriteLine(ni.Connected.ToString() + sep + ni.Ssid.Replace(",", " ") + sep + ni.Rssi + sep + ni.NetworkMode + sep + ni.DefaultEncryption + sep + ni.VendorBssid + sep + ni.Bssid + sep + channels + sep + frequencies + sep + ni.NetworkType + sep + adapterName);
                }
                writer.WriteLine("");
            }
        }

        /// <summary>
        /// Reads the "00-11-22$Vendor" lines of an OUI file such as Data/oui.txt into vendors whose
        /// Bssid is in the "00:11:22" form that FromNetwork compares. A missing file gives no vendors.
        /// </summary>
        public static List<Vendor> ReadOuiFile(string path)
        {
            var vendors = new List<Vendor>();
            if (!File.Exists(path))
            {
                return vendors;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                // Splitting into at most two parts keeps a vendor name containing '$' whole; lines
                // without '$' are skipped.
                string[] parts = line.Split(new char[] { '$' }, 2);
                if (parts.Length == 2)
                {
                    vendors.Add(new Vendor() { Bssid = parts[0].Trim().Replace('-', ':'), VendorName = parts[1].Trim() });
                }
            }
            return vendors;
        }

        /// <summary>
        /// Reverses ReadOuiFile's conversion: takes characters 0-1, 3-4 and 6-7 of "00:11:22" and
        /// writes "00-11-22$Vendor". The path is relative, so it resolves against the current
        /// working directory, and AppendText creates the file if it is missing. Any failure, such
        /// as a prefix shorter than 8 characters, is ignored.
        /// </summary>
        public static void UpdateOuiFile(string macAddress, string vendor)
        {
            try
            {
                string mac1 = macAddress.Substring(0, 2) + "-" + macAddress.Substring(3, 2) + "-" + macAddress.Substring(6, 2);

                using (StreamWriter w = File.AppendText("Data/oui.txt"))
                {
                    w.WriteLine(mac1 + "$" + vendor);
                }
            }
            catch (Exception) { }
        }
    }
}
