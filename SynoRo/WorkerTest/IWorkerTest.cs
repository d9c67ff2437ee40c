/*
 * Declares a single DoWork operation for a platform-specific worker implementation.
 */
namespace WorkerTest
{
    public interface IWorkerTest
    {
        void DoWork();
    }
}
