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
        [Test]
        public async Task RunsStepsInOrderBetweenStartAndComplete()
        {
            var events = new List<string>();
            var processor = new DefaultProcessor();
            processor.OnStart += () => events.Add("start");
            processor.OnComplete += () => events.Add("complete");
            processor.OnError += _ => events.Add("error");

            await processor.ProcessAsync(new IProcessable[]
            {
                new ActionProcessable(() => events.Add("a")),
                new ActionProcessable(() => events.Add("b")),
            });

            Assert.That(events, Is.EqualTo(new[] { "start", "a", "b", "complete" }));
            Assert.That(processor.Progress.Value, Is.EqualTo(1f));
        }
    }
}
