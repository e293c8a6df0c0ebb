/*
 * Forwards each set operation unchanged to an API client, so how sets behave depends on the
 * service behind IModuleSetRepositoryApiClient.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class RemoteModuleSetRepositiory : IModuleSetRepository
    {
        private readonly IModuleSetRepositoryApiClient _client;

        public RemoteModuleSetRepositiory(IModuleSetRepositoryApiClient client)
        {
            _client = client;
        }

        public int CreateSet(string group)
        {
            return _client.CreateSet(group);
        }

        public int GetCurrentSet(string group, string module)
        {
            return _client.GetCurrentSet(group, module);
        }

        public void MarkSetAsProcessed(string group, int set, string module)
        {
            _client.MarkSetAsProcessed(group, set, module);
        }

        public void MarkSetAsReadyForProcessing(int set)
        {
            _client.MarkSetAsReadyForProcessing(set);
        }

        /// <summary>
        /// Makes one GetCurrentSet call and treats any value above -1 as found: for example, 5
        /// gives true and -1 gives false.
        /// </summary>
        public bool TryGetCurrentSet(string group, string module, out int currentSet)
        {
            currentSet = _client.GetCurrentSet(group, module);
            return currentSet > -1;
        }
    }
}
