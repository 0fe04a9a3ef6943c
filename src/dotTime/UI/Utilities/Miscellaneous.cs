/*
 * A settings-page control that offers maintenance actions on the current database: clearing the
 * sync flags, truncating the license table and refreshing SQL Server statistics. The license,
 * reset and tune-up buttons first ask ConnectionChecker whether the connection string contains
 * ".net", and they refuse to act when it does. License reset and tune-up then show an SQLLogin
 * dialog. Only when it returns OK do they build a two-batch script with QuoteName, run it through
 * dotTime.SMO.Security, and forward its Status events to the verbose log. The connCheck field is
 * created at the end of InitializeComponent, so every handler depends on the constructor having
 * run first.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using dotTime.Logging;
using dotTime.SMO;
using Microsoft.Win32;
using TimeSummit.AddIn.TimeSummitSynch;
using TimeSummit.Utilities;
using dotTime.DataLayer;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Summary description for Miscellaneous.
    /// </summary>
    public class Miscellaneous : UserControl
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox miscGearBox;
        private System.Windows.Forms.ErrorProvider errorP;
        private System.Windows.Forms.Button btnLicense;
        private System.Windows.Forms.OpenFileDialog ofDialog;
        private System.Windows.Forms.Button btnForceSync;
        private System.Windows.Forms.Button btnResetSync;
        private System.Windows.Forms.Button btnTuneUp;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        /// <summary> 
        /// Required designer variable.
        /// </summary>        
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created at the end of InitializeComponent. The license, reset and tune-up handlers use
        /// it to block database actions on a ".net" connection.
        /// </summary>
        private ConnectionChecker connCheck;

        public Miscellaneous()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // ResetLicense disables this button while it works and re-enables it when done; the
            // control starts with the button enabled.
            btnLicense.Enabled = true;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose call releases the components container, which owns errorP.
            // Controls added to this.Controls are disposed through base.Dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Miscellaneous));
            this.label1 = new System.Windows.Forms.Label();
            this.errorP = new System.Windows.Forms.ErrorProvider(this.components);
            this.btnLicense = new System.Windows.Forms.Button();
            this.ofDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnForceSync = new System.Windows.Forms.Button();
            this.btnResetSync = new System.Windows.Forms.Button();
            this.btnTuneUp = new System.Windows.Forms.Button();
            this.miscGearBox = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.miscGearBox)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.MenuHighlight;
            this.label1.Location = new System.Drawing.Point(64, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 21);
            this.label1.TabIndex = 0;
            this.label1.Text = "Miscellaneous";
            // 
            // errorP
            // 
            this.errorP.ContainerControl = this;

            // 
            // btnLicense
            // 
            this.btnLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLicense.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnLicense.Location = new System.Drawing.Point(315, 172);
            this.btnLicense.Name = "btnLicense";
            this.btnLicense.Size = new System.Drawing.Size(187, 23);
            this.btnLicense.TabIndex = 3;
            this.btnLicense.Text = "Reset network licenses in use";
            this.btnLicense.Click += new System.EventHandler(this.btnLicense_Click);
            // 
            // ofDialog
            // 
            this.ofDialog.FileName = "JobclockD.log";
            this.ofDialog.RestoreDirectory = true;
            // 
            // btnForceSync
            // 
            this.btnForceSync.Location = new System.Drawing.Point(234, 485);
            this.btnForceSync.Name = "btnForceSync";
            this.btnForceSync.Size = new System.Drawing.Size(187, 23);
            this.btnForceSync.TabIndex = 18;
            this.btnForceSync.Text = "Check for Unprocessed Records";
            this.btnForceSync.UseVisualStyleBackColor = true;
            this.btnForceSync.Visible = false;
            this.btnForceSync.Click += new System.EventHandler(this.btnForceSync_Click);
            // 
            // btnResetSync
            // 
            this.btnResetSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnResetSync.Location = new System.Drawing.Point(315, 109);
            this.btnResetSync.Name = "btnResetSync";
            this.btnResetSync.Size = new System.Drawing.Size(187, 23);
            this.btnResetSync.TabIndex = 19;
            this.btnResetSync.Text = "Reset Synchronization Process";
            this.btnResetSync.UseVisualStyleBackColor = true;
            this.btnResetSync.Click += new System.EventHandler(this.btnResetSync_Click_1);
            // 
            // btnTuneUp
            // 
            this.btnTuneUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTuneUp.Location = new System.Drawing.Point(315, 238);
            this.btnTuneUp.Name = "btnTuneUp";
            this.btnTuneUp.Size = new System.Drawing.Size(187, 23);
            this.btnTuneUp.TabIndex = 20;
            this.btnTuneUp.Text = "Run Database Tune-up";
            this.btnTuneUp.UseVisualStyleBackColor = true;
            this.btnTuneUp.Click += new System.EventHandler(this.btnTuneUp_Click);
            // 
            // miscGearBox
            this.miscGearBox.Image = ((System.Drawing.Image)(resources.GetObject("miscGearBox.Image")));
            this.miscGearBox.Location = new System.Drawing.Point(8, 8);
            this.miscGearBox.Name = "miscGearBox";
            this.miscGearBox.Size = new System.Drawing.Size(48, 48);
            this.miscGearBox.TabIndex = 14;
            this.miscGearBox.TabStop = false;
            this.miscGearBox.Click += new System.EventHandler(this.miscGearBox_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(18, 99);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(280, 46);
            this.label3.TabIndex = 24;
            this.label3.Text = "If the software is shut down improperly, you may receive messages that incorrectl" +
    "y say that Synchronization is running.  This option resets the synchronization p" +
    "rocess.";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(18, 162);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(280, 51);
            this.label2.TabIndex = 24;
            this.label2.Text = "Network licenses may be marked as \"in use\" if the software is shut down impropere" +
    "ly.  This option resets the license usage count.";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(18, 238);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(280, 30);
            this.label4.TabIndex = 24;
            this.label4.Text = "Run a database tune-up to improve speed of slower databases.";
            // 
            // Miscellaneous
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnTuneUp);
            this.Controls.Add(this.btnResetSync);
            this.Controls.Add(this.btnForceSync);
            this.Controls.Add(this.btnLicense);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.miscGearBox);
            this.Name = "Miscellaneous";
            this.Size = new System.Drawing.Size(523, 481);
            this.Load += new System.EventHandler(this.Miscellaneous_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.miscGearBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
            connCheck = new ConnectionChecker();

        }
        #endregion

        #region event handlers
        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Miscellaneous_Load(object sender, System.EventArgs e)
        {
            // When the key exists but dotTimeMode does not, the value falls back to "Y". A stored
            // value of " y " would become "Y" after Trim and ToUpper.
            String strVersion = String.Empty;

            try
            {
                // OpenSubKey returns null when the key is missing, so GetValue throws and
                // the catch below ends loading without an error.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\MitaTo\\" + @"\Conduit 1.0"))
                    strVersion = regKey.GetValue("dotTimeMode", "Y").ToString().Trim().ToUpper();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResetSync_Click(object sender, System.EventArgs e)
        {
            // Unlike btnResetSync_Click_1, this handler does not consult connCheck before clearing
            // the flags.
            Connections.ResetCurrentConnection();

            // Both assignments sit inside the using block, so the Settings object is disposed
            // right after the two flags are written.
            using (dotTime.Settings setting = new dotTime.Settings())
            {
                // Both flags end at 0 here, while btnForceSync_Click leaves SyncComplete at 1 and
                // SyncRunning at 0.
                setting.SyncComplete = 0;
                setting.SyncRunning = 0;
            }

            MessageBox.Show(this.Parent, "Reset Synchronization", "Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLicense_Click(object sender, System.EventArgs e)
        {
            // A connection string such as "Server=x.database.net" contains ".net", so it takes the
            // else branch and shows the restriction message.
            if (!this.connCheck.IsTimeSummitConnectConnection())
            {
                // The prompt names the database and server that will be affected. Any answer other
                // than Yes ends the handler with no further message.
                if (MessageBox.Show("This will reset your licenses on:" +
                    "\r\n\r\nDatabase:\t" +
                    Settings.Database +
                    "\r\nServer:\t\t" +
                    Connections.Server +
                    "\r\n\r\nAny person still using TimeSummit may be notified they are using an unlicensed version. " +
                    "\r\n\r\nAre you sure you want to reset your licenses at this time?", "Reset Licenses", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    // ResetLicense returns false when the login is cancelled or the SQL throws. In
                    // the throw case the user sees ResetLicense's error box first and then this
                    // one.
                    if (ResetLicense())
                    {
                        MessageBox.Show("Your licenses have been reset.", "Reset Licenses", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("There was a problem reseting your licenses.", "Reset Licenses", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                MessageBox.Show(this, "This functionality can not be used for TimeSummit Connect database.", "TimeSummit Connect Database restriction.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
        }

        ///<summary>
        ///ResetLicense attempts to reset licenses.
        ///<returns>bool</returns>
        ///</summary>
        private bool ResetLicense()
        {
            // This becomes true only after Execute returns without throwing.
            bool Success = false;

            DialogResult result = DialogResult.Cancel;

            // Only the dialog's DialogResult is kept; the login dialog is disposed before any SQL
            // runs.
            using (SQLLogin dlg = new SQLLogin())
            {
                result = dlg.Login();
            }

            if (result == DialogResult.OK)
            {
                // The button is disabled, and DoEvents pumps pending messages, so the disabled
                // state is painted before the blocking SQL call runs on the UI thread.
                btnLicense.Enabled = false;
                Application.DoEvents();
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Windows authentication is requested exactly when Settings.SQLAuthentication
                    // is false. The stored user ID and password are passed either way, with an
                    // empty string as the last argument.
                    using (dotTime.SMO.Security security = new dotTime.SMO.Security(Connections.Application, Connections.Server, (!Settings.SQLAuthentication), Settings.UserID, Settings.Password, string.Empty))
                    {
                        // The script holds two batches split by GO: the first selects the database
                        // and the second empties tb_License. For a database named Time]Db, the
                        // first batch reads "USE [Time]]Db]".
                        string sql = "USE " + QuoteName(Settings.Database) + "\r\nGO\r\nTRUNCATE TABLE tb_License";

                        // The handler is attached before Execute so that status messages raised
                        // during the run reach the log.
                        security.Status += new StatusEventHandler(security_Status);

                        security.Execute(sql);
                    }
                    Success = true;
                }
                catch (Exception ex)
                {
                    // The exception is logged and then swallowed, which leaves Success false for
                    // the caller.
                    Log.Error(ex.Message, ex);
                    MessageBox.Show("There was an error resetting your licenses.", "Reset Licenses", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }
            // This runs on every path: cancelled login, success, and a caught exception.
            btnLicense.Enabled = true;

            return Success;
            
        }

        /// <summary>
        /// Wraps a database name in brackets so it can be used safely in a statement.
        /// </summary>
        /// <param name="name">The database name.</param>
        /// <returns>The bracketed name.</returns>
        internal static string QuoteName(string name)
        {
            // Each closing bracket is doubled so the name stays one bracketed identifier, and null
            // is treated as empty. For example, "a]b" becomes "[a]]b]" and null becomes "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void security_Status(object sender, StatusEventArgs e)
        {
            // Forwards each status description from the SMO Security object to the verbose log.
            Log.Verbose(e.Description);
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImport_Click(object sender, System.EventArgs e)
        {
            // The recovery dialog is modal and owned by the parent form; it is disposed when it
            // closes.
            using (RecoverData dlg = new RecoverData())
            {
                dlg.ShowDialog(this.ParentForm);
            }
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnForceSync_Click(object sender, System.EventArgs e)
        {
            // This button is hidden in InitializeComponent and does not consult connCheck. It
            // marks sync as complete rather than clearing it.
            Connections.ResetCurrentConnection();

            using (dotTime.Settings setting = new dotTime.Settings())
            {
                // SyncComplete is 1 here, against 0 in the reset handlers; SyncRunning is 0 in
                // both.
                setting.SyncComplete = 1;
                setting.SyncRunning = 0;
            }

            MessageBox.Show(this.Parent, "Check for Unprocessed Records", "Synchronization", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResetSync_Click_1(object sender, EventArgs e)
        {
            // The same ".net" check as the license button decides whether the sync flags may be
            // cleared.
            if (!this.connCheck.IsTimeSummitConnectConnection())
            {
                Connections.ResetCurrentConnection();

                using (dotTime.Settings setting = new dotTime.Settings())
                {
                    setting.SyncComplete = 0;
                    setting.SyncRunning = 0;
                }
                // The confirmation is owned by ParentForm, not Parent as in btnResetSync_Click.
                MessageBox.Show(this.ParentForm, "System has been reset.", "Synchronization", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "This functionality can not be used for TimeSummit Connect database.", "TimeSummit Connect Database restriction.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTuneUp_Click(object sender, EventArgs e)
        {
            // Tune-up is refused on a ".net" connection, like license reset.
            if (!this.connCheck.IsTimeSummitConnectConnection())
            {
                DialogResult result = DialogResult.Cancel;

                using (SQLLogin dlg = new SQLLogin())
                {
                    result = dlg.Login();
                }

                // A cancelled login skips the SQL and goes straight on to re-enable the button.
                if (result == DialogResult.OK)
                {
                    // Disabling the button and calling DoEvents lets the UI repaint before
                    // statistics are updated synchronously.
                    btnTuneUp.Enabled = false;
                    Application.DoEvents();
                    try
                    {
                        this.Cursor = Cursors.WaitCursor;
                        using (dotTime.SMO.Security security = new dotTime.SMO.Security(Connections.Application, Connections.Server, (!Settings.SQLAuthentication), Settings.UserID, Settings.Password, string.Empty))
                        {
                            // The same two-batch pattern as the license reset, except that the
                            // second batch runs sp_updatestats on the quoted database.
                            string sql = "USE " + QuoteName(Settings.Database) + "\r\nGO\r\nsp_updatestats";
                            security.Status += new StatusEventHandler(security_Status);

                            security.Execute(sql);
                            // The success message is shown before the Security object is disposed
                            // and only if Execute did not throw.
                            MessageBox.Show(this.ParentForm, "Database tune-up has processed successfully.", "Tune-Up", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message, ex);
                        // Unlike the license reset, this error box includes the exception text
                        // after a blank line.
                        MessageBox.Show(this.ParentForm, "There was an error tuning-up your database.\r\n\r\n" + ex.Message, "Tune-Up", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        this.Cursor = Cursors.Default;
                    }
                }
                // Reached after both a cancelled login and a finished attempt, so the button never
                // stays disabled on a non-".net" connection.
                btnTuneUp.Enabled = true;
            }
            else
            {
                MessageBox.Show(this, "This functionality can not be used for TimeSummit Connect database.", "TimeSummit Connect Database restriction.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
        }

        /// <summary>
        /// Helper method to facilitate updating the registry for SyncCenter options.
        /// </summary>
        /// <param name="disable">True if option is to be disabled</param>
        private void SetDisableSyncCenter(bool disable)
        {
            // CreateSubKey opens the key under HKLM or creates it. The flag is stored as the
            // string "True" or "False".
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MitaTo\SyncCenter"))
            {
                if (regKey != null)
                {
                    regKey.SetValue("Disabled", disable.ToString());
                }
            }
        }

        /// <summary>
        /// Helper method to determine if the SyncCenter is disabled.
        /// </summary>
        /// <returns>True if SyncEnter is disabled, else a value of false indicates SyncCenter is enabled.</returns>
        private bool GetDisabledSyncCenter()
        {
            bool bSyncCenter = false;
            using (RegistryKey regSubKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MitaTo\SyncCenter"))
            {
                // A missing key or a missing value yields false. A stored "True" or "False" string
                // parses through Convert.ToBoolean, while any other text would throw a
                // FormatException.
                if (regSubKey != null)
                    bSyncCenter = Convert.ToBoolean((regSubKey.GetValue("Disabled", false)));
            }

            return bSyncCenter;
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkAutoUpdate_CheckedChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSecurityCode_Click(object sender, System.EventArgs e)
        {
            // Only a Yes answer opens the security code dialog, owned by this control.
            if (MessageBox.Show(this, "You should NOT change the Security Code for your JobClocks unless you have been instructed to do so by MitaTo product support." +
                "\r\n\r\nDo you wish to continue?", "JobClock Security Code", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                using (ClockSecurityCode dlg = new ClockSecurityCode())
                {
                    dlg.ShowDialog(this);
                }
            }
        }

        /// <summary>
        /// Execute event when even handler is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miscGearBox_Click(object sender, EventArgs e)
        {
            // Clicking the gear image opens the file processor as a modal dialog with no explicit
            // owner.
            using (FileProcessor dlg = new FileProcessor())
            {
                dlg.ShowDialog();
            }
        }
        #endregion
    }
}
