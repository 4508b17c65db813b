/*
 * Checks the static jobs of GetSId, imported with using static, against the directory each
 * DirectorySettings block sets up: Corp, Local or Gfi. Tests with no block, such as the local SID
 * names and the connection tests, pass host, account and port themselves or use the machine's own
 * accounts. The constants are the SIDs the directory is expected to return. Alice and the three
 * groups share the Domain prefix, while CarolMaster and Dana have prefixes of their own. The
 * shared "Directory" collection makes xunit run these tests one after another with
 * DirectoryRuleTests, so two settings blocks never overlap.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static MEC.Sid.GetSId;

namespace MEC.Sid.Tests
{
    /// <summary>
    /// The jobs of GetSId against the directory stand-ins (stubs/directory/start).
    /// </summary>
    [Collection("Directory")]
    public class DirectoryJobTests
    {
        /// <summary>
        /// The account and group SIDs append a relative part to this prefix; Domain + "-9999" is
        /// built the same way for a SID nothing holds.
        /// </summary>
        public const string Domain = "S-1-5-21-1004336348-1177238915-682003330";
        public const string Alice = Domain + "-1105";
        public const string Sales = Domain + "-1201";
        public const string Emea = Domain + "-1202";
        public const string Staff = Domain + "-1203";
        /// <summary>
        /// Returned for carol's mail address, and not part of the local domain, as
        /// LinkedAccountsAndTheLocalDomain expects.
        /// </summary>
        public const string CarolMaster = "S-1-5-21-2000000001-2000000002-2000000003-1107";
        public const string Dana = "S-1-5-21-3100000001-3100000002-3100000003-1101";

        [Fact]
        public void NameOrEmailGivesTheSid()
        {
            using (DirectorySettings.Corp())
            {
                string email;
                Assert.Equal(Alice, GetSID(@"CORP\alice"));
                Assert.Equal(Alice, GetSID("alice@corp.local", out email));
                Assert.Equal("Alice.Smith@corp.local", email);
                Assert.Equal(CarolMaster, GetSIDFromEmail("carol@corp.local"));
                Assert.Null(GetSIDFromEmail("smith@corp.local"));
                Assert.Null(GetSID(@"CORP\nobody"));
                Assert.Null(GetSID(@"CORP\nobody", out email));
                // On a miss the out address is an empty string, not null.
                Assert.Equal(string.Empty, email);
            }
        }

        [Fact]
        public void GroupSidsFollowNestedGroups()
        {
            using (DirectorySettings.Corp())
            {
                // The user's own SID is left out, and groups reached through nesting follow the
                // direct one: Sales, then Emea, then Staff.
                Assert.Equal(new[] { Sales, Emea, Staff }, GetAuthorizationGroups(@"CORP\alice"));
                // GetGroupSid puts the user's SID first, followed by the groups found.
                Assert.Equal(new[] { Alice, Sales, Emea, Staff }, GetGroupSid(@"CORP\alice", new List<string> { Staff }));
                // Without the directory only the direct group comes back, with no Emea or Staff.
                Assert.Equal(new[] { Alice, Sales }, GetGroupSidWithoutActiveDirectory(@"CORP\alice"));
            }
            using (DirectorySettings.Local())
            {
                // Under the local settings the account's own SID is followed by one group SID.
                Assert.Equal(new[] { "S-1-5-21-3000000001-3000000002-3000000003-1001", "S-1-5-32-545" }, GetGroupSidWithoutActiveDirectory("localuser"));
            }
        }

        [Fact]
        public void EmailsComeFromMailAndProxyAddresses()
        {
            using (DirectorySettings.Corp())
            {
                // The mail attribute comes first, then the proxy addresses in the order asserted.
                Assert.Equal(new[] { "Alice.Smith@corp.local", "alice.smith@corp.local", "alice@corp.local" }, GetUserEmails(@"CORP\alice"));
                Assert.Equal(new[] { "carol@corp.local" }, GetUserEmailsBySid(CarolMaster));
                // A group without mail gives an empty list; Assert.Empty would throw on null.
                Assert.Empty(GetUserEmailsBySid(Sales));
            }
        }

        [Fact]
        public void AllMailboxesAreTheUsersWithMailAndAlias()
        {
            using (DirectorySettings.Corp())
            {
                // Sorted first, since the job's order is not fixed; the Sales group is not among
                // the results.
                Assert.Equal(new[] { "Alice.Smith@corp.local", "bob@corp.local", "carol@corp.local" }, GetAllNonTrustedMailboxes().OrderBy(m => m));
            }
        }

        [Fact]
        public void SidGivesNames()
        {
            using (DirectorySettings.Corp())
            {
                Assert.Equal("corp.local", GetDomain(Alice));
                // With true, a user with mail gets the primary address in parentheses, while a
                // group without one gets just domain\name.
                Assert.Equal(@"corp.local\alice (Alice.Smith@corp.local)", GetNameFromSid(Alice, true));
                Assert.Equal(@"corp.local\Sales", GetNameFromSid(Sales, true));
                Assert.Equal("Alice Smith", GetDisplayNameFromSid(Alice));
                Assert.Equal("Sales Team", GetDisplayNameFromSid(Sales));
                Assert.Equal(@"corp.local\alice", GetDomainAndUserNameFromSid(Alice));
                // An unknown SID under the known prefix gives an empty string rather than null.
                Assert.Equal(string.Empty, GetDomain(Domain + "-9999"));
            }
        }

        [Fact]
        public void LocalSidGivesTheLocalAccountsName()
        {
            // With false the name comes from the machine's own accounts, so no settings block is
            // needed; an unknown relative part gives an empty string.
            Assert.Equal("localuser", GetNameFromSid("S-1-5-21-3000000001-3000000002-3000000003-1001", false));
            Assert.Equal(string.Empty, GetNameFromSid("S-1-5-21-3000000001-3000000002-3000000003-9999", false));
        }

        [Fact]
        public void DomainsAndNamingContexts()
        {
            using (DirectorySettings.Corp())
            {
                Assert.Equal(new[] { "corp.local", "partner.example" }, GetAllDomains());
                Assert.Equal("corp.local", GetLocalDomain());
                // The short name CORP is mapped to corp.local, while a name that is already
                // qualified comes back as is.
                Assert.Equal("corp.local", EnsureFQDN("CORP"));
                Assert.Equal("corp.local", EnsureFQDN("corp.local"));
                // Both contexts follow from corp.local, one DC= part per label.
                Assert.Equal("DC=corp,DC=local", LoadDefaultNamingContext());
                Assert.Equal("CN=Configuration,DC=corp,DC=local", LoadConfigNamingContext());
            }
        }

        [Fact]
        public void LinkedAccountsAndTheLocalDomain()
        {
            using (DirectorySettings.Corp())
            {
                // A linked mailbox's SID is its master account's here, so the account found by it
                // is not linked.
                string parent;
                Assert.False(IsLinkedChildAccount(@"CORP\carol", out parent));
                Assert.False(IsLinkedChildAccount(@"CORP\alice", out parent));
                // When the account is not linked, the out parent is the name that was passed in.
                Assert.Equal(@"CORP\alice", parent);
                Assert.True(IsUserPartOfLocalDomain(Alice));
                Assert.False(IsUserPartOfLocalDomain(CarolMaster));
            }
            using (DirectorySettings.Gfi())
            {
                string parent;
                Assert.False(IsLinkedChildAccount("dana", out parent));
            }
        }

        [Fact]
        public void AdministratorsOfTheDomainAndOfTheGfiDirectory()
        {
            using (DirectorySettings.Corp())
            {
                // Sorted, since the order the directory returns is not fixed.
                Assert.Equal(new[] { Domain + "-500", Domain + "-512" }, GetAdministratorID().OrderBy(s => s));
            }
            using (DirectorySettings.Gfi())
            {
                Assert.Equal(new[] { Dana }, GetAdministratorID());
            }
        }

        [Fact]
        public void AuthenticationByDirectoryGfiDirectoryAndLocalAccount()
        {
            using (DirectorySettings.Corp())
            {
                // The third argument picks the directory (true) or the local account store
                // (false); under Corp, bob without a domain is accepted.
                Assert.True(IsAuthenticate(@"CORP\alice", "Alice#Pass1", true));
                Assert.True(IsAuthenticate("bob", "Bob#Pass1", true));
                Assert.False(IsAuthenticate(@"CORP\alice", "wrong", true));
                Assert.True(IsAuthenticate("localuser", "Local#User1", false));
                Assert.False(IsAuthenticate("localuser", "wrong", false));
            }
            using (DirectorySettings.Gfi())
            {
                // Under Gfi the mail form of the name is accepted, and a wrong password or an
                // unknown name both give false.
                Assert.True(IsAuthenticate("dana@gfidomain.local", "Dana#Pass1", true));
                Assert.False(IsAuthenticate("dana", "wrong", true));
                Assert.False(IsAuthenticate("nobody", "Dana#Pass1", true));
            }
        }

        [Fact]
        public void ConnectionTests()
        {
            bool gfi;
            // The out flag reports which kind of directory answered: false on port 389, true on
            // 50389.
            Assert.True(IsRemoteADTestSuccessful("localhost", @"CORP\Administrator", "Admin#Pass1", 389, false, out gfi));
            Assert.False(gfi);
            Assert.True(IsRemoteADTestSuccessful("localhost", "gfisvc", "Gfi#Service1", 50389, false, out gfi));
            Assert.True(gfi);
            Assert.False(IsRemoteADTestSuccessful("localhost", @"CORP\Administrator", "wrong", 389, false, out gfi));
            Assert.False(IsRemoteADTestSuccessful("127.0.0.1", @"CORP\Administrator", "Admin#Pass1", 389, false, out gfi));
            Assert.True(IsGfiDirectoryTestSuccessful("localhost", "gfisvc", "Gfi#Service1", 50389, false, out gfi));
            // The Gfi test refuses an account that is only valid on the plain directory.
            Assert.False(IsGfiDirectoryTestSuccessful("localhost", @"CORP\Administrator", "Admin#Pass1", 389, false, out gfi));
        }

        [Fact]
        public void GetADItemsSelectsByFilterClassAndProperties()
        {
            using (DirectorySettings.Corp())
            {
                // Single requires exactly one user in Sales; with all properties selected, the
                // SID, domain and classes come back too.
                ADItem alice = GetADItems(new FilterLogic(ADFilters.MemberOf, "CN=Sales,CN=Users,DC=corp,DC=local"), new ObjectClassLogic(ObjectClassType.User),
                    new SelectPopertiesCollection(SelectProperties.All)).Single();
                Assert.Equal(Alice, alice.SID);
                Assert.Equal("alice", alice.sAMAccountName);
                Assert.Equal("corp.local", alice.Domain);
                Assert.Equal("Alice Smith", alice.DisplayName);
                Assert.Equal(new[] { ObjectClassType.Person, ObjectClassType.User }, alice.ObjectClasses.ToArray());

                // Only the common name is selected, so SID stays null while sAMAccountName is
                // still filled.
                ADItem sales = GetADItems(new FilterLogic(ADFilters.SID, Sales), null, new SelectPopertiesCollection(SelectProperties.CommonName)).Single();
                Assert.Equal("Sales", sales.sAMAccountName);
                Assert.Null(sales.SID);
            }
        }
    }
}
