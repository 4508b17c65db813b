// Stand-in for the product's Exchange wizard, e2k7wiz.exe, in the one mode the Switchboard starts
// it in, "movetoexch": it asks for the account that moves spam into the users' Exchange
// mailboxes and stores it where the Attendant's antispam configuration keeps it, the
// MoveToExchange element of Attendant/Data/Antispam.xml in the product folder. The product's
// registry key is the usekey of the registrykey.ini beside the program. The exit code is 0 when
// the account was stored, 1 when the dialog was cancelled.
namespace E2k7Wiz
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using MEC.Sid;
    using Microsoft.Win32;

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1 || args[0] != "movetoexch")
            {
                Console.Error.WriteLine("usage: e2k7wiz movetoexch");
                return 1;
            }
            string settingsFile = Path.Combine(ProductFolder(), "Attendant", "Data", "Antispam.xml");
            XDocument settings = XDocument.Load(settingsFile);
            XElement account = settings.Root.Element("MoveToExchange");

            Application.EnableVisualStyles();
            using (Form form = new Form { Text = "Move to Exchange account", ClientSize = new Size(340, 130), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                TextBox userName = new TextBox { Location = new Point(110, 15), Width = 210, Text = account == null ? string.Empty : (string)account.Attribute("Username") };
                TextBox password = new TextBox { Location = new Point(110, 45), Width = 210, UseSystemPasswordChar = true };
                Button ok = new Button { Text = "OK", Location = new Point(160, 90), DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", Location = new Point(245, 90), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[]
                {
                    new Label { Text = "User name:", Location = new Point(15, 18), AutoSize = true }, userName,
                    new Label { Text = "Password:", Location = new Point(15, 48), AutoSize = true }, password, ok, cancel,
                });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return 1;
                }
                settings.Root.SetElementValue("MoveToExchange", null);
                settings.Root.Add(new XElement("MoveToExchange", new XAttribute("Username", userName.Text), new XAttribute("Password", password.Text)));
                settings.Save(settingsFile);
                return 0;
            }
        }

        private static string ProductFolder()
        {
            string key = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registrykey.ini")).Read("registrykey", "usekey");
            using (RegistryKey product = Registry.LocalMachine.OpenSubKey(key))
            {
                return (string)product.GetValue("Path");
            }
        }
    }
}
