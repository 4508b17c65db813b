// Stand-in for the product's localization library (GFI.Common.Win.Localization): the culture a
// window's resources are read in, and the message box that its programs show.
namespace GFI.Common.Win.Localization
{
    using System.Globalization;
    using System.Threading;
    using System.Windows.Forms;

    public enum LocalizationOrder
    {
        /// <summary>
        /// The culture given is used.
        /// </summary>
        Explicit = 0,

        /// <summary>
        /// The culture the Switchboard's main window took is used, else the culture given.
        /// </summary>
        SwitchboardMain = 1,
    }

    public class LocalizationProvider
    {
        private static CultureInfo switchboardCulture;

        /// <summary>
        /// Sets the UI culture of the calling thread for the product's resources. A culture name
        /// that is not known, such as "en-EN", falls back to its language.
        /// </summary>
        public void ApplyCulture(string product, string culture, LocalizationOrder order)
        {
            CultureInfo chosen = order == LocalizationOrder.SwitchboardMain && switchboardCulture != null ? switchboardCulture : Find(culture);
            if (order == LocalizationOrder.Explicit)
            {
                switchboardCulture = chosen;
            }
            Thread.CurrentThread.CurrentUICulture = chosen;
        }

        private static CultureInfo Find(string culture)
        {
            try
            {
                return CultureInfo.GetCultureInfo(culture);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.GetCultureInfo(culture.Split('-')[0]);
            }
        }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Shows the Windows Forms message box on the owner's thread, whichever thread asks.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Control control = owner as Control;
            if (control != null && control.InvokeRequired)
            {
                return (DialogResult)control.Invoke((System.Func<DialogResult>)(() => System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon)));
            }
            return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
