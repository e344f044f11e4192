/*
 * Checks DefaultProcessor's event order around a run: OnStart, then the steps, then OnComplete,
 * with full progress even for an empty list. Each test gets a fresh processor whose three events
 * append to a shared list, which is cleared in SetUp.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using Mosaic.Processing.Runtime.Abstractions;

namespace Mosaic.Processing.Runtime.Tests
{
    public sealed class ProcessorTests
    {
        private readonly List<string> _events = new List<string>();
        private DefaultProcessor _processor;

        [SetUp]
        public void CreateProcessor()
        {
            // NUnit reuses one fixture instance for all tests in a class, so the list is cleared
            // here.
            _events.Clear();
            _processor = new DefaultProcessor();
            _processor.OnStart += () => _events.Add("start");
            _processor.OnComplete += () => _events.Add("complete");
            _processor.OnError += exception => _events.Add("error " + exception.Message);
        }

        [Test]
        public async Task RunsStepsInOrderBetweenStartAndComplete()
        {
            await _processor.ProcessAsync(new IProcessable[]
            {
                new ActionProcessable(() => _events.Add("a")),
                new ActionProcessable(() => _events.Add("b")),
            });

            Assert.That(_events, Is.EqualTo(new[] { "start", "a", "b", "complete" }));
            Assert.That(_processor.Progress.Value, Is.EqualTo(1f));
        }

        [Test]
        public async Task AnEmptyListStillStartsAndCompletes()
        {
            await _processor.ProcessAsync(new IProcessable[0]);

            Assert.That(_events, Is.EqualTo(new[] { "start", "complete" }));
            // With no steps, progress still ends at 1 rather than staying at 0.
            Assert.That(_processor.Progress.Value, Is.EqualTo(1f));
        }

        [Test]
        public void AFailureRaisesOnErrorAndRethrowsButCancellationDoesNot()
        {
            using var source = new CancellationTokenSource();
            var failing = new ActionProcessable(() => throw new InvalidOperationException("boom"));
            var cancelling = new ActionProcessable(() => source.Cancel());

            Assert.ThrowsAsync<InvalidOperationException>(async () => await _processor.ProcessAsync(new[] { failing }));
            Assert.CatchAsync<OperationCanceledException>(
                async () => await _processor.ProcessAsync(new[] { cancelling }, source.Token));

            // A failure raises OnError with its message and is rethrown, but neither run raises
            // OnComplete. The cancelled run raises OnStart only, with no OnError.
            Assert.That(_events, Is.EqualTo(new[] { "start", "error boom", "start" }));
        }
    }
}
