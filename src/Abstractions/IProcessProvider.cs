/*
 * Something that can build and return an IProcess on request.
 */
namespace Mosaic.Processing.Runtime.Abstractions
{
    public interface IProcessProvider
    {
        IProcess GetProcess();
    }
}
