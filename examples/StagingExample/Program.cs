/*
 * Stages two products in SQL Server and reads them back as a storefront module would: settings from
 * this program's app.config, the migrations, two saved documents, one read for a process name and
 * the mark that hides them from that process.
 */
using System;
using System.Configuration;
using System.Linq;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;

namespace StagingExample
{
    public static class Program
    {
        public static void Main()
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = new StorefrontCommonConfigurationManager<StorefrontCommonConfigurationSection>(configuration).GetDatabaseStagingSettings();
            var factory = new SqlConnectionFactory();

            var migrations = new MigrationEngine(
                new IMigration[] { new InitMigration(factory, settings), new DatabaseMigration(factory, settings) },
                new MigrationRepository(factory, settings));
            Console.WriteLine($"Migrations run: {migrations.UpAll()}");

            var serializer = new JsonSerializer();
            var repository = new DatabaseStagingRepository(factory, settings);
            // Each tuple supplies a record id and a product name; every product built from it gets
            // the same single Color property.
            foreach (var (recordId, name) in new[] { ("P-100", "Linen shirt"), ("P-200", "Wool scarf") })
            {
                var product = new ProductDto(properties: new[] { (PropertyDto)PropertyDto.CreateProperty("en-US", "Color", "Blue") })
                {
                    RecordId = recordId,
                    ProductName = name,
                    Language = "en-US"
                };
                // The document carries the record id, the product serialized to text, the Product
                // type and "webshop"; the queries below pass the same type and "webshop" to find
                // it.
                var document = new StagingDocument(recordId, serializer.Serialize(product), StagingType.Product, "webshop");
                repository.Save(document);
                Console.WriteLine($"Staged {recordId} as document {document.Id}");
            }

            var pending = repository.GetAllOfType(StagingType.Product, "webshop", "search-index");
            // The pending items are read into a list once, so the documents printed here are the
            // same ones passed to MarkAsProcessed.
            var documents = pending.Items.ToList();
            Console.WriteLine($"Pending for search-index: {pending.TotalCount}");
            foreach (var document in documents)
            {
                var product = serializer.Deserialize<ProductDto>(document.Data);
                // Single() needs exactly one property, which holds because each product was built
                // with one. For the first product this prints something like "P-100 Linen shirt,
                // color Blue".
                Console.WriteLine($"  {document.Id}: {product.RecordId} {product.ProductName}, color {product.Properties.Single().Value.Get("en-US")}");
            }

            repository.MarkAsProcessed(documents, "search-index");
            // This queries again with the same type, "webshop" and process name, so the count
            // printed here can be compared with the one printed before the mark.
            Console.WriteLine($"Marked {documents.Count} processed; pending now: {repository.GetAllOfType(StagingType.Product, "webshop", "search-index").TotalCount}");
        }
    }
}
