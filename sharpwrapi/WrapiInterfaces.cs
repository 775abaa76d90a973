/*
 * Declares the contract between wireless adapter code and its callers: three COM-visible dual
 * interfaces expose MAC-level and PHY-level frame counters and scanned networks, where a network
 * list hands out single network objects by index. A log callback delegate and a layout contract,
 * which turns an adapter into a list of layout items for drawing, complete it. Every COM interface
 * here extends IDisposable, so each object handed out can be released by the caller, and counters
 * travel as strings rather than numbers.
 */
using System.Collections.Generic;

namespace sharpwrapi
{
    // mac frame counters
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("41E7AA8C-0384-4e8f-BBFA-04E68AFB3FC6")]
    public interface IWrapiMacFrameStatistics : System.IDisposable

    {
        /// <summary>
        /// Each counter comes as a pair, a count getter followed by a matching Rate getter, both
        /// returning strings, so callers get text rather than numeric values. Because the interface
        /// is dual, the member order fixes the vtable slots that early-bound COM clients call, so
        /// adding or reordering members shifts those slots.
        /// </summary>
        string GetTransmittedFrameCount() ;
        string GetTransmittedFrameCountRate() ;
     	string GetReceivedFrameCount() ;
        string GetReceivedFrameCountRate() ;
     	string GetWEPExcludedCount() ;
        string GetWEPExcludedCountRate() ;
     	string GetTKIPLocalMICFailures() ;
        string GetTKIPLocalMICFailuresRate() ;
     	string GetTKIPReplays() ;
        string GetTKIPReplaysRate() ;
     	string GetTKIPICVErrorCount() ;
        string GetTKIPICVErrorCountRate() ;
     	string GetCCMPReplays() ;
        string GetCCMPReplaysRate() ;
     	string GetCCMPDecryptErrors() ;
        string GetCCMPDecryptErrorsRate() ;
     	string GetWEPUndecryptableCount() ;
        string GetWEPUndecryptableCountRate() ;
     	string GetWEPICVErrorCount() ;
        string GetWEPICVErrorCountRate() ;
     	string GetDecryptSuccessCount() ;
        string GetDecryptSuccessCountRate() ;
     	string GetDecryptFailureCount() ;
        string GetDecryptFailureCountRate() ;
    }

    // network IF
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("B2599CBA-A3A9-45e8-824E-8338BC012048")]
    public interface IWrapiNetwork:System.IDisposable
    {
        /// <summary>
        /// Read-only view of one scanned network, where some values come in two forms side by side,
        /// such as Frequency and FrequencyS, or MacAddress and DecodedMacAddress.
        /// </summary>
        string MacAddress {get;}
        string DecodedMacAddress {get;}
        string SSID {get;}
        string DisplaySSID {get;}
        int RSSI {get;}
        uint Privacy {get;}
        int Frequency {get;}
        string FrequencyS {get;}
        string NetworkType { get; }
        string NetworkMode {get;}
        string DefaultSecutityAlgorithms { get; }
        /// <summary>
        /// MarshalAs U1 makes this bool cross the COM boundary as a single byte instead of the
        /// default two-byte VARIANT_BOOL, so the native side must read it as one byte; the same
        /// holds for Connected, HasProfile and the direction flag of SortBy.
        /// </summary>
        bool Has11nInformation {[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get;}
        int PrimaryChannel {get;}
        int SecondaryChannel {get;}
        bool Connected {[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        bool HasProfile();
    }


    // networks interface
    [System.Runtime.InteropServices.Guid("E5778352-71E1-40e2-B854-F9ECFEB313D3")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IWrapiNetworkList:System.IDisposable
    {
        /// <summary>
        /// Networks are reached by index through GetAt, with NetworkCount giving how many there
        /// are; SortBy names the property to sort on as a string, so a misspelled name is not
        /// caught at compile time.
        /// </summary>
        int NetworkCount { get; }
        IWrapiNetwork GetAt(int idx);
        void SortBy(string propname, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool direction);
    }
    // phy frame counters
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("D0725409-CDC3-464a-9568-7CF14DA4A8B3")]
    public interface IWrapiPhyFrameStatistics : System.IDisposable
    {
        /// <summary>
        /// Same count-and-Rate string pairing as the MAC statistics, here for physical-layer
        /// transmit, receive, retry and error counters; the GUID above is this interface's COM
        /// identity, and changing it breaks clients bound to the old one.
        /// </summary>
        string GetTransmittedFrameCount() ;
        string GetTransmittedFrameCountRate() ;
     	string GetMulticastTransmittedFrameCount() ;
        string GetMulticastTransmittedFrameCountRate() ;
     	string GetFailedCount() ;
        string GetFailedCountRate() ;
     	string GetRetryCount() ;
        string GetRetryCountRate() ;
     	string GetMultipleRetryCount() ;
        string GetMultipleRetryCountRate() ;
     	string GetMaxTXLifetimeExceededCount() ;
        string GetMaxTXLifetimeExceededCountRate() ;
     	string GetTransmittedFragmentCount() ;
        string GetTransmittedFragmentCountRate() ;
     	string GetRTSSuccessCount() ;
        string GetRTSSuccessCountRate() ;
     	string GetRTSFailureCount() ;
        string GetRTSFailureCountRate() ;
     	string GetACKFailureCount() ;
        string GetACKFailureCountRate() ;
     	string GetReceivedFrameCount() ;
        string GetReceivedFrameCountRate() ;
     	string GetMulticastReceivedFrameCount() ;
        string GetMulticastReceivedFrameCountRate() ;
     	string GetPromiscuousReceivedFrameCount() ;
        string GetPromiscuousReceivedFrameCountRate() ;
     	string GetMaxRXLifetimeExceededCount() ;
        string GetMaxRXLifetimeExceededCountRate() ;
     	string GetFrameDuplicateCount() ;
        string GetFrameDuplicateCountRate() ;
     	string GetReceivedFragmentCount() ;
        string GetReceivedFragmentCountRate() ;
     	string GetPromiscuousReceivedFragmentCount() ;
        string GetPromiscuousReceivedFragmentCountRate() ;
     	string GetFCSErrorCount() ;
        string GetFCSErrorCountRate() ;
    }
    /// <summary>
    /// Callback that receives one log line per call.
    /// </summary>
    public delegate void LogHandler(string logLine);

    /// <summary>
    /// Unlike the interfaces above it carries no COM attributes, and its methods use a generic
    /// List, which COM cannot expose, so it is meant for managed callers.
    /// </summary>
    public interface NetworkLayout
    {
        System.Collections.Generic.List<LayoutStateItem> layout( GraphicsContext ctx, WrapiAdapter adapter );
        /// <summary>
        /// Shares the signature of layout, so an implementation supplies two passes over the same
        /// context and adapter, each yielding its own list of items.
        /// </summary>
        System.Collections.Generic.List<LayoutStateItem> layoutLocate( GraphicsContext ctx, WrapiAdapter adapter );

    }
}
