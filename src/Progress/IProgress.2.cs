using System;

namespace Mosaic.Processing.Runtime.Progress
{
    /// <summary>
    /// Mutable 0–1 progress value with a change event; composites subscribe to it during a run.
    /// </summary>
    public interface IProgress
    {
        float Value { get; set; }
        event Action<float> OnValueChanged;
    }
}
