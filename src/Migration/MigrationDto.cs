/*
 * Plain data record for one migration: its id, order, display name, optional UTC date, applied
 * state, and whether it is missing from code. It has no behaviour of its own.
 */
namespace Prinerio.Storefront.Connector.Common.Migration
{
	using System;

	public class MigrationDto
	{
		public Guid Id { get; set; }

		public int Order { get; set; }

		public string DisplayName { get; set; }

		public DateTime? DateUtc { get; set; }

		public bool Migrated { get; set; }

		public bool MissingFromCode { get; set; }
	}
}
