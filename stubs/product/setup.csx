// Registry keys of the stand-in product, and its directory settings with the password written
// as the GFICrypto stand-in reads it. Run by install, which defines product and directory.
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

static class Setup
{
    public static RegistryKey Key(string name)
    {
        return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(name);
    }

    public static string Encrypt(string text)
    {
        using (var sha = SHA256.Create())
        using (var aes = Aes.Create())
        {
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("<settings-decryption-key>"));
            aes.GenerateIV();
            var plain = Encoding.UTF8.GetBytes(text);
            return System.Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
        }
    }

    public static void Run(string product, bool gfi)
    {
        Key(@"SOFTWARE\GFI\MailEssentials").SetValue("Path", product);

        File.WriteAllText(Path.Combine(product, "Data", "ADSettings.xml"), string.Format(
            "<ADSettings>\n  <IsLocalAD>false</IsLocalAD>\n  <RemoteAD>\n    <Server>localhost</Server>\n    <Username>{0}</Username>\n    <Password>{1}</Password>\n" +
            "    <Port>{2}</Port>\n    <IsSSL>false</IsSSL>\n    <DirectDC>true</DirectDC>\n    <IsGFIDirectory>{3}</IsGFIDirectory>\n  </RemoteAD>\n</ADSettings>\n",
            gfi ? "gfisvc" : @"CORP\Administrator", Encrypt(gfi ? "Gfi#Service1" : "Admin#Pass1"), gfi ? 50389 : 389, gfi ? "true" : "false"));
    }
}

Setup.Run(product, directory == "gfi");
