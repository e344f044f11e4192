/*
 * Checks that ProcessProviderGroup folds every provider's process into one step of the type its
 * mode selects. It also checks that each bad configuration makes GetProcess throw
 * InvalidOperationException naming the group or the offending GameObject. Groups are built by
 * writing their private fields through reflection. Providers are GameObjects carrying a test
 * component whose process comes from a delegate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using NUnit.Framework;
using UnityEngine;

namespace Mosaic.Processing.Runtime.Tests
{
    public sealed class ProcessProviderGroupTests
    {
        [TestCase(GroupProcessingMode.Sequential, typeof(SequentialProcessable))]
        [TestCase(GroupProcessingMode.Parallel, typeof(ParallelProcessable))]
        public async Task GathersEveryProviderIntoOneStep(GroupProcessingMode mode, Type stepType)
        {
            var order = new List<string>();
            var group = CreateGroup(mode, new List<GameObject>
            {
                CreateProviderObject("A", () => new Process()
                    .AddProcessable(new ActionProcessable(() => order.Add("a1")))
                    .AddProcessable(new ActionProcessable(() => order.Add("a2")))),
                CreateProviderObject("B", () => new Process().AddProcessable(new ActionProcessable(() => order.Add("b")))),
            });

            var steps = group.GetProcess().GetProcessables();
            Assert.That(steps, Has.Count.EqualTo(1));
            Assert.That(steps[0], Is.TypeOf(stepType));
            await steps[0].ProcessAsync();

            // The same order is expected in both modes.
            Assert.That(order, Is.EqualTo(new[] { "a1", "a2", "b" }));
        }

        [Test]
        public void FailuresNameTheGroupOrObject()
        {
            // Returns the exception message; Assert.Throws fails the test if GetProcess does not
            // throw.
            string Failure(List<GameObject> providers) =>
                Assert.Throws<InvalidOperationException>(
                    () => CreateGroup(GroupProcessingMode.Sequential, providers).GetProcess()).Message;

            // A missing list or a null entry names the group, Boot. An object without a provider
            // component, or a provider that returns no process, names that object.
            Assert.That(Failure(null), Does.Contain("Boot"));
            Assert.That(Failure(new List<GameObject> { null }), Does.Contain("Boot"));
            Assert.That(Failure(new List<GameObject> { new GameObject("Empty") }), Does.Contain("Empty"));
            Assert.That(Failure(new List<GameObject> { CreateProviderObject("Silent", () => null) }), Does.Contain("Silent"));
        }

        private static GameObject CreateProviderObject(string name, Func<IProcess> createProcess)
        {
            var gameObject = new GameObject(name);
            gameObject.AddComponent<Provider>().CreateProcess = createProcess;
            return gameObject;
        }

        // Fills the serialized fields as Unity's serializer does.
        private static ProcessProviderGroup CreateGroup(GroupProcessingMode mode, List<GameObject> providers)
        {
            var group = new ProcessProviderGroup();
            // GetField returns null for a name that no longer matches, and the SetValue call then
            // throws a NullReferenceException.
            void Set(string field, object value) => typeof(ProcessProviderGroup)
                .GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(group, value);
            Set("providers", providers);
            Set("groupName", "Boot");
            Set("processingMode", mode);
            return group;
        }

        private sealed class Provider : MonoBehaviour, IProcessProvider
        {
            public Func<IProcess> CreateProcess { get; set; }

            /// <summary>
            /// Calls the delegate on every request, so a delegate returning null reaches the group
            /// as a null process.
            /// </summary>
            public IProcess GetProcess() => CreateProcess();
        }
    }
}
