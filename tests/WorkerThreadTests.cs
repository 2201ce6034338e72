/*
 * Checks WorkerThread's timed Join while its body is still blocked, and what the worker then finds
 * on its cancel event.
 */
using System;
using System.Threading;
using Xunit;

namespace Igc2GoogleEarth.Tests
{
    public class WorkerThreadTests
    {
        [Fact]
        public void ATimedJoinThatExpiresLeavesTheRunningWorkerItsCancelEvent()
        {
            using (var release = new ManualResetEvent(false))
            {
                bool cancelled = false;
                // It is set to null first so the lambda can capture it. It is assigned before
                // Start, so the body never sees null.
                WorkerThread worker = null;
                worker = new WorkerThread("Test thread", () =>
                {
                    release.WaitOne();
                    // A zero timeout only samples the event. Both expired joins have already run
                    // at this point, and the event is still there to read.
                    cancelled = worker.WaitOne(0);
                });
                worker.Start();

                // Both Join overloads return false while the body waits on release.
                Assert.False(worker.Join(50));
                Assert.False(worker.Join(TimeSpan.FromMilliseconds(50)));
                release.Set();
                Assert.True(worker.Join(5000));
                Assert.True(cancelled);
            }
        }
    }
}
