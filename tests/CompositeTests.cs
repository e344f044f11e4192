/*
 * Checks how the composite steps run their children and combine progress. A sequence runs one
 * child at a time and reports progress by index. A parallel step starts every child at once and
 * reports the mean. A Process runs its added steps in order and resets to zero on each run. Gated
 * AsyncActionProcessable children hold a run open so progress can be read midway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using NUnit.Framework;

namespace Mosaic.Processing.Runtime.Tests
{
    public sealed class CompositeTests
    {
        [Test]
        public async Task SequentialRunsInOrderWithIndexedProgress()
        {
            var order = new List<string>();
            var gate = new TaskCompletionSource<bool>();
            var second = new AsyncActionProcessable(() =>
            {
                order.Add("second");
                return gate.Task.AsUniTask();
            });
            var sequence = new SequentialProcessable(new IProcessable[]
            {
                new ActionProcessable(() => order.Add("first")),
                second,
            });

            // With the first child done and the second at 0.5, indexed progress is (1 + 0.5) / 2 =
            // 0.75.
            var run = sequence.ProcessAsync();
            second.Progress.Value = 0.5f;
            Assert.That(sequence.Progress.Value, Is.EqualTo(0.75f));
            gate.SetResult(true);
            await run;

            Assert.That(order, Is.EqualTo(new[] { "first", "second" }));
            Assert.That(sequence.Progress.Value, Is.EqualTo(1f));
        }

        [Test]
        public async Task SequentialFromProcessesFlattensInOrderAndRefusesNulls()
        {
            var order = new List<int>();
            var processes = new[]
            {
                new Process()
                    .AddProcessable(new ActionProcessable(() => order.Add(1)))
                    .AddProcessable(new ActionProcessable(() => order.Add(2))),
                new Process().AddProcessable(new ActionProcessable(() => order.Add(3))),
            };

            await new SequentialProcessable(processes).ProcessAsync();

            Assert.That(order, Is.EqualTo(new[] { 1, 2, 3 }));
            // Null entries are refused at construction, for both the process and the processable
            // overloads.
            Assert.Throws<ArgumentException>(() => new SequentialProcessable(new IProcess[] { null }));
            Assert.Throws<ArgumentException>(() => new SequentialProcessable(new IProcessable[] { null }));
        }

        [Test]
        public async Task ParallelFromProcessesStartsAllTogetherWithMeanProgress()
        {
            var started = 0;
            var gates = new[] { new TaskCompletionSource<bool>(), new TaskCompletionSource<bool>() };
            var children = gates
                .Select(gate => new AsyncActionProcessable(() =>
                {
                    started++;
                    return gate.Task.AsUniTask();
                }))
                .ToArray();
            var parallel = new ParallelProcessable(children.Select(child => new Process().AddProcessable(child)));

            var run = parallel.ProcessAsync();
            // Both children must have started before ProcessAsync hands back its pending task.
            Assert.That(started, Is.EqualTo(2));
            children[1].Progress.Value = 0.5f;
            // The mean of 0 and 0.5 is 0.25. Once the first gate completes, its child reports 1
            // and the mean becomes (1 + 0.5) / 2 = 0.75, which is checked right after SetResult
            // without awaiting.
            Assert.That(parallel.Progress.Value, Is.EqualTo(0.25f));
            gates[0].SetResult(true);
            Assert.That(parallel.Progress.Value, Is.EqualTo(0.75f));
            gates[1].SetResult(true);
            await run;

            Assert.That(parallel.Progress.Value, Is.EqualTo(1f));
        }

        [Test]
        public async Task ProcessRunsAddedStepsInOrderFromZeroEachRun()
        {
            var order = new List<int>();
            var first = new ActionProcessable(() => order.Add(1));
            var second = new ActionProcessable(() => order.Add(2));
            var process = new Process().AddProcessable(first).AddProcessable(second);
            var reported = new List<float>();
            process.Progress.OnValueChanged += reported.Add;

            Assert.That(process.GetProcessables(), Is.EqualTo(new[] { first, second }));
            await process.ProcessAsync();
            await process.ProcessAsync();

            Assert.That(order, Is.EqualTo(new[] { 1, 2, 1, 2 }));
            // The first run starts at the default 0, which raises no event. The second run's reset
            // from 1 to 0 does raise one, so the second run adds 0, 0.5 and 1.
            Assert.That(reported, Is.EqualTo(new[] { 0.5f, 1f, 0f, 0.5f, 1f }));
        }
    }
}
