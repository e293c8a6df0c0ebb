/*
 * Sends staging operations to a remote service through an API client, one call per operation.
 * Batch saves and batch marks loop over the documents, so each document costs a separate call and
 * a failure part way leaves the earlier ones already sent. Each read makes two calls, one for the
 * pending count and one for the documents.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class RemoteStagingRepository : IStagingRepository
    {
        private readonly IStagingRepositoryApiClient _stagingClient;

        public RemoteStagingRepository(IStagingRepositoryApiClient stagingClient)
        {
            _stagingClient = stagingClient;
        }

        public void Save(StagingDocument stagingDocument)
        {
            _stagingClient.Save(stagingDocument);
        }

        public void Save(IEnumerable<StagingDocument> stagingDocuments)
        {
            foreach (var stagingDocument in stagingDocuments)
            {
                Save(stagingDocument);
            }
        }

        public void MarkAsProcessed(StagingDocument stagingDocument, string processName)
        {
            // The service identifies the document by Id, so the document must already carry the id
            // assigned when it was saved.
            _stagingClient.MarkAsProcessed(processName, stagingDocument.Id);
        }

        public void MarkAsProcessed(IEnumerable<StagingDocument> stagingDocuments, string processName)
        {
            foreach (var stagingDocument in stagingDocuments)
            {
                _stagingClient.MarkAsProcessed(processName, stagingDocument.Id);
            }
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName)
        {
            return GetAll(stagingType, storeId, processName, null, null, null, null);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set)
        {
            return GetAll(stagingType, storeId, processName, group, set, null, null);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, int? skipToId, int? take)
        {
            return GetAll(stagingType, storeId, processName, null, null, skipToId, take);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set, int? skipToId, int? take)
        {
            return GetAll(stagingType, storeId, processName, group, set, skipToId, take);
        }

        /// <summary>
        /// The count omits skipToId and take, so TotalCount is the full pending total for the
        /// filters while Items may be a smaller page. The two calls are separate, so the count can
        /// differ from what GetAll returns if the data changes in between.
        /// </summary>
        private ReadResult<StagingDocument> GetAll(StagingType stagingType, string storeId, string processName, string group, int? set, int? skipToId, int? take)
        {
            int totalCount = _stagingClient.GetCount(stagingType, storeId, processName, group, set);

            return new ReadResult<StagingDocument>(
                _stagingClient.GetAll(stagingType, storeId, processName, group, set, skipToId, take),
                totalCount: totalCount);
        }

        public void RemoveAllOfType(StagingType stagingType, string storeId)
        {
            _stagingClient.RemoveAllOfType(stagingType, storeId);
        }
    }
}
