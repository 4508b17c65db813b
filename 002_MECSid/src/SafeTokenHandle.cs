namespace MEC.Sid
{
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Holds the logon token from LogonUser and releases it with CloseHandle.
    /// </summary>
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return GetSId.CloseHandle(handle);
        }
    }
}
