using System.Collections.Generic;
using System.Linq;

namespace sharpwrapi
{
    // adapter interface
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("6F1C2B8E-5D3A-4B7E-9C41-2A8F0E6D7B13")]
    public interface IWrapiAdapter
    {
        string Description { get; }
        IWrapiNetworkList GetNetworks();
    }

    /// <summary>
    /// One wireless adapter and the networks of its last scan.
    /// </summary>
    public class WrapiAdapter : IWrapiAdapter
    {
        private sharpwrapi_Win32.WlanInterface wlanInterface;

        public WrapiAdapter(sharpwrapi_Win32.WlanInterface wlanInterface)
        {
            this.wlanInterface = wlanInterface;
        }

        public string Description { get { return this.wlanInterface.Description; } }

        public IWrapiNetworkList GetNetworks()
        {
            return new WrapiNetworkList(this.wlanInterface.BssList.Select(entry => new WrapiNetwork(entry)));
        }
    }

    /// <summary>
    /// The wireless adapters of this machine, found when created and scanned again on Refresh.
    /// </summary>
    public class Wrapi : System.IDisposable
    {
        private List<WrapiAdapter> adapters = new List<WrapiAdapter>();

        public Wrapi()
        {
            this.Refresh();
        }

        public int GetNumWireless()
        {
            return this.adapters.Count;
        }

        public WrapiAdapter GetAdapter(int idx)
        {
            return this.adapters[idx];
        }

        public void Refresh()
        {
            this.adapters = sharpwrapi_Win32.WlanApi.Scan().Select(wlanInterface => new WrapiAdapter(wlanInterface)).ToList();
        }

        /// <summary>
        /// 2412-2472 MHz give channels 1-13 and 2484 gives 14; 5 GHz gives (MHz - 5000) / 5; anything
        /// else 0.
        /// </summary>
        public int FrequencyToChannel(int frequency)
        {
            return Wrapi.ToChannel(frequency);
        }

        internal static int ToChannel(int frequency)
        {
            if (frequency == 2484)
            {
                return 14;
            }
            if (2412 <= frequency && frequency <= 2472)
            {
                return (frequency - 2407) / 5;
            }
            if (5000 < frequency && frequency < 6000)
            {
                return (frequency - 5000) / 5;
            }
            return 0;
        }

        /// <summary>
        /// The centre frequency in MHz of a channel, the inverse of ToChannel.
        /// </summary>
        internal static int ToFrequency(int channel)
        {
            if (channel == 14)
            {
                return 2484;
            }
            return channel < 14 ? 2407 + 5 * channel : 5000 + 5 * channel;
        }

        public void Dispose()
        {
            this.adapters.Clear();
        }
    }

    // NetworkLayout's drawing context and results; nothing lays networks out yet.
    public class GraphicsContext
    {
    }

    public class LayoutStateItem
    {
    }
}
