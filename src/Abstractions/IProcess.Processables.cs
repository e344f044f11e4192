/*
 * Lets a process collect processables and hand them back as a read-only list.
 */
using System.Collections.Generic;

namespace Mosaic.Processing.Runtime.Abstractions
{
    public partial interface IProcess
    {
        IProcess AddProcessable(IProcessable processable);
        IReadOnlyList<IProcessable> GetProcessables();
    }
}
