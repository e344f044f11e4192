/*
 * Builds a parallel processable from whole processes by flattening each process's processables, in
 * process order, into one list. It reuses SequentialProcessable.Materialize for copying and
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mosaic.Processing.Runtime.Abstractions;

namespace Mosaic.Processing.Runtime
{
    public sealed partial class ParallelProcessable : IProcessable
    {
        public ParallelProcessable(IEnumerable<IProcess> processes)
        {
            if (processes == null)
            {
                throw new ArgumentNullException(nameof(processes));
            }

            // Copying first means a lazy source is enumerated once, and null processes are
            // rejected before GetProcessables is called on any of them.
            List<IProcess> materialized = processes.ToList();
            if (materialized.Any(item => item == null))
            {
                throw new ArgumentException(
                    "The process collection cannot contain null entries.",
                    nameof(processes));
            }

            _items = SequentialProcessable.Materialize(
                materialized.SelectMany(item => item.GetProcessables()),
                nameof(processes));
        }
    }
}
