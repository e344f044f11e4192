/*
 * Holds an ordered list of processables and runs them one after another by wrapping them in a
 * SequentialProcessable, whose progress it copies into its own. Callers add steps with the
 * chainable AddProcessable, then call ProcessAsync, and each run builds a fresh sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime
{
    public sealed class Process : IProcess
    {
        private readonly List<IProcessable> _processables = new List<IProcessable>();

        /// <summary>
        /// Gets process progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        public IProcess AddProcessable(IProcessable processable)
        {
            _processables.Add(processable ?? throw new ArgumentNullException(nameof(processable)));
            return this;
        }

        public IReadOnlyList<IProcessable> GetProcessables()
        {
            // Returns the live internal list rather than a copy, so later additions show through
            // it.
            return _processables;
        }

        /// <summary>
        /// Runs the processables in insertion order, mirroring the sequence's progress.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            // Reset first, so a second run does not begin from the previous run's final value.
            Progress.Value = 0f;
            var sequence = new SequentialProcessable(_processables);
            sequence.Progress.OnValueChanged += value => Progress.Value = value;
            return sequence.ProcessAsync(cancellationToken);
        }
    }
}
