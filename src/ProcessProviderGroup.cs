/*
 * Combines several provider GameObjects, set in the Unity inspector, into one process. GetProcess
 * asks each GameObject's provider component for its process and flattens those processables in
 * list order. It wraps them in one sequential or parallel processable, chosen by the serialized
 * mode, and returns that as the only step of a new Process. A missing link anywhere in this chain
 * throws InvalidOperationException naming the group or GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mosaic.Processing.Runtime.Abstractions;

namespace Mosaic.Processing.Runtime
{
    public enum GroupProcessingMode
    {
        Sequential,
        Parallel,
    }

    [System.Serializable]
    public sealed class ProcessProviderGroup : IProcessProvider
    {
        [UnityEngine.SerializeField]
        private List<UnityEngine.GameObject> providers = new List<UnityEngine.GameObject>();
        [UnityEngine.SerializeField]
        private string groupName;
        [UnityEngine.SerializeField]
        private GroupProcessingMode processingMode;

        public IProcess GetProcess()
        {
            if (providers == null)
            {
                throw new InvalidOperationException(
                    $"Process-provider group '{groupName}' has no provider collection.");
            }

            List<IProcessable> children = providers
                .SelectMany(GetProcessables)
                .ToList();

            // Values outside the two named modes, such as an out-of-range integer in serialized
            // data, throw.
            IProcessable processable = processingMode switch
            {
                GroupProcessingMode.Sequential => new SequentialProcessable(children),
                GroupProcessingMode.Parallel => new ParallelProcessable(children),
                _ => throw new ArgumentOutOfRangeException()
            };

            return new Process().AddProcessable(processable);
        }

        private IEnumerable<IProcessable> GetProcessables(UnityEngine.GameObject providerObject)
        {
            // Unity's overloaded equality also treats a destroyed GameObject as null here.
            if (providerObject == null)
            {
                throw new InvalidOperationException(
                    $"Process-provider group '{groupName}' contains a null GameObject.");
            }

            // If several MonoBehaviours implement IProcessProvider, only the first returned by
            // GetComponents is used.
            IProcessProvider provider = providerObject
                .GetComponents<UnityEngine.MonoBehaviour>()
                .OfType<IProcessProvider>()
                .FirstOrDefault();

            if (provider == null)
            {
                throw new InvalidOperationException(
                    $"GameObject '{providerObject.name}' does not contain an {nameof(IProcessProvider)}.");
            }

            IProcess process = provider.GetProcess() ??
                throw new InvalidOperationException(
                    $"Provider on '{providerObject.name}' returned null.");

            // Only the processables are taken, so the returned Process object and its progress are
            // dropped.
            return process.GetProcessables();
        }
    }
}
