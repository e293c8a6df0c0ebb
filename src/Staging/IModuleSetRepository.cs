/*
 * Tracks numbered sets per group and module: creates them, marks them ready or processed, and
 * reads the current one.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IModuleSetRepository
    {
        void MarkSetAsProcessed(string group, int set, string module);
        bool TryGetCurrentSet(string group, string module, out int currentSet);
        int GetCurrentSet(string group, string module);
        int CreateSet(string group);
        void MarkSetAsReadyForProcessing(int set);
    }
}
