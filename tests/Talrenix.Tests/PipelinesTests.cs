/*
 * Exercises Pipeline<T> with PipeAction<T> steps over a small Counter context. The cases are
 * retries, failure without retries, skipping a step that cannot run, cancellation mid-step and
 * weighted progress. Steps receive the context by ref along with a PipeProgress, and Execute
 * returns whether the run finished. An optional callback collects either log lines or overall
 * progress values. Tests that fail on purpose set RetryDelay to 0 so that retries happen at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talrenix.Pipelines;
using Xunit;

namespace Talrenix.Tests
{
    public class PipelinesTests
    {
        /// <summary>
        /// A class, so every step changes the same object the test checks afterwards.
        /// </summary>
        public class Counter
        {
            public int Runs;
        }

        [Fact]
        public async Task StepThatFailsOnceIsRetriedAndTheRunFinishes()
        {
            var pipeline = new Pipeline<Counter>("Program") { RetryDelay = 0 };
            pipeline.Add(new PipeAction<Counter>("Flaky", (ref Counter c, PipeProgress p) =>
            {
                // On the first call Runs reaches 1 and the step throws; the retry takes Runs to 2
                // and returns normally.
                if (++c.Runs == 1) throw new InvalidOperationException("first try fails");
            }, RetryPolicy.Retry, retries: 2));
            var messages = new List<string>();
            var counter = new Counter();

            // Messages are added under a lock, so callbacks arriving from more than one thread
            // cannot corrupt the list.
            bool ok = await pipeline.Execute(counter, (string m) => { lock (messages) messages.Add(m); });

            Assert.True(ok);
            Assert.Equal(2, counter.Runs);
            Assert.Equal(PipeActionState.Finished, pipeline.State);
            Assert.Contains(messages, m => m.Contains("Exception: first try fails"));
            Assert.Contains(messages, m => m.Contains("Retrying..."));
        }

        [Fact]
        public async Task RetriesExceededAndNoPolicyEndInError()
        {
            var retried = new Pipeline<Counter>("Retried") { RetryDelay = 0 };
            // retries: 1 allows one retry after the first failure, giving two runs before the
            // pipeline ends in Error.
            retried.Add(new PipeAction<Counter>("Broken", (ref Counter c, PipeProgress p) => { c.Runs++; throw new Exception("no"); }, RetryPolicy.Retry, retries: 1));
            var counter = new Counter();
            Assert.False(await retried.Execute(counter));
            Assert.Equal(2, counter.Runs);
            Assert.Equal(PipeActionState.Error, retried.State);

            var once = new Pipeline<Counter>("Once") { RetryDelay = 0 };
            // With no policy given, the first failure ends the run after a single call.
            once.Add(new PipeAction<Counter>("Broken", (ref Counter c, PipeProgress p) => { c.Runs++; throw new Exception("no"); }));
            counter = new Counter();
            Assert.False(await once.Execute(counter));
            Assert.Equal(1, counter.Runs);
        }

        [Fact]
        public async Task ContinuePolicySkipsAStepThatCannotExecute()
        {
            var pipeline = new Pipeline<Counter>("Skip") { RetryDelay = 0 };
            // CanExecute returns false, and the Continue policy turns that into a skip; the +100
            // would show in Runs if the body had run.
            pipeline.Add(new PipeAction<Counter>("Never", (ref Counter c) => false, (ref Counter c, PipeProgress p) => c.Runs += 100, RetryPolicy.Continue));
            pipeline.Add(new PipeAction<Counter>("Always", (ref Counter c, PipeProgress p) => c.Runs++));
            var counter = new Counter();
            var messages = new List<string>();

            Assert.True(await pipeline.Execute(counter, (string m) => { lock (messages) messages.Add(m); }));
            // Only the Always step counted.
            Assert.Equal(1, counter.Runs);
            Assert.Contains(messages, m => m.Contains("Skipping..."));
        }

        [Fact]
        public async Task CancelStopsTheRunAtTheNextReport()
        {
            var pipeline = new Pipeline<Counter>("Cancelled");
            // Completed from inside the step, so that Cancel is called while Long is running.
            var started = new TaskCompletionSource<bool>();
            pipeline.Add(new PipeAction<Counter>("Long", (ref Counter c, PipeProgress p) =>
            {
                started.SetResult(true);
                for (int i = 0; i < 200; i++)
                {
                    System.Threading.Thread.Sleep(20);
                    // Each Report is a point where a pending cancel can stop the step. The loop of
                    // 200 × 20 ms bounds the step at about 4 s if it is never cancelled.
                    p.Report(i / 2.0);
                }
            }));
            pipeline.Add(new PipeAction<Counter>("After", (ref Counter c, PipeProgress p) => c.Runs++));
            var counter = new Counter();

            Task<bool> run = pipeline.Execute(counter);
            await started.Task;
            pipeline.Cancel();

            Assert.False(await run);
            Assert.Equal(PipeActionState.Canceled, pipeline.State);
            // The After step never ran.
            Assert.Equal(0, counter.Runs);
        }

        [Fact]
        public async Task OverallProgressIsWeightedByEachStep()
        {
            var pipeline = new Pipeline<Counter>("Weighted");
            var seen = new List<double>();
            // Weights 1 and 3 make 4 in total, so Light covers 25 % of overall progress and Heavy
            // covers 75 %.
            pipeline.Add(new PipeAction<Counter>("Light", (ref Counter c, PipeProgress p) => p.Report(50), 1));
            pipeline.Add(new PipeAction<Counter>("Heavy", (ref Counter c, PipeProgress p) => p.Report(50), 3));

            Assert.True(await pipeline.Execute(new Counter(), (double v) => { lock (seen) seen.Add(v); }));

            // Half of the first step is 12.5 %, all of it 25 %, then half of the second 25 + 37.5.
            Assert.Contains(12.5, seen);
            Assert.Contains(25.0, seen);
            Assert.Contains(62.5, seen);
            // The last value reported is the finished run, at 100.
            Assert.Equal(100.0, seen[seen.Count - 1]);
        }
    }
}
