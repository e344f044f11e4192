/*
 * Builds a sequential processable from whole processes by flattening their processables, in
 * process order, into one validated list. Materialize is the shared check used both by this
 * constructor and by the ParallelProcessable one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mosaic.Processing.Runtime.Abstractions;

namespace Mosaic.Processing.Runtime
{
    public sealed partial class SequentialProcessable : IProcessable
    {
        public SequentialProcessable(IEnumerable<IProcess> processes)
        {
            if (processes == null)
            {
                throw new ArgumentNullException(nameof(processes));
            }

            List<IProcess> materialized = processes.ToList();
            if (materialized.Any(item => item == null))
            {
                throw new ArgumentException(
                    "The process collection cannot contain null entries.",
                    nameof(processes));
            }

            // nameof(processes) is passed so that any exception from Materialize names this
            // constructor's argument.
            _items = Materialize(
                materialized.SelectMany(item => item.GetProcessables()),
                nameof(processes));
        }

        internal static IReadOnlyList<IProcessable> Materialize(
            IEnumerable<IProcessable> processables,
            string parameterName)
        {
            if (processables == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            // ToList takes a snapshot: GetProcessables runs here, during construction, and
            // processables added to a source process afterwards are not included.
            List<IProcessable> materialized = processables.ToList();
            if (materialized.Any(item => item == null))
            {
                throw new ArgumentException(
                    "The processable collection cannot contain null entries.",
                    parameterName);
            }

            return materialized;
        }
    }
}
