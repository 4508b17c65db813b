using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace LansaRio
{
    /// <summary>
    /// The TCP connections of the machine, as ManagedIpHelper reads them.
    /// </summary>
    public class TcpTable : IEnumerable<TcpRow>
    {
        private readonly IEnumerable<TcpRow> tcpRows;

        public TcpTable(IEnumerable<TcpRow> tcpRows)
        {
            this.tcpRows = tcpRows;
        }

        public IEnumerator<TcpRow> GetEnumerator()
        {
            return this.tcpRows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One TCP connection: its local end point and the process that owns it.
    /// </summary>
    public class TcpRow
    {
        public TcpRow(IpHelper.TcpRow tcpRow)
        {
            this.ProcessId = tcpRow.owningPid;
            this.LocalEndPoint = new IPEndPoint(tcpRow.localAddr, (tcpRow.localPort1 << 8) | tcpRow.localPort2);
        }

        public IPEndPoint LocalEndPoint { get; private set; }

        public int ProcessId { get; private set; }
    }
}
