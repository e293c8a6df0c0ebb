namespace Prinerio.Storefront.Connector.Common.Staging
{
	/// <summary>Defines types of staging data.</summary>
	public enum StagingType
	{
		/// <summary>Staging data is a category tree.</summary>
		CategoryTree = 1,

		/// <summary>Staging data is a product.</summary>
		Product,

		/// <summary>Staging data is a product deletion.</summary>
		ProductDeletion,

		/// <summary>Staging data is a product media set.</summary>
		ProductMedia,

		/// <summary>Staging data is a variation media set.</summary>
		VariationMedia,

		/// <summary>Staging data is a store tree.</summary>
		Store,

		/// <summary>Staging data is a product kit.</summary>
		ProductKit,

		/// <summary>Staging data is a product kit media set.</summary>
		ProductKitMedia,

		/// <summary>Staging data is a category media set.</summary>
		CategoryMedia,

		/// <summary>Staging data is a category node.</summary>
		CategoryNode,

		/// <summary>Staging data is a category node deletion.</summary>
		CategoryNodeDeletion,

		/// <summary>Staging data is a category media deletion.</summary>
		CategoryMediaDeletion,

		/// <summary>Staging data is a variation media deletion.</summary>
		VariationMediaDeletion,

		/// <summary>Staging data is a product media deletion.</summary>
		ProductMediaDeletion,

		/// <summary>Staging data is a price set.</summary>
		PriceSet,

		/// <summary>Staging data is a price deletion.</summary>
		PriceDeletion,

		/// <summary>Staging data is a product kit media deletion.</summary>
		ProductKitMediaDeletion
	}
}
