using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using NLog;
using System.Diagnostics;
using jalroTix.Model;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Listener;

namespace jalroTix
{
	partial class jalroTixService : ServiceBase
	{
		[DllImport("advapi32.dll", SetLastError = true)]
		// https://msdn.microsoft.com/en-us/library/windows/desktop/ms684335(v=vs.85).aspx
		private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

		public enum ServiceState
		{
			SERVICE_STOPPED = 0x00000001,
			SERVICE_START_PENDING = 0x00000002,
			SERVICE_STOP_PENDING = 0x00000003,
			SERVICE_RUNNING = 0x00000004,
			SERVICE_CONTINUE_PENDING = 0x00000005,
			SERVICE_PAUSE_PENDING = 0x00000006,
			SERVICE_PAUSED = 0x00000007,
		}

		[StructLayout(LayoutKind.Sequential)] // https://msdn.microsoft.com/en-us/library/windows/desktop/ms684333(v=vs.85).aspx
		public struct ServiceStatus
		{
			public uint dwServiceType;
			public ServiceState dwCurrentState;
			public uint dwControlsAccepted;
			public uint dwWin32ExitCode;
			public uint dwServiceSpecificExitCode;
			public uint dwCheckPoint;
			public uint dwWaitHint;
		};

		static private NLog.Logger logger; // set to use NLog.config or App.config for NLog settings

		jalroTixConf serviceConfiguration;
		static Configuration _configuration = Configuration.Instance;

		private EventLog jalroTixLog;
		private bool _testMode;

		public jalroTixService(string[] args)
		{
			InitializeComponent();

			jalroTixLog = new EventLog();

			// Creating an event source needs administrative rights, so the first run must have
			// them.
			AutoLog = false;
			if (!EventLog.SourceExists("jalroTix"))
			{
				EventLog.CreateEventSource(
					"jalroTix", "jalroTixLog");
			}
			jalroTixLog.Source = "jalroTix";
			jalroTixLog.Log = "jalroTixLog";

			CanPauseAndContinue = true;
			CanHandleSessionChangeEvent = true;

			_testMode = false;

			logger = LogManager.GetCurrentClassLogger();
		}

		public class ezADDependentJobListener : Quartz.IJobListener
		{
			public string Name => "ezADDependentJobListener";

			public async Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default(CancellationToken))
			{
			}

			public async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default(CancellationToken))
			{
			}

			public async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default(CancellationToken))
			{
				var jobName = context.JobDetail.Key.Name;

				if (jobException != null)
				{
					logger.Fatal("[{0}] failed. ", jobName);
				} else
				{
					logger.Debug("[{0}] executed successfully", jobName);
				}
			}
		}

		protected override void OnStart(string[] args)
		{
			// Update the service state to Start Pending.

			serviceConfiguration = _configuration.GetServiceConfiguration();

			ServiceStatus serviceStatus = new ServiceStatus();
			// In console mode there is no service handle, so status calls are skipped.
			if (!_testMode)
			{
				serviceStatus.dwCurrentState = ServiceState.SERVICE_START_PENDING;
				// The wait hint is in milliseconds, 100000 is 100 seconds.
				serviceStatus.dwWaitHint = 100000;
				SetServiceStatus(this.ServiceHandle, ref serviceStatus);
			}

			logger.Info("jalroTixService::OnStart method, create scheduler");
			IScheduler sched = new StdSchedulerFactory().GetScheduler().Result;
			sched.Start().Wait();

			// define the chainable job's key
			JobKey importFromEisJobKey = JobKey.Create("importFromEisJob", "ezADDependentJob");
			JobKey scheduleSyncJobKey = JobKey.Create("scheduleSyncJob", "ezADDependentJob");

			// define the job and tie it to our ImportFromEisJob class
			IJobDetail importFromEisJob = JobBuilder.Create<ImportFromEisJob>()
				.WithIdentity(importFromEisJobKey)
				.Build();

			// define the job and tie it to our ScheduleSyncJob class
			IJobDetail scheduleSyncJob = JobBuilder.Create<ScheduleSyncJob>()
				.WithIdentity(scheduleSyncJobKey)
				.StoreDurably()
				.Build();

			// Trigger the job now, once
			ITrigger trigger = TriggerBuilder.Create()
			  .WithIdentity("ezADJobTrigger", "ezADDependentJob")
			  .StartNow()
			  .WithSimpleSchedule(x => x
				.WithIntervalInMinutes(6)
				.WithRepeatCount(0))
			  .Build();

			// When the import job finishes, the chain listener starts the schedule job, so that
			// job needs no trigger of its own.
			JobChainingJobListener chainListener = new JobChainingJobListener("ezADDependentJobChain");
			chainListener.AddJobChainLink(importFromEisJobKey, scheduleSyncJobKey);
			sched.ListenerManager.AddJobListener(chainListener, GroupMatcher<JobKey>.GroupEquals("ezADDependentJob"));
			sched.ListenerManager.AddJobListener(new ezADDependentJobListener(), GroupMatcher<JobKey>.GroupEquals("ezADDependentJob"));

			// The schedule job has no trigger, so it must be stored durably or Quartz would refuse
			// to add it. It is added first, so the chain listener finds it however soon the import
			// job ends.
			sched.AddJob(scheduleSyncJob, false, false).Wait();
			// Tell quartz to schedule the job using our trigger
			sched.ScheduleJob(importFromEisJob, trigger).Wait();

			logger.Info("Scheduled the ImportJob and Added the SchedulerJob");
			if (!_testMode)
			{
				// Update the service state to Running.
				serviceStatus.dwCurrentState = ServiceState.SERVICE_RUNNING;
				SetServiceStatus(this.ServiceHandle, ref serviceStatus);
			}
		}

		protected override void OnContinue()
		{
			logger.Info("OnContinue.");
		}

		protected override void OnPause()
		{
			logger.Info("OnPause.");
		}

		protected override void OnStop()
		{
			// Update the service state to Stop Pending.
			ServiceStatus serviceStatus = new ServiceStatus();
			if (!_testMode)
			{
				serviceStatus.dwCurrentState = ServiceState.SERVICE_STOP_PENDING;
				serviceStatus.dwWaitHint = 100000;
				SetServiceStatus(this.ServiceHandle, ref serviceStatus);

				logger.Info("OnStop.");
			}

			// stop the scheduler that's going to re-start the sync, once its running jobs end
			IScheduler sched = new StdSchedulerFactory().GetScheduler().Result;
			sched.Shutdown(true).Wait();

			if (!_testMode)
			{
				// Update the service state to Stopped.
				serviceStatus.dwCurrentState = ServiceState.SERVICE_STOPPED;
				SetServiceStatus(this.ServiceHandle, ref serviceStatus);
			}
		}

		protected override void OnShutdown()
		{
			logger.Info("OnShutdown.");
		}

		internal void TestStartupAndStop(string[] args)
		{
			_testMode = true;
			OnStart(args);
			// Console mode runs until Enter is pressed.
			Console.ReadLine();
			OnStop();
		}
	}
}
