/*
 * Static helpers for a wireless network display. They turn frequencies in kHz into channel numbers
 * and band groups, map PHY, cipher and authentication codes to display names, convert signal
 * strength between dBm and percent, format BSSID bytes as colon-separated text, and fetch a vendor
 * name or the public IP over HTTP. Settings shared across the program sit in public static
 * properties that any caller can read or set. To show a BSSID, pass the bytes to
 * ConvertBSSIDByteToString first and its result to InsertAddressDelimeter. The two HTTP methods
 * block until a reply arrives and return an empty string on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Reflection;
using System.Net;
using System.IO;
using System.Windows.Threading;

using PSW = sharpwrapi_Win32;
using System.Collections;
using norvivia.Model;
using System.Diagnostics.Eventing.Reader;
using System.Text.RegularExpressions;

namespace norvivia
{
    /// <summary>
    /// Declared static so that DistinctBy can be called as an extension method on any IEnumerable.
    /// </summary>
    public static class Shared
    {
        #region Global Variable
        /// <summary>
        /// Deletes a GDI object
        /// </summary>
        /// <param name="hObject"></param>
        /// <returns>DeleteObject</returns>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static bool IsLocate { get; set; }
        #endregion

        /// <summary>
        /// ProgressForegroundConverter compares this with "dBm"; null or any other value selects
        /// the percent thresholds there, matching how GetLocateSoundSkip treats its displayUnit
        /// argument.
        /// </summary>
        public static string DisplayUnit { get; set; }
        public static int RadarTypes { get; set; }
        public static List<NetworkGridData> NetWorkList5Poll { get; set; }


        /// <summary>
        /// Maps a centre frequency in kHz to a channel number, or to 0 when it lies outside the
        /// three ranges or is not on a channel step. Decimal arithmetic keeps the remainder checks
        /// exact. Example: 2437000 gives (2437 - 2412) / 5 = 5, plus 1 = 6.
        /// </summary>
        public static int DetectChannel(uint frequency)
        {
            decimal channel = default(decimal);
            decimal temp = default(decimal);
            // 802.11b/g
            if (2412000 <= frequency && frequency < 2484000)
            {
                // Converts kHz to MHz, then takes the offset from 2412, the first frequency of
                // this range.
                temp = frequency / new decimal(1000) - new decimal(2412);
                channel = temp / 5;

                // A fractional quotient means the frequency lies between channels; it then falls
                // through the later range checks, which cannot match, and returns 0.
                if (channel - System.Math.Floor(channel) == 0)//Not remain
                {
                    return Convert.ToInt32((channel + 1));
                }
            }

            // The strict upper bound above excludes 2484000, and 2484 is not on the 5 MHz step
            // from 2412, so it is mapped to 14 here.
            if (frequency == 2484000)//802.11b only 14
            {
                return 14;
            }

            // 802.11y 3650-3700 channel
            if (3657500 <= frequency && frequency <= 3692500)
            {
                // Offsets on 2.5 MHz steps are accepted and then floored to 5 MHz units. For
                // example, 3657500 gives 2.5, floor(0.5) = 0, so channel 131. Both 3660000 and
                // 3662500 give channel 132.
                temp = frequency / new decimal(1000) - new decimal(3655);
                if (temp % new decimal(2.5) == 0)
                {
                    channel = temp / 5;
                    return Convert.ToInt32(System.Math.Floor(channel) + 131);
                }
            }

            //802.11a
            if (5170000 <= frequency && frequency <= 5825000)
            {
                temp = frequency / new decimal(1000) - new decimal(5170);
                channel = temp / 5;

                if (channel - System.Math.Floor(channel) == 0)//Not remain
                {
                    // Example: 5180000 gives (5180 - 5170) / 5 = 2, plus 34 = 36, and the upper
                    // bound 5825000 gives 131 + 34 = 165.
                    return Convert.ToInt32((channel + 34));
                }
            }
            return 0;
        }

        /// <summary>
        /// DetectChannelCombineType method.
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns></returns>
        public static int DetectChannelCombineType(uint frequency)
        {
            // 802.11b/g
            if (2412000 <= frequency && frequency <= 2484000)
            {
                // Unlike DetectChannel, this range includes 2484000 and accepts every frequency in
                // it, whether or not it is on a channel step.
                return 1;
            }

            // 802.11y 3650-3700 channel
            if (3657500 <= frequency && frequency <= 3692500)
            {
                return 2;
            }

            //802.11a
            if (5170000 <= frequency && frequency <= 5825000)
            {
                return 3;
            }
            // Frequencies outside all three ranges give 0.
            return 0;
        }


        /// <summary>
        /// GetNetworkMode method.
        /// </summary>
        /// <param name="phyType">phyType</param>
        /// <returns></returns>
        public static string GetNetworkMode(int phyType)
        {
            // Any phyType not listed below, including 3, returns this empty string. Both 4 and 5
            // give "802.11a".
            string strNetworkMode = string.Empty;
            switch (phyType)
            {
                case 1:
                    strNetworkMode = "802.11 FHSS";
                    break;
                case 2:
                    strNetworkMode = "DSSS";
                    break;
                case 4:
                    strNetworkMode = "802.11a";
                    break;
                case 5:
                    strNetworkMode = "802.11a";
                    break;
                case 6:
                    strNetworkMode = "802.11g";
                    break;
                case 7:
                    strNetworkMode = "802.11n";
                    break;
                case 8:
                    strNetworkMode = "802.11ac";
                    break;
            }
            return strNetworkMode;
        }

        /// <summary>
        /// GetNetworkType method.
        /// </summary>
        /// <param name="rssi">rssi</param>
        /// <returns></returns>
        public static string GetNetworkType(int rssi)
        {
            string strNetworkType = string.Empty;
            // Only readings below -100 give "No Access".
            if (rssi >= -100)
            {
                strNetworkType = "Access Point";
            }
            else
            {
                strNetworkType = "No Access";
            }
            return strNetworkType;
        }

        /// <summary>
        /// GetDefaultEncryptionAuth method.
        /// </summary>
        /// <param name="defaultAuthKey">defaultAuthKey</param>
        /// <returns></returns>
        public static string GetDefaultEncryptionAuth(string defaultAuthKey)
        {
            string strDefaultEncryption = string.Empty;
            // Keys are matched case-sensitively. WEP40 and WEP both give "WEP", and unlisted keys
            // return the empty string.
            switch (defaultAuthKey)
            {
                case "NONE":
                    strDefaultEncryption = "None";
                    break;
                case "WEP40":
                    strDefaultEncryption = "WEP";
                    break;
                case "WEP":
                    strDefaultEncryption = "WEP";
                    break;
                case "TKIP":
                    strDefaultEncryption = "TKIP";
                    break;
                case "CCMP":
                    strDefaultEncryption = "AES-CCMP";
                    break;
                case "WEP104":
                    strDefaultEncryption = "WEP104";
                    break;
            }
            return strDefaultEncryption;
        }

        /// <summary>
        /// To Calculate Rssi In Percent(%) for Value is recived in DBm
        /// </summary>
        /// <param name="RssiInDbm"></param>
        /// <returns></returns>
        public static int CalculateRssiInPercent(int RssiInDbm)
        {
            // Clamps to the range -100..-50 and maps it linearly onto 0..100. So -50 or stronger
            // gives 100, -75 gives 50, and -100 or weaker gives 0.
            int clampedDbm = RssiInDbm;
            if (clampedDbm > -50) { clampedDbm = -50; }
            if (clampedDbm < -100) { clampedDbm = -100; }

            return ((2 * clampedDbm) + 200);
        }

        /// <summary>
        /// Calculate DBm from Percentage (%).
        /// </summary>
        /// <param name="RssiInPer"></param>
        /// <returns></returns>
        public static int CalculateRssiInDbm(string RssiInPer)
        {
            // This is the inverse of CalculateRssiInPercent, but without clamping. Integer
            // division truncates toward zero, so "100" gives -50 and "51" gives -149 / 2 = -74. A
            // null string converts to 0 and gives -100, while non-numeric text makes
            // Convert.ToInt32 throw.
            int dBm = (Convert.ToInt32(RssiInPer) - 200) / 2;

            return dBm;
        }

        /// <summary>
        /// GetVendorName method.
        /// </summary>
        /// <param name="BssId">BssId</param>
        /// <returns></returns>
        public static string GetVendorName(string BssId)
        {
            string vendorName = string.Empty;

            // BssId is appended to the path exactly as given, so its format decides what the
            // lookup service receives.
            string url = "http://api.macvendors.com/" + BssId;
            try
            {
                //Creating the HttpWebRequest
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //Setting the Request method POST
                request.Method = "POST";
                //Getting the Web Response.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                //Getting a response stream.
                if (response != null)
                {
                    // The whole reply body is returned as the vendor name, without trimming or
                    // parsing.
                    using (response)
                    using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                    {
                        return readStream.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception returns the empty string. This includes the WebException that
                // GetResponse throws for an error status.
                return vendorName;
            }
            return vendorName;
        }


        /// <summary>
        /// Get ProgressBarColor method.
        /// </summary>
        /// <param name="signalStrength">signalStrength</param>
        /// <returns></returns>
        public static string GetProgressBarColor(int signalStrength)
        {
            if (signalStrength >= 70)
            {
                return "Green";
            }
            if (signalStrength >= 80)
            {
                return "Yellow";
            }
            else if (signalStrength >= 90)
            {
                return "Orange";
            }
            return "Red";
        }

        /// <summary>
        /// method for returning auth_algorith type enum name.
        /// </summary>
        /// <param name="algo"></param>
        /// <returns></returns>
        public static string GetAuthAlgorithmTypeName(string algo)
        {
            // Codes are matched exactly, and any code not listed returns "None".
            switch (algo)
            {
                case "OPEN":
                    return "Open";
                case "SHARED_KEY":
                    return "WEP Shared Key ";
                case "WPA":
                    return "WPA/802.1x";
                case "WPA_PSK":
                    return "WPA/PSK";
                case "WPA_NONE":
                    return "WPA-NONE";
                case "MICHAEL":
                    return "MICHAEL";
                case "RSNA":
                    return "WPA2/802.1x";
                case "RSNA_PSK":
                    return "WPA2/PSK";
            }
            return "None";
        }


        /// <summary>
        /// Copies the GDI+ bitmap into a WPF ImageSource. The source Bitmap is not disposed here
        /// and stays with the caller.
        /// </summary>
        public static ImageSource ConvertDrawingImageToWpfImage(Bitmap gdiImg)
        {
            // GetHbitmap creates a new GDI handle that must be freed. The finally block deletes it
            // after CreateBitmapSourceFromHBitmap has copied the pixels, so the handle is released
            // even if that call throws.
            IntPtr hbitmap = gdiImg.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap,
                    IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                Shared.DeleteObject(hbitmap);
            }
        }

        /// <summary>
        /// Method for Get PublicIP
        /// </summary>
        /// <returns></returns>
        public static string GetPublicIP()
        {
            try
            {
                string url = "http://checkip.dyndns.org";
                WebRequest req = System.Net.WebRequest.Create(url);
                string response;
                using (WebResponse resp = req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    response = sr.ReadToEnd().Trim();
                }
                // The reply is expected to hold a colon, one space, the address and then markup.
                // The text after the first colon loses its first character and is cut at the next
                // '<'. A reply with no colon makes parts[1] throw, and the catch turns that into
                // an empty string.
                string[] parts = response.Split(':');
                string afterColon = parts[1].Substring(1);
                return afterColon.Split('<')[0];
            }catch(Exception ex)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lazily yields the first element seen for each key, in source order. Later elements with
        /// an equal key are skipped because HashSet.Add returns false for them. Keys are compared
        /// with the default equality comparer for TKey.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
                              Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits with no separator; for example, bytes 0A
        /// and FF give "0AFF". An empty array gives the empty string.
        /// </summary>
        public static string ConvertBSSIDByteToString(Byte[] bssEntry)
        {
            string bssString = "";
            foreach (Byte singleChar in bssEntry)
            {
                bssString += singleChar.ToString("x2").PadLeft(2, '0').ToUpper();
            }
            return bssString;
        }

        public static string InsertAddressDelimeter(string inputAddress)
        {
            // Appends a colon after every two characters, then trims the final one, so "0AFF1B"
            // becomes "0A:FF:1B:" and then "0A:FF:1B". With odd-length input the last character
            // stays alone, as "ABC" gives "AB:C".
            string convertedAddress = Regex.Replace(inputAddress, ".{2}", "$0:");
            return convertedAddress.TrimEnd(':');
        }

        /// <summary>
        /// Same clamping and mapping as CalculateRssiInPercent, but returned as a double. The clamp
        /// changes only the local copy of rssi.
        /// </summary>
        public static double GetRssiDoublePercent(int rssi)
        {
            if (rssi > -50) { rssi = -50; }
            if (rssi < -100) { rssi = -100; }

            return ((2 * rssi) + 200);
        }

        /// <summary>
        /// Method for Locate Info Sound
        /// </summary>
        /// <param name="rssi">Rssi</param>
        /// <param name="displayUnit">dBm %</param>
        /// <returns></returns>
        public static int GetLocateSoundSkip(long rssi, string displayUnit)
        {
            // Weaker signals give larger return values. Each dBm band has an open lower bound: -35
            // is above -40 and gives 400, while exactly -40 gives 500. Readings of -100 and below
            // give 4000.
            if (displayUnit == "dBm")
            {
                if (rssi > -20)
                {
                    return 200;
                }
                else if (rssi > -30)
                {
                    return 300;
                }
                else if (rssi > -40)
                {
                    return 400;
                }
                else if (rssi > -50)
                {
                    return 500;
                }
                else if (rssi > -60)
                {
                    return 600;
                }
                else if (rssi > -70)
                {
                    return 700;
                }
                else if (rssi > -80)
                {
                    return 1000;
                }
                else if (rssi > -90)
                {
                    return 2000;
                }
                else if (rssi > -100)
                {
                    return 3000;
                }
                return 4000;

            }
            else //Percent
            {
                // Only exactly 100 gives 200. Values from 91 to 99, and any value above 100, give
                // 300, and 20 or below gives 4000.
                if (rssi == 100)
                {
                    return 200;
                }
                else if (rssi > 90)
                {
                    return 300;
                }
                else if (rssi > 80)
                {
                    return 400;
                }
                else if (rssi > 70)
                {
                    return 500;
                }
                else if (rssi > 60)
                {
                    return 600;
                }
                else if (rssi > 50)
                {
                    return 700;
                }
                else if (rssi > 40)
                {
                    return 1000;
                }
                else if (rssi > 30)
                {
                    return 2000;
                }
                else if (rssi > 20)
                {
                    return 3000;
                }
                return 4000;
            }
        }

        /// <summary>
        /// Returns the directory of the assembly that calls this method, keeping its trailing
        /// separator. It finds it by cutting the location at the last occurrence of that assembly's
        /// simple name.
        /// </summary>
        public static string GetAssemblyPath()
        {
            try
            {
                string fullPath = Assembly.GetCallingAssembly().Location;
                string relPath = Assembly.GetCallingAssembly().GetName().Name;
                // For a location dir\X.exe where the name is X, this leaves dir\. If the name does
                // not appear in the path, LastIndexOf gives -1 and Remove throws, so the catch
                // falls back to the application base directory.
                return fullPath.Remove(fullPath.LastIndexOf(relPath, StringComparison.Ordinal));
            }
            catch (Exception)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
    }
}
