/*
 * Exercises the local SQLite user cache and the service's start-up and stop, each test beginning
 * with TestEnvironment.Reset, which also returns the settings in use. The cache test checks the
 * tables created, which users get marked stale, the failure of a duplicate email, deletion by
 * email and fresh contexts. The service test runs TestStartupAndStop on its own thread with
 * Console.In replaced by a reader that blocks until released. It polls until EIS reports a synced
 * directory user and no job runs, then releases the reader, joins the thread and checks the
 * scheduler is gone.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using jalroTix.Model;
using Quartz;
using Quartz.Impl;
using Xunit;

namespace jalroTix.Tests
{
    public class CacheAndServiceTests
    {
        [Fact]
        public void CacheCreatesItsTablesAndMarksOnlyActiveUsersStale()
        {
            TestEnvironment.Reset();
            LocalUserPersistenceService cache = TestEnvironment.Cache;
            Assert.True(cache.CanConnectToDatabase());
            using (SyncDBContext context = new SyncDBContext(new jalroTixConf().GetDbConnectionString(), null))
            {
                // ORDER BY name makes the list alphabetical, so the expected array must stay
                // sorted, and adding or removing an entity set breaks this assertion.
                Assert.Equal(new[] { "SyncObjects", "UserGroupAssignments", "UserGroups" },
                    context.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").ToArray());
            }

            cache.Insert(new SyncObject() { uuid = "1", email = "active@example.test", provisioningStatus = ProvisioningStatus.PROVISIONED_ACTIVE, syncStatus = SyncStatus.SYNC_CURRENT });
            cache.Insert(new SyncObject() { uuid = "2", email = "frozen@example.test", provisioningStatus = ProvisioningStatus.PROVISIONED_INACTIVE, syncStatus = SyncStatus.SYNC_CURRENT });
            // Both users start as SYNC_CURRENT and differ only in provisioning status, so the
            // assertion below shows that only the PROVISIONED_ACTIVE one is marked.
            cache.MarkExistingUsersAsStale();

            Assert.Equal(new[] { "active@example.test" }, cache.FindSyncObjectsPendingDeactivation().Select(u => u.email));
            // A second row with an email already stored fails on save, which this test relies on
            // to keep one cached user per email.
            Assert.Throws<DbUpdateException>(() => cache.Insert(new SyncObject() { uuid = "3", email = "active@example.test" }));

            // A user is deleted by email, and a context made from the settings can follow a disposed one.
            cache.Delete(new SyncObject() { email = "frozen@example.test" });
            Assert.Null(cache.FindOneByEmail("frozen@example.test"));
            // One row is left: user 1, since user 2 was deleted and the insert of user 3 failed.
            // Two rounds show that a parameterless context still works after the one before it was
            // disposed.
            for (int i = 0; i < 2; i++)
            {
                using (SyncDBContext context = new SyncDBContext())
                {
                    Assert.Equal(1, context.SyncObjects.Count());
                }
            }
        }

        [Fact]
        public void ServiceStartRunsTheImportThenSchedulesTheSync()
        {
            jalroTixConf conf = TestEnvironment.Reset();
            using (ReleasedReader enter = new ReleasedReader())
            {
                TextReader console = Console.In;
                Console.SetIn(enter);
                // Console.In is swapped before the thread starts, so a ReadLine on it inside the
                // service waits until the test sets Release.
                Thread service = new Thread(() => new jalroTixService(new string[] { }).TestStartupAndStop(new string[] { }));
                service.Start();
                try
                {
                    // The import job chains the schedule job, which schedules the sync job at once.
                    IScheduler scheduler = null;
                    // 600 rounds of 100 ms allow about a minute. The scheduler is looked up again
                    // after every sleep because it is not registered until the service has built
                    // it.
                    for (int i = 0; i < 600 && !HasSynced(scheduler, conf); i++)
                    {
                        Thread.Sleep(100);
                        scheduler = SchedulerRepository.Instance.Lookup("DefaultQuartzScheduler").Result;
                    }

                    Assert.True(HasSynced(scheduler, conf));
                    Assert.True(scheduler.CheckExists(new JobKey("jalroTixJob", "jalroTixGroup")).Result);
                    Assert.Equal(new[] { DalrotiaEISApi.ORGANIZATION_URL_PREFIX + "org-1/" }, conf.OrganizationsOfAdmin);
                }
                finally
                {
                    // Releasing in finally lets the service thread return even after a failed
                    // assertion, so Join does not hang, and only then is the real console input
                    // restored.
                    enter.Release.Set();
                    service.Join();
                    Console.SetIn(console);
                }
                // Once the service has stopped, no scheduler under the default name is registered
                // any more.
                Assert.Null(SchedulerRepository.Instance.Lookup("DefaultQuartzScheduler").Result);
            }
        }

        /// <summary>
        /// A directory user is in EIS and no job runs any more. EIS is asked through a client of the
        /// test's own: the program's shared client must not be used beside a running job.
        /// </summary>
        static bool HasSynced(IScheduler scheduler, jalroTixConf conf)
        {
            if (scheduler == null)
            {
                return false;
            }
            using (HttpClient client = new HttpClient())
            {
                // Each check fetches a token from the settings, so the poll keeps working if a
                // token is replaced during the run.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", conf.GetAccessToken());
                // The address is sent URL-encoded (%40), but the response is searched for the
                // plain address.
                string users = client.GetStringAsync(DalrotiaEISApi.USER_URL_PREFIX + "?email=alice.anders%40example.test").Result;
                return users.Contains("alice.anders@example.test") && scheduler.GetCurrentlyExecutingJobs().Result.Count == 0;
            }
        }

        /// <summary>
        /// Console input whose Enter comes when the test releases it.
        /// </summary>
        class ReleasedReader : TextReader
        {
            /// <summary>
            /// A manual-reset event stays set, so every ReadLine after the release returns at once.
            /// </summary>
            public readonly ManualResetEvent Release = new ManualResetEvent(false);

            public override string ReadLine()
            {
                Release.WaitOne();
                // An empty line counts as Enter; null would mean end of input instead.
                return "";
            }
        }
    }
}
