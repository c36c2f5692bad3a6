using System;
using System.ServiceProcess;
using System.Diagnostics.Eventing;
using System.Windows.Forms;

namespace jalroTix
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Only the first argument is looked at, and any unknown argument exits without
			// starting the service.
			if (args.Length > 0)
			{
				if (args[0] == "-console")
				{
					jalroTixService service1 = new jalroTixService(args);
					service1.TestStartupAndStop(args);
					return;
				}
				if (args[0] == "-config")
				{
					// restart if you want to read updates, because we are not going to track the config updates in-process
					frmMain frmMain = new frmMain();
					frmMain.ShowDialog();
					return;
				}
			}
			if (args.Length > 0)
			{
				return;
			}
			ServiceBase[] ServicesToRun = new ServiceBase[]
			{
				new jalroTixService(new string[] { })
			};
			ServiceBase.Run(ServicesToRun);
		}
	}
}
