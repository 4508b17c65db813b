/*
 * Shared enumerations for UI mode, Exchange version, platform and remoting port state.
 */
using System.Management.Automation;

namespace LansaRio
{
    //////////////////
    // Enumerations //
    //////////////////
    #region Enumerations

    public enum MECuiModes
    {
        IISMODE,
        LOCALMode,
        /// <summary>
        /// The explicit -1 leaves IISMODE at 0 and LOCALMode at 1.
        /// </summary>
        NONE = -1,
    }

    public enum MSExchangeInstalled : int
    {
        Error = -1,
        IIS = 0,
        /// <summary>
        /// Values continue from IIS, so Exchange2000 is 1 and Exchange2013 is 5.
        /// </summary>
        Exchange2000,
        Exchange2003,
        Exchange2007,
        Exchange2010,
        Exchange2013,
    }

    public enum Platform
    {
        X86,
        X64,
        Unknown,
    }

    public enum RemotingPortState : int
    {
        ServiceFail = 0,
        ServiceRunPortInUse = 1,
        ServiceRunPortConn = 2,
        ServiceRunPortFail = 3,
        ServiceRunPortFree = 4,
    }

    #endregion
}
