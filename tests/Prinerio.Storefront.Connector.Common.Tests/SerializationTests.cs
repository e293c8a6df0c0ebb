/*
 * Checks the JSON serializer, the content hasher and the catalog transfer shapes. Each shape is
 * serialized, wrapped in a staging document the way staged data is stored, read back from that
 * document, and serialized again to show nothing was dropped. Property values are looked up by
 * culture name regardless of letter case, and a culture with no value gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    public class SerializationTests
    {
        private readonly JsonSerializer _serializer = new JsonSerializer();

        [Fact]
        public void JsonSerializerRoundTripsAndRefusesNullBothWays()
        {
            var relation = new RelationDto { RelationName = "Accessory", RelatedProductRecordId = "P2" };

            var back = _serializer.Deserialize<RelationDto>(_serializer.Serialize(relation));

            Assert.Equal("Accessory", back.RelationName);
            Assert.Equal("P2", back.RelatedProductRecordId);
            // Null is refused in both directions with ArgumentNullException rather than being
            // written or read as a JSON null.
            Assert.Throws<ArgumentNullException>(() => _serializer.Serialize<RelationDto>(null));
            Assert.Throws<ArgumentNullException>(() => _serializer.Deserialize<RelationDto>(null));
        }

        [Fact]
        public void HasherGivesTheSha1OfTheStreamFromItsPosition()
        {
            // Position 2 skips the two dashes, so the hash covers only the last three bytes;
            // hashing from the start would give a different digest.
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("--abc")) { Position = 2 };

            // The digest is expected as uppercase hexadecimal.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", new ContentIdentifierHasher().GenerateHash(stream));
        }

        [Fact]
        public void CreatedPropertyIsTextReadForItsCultureInAnyCase()
        {
            // The culture given here is the one the value is stored under, and the resulting
            // property is of text type.
            var property = PropertyDto.CreateProperty("en-US", "Color", "Red");

            Assert.Equal(PropertyType.Text, property.PropertyType);
            Assert.Equal("Color", property.KeyName);
            Assert.Equal("Red", property.Value.Get("EN-us"));
            Assert.Null(property.Value.Get("de-DE"));
        }

        [Fact]
        public void ProductIsReadBackWholeFromItsStagingDocument()
        {
            // A product with nested variation properties, a relation, categories and a listings
            // dictionary, so every kind of nested member passes through the round trip.
            var product = new ProductDto(
                new[] { new VariationDto(new[] { Property("Size", "XL") }) { RecordId = "V1", ProductNumber = "100-XL" } },
                new[] { Property("Color", "Red") },
                new[] { new RelationDto { RelationName = "Accessory", RelatedProductRecordId = "P2" } })
            {
                RecordId = "P1",
                ProductName = "Shirt",
                CategoryId = "K1",
                Language = "en-US",
                CatalogId = "C1",
                Categories = new[] { "K1", "K2" },
                SerializedListings = new Dictionary<string, string> { ["web"] = "{}" }
            };

            var back = RoundTrip(product, StagingType.Product);

            // These deep reads confirm that nested values are usable after deserializing, beyond
            // the whole-text comparison done in RoundTrip.
            Assert.Equal("XL", back.Variations.Single().Properties.Single().Value.Get("en-US"));
            Assert.Equal("P2", back.Relations.Single().RelatedProductRecordId);
        }

        [Fact]
        public void ProductKitIsReadBackWholeFromItsStagingDocument()
        {
            var kit = new ProductKitDto(
                new[] { Property("Color", "Blue") },
                new[] { new RelationDto { RelationName = "Spare", RelatedProductRecordId = "P3" } },
                new[] { new ProductKitGroup { GroupName = "Base", RecordIds = new List<string> { "P1", "P2" } } })
            {
                // The map uses long keys, here 7 mapped to 70 and 71, which have to survive being
                // written as JSON object keys.
                RecordId = "KIT1",
                ProductKitName = "Starter kit",
                ProductKitToVariationMap = new Dictionary<long, IEnumerable<long>> { [7] = new long[] { 70, 71 } },
                Categories = new[] { "K1" }
            };

            var back = RoundTrip(kit, StagingType.ProductKit);

            Assert.Equal(new long[] { 70, 71 }, back.ProductKitToVariationMap[7]);
            Assert.Equal(new[] { "P1", "P2" }, back.ProductKitGroups.Single().RecordIds);
        }

        [Fact]
        public void CategoryTreeIsReadBackWholeFromItsStagingDocument()
        {
            var tree = new CategoryTreeDto(new[]
            {
                new CategoryNodeDto { RecordId = "K1", Name = "Shirts" },
                new CategoryNodeDto(new[] { Property("Title", "Polo") }) { RecordId = "K2", ParentCategory = "K1", Name = "Polos" }
            });

            var back = RoundTrip(tree, StagingType.CategoryTree);

            // Category order is kept, so the last entry is still K2 with its parent K1.
            Assert.Equal("K1", back.Categories.Last().ParentCategory);
            Assert.Equal("Polo", back.Categories.Last().Properties.Single().Value.Get("EN-US"));
        }

        /// <summary>
        /// The cast narrows the result of CreateProperty so that the arrays built from it are
        /// PropertyDto arrays.
        /// </summary>
        private static PropertyDto Property(string key, string value) => (PropertyDto)PropertyDto.CreateProperty("en-US", key, value);

        /// <summary>Stages the shape as a program does, reads it back, and checks that nothing was lost.</summary>
        private T RoundTrip<T>(T dto, StagingType type) where T : class
        {
            // The document key is the type's name, and the data read back is taken from the
            // document rather than from the serialized text directly.
            var document = new StagingDocument(type.ToString(), _serializer.Serialize(dto), type, "store");

            var back = _serializer.Deserialize<T>(document.Data);

            // Serializing the result again and comparing it with the stored text shows every
            // serialized member came back with the same value.
            Assert.Equal(document.Data, _serializer.Serialize(back));
            return back;
        }
    }
}
