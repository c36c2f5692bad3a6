/*
 * Lets installation tools find this installer through RunInstaller(true); the constructor builds
 * the process and service installers in InitializeComponent.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace jalroTix
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

		private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
		{

		}
	}
}
