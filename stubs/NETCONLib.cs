// Stand-in for NETCONLib, the Windows network-connections COM library, with just the members that
// ControlCmd.cs and NetworkItems.cs call. Mono has no COM, so nothing here is ever created: the callers
// stop at Type.GetTypeFromCLSID.
using System.Collections;

namespace NETCONLib
{
    public enum tagNETCON_STATUS
    {
        NCS_CONNECTED,
        NCS_MEDIA_DISCONNECTED
    }

    public interface INetConnection
    {
        void Connect();
        void Disconnect();
    }

    public interface INetConnectionProps
    {
        string Name { get; }
        string DeviceName { get; }
        tagNETCON_STATUS Status { get; }
    }

    public interface INetSharingManager
    {
        IEnumerable EnumEveryConnection { get; }
        INetConnectionProps get_NetConnectionProps(INetConnection connection);
    }

    public interface NetSharingManager : INetSharingManager
    {
        INetConnectionProps this[INetConnection connection] { get; }
    }
}
