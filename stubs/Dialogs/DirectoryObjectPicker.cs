// Stand-in for Tulpep.ActiveDirectoryObjectPicker on builds without that library: a component
// whose ShowDialog lists the directory's objects of the default object types (groups, users,
// computers, contacts) in a WinForms list, read through System.DirectoryServices.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using jalroTix.Stubs.Dialogs;

namespace Tulpep.ActiveDirectoryObjectPicker
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 1,
        Groups = 2,
        Computers = 4,
        Contacts = 8,
        All = Users | Groups | Computers | Contacts,
    }

    /// <summary>Kept for compatibility: the stand-in always reads the target's domain.</summary>
    [Flags]
    public enum Locations
    {
        None = 0,
        LocalComputer = 1,
        JoinedDomain = 2,
        EnterpriseDomain = 4,
        GlobalCatalog = 8,
        ExternalDomain = 16,
        Workgroup = 32,
        UserEntered = 64,
        All = 127,
    }

    /// <summary>
    /// The library's DirectoryObject also offers SchemaClassName, Upn and fetched attributes; this
    /// one carries only Name and Path.
    /// </summary>
    public class DirectoryObject
    {
        internal DirectoryObject(string name, string path)
        {
            Name = name;
            Path = path;
        }

        /// <summary>The object's cn.</summary>
        public string Name { get; }

        /// <summary>LDAP://[server/]distinguished name.</summary>
        public string Path { get; }
    }

    public class DirectoryObjectPickerDialog : Component
    {
        private const string Title = "Select objects";
        private string user;
        private string password;

        public ObjectTypes AllowedObjectTypes { get; set; } = ObjectTypes.All;
        public ObjectTypes DefaultObjectTypes { get; set; } = ObjectTypes.All;
        /// <summary>
        /// Neither location setting is read by ShowDialog here, which always reads TargetComputer's
        /// domain; the library uses them to choose the scopes it searches.
        /// </summary>
        public Locations AllowedLocations { get; set; } = Locations.All;
        public Locations DefaultLocations { get; set; } = Locations.None;

        /// <summary>Server to read from; empty means the current domain.</summary>
        public string TargetComputer { get; set; }
        public bool MultiSelect { get; set; }
        /// <summary>
        /// Stored but never read in this stub; in the library it opens the picker in its advanced
        /// search view.
        /// </summary>
        public bool ShowAdvancedView { get; set; }

        /// <summary>The objects chosen with OK; empty otherwise.</summary>
        public DirectoryObject[] SelectedObjects { get; private set; } = new DirectoryObject[0];

        public void SetCredentials(string userName, string password)
        {
            user = userName;
            this.password = password;
        }

        /// <summary>
        /// Shows a plain WinForms list instead of the native Windows object picker that the library
        /// wraps.
        /// </summary>
        public DialogResult ShowDialog()
        {
            SelectedObjects = new DirectoryObject[0];
            ObjectTypes types = (DefaultObjectTypes != ObjectTypes.None ? DefaultObjectTypes : AllowedObjectTypes) & AllowedObjectTypes;
            string filter = string.Concat(new[]
            {
                Tuple.Create(ObjectTypes.Users, "(&(objectCategory=person)(objectClass=user))"),
                Tuple.Create(ObjectTypes.Groups, "(objectClass=group)"),
                Tuple.Create(ObjectTypes.Computers, "(objectClass=computer)"),
                Tuple.Create(ObjectTypes.Contacts, "(objectClass=contact)"),
            }.Where(t => types.HasFlag(t.Item1)).Select(t => t.Item2));

            List<DirectoryItem> items;
            try
            {
                string domainName, rootDn;
                items = filter.Length == 0 ? new List<DirectoryItem>()
                    : DirectoryReader.Read(TargetComputer, user, password, "(|" + filter + ")", out domainName, out rootDn);
            }
            catch (Exception e)
            {
                DirectoryReader.ShowError(Title, e);
                return DialogResult.Cancel;
            }

            using (Form form = new Form())
            {
                ListBox list = PickerLayout.Build(form, Title, MultiSelect ? "Choose one or more objects:" : "Choose an object:", MultiSelect);
                items.ForEach(i => i.Depth = 0);
                list.Items.AddRange(items.OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase).ToArray());
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    string prefix = "LDAP://" + (string.IsNullOrEmpty(TargetComputer) ? string.Empty : TargetComputer + "/");
                    SelectedObjects = list.SelectedItems.Cast<DirectoryItem>()
                        .Select(i => new DirectoryObject(i.Name, prefix + i.DistinguishedName))
                        .ToArray();
                }
                return result;
            }
        }
    }
}
