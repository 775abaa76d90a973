// Stand-in for the Windows wireless layer (the native WLAN API) that sharpwrapi sits on. There is no
// wireless adapter on this machine, so a scan reads the adapters and the networks they see from the
// scan file that the environment variable WRAPI_SCAN_FILE names, again at each scan; unset or missing,
// no adapter is found. One network a line, fields separated by tabs, '#' lines and blank lines skipped:
// adapter description, SSID, BSSID, RSSI (dBm), centre frequency (kHz), PHY type, privacy (0 or 1),
// auth algorithm, cipher, connected (0 or 1), secondary channel (0 for none).
using System;
using System.Collections.Generic;
using System.IO;

namespace sharpwrapi_Win32
{
    /// <summary>
    /// One BSS entry as a scan reports it.
    /// </summary>
    public class WlanBssEntry
    {
        public string Ssid;
        public string Bssid;
        public int Rssi;
        public int CenterFrequency;
        public int PhyType;
        public uint Privacy;
        public string AuthAlgorithm;
        public string CipherAlgorithm;
        public bool Connected;
        public int SecondaryChannel;
    }

    /// <summary>
    /// One wireless interface and the BSS entries of its last scan.
    /// </summary>
    public class WlanInterface
    {
        public string Description;
        public List<WlanBssEntry> BssList = new List<WlanBssEntry>();
    }

    public static class WlanApi
    {
        /// <summary>
        /// Scans on every wireless interface and returns them in the order the scan file names them.
        /// </summary>
        public static List<WlanInterface> Scan()
        {
            var interfaces = new List<WlanInterface>();
            string path = Environment.GetEnvironmentVariable("WRAPI_SCAN_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return interfaces;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] f = line.Split('\t');
                WlanInterface wlanInterface = interfaces.Find(x => x.Description == f[0]);
                if (wlanInterface == null)
                {
                    wlanInterface = new WlanInterface { Description = f[0] };
                    interfaces.Add(wlanInterface);
                }
                wlanInterface.BssList.Add(new WlanBssEntry
                {
                    Ssid = f[1],
                    Bssid = f[2],
                    Rssi = int.Parse(f[3]),
                    CenterFrequency = int.Parse(f[4]),
                    PhyType = int.Parse(f[5]),
                    Privacy = uint.Parse(f[6]),
                    AuthAlgorithm = f[7],
                    CipherAlgorithm = f[8],
                    Connected = f[9] == "1",
                    SecondaryChannel = int.Parse(f[10])
                });
            }
            return interfaces;
        }
    }
}
