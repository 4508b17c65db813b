/*
 * Drives the users management window through the Switchboard on the shared UI thread. Each test
 * opens the Switchboard, clicks its ACL button, and finds the users management and lookup windows
 * in Application.OpenForms. It reads the lookup's private grid and search box by reflection. Every
 * control access goes through ui.Run, so it happens on the thread that owns the windows. Results
 * of a search or submit are polled with WaitFor before any assert.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// The users management window and the user lookup it opens.
    /// </summary>
    [Collection("Switchboard")]
    public class UsersTests
    {
        /// <summary>
        /// GetField returns null for a name the type lacks, so a wrong name fails here with a
        /// NullReferenceException rather than returning a default.
        /// </summary>
        private static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// A double click on a row, which checks or unchecks it.
        /// </summary>
        private static void DoubleClick(UserLookupForm lookup, int row)
        {
            // Calls the lookup's private cell handler with a null sender and column 0, so a row
            // toggles without a mouse event; it touches the grid, so callers run it inside ui.Run.
            typeof(UserLookupForm).GetMethod("UserSelectionState", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(lookup, new object[] { null, new DataGridViewCellEventArgs(0, row) });
        }

        /// <summary>
        /// Convert.ToString turns a null or DBNull cell into an empty string, which is how the
        /// empty alias of a group appears as "" in the asserts below.
        /// </summary>
        private static string[] Rows(DataGridView grid, string column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
        }

        [Fact]
        public void CheckedUsersOfTheLookupAreAddedToUsersManagement()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // No wait, since ACL opens a window and starts no save, so the wait Click does
                // after Apply would not end.
                Switchboard.Click(ui, form, form.btnACL, wait: false);
                UsersManagementForm users = ui.Run(() => Application.OpenForms.OfType<UsersManagementForm>().Single());
                // The close must be refused while the users window is open: the assert expects the
                // form undisposed and both buttons disabled.
                ui.Run(() => form.Close());
                Assert.False(ui.Run(() => form.IsDisposed || form.btnOK.Enabled || form.btnACL.Enabled));

                ui.Run(() => users.btnAdd.PerformClick());
                UserLookupForm lookup = ui.Run(() => Application.OpenForms.OfType<UserLookupForm>().Single());
                DataGridView grid = Field<DataGridView>(lookup, "dataGridUsers");
                ui.Run(() =>
                {
                    Field<TextBox>(lookup, "txtBoxUser").Text = "a";
                    lookup.btnCheck.PerformClick();
                });
                // The search runs in the background; the button enabled again with at least one
                // row marks its end.
                ui.WaitFor(() => lookup.btnCheck.Enabled && grid.Rows.Count > 0);
                Assert.Equal(new[] { "Administrator", "Alice Smith", "Bob Jones", "Carol White", "Sales Team", "All Staff" }, ui.Run(() => Rows(grid, "displayNameCol")));
                Assert.Equal(new[] { "no alias", "alice", "bob", "carol", "", "staff" }, ui.Run(() => Rows(grid, "aliasCol")));
                // The contact without a SID is left out; each row keeps its place in the search.
                Assert.Equal(new[] { "0", "1", "2", "3", "5", "6" }, ui.Run(() => Rows(grid, "indexCol")));

                ui.Run(() =>
                {
                    // Grid row 4 holds search place "5" (Sales Team), so the rows picked are Alice
                    // Smith and Sales Team.
                    DoubleClick(lookup, 1);
                    DoubleClick(lookup, 4);
                    lookup.btnSubmit.PerformClick();
                });
                // Waiting also for every selectedCol back to "0" makes sure the lookup has cleared
                // its checks after the submit.
                ui.WaitFor(() => users.listUsers.Items.Count == 2 && Rows(grid, "selectedCol").All(v => v == "0"));
                // The second column is the domain account, not the grid's alias: Sales Team had an
                // empty alias yet shows CORP\Sales.
                Assert.Equal(new[] { "Alice Smith", "CORP\\alice", "Sales Team", "CORP\\Sales" },
                    ui.Run(() => users.listUsers.Items.Cast<ListViewItem>().SelectMany(i => new[] { i.Text, i.SubItems[1].Text }).ToArray()));

                // Each window handed back re-enables its opener: Cancel gives back Add, and Close
                // gives back the Switchboard's buttons, which then lets it close.
                ui.Run(() => lookup.btnCancel.PerformClick());
                Assert.True(ui.Run(() => users.btnAdd.Enabled));
                ui.Run(() => users.btnClose.PerformClick());
                Assert.True(ui.Run(() => form.btnOK.Enabled && form.btnACL.Enabled));
                ui.Run(() => form.Close());
                Assert.True(ui.Run(() => form.IsDisposed));
            }
        }

        [Fact]
        public void AnEmptySearchShowsNothingAndSmtpModeListsEmailAddresses()
        {
            Product.Install();
            using (RegistryKey config = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\MailSecurity\Antispam\Config", true))
            {
                // Set before the window opens, so the users window reads "Ado" and the test
                // expects SmtpMode.
                config.SetValue("usermode", "Ado");
            }
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                Switchboard.Click(ui, form, form.btnACL, wait: false);
                UsersManagementForm users = ui.Run(() => Application.OpenForms.OfType<UsersManagementForm>().Single());
                Assert.True(users.SmtpMode);
                ui.Run(() => users.btnAdd.PerformClick());
                UserLookupForm lookup = ui.Run(() => Application.OpenForms.OfType<UserLookupForm>().Single());
                DataGridView grid = Field<DataGridView>(lookup, "dataGridUsers");
                TextBox search = Field<TextBox>(lookup, "txtBoxUser");

                ui.Run(() =>
                {
                    search.Text = "bob";
                    lookup.btnCheck.PerformClick();
                });
                ui.WaitFor(() => lookup.btnCheck.Enabled && grid.Rows.Count == 1);
                ui.Run(() =>
                {
                    DoubleClick(lookup, 0);
                    lookup.btnSubmit.PerformClick();
                });
                ui.WaitFor(() => users.listUsers.Items.Count == 1);
                // In SMTP mode the second column holds the mail address in place of the domain
                // account.
                Assert.Equal("bob@corp.local", ui.Run(() => users.listUsers.Items[0].SubItems[1].Text));

                ui.Run(() =>
                {
                    search.Text = string.Empty;
                    lookup.btnCheck.PerformClick();
                });
                // With no results there are no rows to wait for, so only the button is awaited;
                // the earlier row for bob must be gone too.
                ui.WaitFor(() => lookup.btnCheck.Enabled);
                Assert.Equal(0, ui.Run(() => grid.Rows.Count));
            }
        }
    }
}
