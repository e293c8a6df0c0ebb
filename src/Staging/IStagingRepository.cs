/*
 * Saves staging documents, marks them processed under a process name, reads them by type and
 * store, and removes all documents of a type for a store.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IStagingRepository
    {
        void Save(StagingDocument stagingDocument);
        void Save(IEnumerable<StagingDocument> stagingDocuments);
        void MarkAsProcessed(StagingDocument stagingDocument, string processName);
        void MarkAsProcessed(IEnumerable<StagingDocument> stagingDocuments, string processName);
        /// <summary>
        /// The four overloads add an optional group and set filter and a nullable skipToId and take
        /// pair.
        /// </summary>
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName);
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set);
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, int? skipToId, int? take);
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set, int? skipToId, int? take);
        void RemoveAllOfType(StagingType stagingType, string storeId);
    }
}
