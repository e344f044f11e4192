using System;

namespace Mosaic.Processing.Runtime.Progress
{
    /// <summary>
    /// Mutable progress tracker for one processable or processor.
    /// </summary>
    /// <remarks>
    /// Create one tracker for one progress owner. Do not share the same tracker between multiple
    /// processables, processors, UI subscribers, and unrelated lifecycle scopes.
    /// </remarks>
    public sealed class Progress : IProgress
    {
        /// <summary>
        /// Raised only when the assigned value differs from the previous value.
        /// </summary>
        /// <remarks>
        /// Handlers remain registered until removed because <see cref="IProgress"/> does not expose
        /// a public detached state. Use a dedicated tracker to make normal owner disposal effective.
        /// </remarks>
        public event Action<float> OnValueChanged;

        private float _value;

        /// <summary>
        /// Gets the inclusive lower bound for <see cref="Value"/>.
        /// </summary>
        public float Min => 0f;

        /// <summary>
        /// Gets the inclusive upper bound for <see cref="Value"/>.
        /// </summary>
        public float Max => 1f;

        /// <summary>
        /// Gets or sets current progress between <see cref="Min"/> and <see cref="Max"/>.
        /// </summary>
        public float Value
        {
            get => _value;
            set
            {
                // Out-of-range input such as 1.3 is stored as 1 and reported as 1, so listeners
                // never see values outside 0 to 1.
                var clamped = Math.Clamp(value, Min, Max);
                // With the value already clamped, equality counts as a change of less than
                // float.Epsilon, so repeated equal writes raise no event.
                if (Math.Abs(_value - clamped) < float.Epsilon)
                {
                    return;
                }

                _value = clamped;
                // The event fires after the field is updated, so a handler reading Value sees the
                // new value.
                OnValueChanged?.Invoke(clamped);
            }
        }
    }
}
