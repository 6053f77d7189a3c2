// Stand-in for the Vanara.PInvoke.DnsApi package, which the registry does not serve: the DNS-SD
// browse of Windows' dnsapi.dll, in the form that GateFinderViewModel calls it.
using System.Collections;
using System.Net;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke;

public static class DnsApi
{
    private const ushort DNS_TYPE_A = 1;
    private const int DnsFreeRecordList = 1;

    /// <summary>Called with each browse result; pDnsRecord is a record list that the callee frees.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate void DNS_SERVICE_BROWSE_CALLBACK(Win32Error Status, nint pQueryContext, nint pDnsRecord);

    /// <summary>Returns DNS_REQUEST_PENDING (9506) when the browse started.</summary>
    [DllImport("dnsapi.dll")]
    public static extern Win32Error DnsServiceBrowse([In] ref DNS_SERVICE_BROWSE_REQUEST pRequest, out DNS_SERVICE_CANCEL pCancel);

    [DllImport("dnsapi.dll")]
    public static extern Win32Error DnsServiceBrowseCancel(ref DNS_SERVICE_CANCEL pCancelHandle);

    [DllImport("dnsapi.dll")]
    private static extern void DnsRecordListFree(nint pRecordList, int FreeType);

    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_SERVICE_BROWSE_REQUEST
    {
        public uint Version;
        public uint InterfaceIndex;
        [MarshalAs(UnmanagedType.LPWStr)] public string QueryName;
        public DNS_SERVICE_BROWSE_REQUEST_CALLBACK Callback;
        public nint pQueryContext;

        /// <summary>The callback union; Version 1 uses pBrowseCallback.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DNS_SERVICE_BROWSE_REQUEST_CALLBACK
        {
            public DNS_SERVICE_BROWSE_CALLBACK pBrowseCallback;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_SERVICE_CANCEL
    {
        public nint reserved;
    }

    /// <summary>The data of an A record.</summary>
    public struct DNS_A_DATA
    {
        public IPAddress IpAddress;
    }

    /// <summary>A record of a list: its name, and its data where the type is one that is read.</summary>
    public readonly record struct DNS_RECORD(string? pName, object? Data);

    /// <summary>A DNS_RECORDW list, read along pNext and freed with DnsRecordListFree once released.</summary>
    public sealed class SafeDnsRecordList : SafeHandle, IEnumerable<DNS_RECORD>
    {
        // DNS_RECORDW: pNext; pName; WORD wType; WORD wDataLength; DWORD Flags; DWORD dwTtl; DWORD dwReserved; Data.
        private static readonly int TypeOffset = 2 * IntPtr.Size;
        private static readonly int DataOffset = TypeOffset + 16;

        public SafeDnsRecordList(nint handle, bool ownsHandle) : base(0, ownsHandle) => SetHandle(handle);

        public override bool IsInvalid => handle == 0;

        public IEnumerator<DNS_RECORD> GetEnumerator()
        {
            for (var record = handle; record != 0; record = Marshal.ReadIntPtr(record))
            {
                // IP4_ADDRESS is in network byte order, as IPAddress takes it.
                object? data = (ushort)Marshal.ReadInt16(record, TypeOffset) == DNS_TYPE_A
                    ? new DNS_A_DATA { IpAddress = new IPAddress((uint)Marshal.ReadInt32(record, DataOffset)) }
                    : null;
                yield return new DNS_RECORD(Marshal.PtrToStringUni(Marshal.ReadIntPtr(record, IntPtr.Size)), data);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected override bool ReleaseHandle()
        {
            DnsRecordListFree(handle, DnsFreeRecordList);
            return true;
        }
    }
}
