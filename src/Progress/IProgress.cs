using System;

namespace Mosaic.Processing.Runtime.Progress
{
    /// <summary>
    /// Tracks the ratio of completed work for one <see cref="Abstractions.IProcessable"/> kind.
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// Raised when <see cref="Value"/> changes to a different numeric value.
        /// </summary>
        /// <remarks>
        /// Equal assignments are ignored. Handlers remain valid for the lifetime of the
        /// tracker, which should therefore be unique to its progress owner rather than shared.
        /// </remarks>
        event Action<float> OnValueChanged;

        /// <summary>
        /// Gets or sets the completed-work ratio. Assignments are clamped to the inclusive
        /// range defined by <see cref="Min"/> and <see cref="Max"/>.
        /// </summary>
        float Value { get; set; }

        /// <summary>
        /// Gets the inclusive lower bound for <see cref="Value"/>.
        /// </summary>
        float Min { get; }

        /// <summary>
        /// Gets the inclusive upper bound for <see cref="Value"/>.
        /// </summary>
        float Max { get; }
    }
}
