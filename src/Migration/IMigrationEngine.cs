/*
 * Runs one migration by id or all pending ones, rolls one back, and lists their recorded state.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public interface IMigrationEngine
    {
        bool Up(Guid id);
        bool UpAll();
        bool Down(Guid id);
        IEnumerable<MigrationDto> GetAllMigrations();
        MigrationDto GetMigration(Guid id);
    }
}
