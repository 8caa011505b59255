/*
 * Runs a NetworkDeviceBackgroundWorker set to ping by IP address, once at the loopback address and
 * once at text that is not an address. Each run checks which outcome event fires and what
 * round-trip time the worker keeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace melriza.Tests
{
    // The Network Monitor's devices run their checks through this worker.
    public class NetworkDeviceBackgroundWorkerTests
    {
        /// <summary>
        /// Feeds both outcome events into one list, starts the worker, and blocks until
        /// RunWorkerCompleted fires or 30 seconds pass. The list's single entry is the result.
        /// </summary>
        private static bool RunPing(string ipv4, out NetworkDeviceBackgroundWorker worker)
        {
            worker = new NetworkDeviceBackgroundWorker();
            worker.Method = NetworkDeviceItem.UpdateMethod.Ping;
            worker.Lookup = NetworkDeviceItem.LookupMethod.IP;
            worker.IPv4 = ipv4;

            List<bool> outcomes = new List<bool>();
            // The event starts unset, so WaitOne blocks until the completion handler sets it.
            ManualResetEvent done = new ManualResetEvent(false);
            worker.OnRequestSucceeded += (s, e) => outcomes.Add(true);
            worker.OnRequestFailed += (s, e) => outcomes.Add(false);
            worker.RunWorkerCompleted += (s, e) => done.Set();
            worker.RunWorkerAsync();

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            // The owner hears of each check exactly once.
            Assert.Single(outcomes);
            return outcomes[0];
        }

        [Fact]
        public void PingOfLoopbackSucceedsWithARoundTrip()
        {
            NetworkDeviceBackgroundWorker worker;
            Assert.True(RunPing("127.0.0.1", out worker));
            // A value of at least 1 shows that a round trip was recorded, unlike the 0 left by a
            // failed check.
            Assert.True(worker.RoundTripTime >= 1);
        }

        [Fact]
        public void AnAddressThatDoesNotParseFails()
        {
            NetworkDeviceBackgroundWorker worker;
            Assert.False(RunPing("not set", out worker));
            // A check that fails leaves RoundTripTime at 0.
            Assert.Equal(0, worker.RoundTripTime);
        }
    }
}
