/*
 * Checks the limits and lookups the directory jobs rest on, each inside a DirectorySettings.Corp
 * block. It reuses the SIDs of DirectoryJobTests through using static. The cases are a registry
 * cap on groups found, groups that contain each other, the parent search past that cap, the domain
 * picked from a user name, GetADItems' record limit, and the one-minute reload of ADSettings.xml.
 * The shared "Directory" collection keeps these tests from running alongside the job tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;
using static MEC.Sid.GetSId;
using static MEC.Sid.Tests.DirectoryJobTests;

namespace MEC.Sid.Tests
{
    /// <summary>
    /// The rules the directory jobs rest on.
    /// </summary>
    [Collection("Directory")]
    public class DirectoryRuleTests
    {
        /// <summary>
        /// Written in the 32-bit registry view; its parent key is deleted in the finally block, so
        /// the cap ends with the test.
        /// </summary>
        private const string SuiteConfig = @"SOFTWARE\LANDETRO\MailSecurityTests\Config";

        [Fact]
        public void MaxGroupCountLimitsTheGroupsFound()
        {
            using (DirectorySettings.Corp())
            {
                try
                {
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(SuiteConfig))
                    {
                        key.SetValue("MaxGroupCount", 2, RegistryValueKind.DWord);
                    }
                    // With the cap at 2, Staff, the third group in nesting order, is cut off.
                    Assert.Equal(new[] { Sales, Emea }, GetAuthorizationGroups(@"CORP\alice"));
                    // An explicit maximumCount below the registry cap wins, leaving just Sales.
                    Assert.Equal(new[] { Sales }, GetAuthorizationGroups(@"CORP\alice", maximumCount: 1));
                    // The parent search goes past the limit, and each group it adds is searched in turn.
                    Assert.Equal(new[] { Alice, Sales, Emea, Staff }, GetGroupSid(@"CORP\alice", new List<string> { Emea, Staff }));
                }
                finally
                {
                    // false keeps DeleteSubKeyTree from throwing when the key was never made.
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKeyTree(@"SOFTWARE\LANDETRO\MailSecurityTests", false);
                }
            }
        }

        [Fact]
        public void NestedGroupsThatContainEachOtherAreFollowedOnce()
        {
            using (DirectorySettings.Corp())
            {
                // bob's two groups contain each other, yet each appears once and the search ends.
                Assert.Equal(new[] { Domain + "-1204", Domain + "-1205" }, GetAuthorizationGroups(@"CORP\bob"));
            }
        }

        [Fact]
        public void ParentSearchFindsAListedGroupBeyondTheGroupLimit()
        {
            using (DirectorySettings.Corp())
            {
                // No registry cap here; the explicit limit of 2 alone keeps Staff out.
                List<string> found = GetAuthorizationGroups(sidToSearch: Alice, maximumCount: 2);
                Assert.DoesNotContain(Staff, found);

                List<string> groupList = new List<string> { Staff };
                // The same user with Staff listed still gets Staff, as the parent search goes past
                // the limit.
                string[] sids = GetGroupSid(@"CORP\alice", groupList);
                Assert.Contains(Staff, sids);
            }
        }

        [Fact]
        public void UsernameDomainPicksTheDomainToSearch()
        {
            // With directDC false the domain comes from the user name: CORP and corp.local
            // resolve, while PARTNER finds nothing for the same account.
            using (DirectorySettings.Corp(directDC: false))
            {
                Assert.Equal(Alice, GetSID(@"CORP\alice"));
                Assert.Equal(Alice, GetSID("alice@corp.local"));
                Assert.Null(GetSID(@"PARTNER\alice"));
                Assert.Equal("corp.local", GetLocalDomain());
            }
        }

        [Fact]
        public void RecordLimitCapsTheResults()
        {
            using (DirectorySettings.Corp())
            {
                SelectPopertiesCollection sid = new SelectPopertiesCollection(SelectProperties.SID);
                // With no filter, a limit of 2 returns two users, while -1 removes the limit and
                // all five come back.
                Assert.Equal(2, GetADItems(null, new ObjectClassLogic(ObjectClassType.User), sid, 2).Count);
                Assert.Equal(5, GetADItems(null, new ObjectClassLogic(ObjectClassType.User), sid, -1).Count);
            }
        }

        [Fact]
        public void SettingsAreReadAgainOnlyAfterAMinute()
        {
            using (DirectorySettings settings = DirectorySettings.Corp())
            {
                Assert.Equal(Alice, GetSID(@"CORP\alice"));
                string file = Path.Combine(settings.Folder, "Data", "ADSettings.xml");
                File.WriteAllText(file, Stubs.ProductSetup.DirectorySettingsXml("localhost", 389, @"CORP\Administrator", "wrong", false, true));
                // A newer file with a bad password and a timestamp a minute ahead.
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));

                // Still found, since the settings are not read again within the minute.
                Assert.Equal(Alice, GetSID(@"CORP\alice"));
                // Moving the last check a minute back makes the next call reload the file, so the
                // bad password makes the lookup fail with null.
                DirectorySettings.Set("lastCheckedXMLStamp", DateTime.Now.AddMinutes(-1));
                Assert.Null(GetSID(@"CORP\alice"));
            }
        }
    }
}
