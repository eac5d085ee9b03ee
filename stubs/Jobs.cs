// Stand-in for the maker's Windows-service job base (Fenlalio.CommonLibrary.WindowsServicesBase): a
// ServiceBase whose loop recovers items, takes the next items and runs them on a pool of threads, then
// waits the polling interval. Events are written as lines to standard output.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.WindowsServicesBase.Managers;
using Fenlalio.CommonLibrary.WindowsServicesBase.Reporting;

namespace Fenlalio.CommonLibrary.WindowsServicesBase.Reporting
{
    public enum ReportType
    {
        Error,
        EventError,
        SummaryAndEvent
    }
}

namespace Fenlalio.CommonLibrary.WindowsServicesBase.Managers
{
    public static class JobSettingsManager
    {
        public static int PoolSize => int.Parse(ConfigurationManager.AppSettings["PoolSize"] ?? "1");

        /// <summary>
        /// Milliseconds between two runs of the loop.
        /// </summary>
        public static int PollingInterval => int.Parse(ConfigurationManager.AppSettings["PollingInterval"] ?? "5000");
    }
}

namespace Fenlalio.CommonLibrary.WindowsServicesBase.Jobs
{
    /// <summary>
    /// The job loop; the service manager starts it through OnStart, a tester window through StartJob.
    /// </summary>
    public abstract class SelfMonitoringAgentJob : ServiceBase
    {
        private readonly ManualResetEvent _stopSignal = new ManualResetEvent(false);
        private Thread _loop;

        protected SelfMonitoringAgentJob()
        {
            ServiceName = JobName ?? GetType().Name;
        }

        public string JobName => ConfigurationManager.AppSettings["JobName"];
        public string LogName => ConfigurationManager.AppSettings["LogName"];

        protected bool Stopping { get; private set; }

        public void StartJob()
        {
            Stopping = false;
            _stopSignal.Reset();
            _loop = new Thread(Run) { IsBackground = true };
            _loop.Start();
        }

        public void EndJob()
        {
            StopJob();
        }

        protected override void OnStart(string[] args)
        {
            StartJob();
        }

        protected override void OnStop()
        {
            StopJob();
        }

        /// <summary>
        /// Sets Stopping and waits for the loop to end.
        /// </summary>
        protected virtual void StopJob()
        {
            Stopping = true;
            _stopSignal.Set();
            _loop?.Join();
        }

        protected virtual void InitialRecoverItems()
        {
            RecoverItems();
        }

        protected virtual void RecoverItems() { }

        protected abstract void ExecuteInternal();

        protected void WriteEventEntry(ReportType p_reportType, string p_message, string p_source)
        {
            Console.WriteLine("{0:u} {1} [{2}] {3}", DateTime.UtcNow, p_reportType, p_source, p_message);
        }

        private void Run()
        {
            bool recovered = false;
            while (!Stopping)
            {
                try
                {
                    if (recovered)
                        RecoverItems();
                    else
                        InitialRecoverItems();
                    recovered = true;
                    ExecuteInternal();
                }
                catch (Exception ex)
                {
                    WriteEventEntry(ReportType.Error, ex.GetAllMessagesAndStackTrace(), JobName);
                }
                _stopSignal.WaitOne(JobSettingsManager.PollingInterval);
            }
        }
    }

    public abstract class SelfMonitoringPooledAgentJob<T> : SelfMonitoringAgentJob
    {
        /// <summary>
        /// Runs ExecuteItem for each of the next items on up to pool-size threads and waits for all.
        /// </summary>
        protected override void ExecuteInternal()
        {
            int poolSize = JobSettingsManager.PoolSize;
            Parallel.ForEach(GetNextItems(poolSize), new ParallelOptions { MaxDegreeOfParallelism = poolSize }, p_item =>
            {
                try
                {
                    ExecuteItem(p_item);
                }
                catch (Exception ex)
                {
                    WriteEventEntry(ReportType.Error, ex.GetAllMessagesAndStackTrace(), JobName);
                }
            });
        }

        protected abstract IList<T> GetNextItems(int maximumNumberOfItems);

        protected abstract void ExecuteItem(T item);
    }
}
