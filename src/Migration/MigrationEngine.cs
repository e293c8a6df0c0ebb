/*
 * Runs code-defined migrations and records their state through a repository. The constructor
 * merges the stored rows with the injected migrations into one cached list, sorted by Order then
 * Id. Up, UpAll and Down look entries up in that cache and write results through the repository.
 * GetAllMigrations and GetMigration reload the cache first, so between reloads the cache can lag
 * behind the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public class MigrationEngine : IMigrationEngine
    {
        private readonly IReadOnlyCollection<IMigration> _migrations;
        private readonly IMigrationRepository _migrationRepository;
        private IReadOnlyCollection<MigrationDto> _migrationDtos;

        public MigrationEngine(IEnumerable<IMigration> migrations, IMigrationRepository migrationRepository)
        {
            _migrations = migrations.ToList();
            _migrationRepository = migrationRepository;
            _migrationDtos = LoadMigrationDtos();
        }

        /// <summary>
        /// Example: the code has A (Order 1) and B (Order 2), and the table holds A and C (Order
        /// 0); the result is C marked MissingFromCode, then A, then an unmigrated B.
        /// </summary>
        private List<MigrationDto> LoadMigrationDtos()
        {
            var existingMigrations = _migrationRepository.GetAllMigrations().ToList();

            foreach (var existingMigration in existingMigrations)
            {
                if (_migrations.FirstOrDefault(x => x.Id.Equals(existingMigration.Id)) == null)
                {
                    existingMigration.MissingFromCode = true;
                }
            }

            var notYetMigrated = _migrations
                .Where(x => existingMigrations.All(y => y.Id != x.Id))
                .Select(x => new MigrationDto
                {
                    Id = x.Id,
                    Order = x.Order,
                    DisplayName = x.DisplayName,
                    Migrated = false,
                    DateUtc = null
                });

            return existingMigrations
                .Concat(notYetMigrated)
                .OrderBy(x => x.Order)
                .ThenBy(x => x.Id)
                .ToList();
        }

        /// <summary>
        /// Returns false unless the id is in both the code list and the cache; Migrated is not
        /// checked.
        /// </summary>
        public bool Up(Guid id)
        {
            var migration = _migrations.FirstOrDefault(x => x.Id.Equals(id));
            var migrationDto = _migrationDtos.FirstOrDefault(x => x.Id.Equals(id));

            if (migration == null || migrationDto == null)
            {
                return false;
            }
            // The cached entry is updated before the write, so after a failed upsert it still
            // reads as migrated until a reload.
            if (migration.Up())
            {
                migrationDto.DateUtc = DateTime.UtcNow;
                migrationDto.DisplayName = migration.DisplayName;
                migrationDto.Migrated = true;
                return _migrationRepository.Upsert(migrationDto);
            }
            
            return false;
        }

        /// <summary>
        /// Stops at the first failure and leaves earlier ones applied; returns true when nothing is
        /// pending.
        /// </summary>
        public bool UpAll()
        {
            foreach (var migrationDto in _migrationDtos.Where(x => !x.Migrated))
            {
                if (!Up(migrationDto.Id))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When code exists, the row is deleted only after Down returns true; the cache is not
        /// touched, so the entry looks unchanged until a reload.
        /// </summary>
        public bool Down(Guid id)
        {
            var migration = _migrations.FirstOrDefault(x => x.Id.Equals(id));
            var migrationDto = _migrationDtos.FirstOrDefault(x => x.Id.Equals(id));

            if (migrationDto == null)
            {
                return false;
            }
            if (migration == null)
            {
                //if no migration was found, remove from the db.
                return _migrationRepository.Delete(id);
            }
            
            //run the down method.
            return migration.Down() && _migrationRepository.Delete(id);
        }

        /// <summary>
        /// Reloading here also refreshes the cache that Up and Down read.
        /// </summary>
        public IEnumerable<MigrationDto> GetAllMigrations()
        {
            return _migrationDtos = LoadMigrationDtos();
        }

        public MigrationDto GetMigration(Guid id)
        {
            _migrationDtos = LoadMigrationDtos();
            return _migrationDtos.FirstOrDefault(x => x.Id.Equals(id));
        }
    }
}
