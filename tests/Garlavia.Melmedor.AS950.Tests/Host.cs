/*
 * Provides the process-wide module and connection used by every instrument test, plus two blocking
 * helpers. Bootstrapper and Connection both resolve through one Lazy, so the first access to
 * either runs Start once, and later accesses return the same objects. Start creates a temp Home
 * folder and builds the module on a dedicated thread. WaitUntil polls a condition, and Complete
 * turns an operation's completion callback into a blocking call. The Instrument collection keeps
 * the tests that use them from running in parallel.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Garlavia.Melmedor.AS950;
using Garlavia.Melmedor.AS950.Communications;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Hosting;
using Garlavia.Melmedor.Infrastructure.Services.ApplicationSettings;
using Xunit;

namespace Garlavia.Melmedor.AS950.Tests
{
    /// <summary>
    /// The module composed with the host stand-in once per process, as the host joins it. The
    /// connection (one per process) is built on a thread that pumps its dispatcher.
    /// </summary>
    public static class Host
    {
        private static readonly Lazy<HostBootstrapper> LazyBootstrapper = new Lazy<HostBootstrapper>(Start);

        public static HostBootstrapper Bootstrapper { get { return LazyBootstrapper.Value; } }

        /// <summary>
        /// Reading LazyBootstrapper.Value forces Start to run, and Start assigns connection before
        /// it returns, so the field is set by the time it is read.
        /// </summary>
        public static IAS950Connection Connection { get { return LazyBootstrapper.Value != null ? connection : null; } }

        private static IAS950Connection connection;

        public static string Home { get; private set; }

        private static HostBootstrapper Start()
        {
            // A fresh GUID folder per process keeps runs apart; the environment variable is set
            // before the bootstrapper is built, so the module's settings resolve under it.
            Home = Path.Combine(Path.GetTempPath(), "as950-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable(DefaultSettings.HomeVariable, Home);
            HostBootstrapper bootstrapper = null;
            var ready = new ManualResetEventSlim();
            // The module is built and its dispatcher run on this background thread, which keeps
            // pumping so dispatcher work from the connection is processed while test threads
            // block; IsBackground lets the process exit with the loop still running.
            var thread = new Thread(() =>
            {
                bootstrapper = new HostBootstrapper(typeof(AS950Module).Assembly);
                connection = bootstrapper.Container.GetExportedValue<IAS950Connection>();
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true };
            thread.Start();
            // Start blocks until the thread has assigned connection; Dispatcher.Run does not
            // return while the loop runs, so Set must come before it.
            ready.Wait();
            return bootstrapper;
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // The condition is tested before the deadline, so a condition that is true on the last
            // poll still passes; otherwise the test fails through Assert after about timeoutMs,
            // polling every 50 ms.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        /// <summary>Starts an operation and waits for its completion report.</summary>
        public static T Complete<T>(Action<ICompletionStatus<T>> operation, int timeoutMs = 60000)
        {
            var done = new ManualResetEventSlim();
            T result = default(T);
            // The callback may run on another thread; result is written before done is set, and a
            // timed-out wait fails the test instead of returning default(T).
            operation(new CompletionStatus<T>(payload => { result = payload; done.Set(); }));
            Assert.True(done.Wait(timeoutMs), "no completion report");
            return result;
        }
    }

    /// <summary>
    /// Tests marked with this collection run one at a time, because they share the one connection
    /// and the simulated ports.
    /// </summary>
    [CollectionDefinition("Instrument", DisableParallelization = true)]
    public class InstrumentCollection
    {
    }
}
