/*
 * Reads the username and password attributes of the stagingApi element and exposes them through
 * IStagingApiSettings. Each value is read from the loaded configuration on every property access,
 * and the base class ignores unrecognized attributes.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
    using System.Configuration;

    public class StagingApiSettingsConfigurationElement : StorefrontCommonConfigurationElement, IStagingApiSettings
    {
        private const string UsernameFieldValue = "username";
        private const string PasswordFieldValue = "password";

        [ConfigurationProperty(UsernameFieldValue)]
        public string Username
        {
            get { return (string)this[UsernameFieldValue]; }
        }

        [ConfigurationProperty(PasswordFieldValue)]
        public string Password
        {
            get { return (string)this[PasswordFieldValue]; }
        }
    }
}
