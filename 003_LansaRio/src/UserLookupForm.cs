/*
 * Searches for users and groups by name through a remote helper object, lists the results in a
 * grid with check boxes, and passes the checked entries to the calling management form. A search
 * disables the inputs, and a background worker fills sidList; its completion posts Bind to the UI
 * thread, which builds a DataTable and re-enables the controls. Submit runs a second worker that
 * maps each checked row back to sidList through its Index column. Its completion starts a third
 * worker that hands the list to the caller, and it reruns the first worker with false so the grid
 * is rebound without a new search. Closing re-enables the caller's add button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using MEC;
using MEC.Configuration.Base;
using MEC.RemotingActivator;
using LansaRio.Properties;
using System.Diagnostics;

using GFI.Common.Win.Localization;
using System.Management.Automation;
namespace LansaRio
{
    /// <summary>
    /// Class: UserLookupForm
    /// Description: Allows for user lookups against domains/computer under AD or WG
    /// </summary>
    public class UserLookupForm : Form
    {
        /// <summary>
        /// The culture is applied before InitializeComponent reads the form's resources; Submit
        /// stays disabled until Bind has run after a search.
        /// </summary>
        public UserLookupForm(UsersManagementForm caller)
        {
            LocalizationProvider lp = new LocalizationProvider();
            lp.ApplyCulture("MailEssentials", "en-EN", LocalizationOrder.SwitchboardMain);

            InitializeComponent();
            this.caller = caller;
            btnSubmit.Enabled = false;
        }

        // used for designer
        public UserLookupForm()
        {
            LocalizationProvider lp = new LocalizationProvider();
            lp.ApplyCulture("MailEssentials", "en-EN", LocalizationOrder.SwitchboardMain);
            InitializeComponent();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void UserLookupForm_Load(object sender, EventArgs e)
        {
            try
            {
                Icon = global::LansaRio.Properties.Resources.LansaRio;

                // Any failure here is only traced, which leaves serverClass null; later searches
                // then fail inside Worker_DoWork and are traced there.
                activator = new RemotingActivator();
                serverClass = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));
                
                isActiveDirectory = serverClass.GetUserManagementObject().UsingActiveDirectory;

                // Automatic columns are turned off so that only the designer columns appear, and
                // each DataPropertyName must match a column name created in Bind; the table's
                // IsGroup and Username columns have no grid column.
                dataGridUsers.AutoGenerateColumns = false;
                dataGridUsers.Columns["displayNameCol"].HeaderText = global::LansaRio.Properties.Resources.RES_DisplayNameCol;
                dataGridUsers.Columns["emailCol"].HeaderText = global::LansaRio.Properties.Resources.RES_EmailCol;
                dataGridUsers.Columns["aliasCol"].HeaderText = global::LansaRio.Properties.Resources.RES_AliasCol;

                dataGridUsers.Columns["sidCol"].DataPropertyName = "SID";
                dataGridUsers.Columns["selectedCol"].DataPropertyName = "Selected";
                dataGridUsers.Columns["iconCol"].DataPropertyName = "Icon";
                dataGridUsers.Columns["displayNameCol"].DataPropertyName = "DisplayName";
                dataGridUsers.Columns["emailCol"].DataPropertyName = "Email";
                dataGridUsers.Columns["aliasCol"].DataPropertyName = "Alias";
                dataGridUsers.Columns["indexCol"].DataPropertyName = "Index";

                txtBoxUser.Focus();
                Trace.WriteLine(string.Format("User Lookup Form loaded"), CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst loading User Lookup Form {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// The header row has RowIndex -1 and is ignored. The stored 0 or 1 is read as a boolean
        /// and its inverse is written back, and the row selection mirrors the check state.
        /// </summary>
        private void UserSelectionState(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1)
            {
                bool state = Convert.ToBoolean(dataGridUsers.Rows[e.RowIndex].Cells["selectedCol"].Value);

                dataGridUsers.Rows[e.RowIndex].Cells["selectedCol"].Value = !state;
                dataGridUsers.Rows[e.RowIndex].Selected = !state;
                dataGridUsers.Columns["selectedCol"].Selected = true;
            }
        }

        private void BtnSubmit_Click(object sender, EventArgs e)
        {
            if (!workerSelectUsers.IsBusy)
            {
                workerSelectUsers.RunWorkerAsync();
            }

            dataGridUsers.Focus();
        }

        /// <summary>
        /// The cell change is posted with BeginInvoke because setting CurrentCell inside the
        /// row-enter event would be a reentrant call. usersLoaded keeps this from firing while the
        /// grid is being rebound.
        /// </summary>
        private void DataGridUsers_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1 && usersLoaded)
            {
                dataGridUsers.BeginInvoke((MethodInvoker)delegate
                {
                    CellDelegate(e.RowIndex);
                });
            }
        }

        /// <summary>
        /// Putting the check box cell into edit mode lets a single click or the space bar toggle
        /// it.
        /// </summary>
        private void CellDelegate(int rowIndex)
        {
            dataGridUsers.CurrentCell = dataGridUsers.Rows[rowIndex].Cells["selectedCol"];
            dataGridUsers.BeginEdit(true);
        }

        private void BtnCheck_Click(object sender, EventArgs e)
        {   
            // The grid and both lists are cleared before the search, so a failed search leaves an
            // empty grid instead of stale rows.
            dataGridUsers.DataSource = null;
            sidList = null;
            selectedSidList = null;

            //disable other maind form controls
            btnSubmit.Enabled = false;
            btnCheck.Enabled = false;
            txtBoxUser.Enabled = false;

            if (!worker.IsBusy)
            {
                // true asks Worker_DoWork to run a new search; false, passed after a submission,
                // only rebinds the existing sidList.
                worker.RunWorkerAsync(true);
            }
        }
        
        /// <summary>
        /// Execute user lookup search
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // usersLoaded is cleared before the search so that RowEnter is ignored until Bind
                // finishes; a search exception leaves sidList null, and Bind then shows an empty
                // grid.
                bool runSearch = (bool)e.Argument;

                if (runSearch)
                {
                    usersLoaded = false;
                    sidList = serverClass.SearchByName(txtBoxUser.Text);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst launching search for users {0}", ex.Message), CATEGORY);
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                BindInvoke();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst launching search for users at work completed {0}", ex.Message), CATEGORY);
            }
        }

        private void BindInvoke()
        {
            try
            {
                // Bind is posted to the form's message queue; BeginInvoke throws if the form has
                // no window handle, and that exception is traced here.
                this.BeginInvoke((MethodInvoker)delegate
                {
                    Bind();
                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: Error during BindInvoke exception: " + ex.ToString(), CATEGORY);
            }
        }

        /// <summary>
        /// Bind retrieved data to each of the datagrid controls
        /// </summary>
        private void Bind()
        {
            Image icon = Resources.User;

            dataGridUsers.ColumnHeadersVisible = true;

            DataTable usersTable = null;
            if (sidList != null && sidList.Count > 0)
            {
                usersTable = new DataTable();
                usersTable.Columns.Add("SID", typeof(System.String));
                usersTable.Columns.Add("DisplayName", typeof(System.String));
                usersTable.Columns.Add("IsGroup", typeof(System.Boolean));
                usersTable.Columns.Add("Icon", typeof(System.Drawing.Image));
                usersTable.Columns.Add("Email", typeof(System.String));
                usersTable.Columns.Add("Alias", typeof(System.String));
                usersTable.Columns.Add("Username", typeof(System.String));
                usersTable.Columns.Add("Selected", typeof(System.Int32));
                usersTable.Columns.Add("Index", typeof(System.Int32));

                SidInfo sidInfo;

                // Entries with a null Sid are skipped, but Index keeps the position in sidList.
                // Example: for three entries whose middle Sid is null, the rows get Index 0 and 2,
                // so a checked row still maps back to the right entry.
                for (int i = 0; i < sidList.Count; i++)
                {
                    sidInfo = sidList[i];
                    if (sidInfo.Sid != null)
                    {
                        if (sidInfo.IsGroup) { icon = Resources.Group; }
                        else { icon = Resources.User; }

                        string aliasName = string.Empty;

                        // Users with no alias show the RES_NoAlias text, while groups keep their
                        // alias as given, even when it is empty.
                        if (string.IsNullOrEmpty(sidInfo.Alias) && !sidInfo.IsGroup)
                        {
                            aliasName = Resources.RES_NoAlias;
                        }
                        else
                        {
                            aliasName = sidInfo.Alias;
                        }

                        // Selected starts at 0 for every row, so each new binding shows all rows
                        // unchecked.
                        usersTable.Rows.Add(sidInfo.Sid, sidList[i].DisplayName, sidInfo.IsGroup, icon, sidInfo.Email, aliasName, sidInfo.Username, 0, i);
                    }
                }
            }

            dataGridUsers.DataSource = usersTable;

            // The buttons and text box follow the form's own Enabled state rather than being
            // forced on.
            btnCheck.Enabled = this.Enabled;
            btnSubmit.Enabled = this.Enabled;
            txtBoxUser.Enabled = this.Enabled;

            usersLoaded = true;
        }

        private void UserLookupForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            //stop bg worker is it is still queried
            if (worker.IsBusy) { worker.CancelAsync(); }
            caller.BtnAddState(true);
        }
        #region Misc
        /// <summary>
        /// background process for submitting users to main switchboard instance. If this function is ran through normal thread, form background process complete input box screws up.
        /// </summary>
        private void WorkerSubmitUsers_DoWork(object sender, DoWorkEventArgs e)
        {
            // The caller receives the same list instance that WorkerSelectUsers_DoWork built.
            caller.AddSelectedUsers(selectedSidList);
        }

        private void WorkerSubmitUsers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                workerSubmitUsers.Dispose();
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Check if used have been selected
        /// </summary>
        private void WorkerSelectUsers_DoWork(object sender, DoWorkEventArgs e)
        {
            // rebuildDataGrids becomes true only if at least one row is checked, and that flag is
            // what the completion handler uses to decide whether to submit.
            selectedSidList = new List<SidInfo>();
            rebuildDataGrids = false;

            foreach (DataGridViewRow row in dataGridUsers.Rows)
            {
                int selected = (int)row.Cells["selectedCol"].Value;

                //check if user has been selected
                if (selected == 1)
                {
                    // The Index column, not the row position, selects the sidList entry. Example:
                    // a checked row with Index 2 adds sidList[2].
                    int index = (int)row.Cells["indexCol"].Value;
                    selectedSidList.Add(sidList[index]);
                    rebuildDataGrids = true;
                    Trace.WriteLine(string.Format("Added SID: [{0}]for submission", sidList[index].Sid), CATEGORY);
                }
            }
        }

        /// <summary>
        /// selecting user(s) completed re-populate list again inluding any exisitng users removed/modied in datagrids
        /// </summary>
        private void WorkerSelectUsers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Nothing is submitted when no row was checked. After a submission the grid is rebound
            // from the same sidList without a new search, which resets every row to unchecked. The
            // rebind runs alongside the submission rather than after it; while a search runs, the
            // search rebinds the grid itself.
            if (rebuildDataGrids && !workerSubmitUsers.IsBusy)
            {
                workerSubmitUsers.RunWorkerAsync();
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync(false);
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every event handler. The check column uses 1 and 0 as its
        /// true and false values to match the Int32 Selected column, and the column headers stay
        /// hidden until Bind shows them.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UserLookupForm));
            DataGridViewCellStyle alternatingRowStyle = new DataGridViewCellStyle();
            btnCancel = new Button();
            groupBox = new GroupBox();
            btnCheck = new Button();
            txtBoxUser = new TextBox();
            dataGridUsers = new DataGridView();
            lblDescription = new Label();
            pictureBox5 = new PictureBox();
            lblTitle = new Label();
            groupBox10 = new GroupBox();
            btnSubmit = new Button();
            worker = new BackgroundWorker();
            workerSubmitUsers = new BackgroundWorker();
            workerSelectUsers = new BackgroundWorker();
            sidCol = new DataGridViewTextBoxColumn();
            indexCol = new DataGridViewTextBoxColumn();
            selectedCol = new DataGridViewCheckBoxColumn();
            iconCol = new DataGridViewImageColumn();
            displayNameCol = new DataGridViewTextBoxColumn();
            emailCol = new DataGridViewTextBoxColumn();
            aliasCol = new DataGridViewTextBoxColumn();
            groupBox.SuspendLayout();
            ((ISupportInitialize)dataGridUsers).BeginInit();
            ((ISupportInitialize)pictureBox5).BeginInit();
            SuspendLayout();

            // btnCancel
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(BtnCancel_Click);

            // groupBox
            resources.ApplyResources(groupBox, "groupBox");
            groupBox.Controls.Add(btnCheck);
            groupBox.Controls.Add(txtBoxUser);
            groupBox.Controls.Add(dataGridUsers);
            groupBox.Controls.Add(lblDescription);
            groupBox.Name = "groupBox";
            groupBox.TabStop = false;

            // btnCheck
            resources.ApplyResources(btnCheck, "btnCheck");
            btnCheck.Name = "btnCheck";
            btnCheck.UseVisualStyleBackColor = true;
            btnCheck.Click += new EventHandler(BtnCheck_Click);

            // txtBoxUser
            resources.ApplyResources(txtBoxUser, "txtBoxUser");
            txtBoxUser.Name = "txtBoxUser";

            // dataGridUsers
            dataGridUsers.AllowUserToAddRows = false;
            dataGridUsers.AllowUserToDeleteRows = false;
            dataGridUsers.AllowUserToResizeRows = false;
            alternatingRowStyle.BackColor = Color.FromArgb(224, 224, 224);
            dataGridUsers.AlternatingRowsDefaultCellStyle = alternatingRowStyle;
            resources.ApplyResources(dataGridUsers, "dataGridUsers");
            dataGridUsers.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridUsers.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dataGridUsers.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridUsers.ColumnHeadersVisible = false;
            dataGridUsers.Columns.AddRange(new DataGridViewColumn[] { sidCol, indexCol, selectedCol, iconCol, displayNameCol, emailCol, aliasCol });
            dataGridUsers.Name = "dataGridUsers";
            dataGridUsers.RowHeadersVisible = false;
            dataGridUsers.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridUsers.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridUsers.CellDoubleClick += new DataGridViewCellEventHandler(UserSelectionState);
            dataGridUsers.RowEnter += new DataGridViewCellEventHandler(DataGridUsers_RowEnter);

            // lblDescription
            resources.ApplyResources(lblDescription, "lblDescription");
            lblDescription.Name = "lblDescription";

            // pictureBox5
            pictureBox5.Image = global::LansaRio.Properties.Resources.AccessControl;
            resources.ApplyResources(pictureBox5, "pictureBox5");
            pictureBox5.Name = "pictureBox5";
            pictureBox5.TabStop = false;

            // lblTitle
            resources.ApplyResources(lblTitle, "lblTitle");
            lblTitle.Name = "lblTitle";

            // groupBox10
            resources.ApplyResources(groupBox10, "groupBox10");
            groupBox10.Name = "groupBox10";
            groupBox10.TabStop = false;

            // btnSubmit
            resources.ApplyResources(btnSubmit, "btnSubmit");
            btnSubmit.Name = "btnSubmit";
            btnSubmit.UseVisualStyleBackColor = true;
            btnSubmit.Click += new EventHandler(BtnSubmit_Click);

            // worker
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

            // workerSubmitUsers
            workerSubmitUsers.DoWork += new DoWorkEventHandler(WorkerSubmitUsers_DoWork);
            workerSubmitUsers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerSubmitUsers_RunWorkerCompleted);

            // workerSelectUsers
            workerSelectUsers.DoWork += new DoWorkEventHandler(WorkerSelectUsers_DoWork);
            workerSelectUsers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerSelectUsers_RunWorkerCompleted);

            // sidCol
            resources.ApplyResources(sidCol, "sidCol");
            sidCol.Name = "sidCol";

            // indexCol
            resources.ApplyResources(indexCol, "indexCol");
            indexCol.Name = "indexCol";

            // selectedCol
            selectedCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            selectedCol.FalseValue = "0";
            resources.ApplyResources(selectedCol, "selectedCol");
            selectedCol.IndeterminateValue = "0";
            selectedCol.Name = "selectedCol";
            selectedCol.Resizable = DataGridViewTriState.False;
            selectedCol.TrueValue = "1";

            // iconCol
            iconCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(iconCol, "iconCol");
            iconCol.Name = "iconCol";
            iconCol.ReadOnly = true;
            iconCol.Resizable = DataGridViewTriState.False;

            // displayNameCol
            resources.ApplyResources(displayNameCol, "displayNameCol");
            displayNameCol.Name = "displayNameCol";
            displayNameCol.ReadOnly = true;

            // emailCol
            resources.ApplyResources(emailCol, "emailCol");
            emailCol.Name = "emailCol";
            emailCol.ReadOnly = true;

            // aliasCol
            resources.ApplyResources(aliasCol, "aliasCol");
            aliasCol.Name = "aliasCol";
            aliasCol.ReadOnly = true;

            // UserLookupForm
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(btnCancel);
            Controls.Add(groupBox);
            Controls.Add(btnSubmit);
            Controls.Add(pictureBox5);
            Controls.Add(lblTitle);
            Controls.Add(groupBox10);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UserLookupForm";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Show;
            TopMost = true;
            FormClosing += new FormClosingEventHandler(UserLookupForm_FormClosing);
            Load += new EventHandler(UserLookupForm_Load);
            groupBox.ResumeLayout(false);
            groupBox.PerformLayout();
            ((ISupportInitialize)dataGridUsers).EndInit();
            ((ISupportInitialize)pictureBox5).EndInit();
            ResumeLayout(false);
        }

        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// serverClass is created in Load and used by the search worker; sidList is written by that
        /// worker and read by Bind and the selection worker.
        /// </summary>
        private RemotingActivator activator = null;
        private IRemotingHelper serverClass = null;
        private UsersManagementForm caller;
        private List<SidInfo> sidList;
        private List<SidInfo> selectedSidList;

        /// <summary>
        /// usersLoaded gates the RowEnter handling, and rebuildDataGrids passes the selection
        /// worker's result to its completion handler.
        /// </summary>
        private bool usersLoaded = false;
        private bool rebuildDataGrids = false;
        private bool isActiveDirectory = true;

        private IContainer components = null;
        internal Button btnCancel;
        private GroupBox groupBox;
        private DataGridView dataGridUsers;
        private Label lblDescription;
        internal PictureBox pictureBox5;
        internal Label lblTitle;
        internal GroupBox groupBox10;
        internal Button btnSubmit;
        internal Button btnCheck;
        private TextBox txtBoxUser;
        private BackgroundWorker worker;
        private BackgroundWorker workerSubmitUsers;
        private BackgroundWorker workerSelectUsers;
        private DataGridViewTextBoxColumn sidCol;
        private DataGridViewTextBoxColumn indexCol;
        private DataGridViewCheckBoxColumn selectedCol;
        private DataGridViewImageColumn iconCol;
        private DataGridViewTextBoxColumn displayNameCol;
        private DataGridViewTextBoxColumn emailCol;
        private DataGridViewTextBoxColumn aliasCol;
    }
}
