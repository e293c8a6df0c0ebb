/*
 * A migration with a Guid id, a sort order, a name, and Up and Down steps that report success.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public interface IMigration
    {
        Guid Id { get; }
        int Order { get; }
        string DisplayName { get; }
        bool Up();
        bool Down();
    }
}
