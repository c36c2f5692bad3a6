// Stand-in support for the directory dialogs (DirectoryServicesBrowser and
// Tulpep.ActiveDirectoryObjectPicker) on builds without those libraries: reads objects of the
// domain through System.DirectoryServices, and lays out a list-plus-OK/Cancel form.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace jalroTix.Stubs.Dialogs
{
    /// <summary>One directory object as the dialogs list it.</summary>
    internal sealed class DirectoryItem
    {
        internal string DistinguishedName { get; set; }
        internal string Name { get; set; }
        internal int Depth { get; set; }

        public override string ToString() => new string(' ', Depth * 4) + Name;
    }

    internal static class DirectoryReader
    {
        /// <summary>
        /// Finds the domain root through RootDSE (on server, or the current domain when empty) and
        /// returns the objects below it that match filter, parents before children. domainName is
        /// server, or the DNS name made from the root's DC= parts.
        /// </summary>
        internal static List<DirectoryItem> Read(string server, string user, string password, string filter,
            out string domainName, out string rootDn)
        {
            string prefix = "LDAP://" + (string.IsNullOrEmpty(server) ? string.Empty : server + "/");
            using (DirectoryEntry rootDse = Open(prefix + "RootDSE", user, password))
            {
                rootDn = Convert.ToString(rootDse.Properties["defaultNamingContext"][0]);
            }
            string[] rootRdns = SplitDn(rootDn);
            domainName = string.IsNullOrEmpty(server)
                ? string.Join(".", rootRdns.Where(r => r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(r => r.Substring(3)))
                : server;

            List<DirectoryItem> items = new List<DirectoryItem>();
            using (DirectoryEntry root = Open(prefix + rootDn, user, password))
            using (DirectorySearcher searcher = new DirectorySearcher(root) { Filter = filter, PageSize = 500 })
            {
                searcher.PropertiesToLoad.AddRange(new[] { "distinguishedName", "cn", "name" });
                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        string dn = Convert.ToString(result.Properties["distinguishedName"][0]);
                        string[] rdns = SplitDn(dn);
                        string name = result.Properties["cn"].Cast<object>().Concat(result.Properties["name"].Cast<object>())
                            .Select(Convert.ToString).FirstOrDefault() ?? rdns[0].Substring(rdns[0].IndexOf('=') + 1);
                        items.Add(new DirectoryItem { DistinguishedName = dn, Name = name, Depth = rdns.Length - rootRdns.Length });
                    }
                }
            }
            // Reversed RDN values as the sort key put each parent right before its children.
            return items.OrderBy(i => string.Join("\u0001", SplitDn(i.DistinguishedName).Select(r => r.Substring(r.IndexOf('=') + 1)).Reverse()),
                StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static DirectoryEntry Open(string path, string user, string password) => string.IsNullOrEmpty(user)
            ? new DirectoryEntry(path)
            : new DirectoryEntry(path, user, password, AuthenticationTypes.Secure);

        /// <summary>The RDNs of a DN, split at commas not escaped with a backslash.</summary>
        private static string[] SplitDn(string dn) => Regex.Split(dn, @"(?<!\\),").Select(r => r.Trim()).ToArray();

        internal static void ShowError(string title, Exception e) =>
            MessageBox.Show("The directory could not be read:\n" + e.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    internal static class PickerLayout
    {
        /// <summary>
        /// Fills form with a prompt, the list "lstObjects", a label "lblPath" showing the selected
        /// DN, and "btnOK" / "btnCancel" as AcceptButton / CancelButton; returns the list.
        /// </summary>
        internal static ListBox Build(Form form, string title, string prompt, bool multiSelect)
        {
            form.Text = title;
            form.ClientSize = new Size(420, 360);
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowInTaskbar = form.MinimizeBox = form.MaximizeBox = false;
            AnchorStyles bottomRight = AnchorStyles.Bottom | AnchorStyles.Right;
            ListBox list = new ListBox
            {
                Name = "lstObjects",
                Bounds = new Rectangle(12, 30, 396, 250),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | bottomRight,
                SelectionMode = multiSelect ? SelectionMode.MultiExtended : SelectionMode.One,
                IntegralHeight = false,
            };
            Label path = new Label
            {
                Name = "lblPath",
                Bounds = new Rectangle(12, 288, 396, 20),
                Anchor = AnchorStyles.Left | bottomRight,
                AutoEllipsis = true,
            };
            Button ok = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(252, 320, 75, 26), Anchor = bottomRight, Enabled = false };
            Button cancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(333, 320, 75, 26), Anchor = bottomRight };
            list.SelectedIndexChanged += (s, e) =>
            {
                ok.Enabled = list.SelectedItems.Count > 0;
                path.Text = (list.SelectedItem as DirectoryItem)?.DistinguishedName;
            };
            list.DoubleClick += (s, e) =>
            {
                if (ok.Enabled)
                {
                    ok.PerformClick();
                }
            };
            form.Controls.AddRange(new Control[] { new Label { Name = "lblPrompt", Text = prompt, Location = new Point(12, 9), AutoSize = true }, list, path, ok, cancel });
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return list;
        }
    }
}
