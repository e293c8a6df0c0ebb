/*
 * Offers the module set repository's operations except TryGetCurrentSet, keyed by group, module
 * and set number.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IModuleSetRepositoryApiClient
    {
        void MarkSetAsProcessed(string group, int set, string module);
        int GetCurrentSet(string group, string module);
        int CreateSet(string group);
        void MarkSetAsReadyForProcessing(int set);
    }
}
