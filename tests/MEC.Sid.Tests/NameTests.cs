/*
 * Covers how GetSId splits account names, and how ADItem derives its Domain and RawSID from the
 * strings set on it.
 */
using Xunit;

namespace MEC.Sid.Tests
{
    public class NameTests
    {
        /// <summary>
        /// The backslash form puts the domain before the name and the UPN form puts it after '@'. A
        /// bare name gives an empty domain, not null.
        /// </summary>
        [Theory]
        [InlineData(@"CORP\alice", "alice", "CORP")]
        [InlineData("alice@corp.local", "alice", "corp.local")]
        [InlineData("alice", "alice", "")]
        public void ParseUsernameDomainSplitsEitherForm(string input, string user, string domain)
        {
            string parsedUser, parsedDomain;
            GetSId.ParseUsernameDomain(input, out parsedUser, out parsedDomain);
            Assert.Equal(user, parsedUser);
            Assert.Equal(domain, parsedDomain);
        }

        [Fact]
        public void DomainComesFromTheDomainComponents()
        {
            // Only the DC components are used, joined with dots in order. The CN and OU parts are
            // dropped.
            Assert.Equal("corp.example.com", new ADItem { DistinguishedName = "CN=Ann,OU=Staff,DC=corp,DC=example,DC=com" }.Domain);
            Assert.Equal("corp.local", new ADItem { DistinguishedName = "CN=DC01,OU=Domain Controllers,DC=corp,DC=local" }.Domain);
            // A DN with no DC components gives an empty string.
            Assert.Equal(string.Empty, new ADItem { DistinguishedName = " " }.Domain);
        }

        [Fact]
        public void RawSIDIsEmptyWithoutASid()
        {
            // An empty SID gives an empty RawSID instead of an error. A real SID is escaped byte
            // by byte, as GetRawSID does.
            Assert.Equal(string.Empty, new ADItem { SID = "" }.RawSID);
            Assert.Equal(@"\01\01\00\00\00\00\00\05\12\00\00\00", new ADItem { SID = "S-1-5-18" }.RawSID);
        }
    }
}
