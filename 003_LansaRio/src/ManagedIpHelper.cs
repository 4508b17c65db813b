/*
 * Builds a managed TcpTable of TCP connections with their owning process IDs by calling the native
 * GetExtendedTcpTable twice. The first call learns the buffer size, and the second fills an
 * unmanaged buffer whose rows are copied into TcpRow objects.
 */
using LansaRio;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LansaRio
{
    public class ManagedIpHelper
    {
        public static TcpTable GetExtendedTcpTable(bool sorted)
        {
            List<TcpRow> tcpRows = new List<TcpRow>();

            IntPtr tcpTable = IntPtr.Zero;
            int tcpTableLength = 0;

            // The first call has no buffer and a length of 0, so it stores the needed size in
            // tcpTableLength. If either call returns 0 here, nothing is read and an empty table
            // comes back.
            if(IpHelper.GetExtendedTcpTable(tcpTable, ref tcpTableLength, sorted, 2, IpHelper.TcpTableType.OwnerPidAll, 0) != 0)
            {
                try
                {
                    tcpTable = Marshal.AllocHGlobal(tcpTableLength);
                    if (IpHelper.GetExtendedTcpTable(tcpTable, ref tcpTableLength, sorted, 2, IpHelper.TcpTableType.OwnerPidAll, 0) == 0)
                    {
                        IpHelper.TcpTable tableResult = (IpHelper.TcpTable)Marshal.PtrToStructure(
                            tcpTable, typeof(IpHelper.TcpTable));

                        // Rows start right after the count field, and each step advances by the
                        // size of one native row.
                        IntPtr rowPointer = (IntPtr)((long)tcpTable +
                            Marshal.SizeOf(tableResult.length));
                        for (int i = 0; i < tableResult.length; ++i)
                        {
                            tcpRows.Add(new TcpRow((IpHelper.TcpRow)Marshal.PtrToStructure(
                                rowPointer, typeof(IpHelper.TcpRow))));
                            rowPointer = (IntPtr)((long)rowPointer +
                               Marshal.SizeOf(typeof(IpHelper.TcpRow)));
                        }
                    }
                }
                finally
                {
                    if (tcpTable != IntPtr.Zero)
                        Marshal.FreeHGlobal(tcpTable);
                }
            }

            return new TcpTable(tcpRows);
        }
    }
}
