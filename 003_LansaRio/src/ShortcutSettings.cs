namespace LansaRio
{
    /// <summary>
    /// MEC.ConfigurationShortcut.xml: which host the configuration shortcut opens, 0 for IIS and
    /// 1 for the local web server.
    /// </summary>
    public class ShortcutSettings
    {
        public int HostId { get; set; }
    }
}
