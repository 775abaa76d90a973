using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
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
        private static readonly string[] sweepTypes = { "None", "Radar", "Sonar" };

        /// <summary>
        /// Polls at the PollingMethod interval; Settings stops it while it stores the choices.
        /// </summary>
        public DispatcherTimer timer = new DispatcherTimer();

        private List<Vendor> vendorList;
        private NetworkItems networkItems;
        private Radar radar = new Radar(300);
        private Settings settings;
        private int selectedAdapter = 0;

        public MainWindow()
        {
            InitializeComponent();

            var properties = Application.Current.Properties;
            sharpwrapi.Wrapi builder = NetworkItems.getBuilder();
            properties["AdapterName"] = builder.GetNumWireless() > 0 ? builder.GetAdapter(0).Description : string.Empty;
            properties["DisplayUnit"] = "dBm";
            properties["SweepType"] = "Radar";
            properties["LocateSound"] = "On";
            properties["PollingMethod"] = "5 seconds";
            IPInterfaceProperties ip = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetIPProperties())
                .FirstOrDefault(p => p.GatewayAddresses.Count > 0);
            if (ip != null)
            {
                properties["DnsAddress"] = ip.DnsAddresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();
                properties["GateWayAddress"] = ip.GatewayAddresses[0].Address.ToString();
            }
            Shared.DisplayUnit = "dBm";
            Shared.RadarTypes = Array.IndexOf(sweepTypes, "Radar");

            this.vendorList = NetworkItems.ReadOuiFile("Data/oui.txt");
            this.networkItems = new NetworkItems(this.vendorList);

            this.radar.ImageUpdate += Radar_ImageUpdate;
            this.radar.Start();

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
            return int.Parse(Application.Current.Properties["PollingMethod"].ToString().Split(' ')[0]);
        }

        /// <summary>
        /// One scan: the grid's rows, the counts and the radar's items.
        /// </summary>
        private void Poll()
        {
            this.networkItems.Refresh(this.selectedAdapter, PollSeconds(), this.vendorList);

            var selected = this.networkGrid.SelectedItem as NetworkGridData;
            List<NetworkGridData> rows = this.networkItems.Items.Select(ni => NetworkGridData.FromNetworkItem(ni, Shared.DisplayUnit)).ToList();
            this.networkGrid.ItemsSource = rows;
            if (selected != null)
            {
                this.networkGrid.SelectedItem = rows.FirstOrDefault(r => r.SSID == selected.SSID && r.BSSID == selected.BSSID);
            }
            this.countText.Text = string.Format("SSIDs: {0}   BSSIDs: {1}", this.networkItems.UniqueSsidCount, this.networkItems.UniqueBssidCount);

            // A network keeps its angle from poll to poll, as it comes from its BSSID.
            this.radar.UpdateItems(this.networkItems.Items.Select((ni, i) => (IRadarItem)new CircleRadarItem(
                i, 8, Shared.CalculateRssiInPercent(ni.Rssi), Math.Abs(ni.Bssid.GetHashCode() % 360), ni.Ssid,
                ni.LocatedNetwork ? Color.Red : ni.Connected ? Color.Lime : Color.DeepSkyBlue)));
        }

        private void Radar_ImageUpdate(object sender, ImageUpdateEventArgs e)
        {
            var frame = (Bitmap)e.Image;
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
            if (properties["PollingMethod"].ToString() != previousPolling)
            {
                this.timer.Interval = TimeSpan.FromSeconds(PollSeconds());
            }
            string displayUnit = properties["DisplayUnit"].ToString();
            if (displayUnit != previousUnit)
            {
                Shared.DisplayUnit = displayUnit;
                this.networkItems.UsePercent = displayUnit != "dBm";
            }
            Shared.RadarTypes = Array.IndexOf(sweepTypes, properties["SweepType"].ToString());

            sharpwrapi.Wrapi builder = NetworkItems.getBuilder();
            this.selectedAdapter = 0;
            for (int i = 0; i < builder.GetNumWireless(); i++)
            {
                if (builder.GetAdapter(i).Description == properties["AdapterName"].ToString())
                {
                    this.selectedAdapter = i;
                }
            }

            if ((bool)properties["IsRefresh"])
            {
                properties["IsRefresh"] = false;
                Poll();
            }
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
            new Connectiontestresult { Owner = this }.ShowDialog();
        }

        private void Glossary_Click(object sender, RoutedEventArgs e)
        {
            new Glossary { Owner = this }.Show();
        }
    }
}
