/*
 * Drives the main window through reflection: it logs on with a wrong and then the right password,
 * fills in both settings panels, saves, then reads the settings and NLog.config back to check what
 * was written. The current directory and the configuration folder are pointed at a fresh folder
 * holding a copy of the test NLog.config. The finally block puts both back so later tests see the
 * shared settings again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace jalroTix.Tests
{
    /// <summary>
    /// Needs a display (the README runs the tests under xvfb-run).
    /// </summary>
    public class ConfigurationWindowTests
    {
        /// <summary>
        /// Reads a private instance field, such as a designer control, by name. A misspelt name
        /// makes GetField return null, so GetValue fails with a NullReferenceException.
        /// </summary>
        static T Get<T>(frmMain window, string name)
        {
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        /// <summary>
        /// Invokes a private instance method, such as a click handler, with the given arguments.
        /// The result comes back as object, so callers cast it.
        /// </summary>
        static object Call(frmMain window, string name, params object[] arguments)
        {
            return typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, arguments);
        }

        [Fact]
        public void LogonThenSaveWritesTheSettingsAndNLogConfig()
        {
            TestEnvironment.Reset();
            // Empty settings, so every value checked afterwards must come from the window's save.
            Configuration.Instance.SetConfiguration(new jalroTixConf());
            string workingFolder = TestEnvironment.NewFolder();
            File.Copy(Path.Combine(TestEnvironment.DataFolder, "NLog.config"), Path.Combine(workingFolder, "NLog.config"));
            string previousFolder = Environment.CurrentDirectory;
            // NLog.config is read and rewritten by a relative path, so the current directory must
            // be the working folder holding the copy.
            Environment.CurrentDirectory = workingFolder;
            Configuration.SetDirectory(workingFolder);
            try
            {
                using (frmMain window = new frmMain())
                {
                    window.email = "admin@example.test";
                    window.password = "wrong";
                    Call(window, "btnLogin_Click", window, EventArgs.Empty);
                    // A failed logon leaves error text in the label rather than throwing.
                    Assert.NotEmpty(Get<Label>(window, "lblloginError").Text);
                    window.password = "admin-pass";
                    Call(window, "btnLogin_Click", window, EventArgs.Empty);

                    Get<ListBox>(window, "pnlConfigFirstLstbxADRoots").Items.Add(new DSSearchRoot() { path = TestEnvironment.STAFF_PATH, groupName = "Engineering", filterType = FilterType.GROUP_NAME });
                    Get<TextBox>(window, "pnlConfigFirstTxtDalrotiaGroupsToSync").Text = "Sales; Engineering";
                    Get<NumericUpDown>(window, "pnlConfigSecondNumInterval").Value = 5;
                    Get<TextBox>(window, "pnlConfigSecondTxtLogFolderPath").Text = "logs";
                    // SaveToConfiguration reports success as a boxed bool.
                    Assert.True((bool)Call(window, "SaveToConfiguration"));
                }

                // Drops the held settings so the checks below read what GetServiceConfiguration
                // returns afresh, not the object the window edited.
                Configuration.Instance.SetConfiguration(null);
                jalroTixConf saved = Configuration.Instance.GetServiceConfiguration();
                Assert.Equal("admin@example.test", saved.GetAdminEmail());
                Assert.NotEmpty(saved.GetAccessToken());
                Assert.Equal("Engineering", Assert.Single(saved.GetSearchRoots()).groupName);
                Assert.Equal("Sales; Engineering", saved.GetDalrotiaGroupsToSync());
                Assert.Equal(5, saved.GetSyncIntervalInMinutes());

                XDocument nlog = XDocument.Load("NLog.config");
                XNamespace ns = nlog.Root.GetDefaultNamespace();
                // The file target is the one named t1; Single fails if there is none or more than
                // one.
                XElement logFile = nlog.Descendants(ns + "target").Single(t => (string)t.Attribute("name") == "t1");
                // The folder typed into the window, "logs", is joined to log.txt with a backslash.
                Assert.Equal(@"logs\log.txt", (string)logFile.Attribute("fileName"));
            }
            finally
            {
                Environment.CurrentDirectory = previousFolder;
                TestEnvironment.RestoreConfiguration();
            }
        }
    }
}
