/*
 * Reads, upserts and deletes persisted migration records by Guid id; writes report success as
 * booleans.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public interface IMigrationRepository
    {
        IEnumerable<MigrationDto> GetAllMigrations();
        MigrationDto GetMigration(Guid id);
        bool Upsert(MigrationDto migrationDto);
        bool Delete(Guid id);
    }
}
