using System;
using System.Runtime.InteropServices;

namespace LansaRio
{
    /// <summary>
    /// The iphlpapi entry that lists the TCP connections with their owning processes, and the
    /// native layout of the table it fills: a row count followed by the rows.
    /// </summary>
    public static class IpHelper
    {
        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern uint GetExtendedTcpTable(IntPtr tcpTable, ref int tcpTableLength, bool sort, int ipVersion, TcpTableType tableType, int reserved);

        public enum TcpTableType
        {
            OwnerPidAll = 5,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TcpTable
        {
            public uint length;
            public TcpRow row;
        }

        /// <summary>
        /// Addresses and ports are in network byte order; a port fills the first two of its four
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TcpRow
        {
            public uint state;
            public uint localAddr;
            public byte localPort1;
            public byte localPort2;
            public byte localPort3;
            public byte localPort4;
            public uint remoteAddr;
            public byte remotePort1;
            public byte remotePort2;
            public byte remotePort3;
            public byte remotePort4;
            public int owningPid;
        }
    }
}
