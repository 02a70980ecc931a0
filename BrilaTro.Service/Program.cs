/*
 * Starts the Quartz scheduler set up by the "quartz" configuration section and logs each job key
 * it holds. It then blocks the main thread until Ctrl+C and shuts the scheduler down. JobTests
 * builds its scheduler through CreateScheduler as well.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Threading;
using log4net;
using log4net.Config;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;

namespace BrilaTro.Service
{
    /// <summary>
    /// 作业宿主：按配置文件启动 Quartz 调度器，作业与触发器由 quartz_jobs.xml 给出。
    /// </summary>
    public class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        public static IScheduler CreateScheduler()
        {
            NameValueCollection properties = (NameValueCollection)ConfigurationManager.GetSection("quartz");
            return new StdSchedulerFactory(properties).GetScheduler();
        }

        public static void Main(string[] args)
        {
            XmlConfigurator.Configure();
            IScheduler scheduler = CreateScheduler();
            scheduler.Start();
            foreach (JobKey job in scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()))
            {
                log.Info("已调度作业：" + job);
            }
            log.Info("调度器已启动");

            ManualResetEvent stopped = new ManualResetEvent(false);
            // Setting e.Cancel keeps the process from ending on Ctrl+C, so control returns past
            // WaitOne and the shutdown below runs.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            stopped.WaitOne();

            // Passing true waits for running jobs to finish before returning.
            scheduler.Shutdown(true);
            log.Info("调度器已停止");
        }
    }
}
