/*
 * Counts, reads, marks processed, saves and removes staging documents by type and store.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IStagingRepositoryApiClient
    {
        /// <summary>
        /// Count and GetAll share the same filters, which default to null when omitted.
        /// </summary>
        int GetCount(StagingType stagingType, string storeId, string processName, string group = null, int? set = null);
        IEnumerable<StagingDocument> GetAll(StagingType stagingType, string storeId, string processName, string group = null, int? set = null, int? skipToId = null, int? take = null);
        void MarkAsProcessed(string processName, int stagingDocumentId);
        void RemoveAllOfType(StagingType stagingType, string storeId);
        void Save(StagingDocument stagingDocument);
    }
}
