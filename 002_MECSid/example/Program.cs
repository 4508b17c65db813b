using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static MEC.Sid.GetSId;

namespace MEC.Sid.Example
{
    /// <summary>
    /// Calls each job of GetSId for one account of the directory that the product's
    /// Data/ADSettings.xml names, and prints what it returns.
    ///   MEC.Sid.Example.exe [account] [password] [e-mail]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string account = args.Length > 0 ? args[0] : @"CORP\alice";
            string password = args.Length > 1 ? args[1] : "Alice#Pass1";
            string email = args.Length > 2 ? args[2] : "alice@corp.local";
            string user, domain;
            ParseUsernameDomain(account, out user, out domain);

            string sid = Show("D1  GetSID", () => GetSID(account));
            Show("D1  GetSIDFromEmail", () => GetSIDFromEmail(email));
            Show("D1  GetSID(name, out email)", () => { string mail; return GetSID(account, out mail) + " " + mail; });
            Show("D2  GetGroupSid", () => GetGroupSid(account, new List<string>()));
            Show("D2  GetAuthorizationGroups", () => GetAuthorizationGroups(account));
            Show("D2  GetGroupSidWithoutActiveDirectory", () => GetGroupSidWithoutActiveDirectory(account));
            Show("D3  GetUserEmails", () => GetUserEmails(account));
            Show("D3  GetUserEmailsBySid", () => GetUserEmailsBySid(sid));
            Show("D4  GetAllNonTrustedMailboxes", () => GetAllNonTrustedMailboxes());
            Show("D5  GetDomain", () => GetDomain(sid));
            Show("D5  GetNameFromSid", () => GetNameFromSid(sid, true));
            Show("D5  GetNameFromSid, local account", () => GetNameFromSid("S-1-5-21-3000000001-3000000002-3000000003-1001", false));
            Show("D5  GetDisplayNameFromSid", () => GetDisplayNameFromSid(sid));
            Show("D5  GetDomainAndUserNameFromSid", () => GetDomainAndUserNameFromSid(sid));
            Show("D6  GetAllDomains", () => GetAllDomains());
            Show("D6  GetLocalDomain", () => GetLocalDomain());
            Show("D6  EnsureFQDN(" + domain + ")", () => EnsureFQDN(domain));
            Show("D6  LoadDefaultNamingContext", () => LoadDefaultNamingContext());
            Show("D6  LoadConfigNamingContext", () => LoadConfigNamingContext());
            Show("D7  IsLinkedChildAccount", () => { string parent; return IsLinkedChildAccount(account, out parent) + " " + parent; });
            Show("D7  IsUserPartOfLocalDomain", () => IsUserPartOfLocalDomain(sid));
            Show("D8  GetAdministratorID", () => GetAdministratorID());
            Show("D9  IsAuthenticate", () => IsAuthenticate(account, password, true));
            Show("D9  IsAuthenticate, wrong password", () => IsAuthenticate(account, password + "x", true));
            Show("D9  IsAuthenticate, local account", () => IsAuthenticate("localuser", "Local#User1", false));
            // The servers and accounts an administrator types in the directory settings page.
            Show("D10 IsRemoteADTestSuccessful(localhost:389)", () => { bool gfi; return IsRemoteADTestSuccessful("localhost", @"CORP\Administrator", "Admin#Pass1", 389, false, out gfi) + " GFI Directory: " + gfi; });
            Show("D10 IsRemoteADTestSuccessful(localhost:50389)", () => { bool gfi; return IsRemoteADTestSuccessful("localhost", "gfisvc", "Gfi#Service1", 50389, false, out gfi) + " GFI Directory: " + gfi; });
            Show("D10 IsGfiDirectoryTestSuccessful(localhost:50389)", () => { bool gfi; return IsGfiDirectoryTestSuccessful("localhost", "gfisvc", "Gfi#Service1", 50389, false, out gfi); });
            Show("D11 GetADItems(users with mail)", () => GetADItems(new FilterLogic(ADFilters.Email, "*"), new ObjectClassLogic(ObjectClassType.User),
                new SelectPopertiesCollection(SelectProperties.CommonName, SelectProperties.EmailAddresses), 10).Select(item => item.sAMAccountName + " <" + item.EmailAddresses.FirstOrDefault() + ">"));
            Show("D12 GetRawSID", () => GetRawSID(sid));
            Show("D12 ParseUsernameDomain", () => user + " | " + domain);
            Show("D12 ADItem.Domain, RawSID", () => GetADItems(new FilterLogic(ADFilters.SID, sid), null, new SelectPopertiesCollection(SelectProperties.Domain, SelectProperties.SID), 1)
                .Select(item => item.Domain + " " + item.RawSID));
        }

        private static T Show<T>(string job, Func<T> call)
        {
            try
            {
                T result = call();
                object shown = result is IEnumerable && !(result is string) ? string.Join(", ", ((IEnumerable)result).Cast<object>()) : (object)result;
                Console.WriteLine("{0}: {1}", job, shown);
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: failed: {1}", job, ex.Message);
                return default(T);
            }
        }
    }
}
