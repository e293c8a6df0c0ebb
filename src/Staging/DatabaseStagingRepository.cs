/*
 * Stores staging documents in SQL Server and tracks, per process name, which documents have been
 * handled, so each process reads only what it has not yet marked. Single rows are written through
 * Dapper and batches through SqlBulkCopy. A read first takes a summary of the matching ids
 * (minimum, maximum and count). It then returns a lazy sequence that fetches rows in id order, one
 * chunk at a time, within that range. Every call opens and disposes its own connection, so no
 * connection state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using Prinerio.Storefront.Connector.Common.Settings;

using Dapper;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class DatabaseStagingRepository : IStagingRepository
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _databaseStagingSettings;

        public DatabaseStagingRepository(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _databaseStagingSettings = databaseStagingSettings ?? throw new ArgumentNullException(nameof(databaseStagingSettings));

            // Settings are checked once here, so a bad connection string or a negative timeout
            // fails at construction rather than on first use.
            VerifySettings();
        }

        private void VerifySettings()
        {
            if (string.IsNullOrEmpty(_databaseStagingSettings.ConnectionString))
            {
                throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.ConnectionString");
            }

            // A null timeout keeps the library default. Zero is accepted and, for SqlCommand and
            // SqlBulkCopy, means no limit.
            if (_databaseStagingSettings.CommandTimeout != null && _databaseStagingSettings.CommandTimeout < 0)
            {
                throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.CommandTimeout. Value must be 0 or greater");
            }
        }

        /// <summary>
        /// Inserts one row stamped with the current UTC time and writes the server-assigned
        /// identity back into the document, so later MarkAsProcessed calls can refer to it by Id.
        /// </summary>
        public void Save(StagingDocument stagingDocument)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // SCOPE_IDENTITY in the same batch returns the id from this insert only. It is
                // cast because the function returns a numeric type.
                var id = connection.QuerySingle<int>(
                    @"INSERT INTO [storefront].[StagingDocuments] (
                        [Key],
                        [Data],
                        [Type],
                        [StoreId],
                        [CreatedUtc],
                        [Group],
                        [Set]
                    ) VALUES (
                        @Key,
                        @Data,
                        @Type,
                        @StoreId,
                        @CreatedUtc,
                        @Group,
                        @Set
                    );
                    SELECT CAST(SCOPE_IDENTITY() AS int)",
                    new
                    {
                        stagingDocument.Key,
                        stagingDocument.Data,
                        Type = (int)stagingDocument.Type,
                        stagingDocument.StoreId,
                        CreatedUtc = DateTime.UtcNow,
                        stagingDocument.Group,
                        stagingDocument.Set
                    },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );

                stagingDocument.SetId(id);
            }
        }

        /// <summary>
        /// Loads all documents in one bulk copy inside an internal transaction, so a failure writes
        /// none of them. Unlike the single-document Save, the assigned ids are not written back to
        /// the documents.
        /// </summary>
        public void Save(IEnumerable<StagingDocument> stagingDocuments)
        {
            using (var copy = new SqlBulkCopy(_databaseStagingSettings.ConnectionString, SqlBulkCopyOptions.UseInternalTransaction))
            {
                copy.DestinationTableName = "[storefront].[StagingDocuments]";

                var table = new DataTable("[storefront].[StagingDocuments]");

                // Without column mappings, SqlBulkCopy matches columns by position, so this order
                // must follow the table's column order; the bracketed names play no part in the
                // matching.
                table.Columns.AddRange(new[]
                {
                    new DataColumn("[Id]", typeof(int)),
                    new DataColumn("[Key]", typeof(string)),
                    new DataColumn("[Data]", typeof(string)),
                    new DataColumn("[Type]", typeof(int)),
                    new DataColumn("[StoreId]", typeof(string)),
                    new DataColumn("[Group]", typeof(string)),
                    new DataColumn("[Set]", typeof(int)),
                    new DataColumn("[CreatedUtc]", typeof(DateTime)),
                });

                foreach (var item in stagingDocuments)
                {
                    // Id is left null for the server to fill, since identity values are generated
                    // unless KeepIdentity is set. CreatedUtc is read separately for each row as it
                    // is added.
                    table.Rows.Add(null, item.Key, item.Data, (int)item.Type, item.StoreId, item.Group, item.Set, DateTime.UtcNow);
                }

                if (_databaseStagingSettings.CommandTimeout != null)
                {
                    copy.BulkCopyTimeout = _databaseStagingSettings.CommandTimeout.Value;
                }

                copy.WriteToServer(table);
            }
        }

        public void MarkAsProcessed(StagingDocument stagingDocument, string processName)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                connection.Execute(
                    @"INSERT INTO [storefront].[StagingDocumentProcesses] (
                        [ProcessName],
                        [StagingId]
                    ) VALUES (
                        @ProcessName,
                        @StagingId
                    )",
                    new { ProcessName = processName, StagingId = stagingDocument.Id },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );
            }
        }

        /// <summary>
        /// Records the same process against many documents in one bulk copy and internal
        /// transaction. No check is made for process rows that already exist.
        /// </summary>
        public void MarkAsProcessed(IEnumerable<StagingDocument> stagingDocuments, string processName)
        {
            using (var copy = new SqlBulkCopy(_databaseStagingSettings.ConnectionString, SqlBulkCopyOptions.UseInternalTransaction))
            {
                copy.DestinationTableName = "[storefront].[StagingDocumentProcesses]";

                var table = new DataTable("[storefront].[StagingDocumentProcesses]");

                // These columns are matched to the destination by position, so their order has to
                // line up with the table.
                table.Columns.AddRange(new[]
                {
                    new DataColumn("[StagingId]", typeof(int)),
                    new DataColumn("[ProcessName]", typeof(string))
                });

                foreach (var document in stagingDocuments)
                {
                    table.Rows.Add(document.Id, processName);
                }

                if (_databaseStagingSettings.CommandTimeout != null)
                {
                    copy.BulkCopyTimeout = _databaseStagingSettings.CommandTimeout.Value;
                }

                copy.WriteToServer(table);
            }
        }

        /// <summary>
        /// All four overloads delegate to GetAll. A null group, set, skipToId or take drops that
        /// filter or limit.
        /// </summary>
        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName)
        {
            return GetAll(stagingType, storeId, processName, null, null, null, null);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set)
        {
            return GetAll(stagingType, storeId, processName, group, set, null, null);
        }

        /// <summary>
        /// skipToId is an exclusive lower bound on Id, so passing the last id already seen
        /// continues after it. take caps how many documents the sequence yields.
        /// </summary>
        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, int? skipToId, int? take)
        {
            return GetAll(stagingType, storeId, processName, null, null, skipToId, take);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set, int? skipToId, int? take)
        {
            return GetAll(stagingType, storeId, processName, group, set, skipToId, take);
        }

        /// <summary>
        /// Deletes every document of a type for a store, together with its process records,
        /// whichever processes handled it.
        /// </summary>
        public void RemoveAllOfType(StagingType stagingType, string storeId)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // Process rows go first, while the subquery can still find their documents' ids.
                // Deleting the documents first would leave these rows unmatched by this query.
                connection.Execute(
                    @"DELETE
                    FROM [storefront].[StagingDocumentProcesses]
                    WHERE
                        [StagingId] IN (
                            SELECT [Id]
                            FROM [storefront].[StagingDocuments]
                            WHERE [Type] = @StagingType
                            AND [StoreId] = @StoreId
                        )",
                    new
                    {
                        StagingType = (int)stagingType,
                        StoreId = storeId
                    },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );

                connection.Execute(
                    @"DELETE
                    FROM [storefront].[StagingDocuments]
                    WHERE [Type] = @StagingType
                    AND [StoreId] = @StoreId",
                    new
                    {
                        StagingType = (int)stagingType,
                        StoreId = storeId
                    },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );
            }
        }

        /// <summary>
        /// Builds one WHERE clause shared by the summary and chunk queries. It always filters on
        /// type and store, adds group only when non-empty and adds set and skipToId only when
        /// given. It always excludes documents that already have a process row for processName.
        /// </summary>
        private ReadResult<StagingDocument> GetAll(StagingType stagingType, string storeId, string processName, string group, int? set, int? skipToId, int? take)
        {
            var whereStatement = @" WHERE
                [Type] = @StagingType
                AND [StoreId] = @StoreId";

            // An empty group is treated like null, so no group filter is applied.
            if (!string.IsNullOrEmpty(group))
            {
                whereStatement += " AND [Group] = @Group";
            }

            if (set != null)
            {
                whereStatement += " AND [Set] = @Set";
            }

            if (skipToId != null)
            {
                whereStatement += " AND Id > @SkipToId";
            }

            whereStatement += @" AND NOT EXISTS(
                        SELECT 1
                        FROM [storefront].[StagingDocumentProcesses]
                        WHERE [storefront].[StagingDocumentProcesses].[ProcessName] = @ProcessName
                        AND [storefront].[StagingDocumentProcesses].[StagingId] = [storefront].[StagingDocuments].[Id]
                )";

            // The summary runs now and gives the id range and count. The documents themselves are
            // queried only when Items is enumerated, and each enumeration queries again.
            var summary = QuerySummary(whereStatement, (int)stagingType, storeId, processName, group, set);

            // TotalCount covers every pending match, not just the take-limited items. For example,
            // with 250 pending and take 100, Items yields 100 documents and TotalCount is 250.
            return new ReadResult<StagingDocument>(
                QueryDocuments(whereStatement, (int)stagingType, storeId, processName, group, set, summary.Min, summary.Max, skipToId, take),
                totalCount: summary.Count);
        }

        /// <summary>
        /// Returns the lowest and highest matching id and the number of matches in one aggregate
        /// query.
        /// </summary>
        private SearchSummary QuerySummary(string whereStatement, int stagingType, string storeId, string processName, string group, int? set)
        {
            var summaryQuery = @"
                    SELECT
                        MIN(Id) AS [Min],
                        MAX(Id) AS [Max],
                        COUNT(Id) AS [Count]
                    FROM [storefront].[StagingDocuments]";

            summaryQuery += whereStatement;

            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // SkipToId is bound to -1 here, so when the clause filters on it every id above -1
                // passes. The summary therefore covers all pending documents, not only those after
                // skipToId, and Min starts the chunk scan at the first pending id.
                return connection.QuerySingle<SearchSummary>(
                    summaryQuery,
                    new
                    {
                        StagingType = stagingType,
                        StoreId = storeId,
                        ProcessName = processName,
                        Group = group,
                        Set = set,
                        SkipToId = -1
                    },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );
            }
        }

        /// <summary>
        /// Yields documents lazily by walking the id range from min to max in chunks. Each pass
        /// fetches up to ReadingChunkSize rows from min upward, yields them, then moves min just
        /// past the last id seen. It stops on an empty chunk, once the last id reaches max, or once
        /// take documents have been yielded. For example, with a chunk size of 100 and ids 1 to 250
        /// all pending, passes start at 1, 101 and 201, and the third ends at 250, which equals
        /// max.
        /// </summary>
        private IEnumerable<StagingDocument> QueryDocuments(string whereStatement, int stagingType, string storeId, string processName, string group, int? set, int min, int max, int? skipToId, int? take)
        {
            var returnedCount = 0;

            while (true)
            {
                // skipToId ?? 0 only fills the parameter. The clause filters on it only when
                // skipToId was given.
                var documents = Query(whereStatement, stagingType, storeId, processName, group, set, min, max, skipToId ?? 0);

                // An empty chunk means nothing pending is left in range, and it also keeps Last()
                // below from running on an empty list.
                if (!documents.Any())
                {
                    break;
                }

                foreach (var document in documents)
                {
                    yield return document;

                    // The count is checked after the yield, so the document that reaches take is
                    // still returned before the sequence ends.
                    if (take != null && ++returnedCount >= take)
                    {
                        yield break;
                    }
                }

                var lastDocument = documents.Last();

                // Once max is reached, no further id can fall in range, so this saves a query that
                // would only return an empty chunk.
                if (lastDocument.Id >= max)
                {
                    break;
                }

                // Each chunk is ordered by ascending Id, so the next pass resumes strictly after
                // the last returned id without repeating or skipping any.
                min = lastDocument.Id + 1;
            }
        }

        /// <summary>
        /// Runs one chunk query on a fresh connection and materializes it with ToList, so the
        /// connection is closed before the caller walks the rows.
        /// </summary>
        private IReadOnlyCollection<StagingDocument> Query(string whereStatement, int stagingType, string storeId, string processName, string group, int? set, int min, int max, int skipToId)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // TOP takes ReadingChunkSize as text. The where clause holds fixed SQL with @
                // placeholders, and every filter value is bound as a parameter.
                var query = string.Format(
                    @"SELECT TOP {0}
                        [Id],
                        [Key],
                        [Data],
                        [Type],
                        [StoreId],
                        [CreatedUtc],
                        [Group],
                        [Set]
                    FROM [storefront].[StagingDocuments]
                    {1}
                        AND [Id] BETWEEN @Min AND @Max
                    ORDER BY [Id] ASC", _databaseStagingSettings.ReadingChunkSize, whereStatement);

                // Group and Set are selected, but DocumentData has no properties for them, so
                // Dapper skips those columns; CreatedUtc is read but not passed on. Each document
                // is built from id, key, data, type and store only.
                return connection.Query<DocumentData>(
                        query,
                        new
                        {
                            StagingType = stagingType,
                            StoreId = storeId,
                            ProcessName = processName,
                            Min = min,
                            Max = max,
                            SkipToId = skipToId,
                            Group = group,
                            Set = set,
                        },
                        commandTimeout: _databaseStagingSettings.CommandTimeout
                    )
                    .Select(x => new StagingDocument(x.Id, x.Key, x.Data, (StagingType)x.Type, x.StoreId))
                    .ToList();
            }
        }

        /// <summary>
        /// Row shape that Dapper fills by column name. Type holds the stored integer, which is cast
        /// back to StagingType.
        /// </summary>
        private class DocumentData
        {
            public int Id { get; set; }
            public string Key { get; set; }
            public string Data { get; set; }
            public int Type { get; set; }
            public string StoreId { get; set; }
            public DateTime CreatedUtc { get; set; }
        }

        /// <summary>
        /// Result row of the summary query. Min and Max bound the chunked scan, and Count becomes
        /// TotalCount.
        /// </summary>
        private class SearchSummary
        {
            public int Min { get; set; }
            public int Max { get; set; }
            public int Count { get; set; }
        }
    }
}
