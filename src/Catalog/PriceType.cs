/*
 * Classifies price entries by the customers they apply to.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed if members are reordered. AllCustomers is 0,
    /// so it is what an unset PriceType field holds.
    /// </summary>
    public enum PriceType
    {
        /// <summary>
        /// This type is used for a price that is for all customers.
        /// </summary>
        AllCustomers = 0,

        /// <summary>
        /// This type is used for personalized prices.
        /// </summary>
        UserName = 1,

        /// <summary>
        /// This type is used for prices for a group of customers. Used together with <see cref="PriceEntryDto.PriceCode" />.
        /// </summary>
        PriceGroup = 2
    }
}
