/*
 * Keeps staging documents in a list and records, per document key, the names of the processes that
 * handled them, all inside this instance. Saving replaces any document with the same key, compared
 * case-insensitively. Reads filter by type, store and optionally group and set, skipping documents
 * whose key already has the process recorded. Results are copied into arrays, so TotalCount equals
 * the number of items returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class InMemoryStagingRepository : IStagingRepository
    {
        private readonly List<StagingDocument> _stagingDocuments = new List<StagingDocument>();
        /// <summary>
        /// Marks are keyed by document key rather than Id. A document saved again under an already
        /// marked key therefore counts as processed, and RemoveAllOfType leaves these entries in
        /// place.
        /// </summary>
        private readonly ConcurrentDictionary<string, HashSet<string>> _processedList = new ConcurrentDictionary<string, HashSet<string>>();

        public void Save(StagingDocument stagingDocument)
        {
            if (stagingDocument == null)
            {
                throw new ArgumentNullException(nameof(stagingDocument));
            }

            // Key comparison ignores case, so "ABC" replaces an existing "abc".
            _stagingDocuments.RemoveAll(x => x.Key.Equals(stagingDocument.Key, StringComparison.OrdinalIgnoreCase));
            _stagingDocuments.Add(stagingDocument);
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
            // GetOrAdd creates the set on first use, and Add on a HashSet ignores a repeated
            // process name.
            _processedList
                .GetOrAdd(stagingDocument.Key, new HashSet<string>())
                .Add(processName);
        }

        public void MarkAsProcessed(IEnumerable<StagingDocument> stagingDocuments, string processName)
        {
            foreach (var stagingDocument in stagingDocuments)
            {
                MarkAsProcessed(stagingDocument, processName);
            }
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName)
        {
            // With two nulls this call resolves to the skipToId/take overload, since null cannot
            // convert to the int set parameter.
            return GetAllOfType(stagingType, storeId, processName, null, null);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set)
        {
            return GetAllOfType(stagingType, storeId, processName, group, set, null, null);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, int? skipToId, int? take)
        {
            // Without skipToId the bound is -1, so any Id above -1 qualifies, and
            // Take(int.MaxValue) means no limit.
            var items = _stagingDocuments.Where(x => x.Type == stagingType && x.StoreId == storeId && !HasBeenProcessed(x.Key, processName) && x.Id > (skipToId ?? -1));

            return new ReadResult<StagingDocument>(items.Take(take ?? int.MaxValue).ToArray());
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set, int? skipToId, int? take)
        {
            var items = _stagingDocuments.Where(x => x.Type == stagingType && x.StoreId == storeId && x.Group == group && x.Set == set && !HasBeenProcessed(x.Key, processName) && x.Id > (skipToId ?? -1));

            return new ReadResult<StagingDocument>(items.Take(take ?? int.MaxValue).ToArray());
        }

        public void RemoveAllOfType(StagingType stagingType, string storeId)
        {
            _stagingDocuments.RemoveAll(x => x.Type == stagingType && x.StoreId == storeId);
        }

        private bool HasBeenProcessed(string key, string processName)
        {
            return _processedList.TryGetValue(key, out var processed) && processed.Contains(processName);
        }
    }
}
