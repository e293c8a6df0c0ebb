/*
 * Holds the staging API username and password bound from the storefront:stagingApi section.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
	public class StagingApiSettings : IStagingApiSettings
	{
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
