using System;
using System.IO;
using Xunit;

// The scan file is named by an environment variable and NetworkItems shares one scanner, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace norvivia.Tests
{
    /// <summary>
    /// Writes a scan file for the sharpwrapi_Win32 stand-in and points WRAPI_SCAN_FILE at it.
    /// </summary>
    internal static class ScanFile
    {
        public static string Write(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), "norvivia-scan-" + Guid.NewGuid() + ".txt");
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("WRAPI_SCAN_FILE", path);
            return path;
        }

        /// <summary>
        /// One scan line; fields in the stand-in's order, tab separated.
        /// </summary>
        public static string Line(string adapter, string ssid, string bssid, int rssi, int kHz, int phy, int privacy, string auth, string cipher, int connected, int secondary)
        {
            return string.Join("\t", adapter, ssid, bssid, rssi, kHz, phy, privacy, auth, cipher, connected, secondary);
        }
    }
}
