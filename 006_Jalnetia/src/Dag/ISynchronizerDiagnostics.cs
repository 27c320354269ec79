/*
 * Exposes counters for sync, create, delete, add-child and remove-child operations, plus a reset
 * method.
 */
namespace Jalnetia.Dag
{
    public interface ISynchronizerDiagnostics
    {
        void ResetCounters();

        int SyncCount { get; }

        int CreateCount { get; }

        int DeleteCount { get; }

        int AddChildCount { get; }

        int RemoveChildCount { get; }
    }
}
