using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BrilaTro.FromERP;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Quartz;
using Quartz.Impl.Matchers;
using Xunit;

namespace BrilaTro.Tests
{
    public class JobTests
    {
        // A logged exception of a failed outside call, or the message of SqlClient's refused connection.
        private const string OutsideCallFailed = @"^(System\.AggregateException: .*---> )?(System\.Data\.SqlClient\.SqlException|System\.Net\.Http\.HttpRequestException|System\.Net\.WebException|MySql\.Data\.MySqlClient\.MySqlException)|Snix_Connect";

        /// <summary>
        /// Built before any job runs, as the host does: under the test host a job's SOAP call can
        /// leave the test's configuration file unreadable for later tests.
        /// </summary>
        private static readonly IScheduler Scheduler = BrilaTro.Service.Program.CreateScheduler();

        public static IEnumerable<object[]> Jobs()
        {
            return new[] { typeof(LANTAVIAHelper).Assembly, typeof(BrilaTro.FromERP.U8.Common).Assembly }
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(IJob).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => new object[] { t });
        }

        [Fact]
        public void HostSchedulesEveryJobOfTheBuild()
        {
            IScheduler scheduler = Scheduler;
            List<Type> built = Jobs().Select(j => (Type)j[0]).ToList();
            // The job file is read when the scheduler starts; its triggers are stored paused, so no
            // job runs in the test host beside the other tests.
            foreach (string group in built.Select(t => t.Namespace).Distinct())
            {
                scheduler.PauseTriggers(GroupMatcher<TriggerKey>.GroupEquals(group));
            }
            scheduler.Start();
            try
            {
                List<Type> scheduled = scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup())
                    .Where(k => scheduler.GetTriggersOfJob(k).Count == 1)
                    .Where(k => scheduler.GetTriggerState(scheduler.GetTriggersOfJob(k)[0].Key) == TriggerState.Paused)
                    .Select(k => scheduler.GetJobDetail(k).JobType).ToList();
                Assert.Empty(built.Except(scheduled));
                Assert.Equal(built.Count, scheduled.Count);
            }
            finally
            {
                scheduler.Shutdown(false);
            }
        }

        /// <summary>
        /// No SQL Server, MySQL or web service runs here: each job must get as far as its first
        /// call to one of them, and fail only there.
        /// </summary>
        [Theory]
        [MemberData(nameof(Jobs))]
        public void JobRunsUpToItsFirstOutsideCall(Type jobType)
        {
            MemoryAppender memory = new MemoryAppender();
            BasicConfigurator.Configure(memory);
            ((IJob)Activator.CreateInstance(jobType)).Execute(null);
            LoggingEvent[] errors = memory.GetEvents().Where(e => e.Level >= Level.Error).ToArray();
            Assert.NotEmpty(errors);
            Assert.All(errors, e => Assert.Matches(new Regex(OutsideCallFailed, RegexOptions.Singleline), e.RenderedMessage + e.GetExceptionString()));
        }
    }
}
