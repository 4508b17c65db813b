/*
 * Calls a list of static lookup and authentication methods for one account, one by one, and prints
 * each result. The account, password and e-mail come from the first three arguments, with a
 * built-in default for each missing one. The SID returned first is reused by the later SID-based
 * calls, and Show keeps a failing call from stopping the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static MEC.Sid.GetSId;

namespace MEC.Sid.Example
{
    /// <summary>
    /// Calls each method of GetSId for one account of the directory that the product's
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
            // user and domain are used only later, by EnsureFQDN and the ParseUsernameDomain line.
            // The parse runs outside Show, so an exception here ends the run.
            ParseUsernameDomain(account, out user, out domain);

            // Show returns the call's result, so sid feeds the SID-based calls below; if GetSID
            // fails, sid is null and those calls get null.
            string sid = Show("GetSID", () => GetSID(account));
            Show("GetSIDFromEmail", () => GetSIDFromEmail(email));
            // The out e-mail is appended after a space, so when mail comes back null the line
            // shows the SID followed by a trailing space.
            Show("GetSID(name, out email)", () => { string mail; return GetSID(account, out mail) + " " + mail; });
            Show("GetGroupSid", () => GetGroupSid(account, new List<string>()));
            Show("GetAuthorizationGroups", () => GetAuthorizationGroups(account));
            Show("GetGroupSidWithoutActiveDirectory", () => GetGroupSidWithoutActiveDirectory(account));
            Show("GetUserEmails", () => GetUserEmails(account));
            Show("GetUserEmailsBySid", () => GetUserEmailsBySid(sid));
            Show("GetAllNonTrustedMailboxes", () => GetAllNonTrustedMailboxes());
            Show("GetDomain", () => GetDomain(sid));
            Show("GetNameFromSid", () => GetNameFromSid(sid, true));
            Show("GetNameFromSid, local account", () => GetNameFromSid("S-1-5-21-3000000001-3000000002-3000000003-1001", false));
            Show("GetDisplayNameFromSid", () => GetDisplayNameFromSid(sid));
            Show("GetDomainAndUserNameFromSid", () => GetDomainAndUserNameFromSid(sid));
            Show("GetAllDomains", () => GetAllDomains());
            Show("GetLocalDomain", () => GetLocalDomain());
            Show("EnsureFQDN(" + domain + ")", () => EnsureFQDN(domain));
            Show("LoadDefaultNamingContext", () => LoadDefaultNamingContext());
            Show("LoadConfigNamingContext", () => LoadConfigNamingContext());
            Show("IsLinkedChildAccount", () => { string parent; return IsLinkedChildAccount(account, out parent) + " " + parent; });
            Show("IsUserPartOfLocalDomain", () => IsUserPartOfLocalDomain(sid));
            Show("GetAdministratorID", () => GetAdministratorID());
            Show("IsAuthenticate", () => IsAuthenticate(account, password, true));
            // Appending a character guarantees a password that differs from the one just tried.
            Show("IsAuthenticate, wrong password", () => IsAuthenticate(account, password + "x", true));
            Show("IsAuthenticate, local account", () => IsAuthenticate("localuser", "Local#User1", false));
            // The servers and accounts an administrator types in the directory settings page.
            Show("IsRemoteADTestSuccessful(localhost:389)", () => { bool gfi; return IsRemoteADTestSuccessful("localhost", @"CORP\Administrator", "Admin#Pass1", 389, false, out gfi) + " GFI Directory: " + gfi; });
            Show("IsRemoteADTestSuccessful(localhost:50389)", () => { bool gfi; return IsRemoteADTestSuccessful("localhost", "gfisvc", "Gfi#Service1", 50389, false, out gfi) + " GFI Directory: " + gfi; });
            Show("IsGfiDirectoryTestSuccessful(localhost:50389)", () => { bool gfi; return IsGfiDirectoryTestSuccessful("localhost", "gfisvc", "Gfi#Service1", 50389, false, out gfi); });
            // Select is lazy, so the directory items are read when Show joins them, which is still
            // inside its try block. FirstOrDefault gives null for an item without addresses, and
            // that item prints as "name <>".
            Show("GetADItems(users with mail)", () => GetADItems(new FilterLogic(ADFilters.Email, "*"), new ObjectClassLogic(ObjectClassType.User),
                new SelectPopertiesCollection(SelectProperties.CommonName, SelectProperties.EmailAddresses), 10).Select(item => item.sAMAccountName + " <" + item.EmailAddresses.FirstOrDefault() + ">"));
            Show("GetRawSID", () => GetRawSID(sid));
            Show("ParseUsernameDomain", () => user + " | " + domain);
            // No object class is passed, and at most one item is asked for.
            Show("ADItem.Domain, RawSID", () => GetADItems(new FilterLogic(ADFilters.SID, sid), null, new SelectPopertiesCollection(SelectProperties.Domain, SelectProperties.SID), 1)
                .Select(item => item.Domain + " " + item.RawSID));
        }

        /// <summary>
        /// Returns default(T) on failure, which is null for the string and list results here, so
        /// code that uses Show's result must allow for a missing value.
        /// </summary>
        private static T Show<T>(string name, Func<T> call)
        {
            try
            {
                T result = call();
                // Strings are left out because a string is itself enumerable and would print as
                // its characters separated by commas. Any other sequence prints joined, so a list
                // of "a" and "b" shows as "a, b", while a bool prints as True or False.
                object shown = result is IEnumerable && !(result is string) ? string.Join(", ", ((IEnumerable)result).Cast<object>()) : (object)result;
                Console.WriteLine("{0}: {1}", name, shown);
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: failed: {1}", name, ex.Message);
                return default(T);
            }
        }
    }
}
