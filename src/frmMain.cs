/*
 * Runs a configuration wizard in three panels on one form: a login panel, a page that collects
 * directory search roots with per-root filters plus the groups to sync, and a page for the sync
 * interval and log folder. A successful login via serviceConfiguration.GetEISToken reveals the
 * first page; Next and Back swap the two configuration pages by showing one panel, docking it to
 * fill, and hiding the others. Edits on the first page go straight into the DSSearchRoot objects
 * held in the list box, with _currentSearchRoot pointing at the selected one. Save and Sync copies
 * every page's values into the service configuration, writes it, rewrites the log target in
 * NLog.config, and then restarts the sync service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using System.DirectoryServices;
using System.Data.SQLite;

using System.ServiceProcess;

using DirectoryServicesBrowser;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using System.Xml.Linq;

namespace jalroTix
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Index of the list-box entry under the mouse, or -1 for none; used to update the tooltip
        /// only when the pointer moves to a different entry.
        /// </summary>
        private int _hoveredIndex;

        /// <summary>
        /// Reads and writes the email text box directly, so btnLogin_Click always sends whatever is
        /// currently typed.
        /// </summary>
        public string email
        {
            get { return pnlLoginTxtEmailAddress.Text; }
            set { pnlLoginTxtEmailAddress.Text = value; }
        }

        public string password
        {
            get { return pnlLoginTxtPassword.Text; }
            set { pnlLoginTxtPassword.Text = value; }
        }

        /// <summary>
        /// The search root being edited through the filter group box; the filter handlers write
        /// into this object, so it must be set before they run.
        /// </summary>
        public DSSearchRoot _currentSearchRoot
        {
            get;
            private set;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this configuration is already
        /// loaded when the constructor fills the list and text boxes from it.
        /// </summary>
        jalroTixConf serviceConfiguration = Configuration.Instance.GetServiceConfiguration();


        public frmMain()
        {
            InitializeComponent();
            this.Text = "dalrotia AD Sync Configuration";
            // Overrides the larger client size set in the designer, so the form opens at 941 by
            // 500.
            this.Size = new Size(941, 500);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            pnlLogin.Show();
            pnlConfigFirst.Hide();

            pnlLogin.Location = new Point(240, 100);
            pnlLogin.Size = new Size(400, 250);

            // Placeholder root with an LDAP filter type so the radio-button handler has an object
            // to write to before any list entry is selected.
            _currentSearchRoot = new DSSearchRoot();
            _currentSearchRoot.filterType = FilterType.LDAP_QUERY;

            _hoveredIndex = -1;

            // Makes the list box show each root's path property instead of the object's ToString
            // text.
            pnlConfigFirstLstbxADRoots.DisplayMember = "path";
            foreach (DSSearchRoot item in serviceConfiguration.GetSearchRoots())
            {
                pnlConfigFirstLstbxADRoots.Items.Add(item);
            }

            // Populate first configuration page with previously specified configuration data
            pnlConfigFirstTxtDalrotiaGroupsToSync.Text = serviceConfiguration.GetDalrotiaGroupsToSync();

            // Populate second configuration page with previously specified configuration data
            pnlConfigSecondNumInterval.Value =
                (serviceConfiguration.GetSyncIntervalInMinutes() >= 1)
                ? serviceConfiguration.GetSyncIntervalInMinutes() : jalroTixConf.DEFAULT_SYNC_INTERVAL_IN_MINUTES;
            // The guard above is needed because the interval control rejects any value below its
            // Minimum of 1, so a stored value of 0 or less falls back to the default.
            pnlConfigSecondTxtLogFolderPath.Text = serviceConfiguration.GetLogFolderPath();

            // Subheader texts have to be in this file because of multiline strings
            pnlConfigFirstLblSubheaderTwo.Text =
                $"Please enter the name of the groups you want to sync with your dalrotia account " +
                "or click on \"Search Groups\" to pick groups from your directory. \n" +
                "Separate groups with a semi colon and space(; )";

            pnlConfigFirstLblSubheaderOne.Text =
                "Select the OUs that contain the user accounts you want to sync with your dalrotia organization. " +
                "You can use group names or LDAP queries as additional filters";

            // Detail description text have to be in this file because of multiline string
            pnlConfigSecondLblDetail.Text =
              "\n\nAll user accounts that match your OU- and filter criteria will be created or updated in your dalrotia organization. \n" +
              "All other dalrotia users will be removed from your dalrotia organization.\n\n" +
              "All groups you specified will be created in your dalrotia organization. Any other group in your\n" +
              "dalrotia organization will be deleted.\n\n" +
              "dalrotia users will be assigned to dalrotia groups based on their group membership in your Active Directory.\n\n" +
              "No changes will be done on your Active Directory";
            // End of all configuration text load
        }

        /// <summary>
        /// Stays on the login panel and shows a red message when the credentials are rejected;
        /// otherwise replaces the login panel with the first configuration page.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (!serviceConfiguration.GetEISToken(email, password))
            {
                lblloginError.Text = "Logon failed. Please check your credentials and try again.";
                return;
            }

            pnlConfigFirst.Dock = DockStyle.Fill;
            pnlConfigFirst.Show();
            pnlLogin.Hide();

        }

        // BEGIN Of Configuration First Page ====================================================

        private void pnlConfigFirstBtnAddADRoot_Click(object sender, EventArgs e)
        {
            if(!IsDomainAccessible())
            {
                return;
            }

            // The browser connects with the server and account held in the service configuration;
            // the dialog is disposed after use whether or not a path was picked.
            DirectoryServicesBrowser.dlgDirectoryServicesBrowser selectionDialog = new dlgDirectoryServicesBrowser(serviceConfiguration.ADServer, serviceConfiguration.ADUser, serviceConfiguration.ADPassword);
            if (selectionDialog.ShowDialog() == DialogResult.OK)
            {
                if (!String.IsNullOrEmpty(selectionDialog.ObjectPath))
                {
                    DSSearchRoot searchRoot = new DSSearchRoot();
                    searchRoot.serverName = serviceConfiguration.ADServer;
                    searchRoot.path = selectionDialog.ObjectPath;
                    searchRoot.groupName = string.Empty;
                    // New roots start with an empty group name and a filter that matches user
                    // objects of category person.
                    searchRoot.ldapQuery = "(&(objectCategory=person)(objectClass=user))";

                    pnlConfigFirstLstbxADRoots.Items.Add(searchRoot);
                }
            }
            selectionDialog.Dispose();
        }

        private void pnlConfigFirstLstbxADRoots_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete removes the selected root and disables the filter box until another root is
            // selected.
            if ((e.KeyCode == Keys.Delete) && (pnlConfigFirstLstbxADRoots.SelectedItem != null))
            {
                pnlConfigFirstLstbxADRoots.Items.Remove(pnlConfigFirstLstbxADRoots.SelectedItem);

                ResetFilterGroupBox();
            }
        }

        private void ResetFilterGroupBox()
        {
            pnlConfigFirstTxtGroupName.Text = string.Empty;
            pnlConfigFirstTxtLdapQuery.Text = string.Empty;

            // Unchecking both radio buttons fires the CheckedChanged handler, which then sets the
            // filter type of _currentSearchRoot to LDAP_QUERY.
            pnlConfigFirstRbGroupName.Checked = false;
            pnlConfigFirstRbLdapQuery.Checked = false;

            pnlConfigFirstGrpbxFilter.Enabled = false;
            pnlConfigFirstLblQueryOr.Enabled = false;
        }

        private void pnlConfigFirstLstbxADRoots_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The text handlers are detached while the stored values are loaded; otherwise setting
            // the LDAP text first, with the radio state of the previous root still in place, would
            // write the wrong box into the newly selected root. Removing a handler that is not
            // attached does nothing, so repeated selections are harmless.
            pnlConfigFirstTxtLdapQuery.TextChanged -= new EventHandler(pnlConfigFirstTxtGroupNameOrLdapQuery_TextChanged);
            pnlConfigFirstTxtGroupName.TextChanged -= new EventHandler(pnlConfigFirstTxtGroupNameOrLdapQuery_TextChanged);


            if (pnlConfigFirstLstbxADRoots.SelectedItem != null)
            {
                pnlConfigFirstGrpbxFilter.Enabled = true;
                pnlConfigFirstLblQueryOr.Enabled = true;

                _currentSearchRoot = (DSSearchRoot)pnlConfigFirstLstbxADRoots.SelectedItem;
                pnlConfigFirstTxtLdapQuery.Text = _currentSearchRoot.ldapQuery;
                pnlConfigFirstTxtGroupName.Text = _currentSearchRoot.groupName;
                // Setting these radio buttons raises CheckedChanged, which writes the same filter
                // type back into the root and updates the related controls.
                if (_currentSearchRoot.filterType == FilterType.GROUP_NAME)
                {
                    pnlConfigFirstRbGroupName.Checked = true;
                    pnlConfigFirstRbLdapQuery.Checked = false;
                }
                else
                {
                    pnlConfigFirstRbGroupName.Checked = false;
                    pnlConfigFirstRbLdapQuery.Checked = true;
                }
                pnlConfigFirstTxtGroupName.Enabled = pnlConfigFirstRbGroupName.Checked;
                pnlConfigFirstTxtLdapQuery.Enabled = pnlConfigFirstRbLdapQuery.Checked;

                // Handlers are reattached only when a root is selected, so with no selection typed
                // text is not written anywhere.
                pnlConfigFirstTxtLdapQuery.TextChanged += new EventHandler(pnlConfigFirstTxtGroupNameOrLdapQuery_TextChanged);
                pnlConfigFirstTxtGroupName.TextChanged += new EventHandler(pnlConfigFirstTxtGroupNameOrLdapQuery_TextChanged);

            }
        }

        /// <summary>
        /// Only the text box that matches the checked radio button is saved, so text typed in the
        /// disabled filter stays out of the root.
        /// </summary>
        private void pnlConfigFirstTxtGroupNameOrLdapQuery_TextChanged(object sender, EventArgs e)
        {
            if (pnlConfigFirstRbGroupName.Checked)
            {
                _currentSearchRoot.groupName = pnlConfigFirstTxtGroupName.Text;
            }

            if (pnlConfigFirstRbLdapQuery.Checked)
            {
                _currentSearchRoot.ldapQuery = pnlConfigFirstTxtLdapQuery.Text;
            }

            // Writing the item back into its slot makes the list box redraw the entry with the
            // updated object.
            pnlConfigFirstLstbxADRoots.Items[pnlConfigFirstLstbxADRoots.SelectedIndex] = _currentSearchRoot;
        }

        /// <summary>
        /// Both radio buttons share this handler and it reads their states, not the sender, so
        /// whichever of the two fires the result is the same.
        /// </summary>
        private void pnlConfigFirstRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            _currentSearchRoot.filterType = (pnlConfigFirstRbGroupName.Checked) ? FilterType.GROUP_NAME : FilterType.LDAP_QUERY;

            pnlConfigFirstTxtGroupName.Enabled = pnlConfigFirstRbGroupName.Checked;
            pnlConfigFirstBtnSelectFilterGroupName.Enabled = pnlConfigFirstRbGroupName.Checked;
            pnlConfigFirstBtnGroupNameFilterClear.Enabled = pnlConfigFirstRbGroupName.Checked;
            pnlConfigFirstTxtLdapQuery.Enabled = pnlConfigFirstRbLdapQuery.Checked;
            // The group-name box is read-only, so its background colour is set by hand to mark it
            // as active or inactive.
            if (!pnlConfigFirstRbGroupName.Checked)
            {
                pnlConfigFirstTxtGroupName.BackColor = System.Drawing.SystemColors.ButtonFace;
            }
            else
            {
                pnlConfigFirstTxtGroupName.BackColor = System.Drawing.SystemColors.Window;
            }
        }

        private void pnlConfigFirstLstbxADRoots_MouseMove(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns -1 when the pointer is over no entry; that case updates the
            // index but leaves the last tooltip text as it was.
            int newIndex = pnlConfigFirstLstbxADRoots.IndexFromPoint(e.Location);

            if (newIndex != _hoveredIndex)
            {
                _hoveredIndex = newIndex;
                if (_hoveredIndex > -1)
                {
                    // The tooltip is switched off while its text changes to the new root's path
                    // and then switched back on.
                    frmMainToolTipOU.Active = false;
                    frmMainToolTipOU.SetToolTip(pnlConfigFirstLstbxADRoots, ((DSSearchRoot)pnlConfigFirstLstbxADRoots.Items[_hoveredIndex]).path);
                    frmMainToolTipOU.Active = true;
                }
            }
        }

        /// <summary>
        /// Shows an error box when the domains cannot be reached; the value returned comes from a
        /// second call to the same check.
        /// </summary>
        private bool IsDomainAccessible()
        {
            if(!BaseUserIterator.IsDomainAccessible())
            {
                MessageBox.Show(@"Unable to access Domains. Please check accessibility of the Domains." + "\n", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return BaseUserIterator.IsDomainAccessible();
        }

        private void pnlConfigFirstBtnSelectDalrotiaGroup_Click(object sender, EventArgs e)
        {
            if(!IsDomainAccessible())
            {
                return;
            }

            // Multi-selection group picker aimed at the configured server; credentials are passed
            // only when a server name is set, otherwise the picker uses its joined-domain default.
            var dialog = new Tulpep.ActiveDirectoryObjectPicker.DirectoryObjectPickerDialog
            {
                AllowedObjectTypes = Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Groups,
                DefaultObjectTypes = Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Groups,
                AllowedLocations = Tulpep.ActiveDirectoryObjectPicker.Locations.All,
                DefaultLocations = Tulpep.ActiveDirectoryObjectPicker.Locations.JoinedDomain,
                TargetComputer = serviceConfiguration.ADServer,
                MultiSelect = true,
                ShowAdvancedView = true
            };
            if (!String.IsNullOrEmpty(dialog.TargetComputer))
            {
                dialog.SetCredentials(serviceConfiguration.ADUser, serviceConfiguration.ADPassword);
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Picked names are de-duplicated and then reduced to those not already present, as
                // split by SyncObjectTools.StringSplitter from the current text.
                IEnumerable<string> picked =
                        dialog.SelectedObjects.Select((g) => { return g.Name; }).Distinct();
                IEnumerable<string> picked_except_already_exist;

                if (!String.IsNullOrEmpty(pnlConfigFirstTxtDalrotiaGroupsToSync.Text))
                {
                    IEnumerable<string> exist_list =
                       SyncObjectTools.StringSplitter(pnlConfigFirstTxtDalrotiaGroupsToSync.Text).Distinct();
                    picked_except_already_exist = picked.Except(exist_list);
                }
                else
                {
                    picked_except_already_exist = picked;
                }

                // With a separator of "; ", text "A; B" and picks B and C: this gives "A; B; ",
                // the loop yields "A; B; C; ", and the final Remove cuts the trailing separator to
                // leave "A; B; C". If nothing new was picked, the separator added here is removed
                // again and the text ends as "A; B".
                if (!String.IsNullOrEmpty(pnlConfigFirstTxtDalrotiaGroupsToSync.Text))
                {
                    pnlConfigFirstTxtDalrotiaGroupsToSync.Text = pnlConfigFirstTxtDalrotiaGroupsToSync.Text + serviceConfiguration.GetADStringSeparator();
                }

                foreach (string groupName in picked_except_already_exist)
                {
                    pnlConfigFirstTxtDalrotiaGroupsToSync.Text = pnlConfigFirstTxtDalrotiaGroupsToSync.Text + groupName + serviceConfiguration.GetADStringSeparator();
                }

                pnlConfigFirstTxtDalrotiaGroupsToSync.Text = pnlConfigFirstTxtDalrotiaGroupsToSync.Text.Remove(pnlConfigFirstTxtDalrotiaGroupsToSync.Text.Length - serviceConfiguration.GetADStringSeparator().Length);
            }
        }

        /// <summary>
        /// Closes the form without saving anything.
        /// </summary>
        private void pnlConfigFirstBtnCancel_Click(object sender, EventArgs e)
        {
            Close();
            return;
        }


        private void pnlConfigFirstBtnNext_Click(object sender, EventArgs e)
        {
            if(!IsDomainAccessible())
            {
                return;
            }

            // The domain check runs again before leaving the first page; the second page is shown
            // only when it passes.
            pnlConfigSecond.Dock = DockStyle.Fill;
            pnlConfigSecond.Show();
            pnlConfigFirst.Hide();
            pnlLogin.Hide();
        }
        // END   Of Configuration First Page ====================================================


        // BEGIN Of Configuration Second Page ===================================================
        private void pnlConfigSecondBtnSelectLogFolderPath_Click(object sender, EventArgs e)
        {
            using (CommonOpenFileDialog dialog = new CommonOpenFileDialog())
            {
                // Starts the folder picker at C:\Users and copies the chosen folder into the text
                // box only on OK.
                dialog.InitialDirectory = @"C:\Users";
                dialog.IsFolderPicker = true;

                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    pnlConfigSecondTxtLogFolderPath.Text = dialog.FileName;
                }
            }

        }

        private void pnlConfigSecondBtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void pnlConfigSecondBtnBack_Click(object sender, EventArgs e)
        {
            // Returns to the first page; its controls were only hidden, so all edits made there
            // are still present.
            pnlConfigFirst.Dock = DockStyle.Fill;
            pnlConfigFirst.Show();
            pnlConfigSecond.Hide();
            pnlLogin.Hide();
        }

        private void pnlConfigSecondBtnSaveAndSync_Click(object sender, EventArgs e)
        {
            // Any answer other than Yes, including closing the box, cancels the whole save.
            if (MessageBox.Show(
                    "The new configuration will be applied and the sync service will be restarted." +
                    " All users and groups that are not selected in this configuration will be deleted from your dalrotia organization. " +
                    "Are you sure you want to continue?",
                "Confirm new configuration",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            // A failed restart is reported inside RestartService, so only a failed save needs its
            // own message here.
            if (SaveToConfiguration())
            {
                // The service named "jalroTix" gets 20000 ms in total for stop and start together.
                // The form closes only after a successful restart.
                if (RestartService("jalroTix", 20000))
                {
                    MessageBox.Show("Successfully saved configuration and restarted the sync service.", "Configuration Applied", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Close();
                }
            }
            else
            {
                MessageBox.Show("Failed to save configuration. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private bool SaveToConfiguration()
        {
            // Every stored setting is cleared and then refilled from the controls, so the saved
            // configuration holds exactly what both pages show.
            jalroTixConf ezAdConfig = Configuration.Instance.GetServiceConfiguration();
            ezAdConfig.ClearSearchRoots();
            ezAdConfig.ClearDalrotiaGroupsToSync();
            ezAdConfig.ClearSyncIntervalInMinutes();
            ezAdConfig.ClearLogFolderPath();

            // First configuration page parameters
            foreach (DSSearchRoot result in pnlConfigFirstLstbxADRoots.Items)
            {
                ezAdConfig.GetSearchRoots().Add(result);
            }
            ezAdConfig.SetDalrotiaGroupsToSync(pnlConfigFirstTxtDalrotiaGroupsToSync.Text);

            // Second Configuration page parameters
            ezAdConfig.SetSyncIntervalInMinutes(
                Convert.ToInt32(pnlConfigSecondNumInterval.Value));

            ezAdConfig.SetLogFolderPath(pnlConfigSecondTxtLogFolderPath.Text);

            // The && short-circuits, so NLog.config is rewritten only after the service
            // configuration has been written successfully.
            return Configuration.Instance.WriteServiceConfiguration(false) && SaveLogFolderPathToNLogConfig();
        }

        private bool SaveLogFolderPathToNLogConfig()
        {
            try
            {
                string logFolderPath = pnlConfigSecondTxtLogFolderPath.Text;
                // NLog.config is loaded and saved by a relative path, so it is resolved against
                // the process's current working directory.
                XDocument xdoc = XDocument.Load("NLog.config");
                string logFileName;
                string archiveFileName;
                // NLog config elements are usually in a default XML namespace; names must carry it
                // or Descendants would match nothing.
                XNamespace nlogNamespace = xdoc.Root.GetDefaultNamespace();

                // The rule that writes to target t1 is the one switched between Trace and Off
                // below.
                var loggingrule = xdoc.Descendants(nlogNamespace + "logger")
                    .FirstOrDefault(t => (string)t.Attribute("writeTo") == "t1");

                if (!String.IsNullOrEmpty(logFolderPath))
                {
                    // One trailing backslash is dropped, so "D:\Logs\" gives "D:\Logs\log.txt" and
                    // the archive pattern "D:\Logs\log.{#}.txt", where NLog replaces {#} with the
                    // archive number.
                    if (logFolderPath.EndsWith("\\")) logFolderPath = logFolderPath.Remove(logFolderPath.Length - 1);
                    logFileName = logFolderPath + @"\log.txt";
                    archiveFileName = logFolderPath + @"\log.{#}.txt";
                    loggingrule.SetAttributeValue("minlevel", "Trace");
                }
                else
                {
                    // An empty folder clears both file names and sets the rule to Off, so no log
                    // file is written.
                    logFileName = string.Empty;
                    archiveFileName = string.Empty;
                    loggingrule.SetAttributeValue("minlevel", "Off");
                }

                // If either the rule or the t1 target is absent, FirstOrDefault returns null and
                // the next call throws; the catch below reports it and returns false.
                var logfileTarget = xdoc.Descendants(nlogNamespace + "target")
                    .FirstOrDefault(t => (string)t.Attribute("name") == "t1");
                logfileTarget.SetAttributeValue("fileName", logFileName);
                logfileTarget.SetAttributeValue("archiveFileName", archiveFileName);

                xdoc.Save("NLog.config");
                // Called after saving so loggers already created in this process are reconfigured.
                LogManager.ReconfigExistingLoggers();
                return true;
            }
            catch(Exception exc)
            {
                MessageBox.Show(
                        "Failed to save to NLog.config" + "\n" + exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        // END   Of Configuration Second Page ===================================================


        public static bool RestartService(string serviceName, int timeout)
        {
            ServiceController sc = new ServiceController(serviceName);

            try
            {
                // Stays 0 when the service was not running, giving the whole timeout to the start.
                int elapsed = 0;

                if (sc.Status == ServiceControllerStatus.Running)
                {
                    int start = Environment.TickCount;

                    sc.Stop();
                    // WaitForStatus throws a timeout exception when the status is not reached in
                    // time, which ends in the catch block.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeout));

                    //count the rest of the timeout
                    elapsed = Environment.TickCount - start;
                }

                // Start is called whether or not a stop happened, so a stopped service is simply
                // started.
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout - elapsed));

                return true;
            }
            catch(Exception exc)
            {
                // Any failure to stop, start or reach a status within the timeout shows this
                // message and returns false, which keeps the form open.
                MessageBox.Show(
                    "Failed to restart the sync service. Please try again. The new configuration will not be applied if the service is not restarted." + $"\n{exc.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // The controller is disposed on every path, including after an exception.
                sc.Dispose();
            }
        }

        private void pnlLoginTxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the password box runs the same login as clicking the button.
            if (e.KeyCode == Keys.Return)
            {
                btnLogin_Click(this, new EventArgs());
            }
        }

        private void pnlConfigFirstBtnSelectFilterGroupName_Click(object sender, EventArgs e)
        {
            if (!IsDomainAccessible())
            {
                return;
            }

            // Same picker as for the sync groups but single-select, so the loop below writes at
            // most one name.
            var dialog = new Tulpep.ActiveDirectoryObjectPicker.DirectoryObjectPickerDialog
            {
                AllowedObjectTypes = Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Groups,
                DefaultObjectTypes = Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Groups,
                AllowedLocations = Tulpep.ActiveDirectoryObjectPicker.Locations.All,
                DefaultLocations = Tulpep.ActiveDirectoryObjectPicker.Locations.JoinedDomain,
                TargetComputer = serviceConfiguration.ADServer,
                MultiSelect = false,
                ShowAdvancedView = true
            };
            if (!String.IsNullOrEmpty(dialog.TargetComputer))
            {
                dialog.SetCredentials(serviceConfiguration.ADUser, serviceConfiguration.ADPassword);
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                foreach (var g in dialog.SelectedObjects)
                {
                    // The group-name box is read-only, so this and the clear button are the only
                    // ways to change it; the change raises TextChanged, which stores the name in
                    // the selected root when the Group radio is checked.
                    pnlConfigFirstTxtGroupName.Text = g.Name;
                }
            }
        }

        private void pnlConfigFirstBtnGroupNameFilterClear_Click(object sender, EventArgs e)
        {
            // Raises TextChanged, so the selected root's group name is stored as empty too when
            // the Group radio is checked.
            pnlConfigFirstTxtGroupName.Text = string.Empty;
        }
    }
}
