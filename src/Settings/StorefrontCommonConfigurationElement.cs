/*
 * Base configuration element that reports unknown attributes and child elements as handled. Extra
 * configuration is therefore ignored instead of raising ConfigurationErrorsException.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
	using System.Configuration;
	using System.Xml;

	public class StorefrontCommonConfigurationElement : ConfigurationElement
	{
		protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
		{
			return true;
		}

		protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
		{
			return true;
		}
	}
}
