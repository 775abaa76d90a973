/*
 * Sets up the main window once: it stores default choices and the gateway and DNS addresses in the
 * application properties, which the dialogs read, loads the vendor list and starts three timers.
 * Each poll-timer tick calls Poll, which refreshes NetworkItems and rebuilds the grid, the counts,
 * the radar items and the chart from it. The radar's own timer hands frames back through
 * ImageUpdate, and the beep timer runs only while a located network is listed. Shared holds the
 * display unit, the sweep type and the locate flag, which these parts and ApplySettings share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using norvivia.Model;

namespace norvivia
{
    /// <summary>
    /// The start: sets the application properties that the dialogs read, then polls the networks
    /// into the grid and the radar.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ordered so that a name's index is the Shared.RadarTypes value the radar checks, e.g.
        /// "Sonar" gives 2; a name not in the list gives -1, and the radar then draws no sweep.
        /// </summary>
        private static readonly string[] sweepTypes = { "None", "Radar", "Sonar" };
        /// <summary>
        /// DrawChart picks these in turn by series number modulo 11, so the twelfth network's line
        /// is Lime again.
        /// </summary>
        private static readonly Brush[] chartBrushes = { Brushes.Lime, Brushes.DeepSkyBlue, Brushes.Orange, Brushes.Magenta, Brushes.Yellow, Brushes.Red, Brushes.White, Brushes.Cyan, Brushes.Pink, Brushes.Gold, Brushes.LightGreen };

        /// <summary>
        /// Polls at the PollingMethod interval; Settings stops it while it stores the choices.
        /// </summary>
        public DispatcherTimer timer = new DispatcherTimer();

        private List<Vendor> vendorList;
        private NetworkItems networkItems;
        /// <summary>
        /// A 300-pixel scope, so items lie within 140 pixels of its centre (150 minus the 10-pixel
        /// margin).
        /// </summary>
        private Radar radar = new Radar(300);
        private Settings settings;
        /// <summary>
        /// Index into the scanned adapters, passed to each Refresh; ApplySettings sets it by
        /// matching the AdapterName property.
        /// </summary>
        private int selectedAdapter = 0;

        /// <summary>
        /// Beeps while a network is located, the faster the stronger its signal.
        /// </summary>
        private DispatcherTimer beepTimer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();

            var properties = Application.Current.Properties;
            sharpwrapi.Wrapi builder = NetworkItems.getBuilder();
            // The first adapter's description is the default choice, or an empty string when no
            // wireless adapter is found.
            properties["AdapterName"] = builder.GetNumWireless() > 0 ? builder.GetAdapter(0).Description : string.Empty;
            properties["DisplayUnit"] = "dBm";
            properties["SweepType"] = "Radar";
            properties["LocateSound"] = "On";
            properties["PollingMethod"] = "5 seconds";
            // The first interface that is up, is not loopback and has a gateway supplies both
            // addresses; when there is none, neither key is set.
            IPInterfaceProperties ip = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetIPProperties())
                .FirstOrDefault(p => p.GatewayAddresses.Count > 0);
            if (ip != null)
            {
                // Only an IPv4 DNS server is taken; when the interface has none, the property is
                // null.
                properties["DnsAddress"] = ip.DnsAddresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();
                properties["GateWayAddress"] = ip.GatewayAddresses[0].Address.ToString();
            }
            this.addressText.Text = string.Format("DNS Server: {0}   Gateway: {1}   Public IP:", properties["DnsAddress"], properties["GateWayAddress"]);
            // The public address is fetched off the UI thread and written back through the UI
            // context, so the window opens without waiting for it.
            Task.Run(() => Shared.GetPublicIP()).ContinueWith(t => this.publicIpText.Text = t.Result, TaskScheduler.FromCurrentSynchronizationContext());
            Shared.DisplayUnit = properties["DisplayUnit"].ToString();
            // The sweep name is turned into its index here, because the radar reads only
            // Shared.RadarTypes.
            Shared.RadarTypes = Array.IndexOf(sweepTypes, properties["SweepType"].ToString());

            // The vendor list is read once and then handed to NetworkItems and to every Refresh
            // and export.
            this.vendorList = NetworkItems.ReadOuiFile("Data/oui.txt");
            this.networkItems = new NetworkItems(this.vendorList);

            // The radar raises ImageUpdate from its own timer thread, so the handler below moves
            // each frame onto the dispatcher.
            this.radar.ImageUpdate += Radar_ImageUpdate;
            this.radar.Start();
            this.beepTimer.Tick += (sender, e) => System.Media.SystemSounds.Beep.Play();

            // The first poll runs at once below rather than after this first interval, so the grid
            // is filled when the window opens.
            this.timer.Interval = TimeSpan.FromSeconds(PollSeconds());
            this.timer.Tick += (sender, e) => Poll();
            this.timer.Start();
            Poll();
        }

        /// <summary>
        /// The seconds that PollingMethod names, e.g. 5 for "5 seconds".
        /// </summary>
        private static int PollSeconds()
        {
            // Only the text before the first space counts; a value whose first word is not a
            // number makes int.Parse throw.
            return int.Parse(Application.Current.Properties["PollingMethod"].ToString().Split(' ')[0]);
        }

        /// <summary>
        /// One scan: the grid's rows, the counts, the radar's items, the chart and the locate sound.
        /// </summary>
        private void Poll()
        {
            // The interval is passed along so that history ages by it: the tests show a point
            // taken one poll earlier going from Time 0 to 5 with a 5-second interval.
            this.networkItems.Refresh(this.selectedAdapter, PollSeconds(), this.vendorList);

            // The selection is read before ItemsSource is replaced, because the new rows are new
            // objects; it is found again among them by SSID and BSSID.
            var selected = this.networkGrid.SelectedItem as NetworkGridData;
            List<NetworkGridData> rows = this.networkItems.Items.Select(ni => NetworkGridData.FromNetworkItem(ni, Shared.DisplayUnit)).ToList();
            this.networkGrid.ItemsSource = rows;
            if (selected != null)
            {
                this.networkGrid.SelectedItem = rows.FirstOrDefault(r => r.SSID == selected.SSID && r.BSSID == selected.BSSID);
            }
            this.countText.Text = string.Format("SSIDs: {0}   BSSIDs: {1}", this.networkItems.UniqueSsidCount, this.networkItems.UniqueBssidCount);

            // A network keeps its angle from poll to poll, as it comes from its BSSID.
            this.radar.UpdateItems(this.networkItems.Items.Select((ni, i) => new CircleRadarItem(
                i, 8, Shared.CalculateRssiInPercent(ni.Rssi), Math.Abs(ni.Bssid.GetHashCode() % 360), ni.Ssid,
                ni.LocatedNetwork ? System.Drawing.Color.Red : ni.Connected ? System.Drawing.Color.Lime : System.Drawing.Color.DeepSkyBlue)));

            // The chart is redrawn after Refresh so that it shows this poll's history point.
            DrawChart();

            // Only the first located row sets the beep pace; with none, or with LocateSound not
            // "On", the beep timer is stopped.
            NetworkGridData located = rows.FirstOrDefault(r => r.IsLocated);
            if (located != null && Application.Current.Properties["LocateSound"].ToString() == "On")
            {
                // Setting the interval restarts the timer, so it is set only when it changes.
                TimeSpan skip = TimeSpan.FromMilliseconds(Shared.GetLocateSoundSkip(located.SignalStrength, Shared.DisplayUnit));
                if (this.beepTimer.Interval != skip)
                {
                    this.beepTimer.Interval = skip;
                }
                this.beepTimer.Start();
            }
            else
            {
                this.beepTimer.Stop();
            }
        }

        /// <summary>
        /// The signal history, one line per network: its value (0 to 100 %, or -100 to 0 dBm) against
        /// its age, the newest on the right.
        /// </summary>
        private void DrawChart()
        {
            // Everything is drawn anew, so the canvas never keeps lines of networks that have left
            // the history.
            this.chartCanvas.Children.Clear();
            List<NetworkItems.HistoryItem> history = this.networkItems.RssiHistory;
            double width = this.chartCanvas.ActualWidth;
            double height = this.chartCanvas.ActualHeight;
            // Time is a point's age, and the largest age sets the horizontal scale; it is at least
            // 1, so an empty history or one of only fresh points never divides by zero.
            int oldest = Math.Max(1, history.Select(h => h.Time).DefaultIfEmpty(0).Max());
            int line = 0;
            foreach (IGrouping<string, NetworkItems.HistoryItem> series in history.GroupBy(h => h.Name))
            {
                Brush brush = chartBrushes[line % chartBrushes.Length];
                var polyline = new Polyline { Stroke = brush, StrokeThickness = 2 };
                // Oldest first, so the polyline runs left to right: with oldest 10 and a width of
                // 200, a point aged 5 lands at x 100 and one aged 0 at the right edge.
                foreach (NetworkItems.HistoryItem point in series.OrderByDescending(h => h.Time))
                {
                    // dBm values are lifted by 100 onto the same 0 to 100 scale: -60 dBm gives 40
                    // and is drawn 60 % of the height down from the top.
                    double level = this.networkItems.UsePercent ? point.Value : point.Value + 100;
                    polyline.Points.Add(new Point(width - width * point.Time / oldest, height - height * level / 100));
                }
                var label = new TextBlock { Text = series.Key, Foreground = brush };
                Canvas.SetLeft(label, 4);
                // Labels stack down the left edge, 16 pixels apart, in the same order and colour
                // as the lines.
                Canvas.SetTop(label, 4 + 16 * line);
                this.chartCanvas.Children.Add(polyline);
                this.chartCanvas.Children.Add(label);
                line++;
            }
        }

        private void Radar_ImageUpdate(object sender, ImageUpdateEventArgs e)
        {
            // Each frame is a new bitmap made by Radar.Draw; this handler disposes it once the UI
            // thread has converted it for the image control.
            var frame = (System.Drawing.Bitmap)e.Image;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.radarImage.Source = Shared.ConvertDrawingImageToWpfImage(frame);
                frame.Dispose();
            }));
        }

        /// <summary>
        /// Applies the choices that the Settings dialog stored, given the polling method and display
        /// unit from before it, then polls again and restarts the timer that Settings stopped.
        /// </summary>
        public void ApplySettings(string previousPolling, string previousUnit)
        {
            var properties = Application.Current.Properties;
            // The interval is set only when the choice changed; the timer is stopped at this point
            // and is started again at the end.
            if (properties["PollingMethod"].ToString() != previousPolling)
            {
                this.timer.Interval = TimeSpan.FromSeconds(PollSeconds());
            }
            string displayUnit = properties["DisplayUnit"].ToString();
            if (displayUnit != previousUnit)
            {
                Shared.DisplayUnit = displayUnit;
                // Any unit other than "dBm" switches the history to percent; the tests show a -55
                // dBm point then reading as 90.
                this.networkItems.UsePercent = displayUnit != "dBm";
            }
            // The sweep type is applied each time, whether it changed or not.
            Shared.RadarTypes = Array.IndexOf(sweepTypes, properties["SweepType"].ToString());

            // The adapters are scanned anew to find the chosen one by description; when none
            // matches, as with an empty name, index 0 is used, and with equal descriptions the
            // last match wins.
            sharpwrapi.Wrapi builder = NetworkItems.getBuilder();
            this.selectedAdapter = 0;
            for (int i = 0; i < builder.GetNumWireless(); i++)
            {
                if (builder.GetAdapter(i).Description == properties["AdapterName"].ToString())
                {
                    this.selectedAdapter = i;
                }
            }

            // IsRefresh must hold a bool by now for this cast; it is cleared so that a later apply
            // polls at once only if the flag is set again.
            if ((bool)properties["IsRefresh"])
            {
                properties["IsRefresh"] = false;
                Poll();
            }
            // Polling resumes at the possibly new interval, counted from this moment.
            this.timer.Start();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // One dialog, hidden by its buttons and shown again; closed by its frame, it is made anew.
            if (this.settings == null)
            {
                this.settings = new Settings { Owner = this };
                this.settings.Closed += (s, args) => this.settings = null;
            }
            this.settings.ShowDialog();
        }

        private void ConnectionTest_Click(object sender, RoutedEventArgs e)
        {
            // Modal, and a new dialog each time.
            new Connectiontestresult { Owner = this }.ShowDialog();
        }

        private void Glossary_Click(object sender, RoutedEventArgs e)
        {
            // Modeless, so the main window stays usable while the glossary is open.
            new Glossary { Owner = this }.Show();
        }

        private void Chart_Click(object sender, RoutedEventArgs e)
        {
            // The rows are made anew at each poll, so the network is found by its SSID and BSSID.
            var box = (CheckBox)sender;
            var row = (NetworkGridData)box.DataContext;
            NetworkItems.NetworkItem ni = this.networkItems.Items.FirstOrDefault(x => x.Ssid == row.SSID && x.Bssid == row.BSSID);
            if (ni != null)
            {
                // Unchecked and indeterminate both count as not charted; the tests show a charted
                // network's history starting at the next Refresh.
                ni.Charted = box.IsChecked == true;
            }
        }

        private void ChartAll_Click(object sender, RoutedEventArgs e)
        {
            // Polling at once gives every newly charted network its first history point without
            // waiting for the timer.
            this.networkItems.addAllNetworks();
            Poll();
        }

        private void ClearChart_Click(object sender, RoutedEventArgs e)
        {
            // Only the chart is redrawn; clearing also empties the history, so the canvas ends up
            // empty.
            this.networkItems.clearChartingSetup();
            DrawChart();
        }

        /// <summary>
        /// Locates the selected network, or stops locating: then only the selected adapter is
        /// scanned, and the network's row, radar item and beep mark it.
        /// </summary>
        private void Locate_Click(object sender, RoutedEventArgs e)
        {
            var row = this.networkGrid.SelectedItem as NetworkGridData;
            // Shared.IsLocate decides what the button does; with no row selected and no locating
            // under way nothing changes, but the poll still runs.
            if (Shared.IsLocate)
            {
                this.networkItems.LocateSSID = null;
                this.networkItems.LocateBSSID = null;
                Shared.IsLocate = false;
                this.locateButton.Content = "Locate";
            }
            else if (row != null)
            {
                this.networkItems.LocateSSID = row.SSID;
                this.networkItems.LocateBSSID = row.BSSID;
                Shared.IsLocate = true;
                this.locateButton.Content = "Stop Locating";
            }
            // The poll applies the new locate state at once: the rescan marks or unmarks the
            // network, and the beep starts or stops.
            Poll();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", FileName = "networks.csv" };
            if (dialog.ShowDialog(this) == true)
            {
                // Disposing the writer flushes the file; csvExport gets no NetworkItems, only the
                // writer and the vendor list.
                using (var writer = new System.IO.StreamWriter(dialog.FileName))
                {
                    NetworkItems.csvExport(writer, this.vendorList);
                }
            }
        }

        /// <summary>
        /// Without the Windows network-connections COM classes these fail, and the status bar says why.
        /// </summary>
        private void AdapterToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.adapterStateText.Text = "Adapter: " + ControlCmd.toggleEnableState(Application.Current.Properties["AdapterName"] as string);
            }
            catch (Exception ex)
            {
                this.adapterStateText.Text = "Adapter: " + ex.Message;
            }
        }

        private void WirelessNetworks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NetworkItems.ShowNetworkConnectionDialog(Application.Current.Properties["AdapterName"] as string);
            }
            catch (Exception ex)
            {
                this.adapterStateText.Text = "Wireless networks: " + ex.Message;
            }
        }
    }
}
