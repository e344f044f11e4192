using System;
using UnityEngine;

namespace Mosaic.Processing.Runtime.Progress
{
    /// <summary>
    /// Progress holder that clamps every assigned value to 0–1 before storing it.
    /// </summary>
    public sealed class Progress : IProgress
    {
        private float _value;

        public float Value
        {
            get => _value;
            set
            {
                _value = Mathf.Clamp01(value);
                // Raised on every assignment, even when the clamped value did not change.
                OnValueChanged?.Invoke(_value);
            }
        }

        public event Action<float> OnValueChanged;
    }
}
