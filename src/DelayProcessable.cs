using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;
using UnityEngine;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Completes after a configurable time has elapsed.
    /// </summary>
    public sealed class DelayProcessable : IProcessable
    {
        private readonly float _durationSeconds;

        /// <summary>
        /// Gets processable progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Creates a delay processable.
        /// </summary>
        /// <param name="durationSeconds">Requested delay in seconds.</param>
        public DelayProcessable(float durationSeconds)
        {
            if (float.IsNaN(durationSeconds) || float.IsInfinity(durationSeconds))
            {
                throw new ArgumentOutOfRangeException(nameof(durationSeconds));
            }

            // Negative durations are clamped to zero and complete immediately; NaN and infinity
            // are rejected above because they would never finish.
            _durationSeconds = Math.Max(0f, durationSeconds);
        }

        /// <summary>
        /// Waits for the configured duration.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            Progress.Value = 0f;
            cancellationToken.ThrowIfCancellationRequested();

            if (_durationSeconds <= 0f)
            {
                Progress.Value = 1f;
                return;
            }

            // Real-time startup delays should advance even when gameplay time-scale is zero.
            var startedAt = Time.realtimeSinceStartup;

            // The loop ends once the elapsed ratio is clamped to 1; for 2 seconds, 0.5 seconds
            // elapsed reports 0.25.
            while (Progress.Value < 1f)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Progress.Value = (Time.realtimeSinceStartup - startedAt) / _durationSeconds;

                // This avoids yielding one more frame after progress has already reached 1.
                if (Progress.Value < 1f)
                {
                    // Yielding with the token lets cancellation end a wait that falls between
                    // frames.
                    await UniTask.Yield(
                        PlayerLoopTiming.Update,
                        cancellationToken
                    );
                }
            }
        }
    }
}
