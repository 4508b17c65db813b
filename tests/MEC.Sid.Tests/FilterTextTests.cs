/*
 * Checks the exact LDAP filter text that GetRawSID, FilterLogic and ObjectClassLogic build, by
 * comparing their output with literal strings. Most cases need no directory. The username case
 * runs inside DirectorySettings scopes, because the attribute it writes depends on which directory
 * the library is set to.
 */
using System.Collections.Generic;
using Xunit;
using static MEC.Sid.GetSId;

namespace MEC.Sid.Tests
{
    /// <summary>
    /// The LDAP filter text that FilterLogic and ObjectClassLogic write for GetADItems.
    /// </summary>
    public class FilterTextTests
    {
        private const string AdminSid = "S-1-5-21-100-200-300-500";
        /// <summary>
        /// The binary form of AdminSid, written as LDAP filter escapes. Every byte is a backslash
        /// followed by two uppercase hex digits, so the SID can be matched against objectSid.
        /// </summary>
        private const string AdminRawSid = @"\01\05\00\00\00\00\00\05\15\00\00\00\64\00\00\00\C8\00\00\00\2C\01\00\00\F4\01\00\00";

        [Fact]
        public void GetRawSIDWritesTwoHexDigitsPerByte()
        {
            Assert.Equal(AdminRawSid, GetRawSID(AdminSid));
        }

        [Fact]
        public void OperatorsJoinTheConditions()
        {
            // A single condition is still wrapped in an And group. With Or, each key/value pair
            // becomes its own parenthesised term, and both SID attributes get the same raw bytes.
            Assert.Equal("(&(objectSid=" + AdminRawSid + "))", new FilterLogic(ADFilters.SID, AdminSid).ToString());
            Assert.Equal("(|(objectSid=" + AdminRawSid + ")(msExchMasterAccountSid=" + AdminRawSid + "))",
                new FilterLogic(ADOperator.Or, new KeyValuePair<ADFilters, string>(ADFilters.SID, AdminSid), new KeyValuePair<ADFilters, string>(ADFilters.MasterAccountSID, AdminSid)).ToString());
            // Nested FilterLogic objects are written inside the outer operator. Values are
            // escaped, so the asterisk in the memberof DN becomes \2a and does not act as a
            // wildcard.
            Assert.Equal("(|(&(mailnickname=*))(&(memberof=CN=A\\2aB)))",
                new FilterLogic(ADOperator.Or, new FilterLogic(ADFilters.MailNickname, "*"), new FilterLogic(ADFilters.MemberOf, "CN=A*B")).ToString());
            // The backslash already in the DN is escaped again as \5c, and the parentheses become
            // \28 and \29.
            Assert.Equal("(&(distinguishedName=CN=Smith\\5c, Ann \\28Sales\\29,DC=corp))", new FilterLogic(ADFilters.DN, "CN=Smith\\, Ann (Sales),DC=corp").ToString());
        }

        [Fact]
        public void EmailMatchesMailOrAProxyAddressEndingInIt()
        {
            // An email matches either mail or any proxyAddresses entry ending in ":" plus the
            // address, whatever its prefix. The parentheses in the address are escaped in both
            // terms.
            Assert.Equal("(&(|(mail=ann\\28x\\29@corp.local)(proxyAddresses=*:ann\\28x\\29@corp.local)))", new FilterLogic(ADFilters.Email, "ann(x)@corp.local").ToString());
        }

        [Fact]
        public void WildcardEmailKeepsItsAsterisksAndEscapesTheRest()
        {
            // A value starting with an asterisk is used as-is in the proxyAddresses term, with no
            // extra "*:" prefix. Its asterisks stay wildcards, while the other special characters
            // are still escaped.
            Assert.Equal("(&(|(mail=*@corp\\28x\\29)(proxyAddresses=*@corp\\28x\\29)))", new FilterLogic(ADFilters.Email, "*@corp(x)").ToString());
        }

        [Fact]
        public void UsernameIsEscapedAndMatchesTheDirectoryKind()
        {
            // With the local directory the username goes to sAMAccountName; under Gfi() settings
            // it goes to cn.
            using (DirectorySettings.Local())
            {
                Assert.Equal("(&(sAMAccountName=a\\2ab\\5cc))", new FilterLogic(ADFilters.Username, "a*b\\c").ToString());
            }
            using (DirectorySettings.Gfi())
            {
                Assert.Equal("(&(cn=dana))", new FilterLogic(ADFilters.Username, "dana").ToString());
            }
        }

        [Fact]
        public void FiltersWithoutValuesWriteNothing()
        {
            // A FilterLogic with no conditions, or with a null value, writes an empty string
            // rather than an empty "(&)" group.
            Assert.Equal(string.Empty, new FilterLogic().ToString());
            Assert.Equal(string.Empty, new FilterLogic(ADFilters.Email, null).ToString());
        }

        [Fact]
        public void ObjectClassesAreWrappedAndJoined()
        {
            // A single object class with no operator still gets an outer pair of parentheses, but
            // no operator sign.
            Assert.Equal("((objectclass=user))", new ObjectClassLogic(ObjectClassType.User).ToString());
            Assert.Equal("(|(objectclass=group)(objectclass=person))", new ObjectClassLogic(ADOperator.Or, ObjectClassType.Group, ObjectClassType.Person).ToString());
            // ObjectClassType.Null adds no term of its own, so the And group holds only the nested
            // Or group.
            ObjectClassLogic nested = new ObjectClassLogic(ADOperator.And, ObjectClassType.Null);
            nested.SubObjectClassLogics.Add(new ObjectClassLogic(ADOperator.Or, ObjectClassType.User, ObjectClassType.Group));
            Assert.Equal("(&(|(objectclass=user)(objectclass=group)))", nested.ToString());
        }
    }
}
