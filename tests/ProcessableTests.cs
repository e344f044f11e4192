/*
 * Checks the single steps one by one. It covers Progress clamping and change events, and
 * ActionProcessable and AsyncActionProcessable with cancellation. It also covers DelayProcessable
 * timing and edge durations, and AssetReferenceLoadProcessable starting every load together and
 * validating its list first. Last comes LoadDurationMeasurementProcess, which mirrors progress and
 * times a failed run. Gates built on TaskCompletionSource let a test hold a step open and look at
 * it midway.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Mosaic.Assets.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Abstractions;
using NUnit.Framework;

namespace Mosaic.Processing.Runtime.Tests
{
    public sealed class ProcessableTests
    {
        [Test]
        public void ProgressClampsAndIgnoresEqualWrites()
        {
            var progress = new Progress.Progress();
            var reported = new List<float>();
            progress.OnValueChanged += reported.Add;

            // 1.3 is clamped to 1 and reported. Writing 1 again equals the current value and
            // raises nothing. -2 is clamped to 0 and reported.
            progress.Value = 1.3f;
            progress.Value = 1f;
            progress.Value = -2f;

            Assert.That(reported, Is.EqualTo(new[] { 1f, 0f }));
        }

        [Test]
        public async Task ActionRunsWorkUnlessAlreadyCancelled()
        {
            var runs = 0;
            var action = new ActionProcessable(() => runs++);

            await action.ProcessAsync();
            Assert.That(action.Progress.Value, Is.EqualTo(1f));
            // An already cancelled token makes the call fail without running the work, so runs
            // stays at 1.
            Assert.CatchAsync<OperationCanceledException>(async () => await action.ProcessAsync(new CancellationToken(true)));

            Assert.That(runs, Is.EqualTo(1));
        }

        [Test]
        public async Task AsyncActionAwaitsWorkWithTheToken()
        {
            using var source = new CancellationTokenSource();
            var gate = new TaskCompletionSource<bool>();
            CancellationToken seen = default;
            var action = new AsyncActionProcessable(token =>
            {
                seen = token;
                return gate.Task.AsUniTask();
            });

            var run = action.ProcessAsync(source.Token);
            Assert.That(seen, Is.EqualTo(source.Token));
            // The run stays pending until the gate is released, showing that the step awaits the
            // returned work.
            Assert.That(run.GetAwaiter().IsCompleted, Is.False);
            gate.SetResult(true);
            await run;

            Assert.That(action.Progress.Value, Is.EqualTo(1f));
        }

        [Test]
        public void AsyncActionTurnsAQuietReturnAfterCancellationIntoCancellation()
        {
            using var source = new CancellationTokenSource();
            var action = new AsyncActionProcessable(() =>
            {
                source.Cancel();
                return UniTask.CompletedTask;
            });

            // The work returns normally, but the token was cancelled meanwhile. The step is
            // therefore expected to end in cancellation and leave progress at 0.
            Assert.CatchAsync<OperationCanceledException>(async () => await action.ProcessAsync(source.Token));
            Assert.That(action.Progress.Value, Is.EqualTo(0f));
        }

        [Test]
        public async Task DelayWaitsItsDurationWithRisingProgress()
        {
            var delay = new DelayProcessable(0.2f);
            var reported = new List<float>();
            delay.Progress.OnValueChanged += reported.Add;
            var stopwatch = Stopwatch.StartNew();

            await delay.ProcessAsync();

            // The bound sits a millisecond under 0.2 s, leaving room for timer rounding.
            Assert.That(stopwatch.Elapsed.TotalSeconds, Is.GreaterThanOrEqualTo(0.199));
            // More than two reports in ascending order show progress rising over the wait rather
            // than jumping straight to 1.
            Assert.That(reported, Has.Count.GreaterThan(2).And.Ordered);
            Assert.That(reported.Last(), Is.EqualTo(1f));
        }

        [Test]
        public void DelayEdgeDurations()
        {
            var negative = new DelayProcessable(-1f);
            // A negative duration finishes at once, already at full progress, while NaN and
            // infinity are refused in the constructor.
            Assert.That(negative.ProcessAsync().GetAwaiter().IsCompleted, Is.True);
            Assert.That(negative.Progress.Value, Is.EqualTo(1f));

            Assert.Throws<ArgumentOutOfRangeException>(() => new DelayProcessable(float.NaN));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DelayProcessable(float.PositiveInfinity));
        }

        [Test]
        public void DelayEndsWhenCancelled()
        {
            using var source = new CancellationTokenSource(TimeSpan.FromMilliseconds(50));
            var delay = new DelayProcessable(60f);

            // The 60 s delay is cut off by the 50 ms timeout and must not reach full progress.
            Assert.CatchAsync<OperationCanceledException>(async () => await delay.ProcessAsync(source.Token));
            Assert.That(delay.Progress.Value, Is.LessThan(1f));
        }

        [Test]
        public async Task AssetLoadStartsEveryReferenceBeforeAnyFinishes()
        {
            var references = new[] { new GatedReference(), new GatedReference() };
            var load = new AssetReferenceLoadProcessable(new ListProvider(references));

            var run = load.ProcessAsync();
            // Both references must have been started while neither gate is released; progress
            // stays at 0 until the loads finish.
            Assert.That(references.All(reference => reference.Started), Is.True);
            Assert.That(load.Progress.Value, Is.EqualTo(0f));
            foreach (var reference in references)
            {
                reference.Gate.SetResult(true);
            }

            await run;
            Assert.That(load.Progress.Value, Is.EqualTo(1f));
        }

        [Test]
        public void AssetLoadRefusesANullListOrEntryBeforeAnyLoad()
        {
            var reference = new GatedReference();
            var nullList = new AssetReferenceLoadProcessable(new ListProvider(null));
            var nullEntry = new AssetReferenceLoadProcessable(new ListProvider(new IAssetReference[] { reference, null }));

            Assert.ThrowsAsync<InvalidOperationException>(async () => await nullList.ProcessAsync());
            Assert.ThrowsAsync<InvalidOperationException>(async () => await nullEntry.ProcessAsync());
            // The first entry is valid, yet it was never loaded, so the whole list is checked
            // before any load begins.
            Assert.That(reference.Started, Is.False);
        }

        [Test]
        public async Task MeasurementMirrorsProgressAndTimesAFailingRun()
        {
            var gate = new TaskCompletionSource<bool>();
            var inner = new AsyncActionProcessable(() => gate.Task.AsUniTask());
            var measured = new LoadDurationMeasurementProcess(inner);

            var run = measured.ProcessAsync();
            inner.Progress.Value = 0.4f;
            Assert.That(measured.Progress.Value, Is.EqualTo(0.4f));
            // Waiting 50 ms before failing gives Elapsed a lower bound; the assertion asks for 40
            // ms, below that wait.
            await Task.Delay(50);
            gate.SetException(new InvalidOperationException());

            Assert.ThrowsAsync<InvalidOperationException>(async () => await run);
            // Elapsed is expected to be set even though the inner step failed.
            Assert.That(measured.Elapsed, Is.GreaterThanOrEqualTo(TimeSpan.FromMilliseconds(40)));
        }

        private sealed class GatedReference : IAssetReference
        {
            public TaskCompletionSource<bool> Gate { get; } = new TaskCompletionSource<bool>();

            public bool Started { get; private set; }

            /// <summary>
            /// Records that loading began and returns a task that finishes only when the test
            /// completes Gate.
            /// </summary>
            public Task LoadAsync()
            {
                Started = true;
                return Gate.Task;
            }
        }

        private sealed class ListProvider : IAssetReferenceProvider
        {
            private readonly IReadOnlyList<IAssetReference> _references;

            public ListProvider(IReadOnlyList<IAssetReference> references)
            {
                _references = references;
            }

            public IReadOnlyList<IAssetReference> GetAssetReferences() => _references;
        }
    }
}
