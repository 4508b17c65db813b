// Stand-in for the GFI Directory client libraries (GFI.Directory.API, .Base and .WCF): the
// security service's ValidateCredentials answered from the directory partition
// CN=GFIPartition,DC=GFIDomain over LDAP. The directory server ("host:port") is the
// GFIDirectoryServer setting of the calling program's configuration file.
namespace GFI.Directory.Base
{
    using System.Runtime.Serialization;

    public enum AuthenticationType
    {
        System = 0,
        User = 1,
    }

    /// <summary>
    /// The detail of a fault raised by the directory service.
    /// </summary>
    [DataContract]
    public class GFIDirectoryException
    {
        public GFIDirectoryException(string message, int messageEventLogId)
        {
            Message = message;
            MessageEventLogId = messageEventLogId;
        }

        [DataMember]
        public string Message { get; private set; }

        [DataMember]
        private int MessageEventLogId { get; set; }

        public int GetMessageEventLogID()
        {
            return MessageEventLogId;
        }
    }
}

namespace GFI.Directory.API
{
    using System.ServiceModel;

    [ServiceContract]
    public interface ISecurity
    {
        [OperationContract]
        bool ValidateCredentials(string username, string password);
    }
}

namespace GFI.Directory.WCF
{
    using System;
    using System.Configuration;
    using System.DirectoryServices;
    using System.ServiceModel;
    using GFI.Directory.API;
    using GFI.Directory.Base;

    public class WCFClient<T> : IDisposable where T : class
    {
        public WCFClient(AuthenticationType authenticationType)
        {
            if (typeof(T) != typeof(ISecurity))
            {
                throw new NotSupportedException(typeof(T).FullName + " is not served by this directory.");
            }
            string server = ConfigurationManager.AppSettings["GFIDirectoryServer"];
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("No GFIDirectoryServer setting names the directory service.");
            }
            Client = (T)(object)new SecurityClient(server);
        }

        public T Client { get; private set; }

        public void Dispose()
        {
        }

        private class SecurityClient : ISecurity
        {
            private const string Partition = "CN=GFIPartition,DC=GFIDomain";
            private readonly string server;

            public SecurityClient(string server)
            {
                this.server = server;
            }

            /// <summary>
            /// True when the password is the account's; an account the partition does not hold is
            /// a fault of the service.
            /// </summary>
            public bool ValidateCredentials(string username, string password)
            {
                string filter = string.Format("(&(objectClass=user)(|(cn={0})(userPrincipalName={0})(mail={0})))", Ldap.Escape(username));
                using (DirectoryEntry partition = new DirectoryEntry(string.Format("LDAP://{0}/{1}", server, Partition)))
                using (DirectorySearcher search = new DirectorySearcher(partition, filter, new[] { "distinguishedName" }))
                {
                    SearchResult account = search.FindOne();
                    if (account == null)
                    {
                        GFIDirectoryException detail = new GFIDirectoryException(string.Format("The account {0} does not exist in the directory.", username), 2001);
                        throw new FaultException<GFIDirectoryException>(detail, detail.Message);
                    }
                    LdapPath path = LdapPath.Parse(partition.Path);
                    return Ldap.Authenticate(path.Host, path.Port, account.Properties["distinguishedName"][0].ToString(), password);
                }
            }
        }
    }
}

namespace GFICryptoStub
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The settings cipher: AES-256-CBC with the SHA-256 of the key string as key; the Base64 text
    /// holds the 16-byte IV followed by the encrypted UTF-8 text.
    /// </summary>
    public static class GFICrypto
    {
        public static string SimpleDecrypt(string key, string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = new ArraySegment<byte>(data, 0, 16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }
    }
}
