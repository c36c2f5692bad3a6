// Stand-in for DirectoryServicesBrowser's dlgDirectoryServicesBrowser on builds without that
// library: a WinForms list of the domain root, its containers and organizational units, read
// through System.DirectoryServices. OK gives ObjectPath as "server/distinguished name".
using System;
using System.Windows.Forms;
using jalroTix.Stubs.Dialogs;

namespace DirectoryServicesBrowser
{
    public class dlgDirectoryServicesBrowser : Form
    {
        private const string Title = "Select a container";
        private const string Filter = "(|(objectClass=organizationalUnit)(objectClass=container))";
        private readonly string server;
        private readonly string user;
        private readonly string password;
        private readonly ListBox list;
        private string domainName;

        /// <summary>server empty means the current domain; user empty means the process identity.</summary>
        public dlgDirectoryServicesBrowser(string server, string user, string password)
        {
            this.server = server;
            this.user = user;
            this.password = password;
            list = PickerLayout.Build(this, Title, "Choose the container or organizational unit to read users from:", false);
        }

        /// <summary>"server/DN" of the container chosen with OK (server: the one given, else the domain's DNS name); null otherwise.</summary>
        public string ObjectPath { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                string rootDn;
                var items = DirectoryReader.Read(server, user, password, Filter, out domainName, out rootDn);
                items.RemoveAll(i => string.Equals(i.DistinguishedName, rootDn, StringComparison.OrdinalIgnoreCase));
                items.Insert(0, new DirectoryItem { DistinguishedName = rootDn, Name = domainName });
                list.Items.AddRange(items.ToArray());
            }
            catch (Exception ex)
            {
                DirectoryReader.ShowError(Title, ex);
                DialogResult = DialogResult.Cancel;
                BeginInvoke(new MethodInvoker(Close));
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            DirectoryItem item = list.SelectedItem as DirectoryItem;
            ObjectPath = DialogResult == DialogResult.OK && item != null ? domainName + "/" + item.DistinguishedName : null;
            base.OnFormClosing(e);
        }
    }
}
