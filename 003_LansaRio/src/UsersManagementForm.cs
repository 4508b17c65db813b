/*
 * Shows a list of users and groups that a lookup window fills, one row per SID. Each row has a
 * display name column and a second column holding either the account or the e-mail address. Add
 * opens the lookup and disables itself, and closing the window re-enables the calling
 * Switchboard's close and ACL controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MEC.Configuration.Base;
using LansaRio.Properties;

namespace LansaRio
{
    /// <summary>
    /// Class: UsersManagementForm
    /// Description: Lists the users and groups chosen in the user lookup. While it is open the
    /// Switchboard cannot close and its buttons stay disabled; closing gives them back.
    /// </summary>
    public class UsersManagementForm : Form
    {
        public UsersManagementForm(SwitchBoardForm caller, Helpers hlp)
        {
            InitializeComponent();
            // The caller is kept so that FormClosed can hand control back to it.
            this.caller = caller;
        }

        /// <summary>
        /// In SMTP mode users are known by their e-mail address, otherwise by their account.
        /// </summary>
        internal bool SmtpMode
        {
            get { return smtpMode; }
            set
            {
                smtpMode = value;
                // Only the header changes; rows already listed keep the text they were added with,
                // so the mode must be set before rows arrive for the two to agree.
                listUsers.Columns[1].Text = value ? Resources.RES_EmailCol : "Account";
            }
        }

        internal void BtnAddState(bool state)
        {
            btnAdd.Enabled = state;
        }

        /// <summary>
        /// Lists the users and groups not yet listed; called from the lookup's worker thread.
        /// </summary>
        internal void AddSelectedUsers(List<SidInfo> selectedUsers)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the worker thread until the rows have been added on the UI thread.
                Invoke((MethodInvoker)delegate { AddSelectedUsers(selectedUsers); });
                return;
            }
            foreach (SidInfo user in selectedUsers)
            {
                // Rows are keyed by SID, so a SID that is already listed, or repeated within the
                // same batch, is added only once.
                if (!listUsers.Items.ContainsKey(user.Sid))
                {
                    ListViewItem item = listUsers.Items.Add(user.Sid, user.DisplayName, string.Empty);
                    item.SubItems.Add(SmtpMode ? user.Email : user.Username);
                    Trace.WriteLine(string.Format("User added to users management: [{0}]", user.Sid), CATEGORY);
                }
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // Nothing in this form turns Add back on; it stays disabled until a BtnAddState(true)
            // call comes from outside.
            BtnAddState(false);
            new UserLookupForm(this).Show(this);
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void UsersManagementForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs however the window closes, whether by the button or otherwise.
            caller.EnableFormClose = true;
            caller.EnableACLBtn = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            listUsers = new ListView();
            btnAdd = new Button();
            btnClose = new Button();
            SuspendLayout();

            // listUsers
            listUsers.Columns.Add(Resources.RES_DisplayNameCol, 200);
            listUsers.Columns.Add("Account", 220);
            listUsers.FullRowSelect = true;
            listUsers.Location = new Point(12, 12);
            listUsers.Name = "listUsers";
            listUsers.Size = new Size(436, 220);
            listUsers.View = View.Details;

            // btnAdd
            btnAdd.Location = new Point(12, 242);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(90, 23);
            btnAdd.Text = "&Add...";
            btnAdd.Click += new EventHandler(BtnAdd_Click);

            // btnClose
            btnClose.Location = new Point(373, 242);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.Text = "&Close";
            btnClose.Click += new EventHandler(BtnClose_Click);

            // UsersManagementForm
            ClientSize = new Size(460, 277);
            Controls.Add(listUsers);
            Controls.Add(btnAdd);
            Controls.Add(btnClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Resources.LansaRio;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UsersManagementForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Resources.MSG_Caption_LansaRio;
            FormClosed += new FormClosedEventHandler(UsersManagementForm_FormClosed);
            ResumeLayout(false);
        }

        private const string CATEGORY = "Switchboard";
        private readonly SwitchBoardForm caller;
        private bool smtpMode;
        private IContainer components = null;
        internal ListView listUsers;
        internal Button btnAdd;
        internal Button btnClose;
    }
}
