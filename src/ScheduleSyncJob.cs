/*
 * Runs after the import job and replaces itself with a repeating SyncJob. It reads the interval
 * from configuration and registers SyncJob with a trigger that fires now and then every interval
 * minutes, on the scheduler the service started under Quartz's default name. It then unschedules
 * the ezADSchedulerTrigger key. An invalid configuration is logged as fatal and nothing is
 * scheduled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl.Matchers;
using NLog;
using Quartz.Impl;

namespace jalroTix
{
	/// <summary>
	/// Quartz will not start a second run of this job while one is still executing.
	/// </summary>
	[DisallowConcurrentExecution]
	class ScheduleSyncJob : IJob
	{
		static private NLog.Logger _logger = LogManager.GetCurrentClassLogger();
		static Configuration _configuration = Configuration.Instance;
		/// <summary>
		/// Read once when the class is first used, so a changed interval takes effect only after a
		/// process restart.
		/// </summary>
		static int _syncIntervalInMinutes = _configuration.GetServiceConfiguration().GetSyncIntervalInMinutes();

		public async Task Execute(IJobExecutionContext context)
		{
			try
			{
				_logger.Info("ScheduleSyncJob::Execute.");
				// re-create the job now, run every X mins (X is from config)

				jalroTixConf serviceConfiguration = _configuration.GetServiceConfiguration();

				if (!_configuration.IsValidConfiguration())
				{
					_logger.Fatal("Invalid configuration data. Please configure the sync tool again.");
				}
				else
				{
					serviceConfiguration.GetRunInterval();

					_logger.Info($"Scheduling the sync job to run every { _syncIntervalInMinutes } minutes");

					IScheduler sched = SchedulerRepository.Instance.Lookup("DefaultQuartzScheduler").Result;
					IJobDetail job = JobBuilder.Create<SyncJob>()
								  .WithIdentity("jalroTixJob", "jalroTixGroup")
								  .Build();

					// Trigger the job now, run every X mins
					ITrigger trigger = TriggerBuilder.Create()
							.WithIdentity("jalroTixJobTrigger", "jalroTixGroup")
							.StartNow()
							  .WithSimpleSchedule(x => x
								.WithIntervalInMinutes(_syncIntervalInMinutes)
								.RepeatForever())
							  .Build();

					// Quartz throws if a job named jalroTixJob already exists; that lands in the
					// catch below and is only logged.
					sched.ScheduleJob(job, trigger).Wait();
					_logger.Info("Added the sync job to the schedule.");

					sched.UnscheduleJob(new TriggerKey("ezADSchedulerTrigger", "jalroTixGroup")).Wait();
					_logger.Info("Removed job: [ScheduleSyncJob] from the schedule.");
				}
			}
			catch (Exception e)
			{
				_logger.Fatal(e, "Uncaught exception within the ScheduleSyncJob");
			}
			_logger.Info("Leaving ScheduleSyncJob.Execute() method");
		}

	}
}
