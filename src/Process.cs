using System;
using System.Collections.Generic;
using Mosaic.Processing.Runtime.Abstractions;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Ordered collection of processables; AddProcessable returns this instance so calls can be
    /// chained.
    /// </summary>
    public sealed class Process : IProcess
    {
        private readonly List<IProcessable> _processables = new List<IProcessable>();

        public IProcess AddProcessable(IProcessable processable)
        {
            _processables.Add(processable ?? throw new ArgumentNullException(nameof(processable)));
            return this;
        }

        public IReadOnlyList<IProcessable> GetProcessables()
        {
            // Returns the live list, so later additions are visible to anyone holding it.
            return _processables;
        }
    }
}
