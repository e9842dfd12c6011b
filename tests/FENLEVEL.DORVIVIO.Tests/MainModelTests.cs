/*
 * Tests MainModel.Instance, a shared singleton whose Schema each test resets first so that tests
 * don't see each other's data objects. Covers writing the schema to a file and reading it back.
 * Also covers refusing a file whose content no longer matches its stored hash, and choosing unique
 * tags.
 */
using System.IO;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class MainModelTests
    {
        [Fact]
        public void SchemaFileRoundTripsWithItsHash()
        {
            var schema = MainModel.Instance.Schema;
            schema.Reset();
            schema.EmbeddedDataObjects.Add(new EmbeddedDataObject { Tag = "Rate", SingleValue = "1.5" });
            var file = Path.GetTempFileName();

            var written = MainModel.Instance.WriteModelDataFile(file);
            schema.Reset();
            // The out value is discarded; only the restored schema is checked.
            MainModel.Instance.ReadModelDataFile(file, out _);

            Assert.Equal("1.5", Assert.Single(MainModel.Instance.Schema.EmbeddedDataObjects).SingleValue);
            // Writing to a string after the read gives the same text that went to the file, so the
            // round trip loses nothing.
            Assert.Equal(written, MainModel.Instance.WriteModelDataToString());
        }

        [Fact]
        public void SchemaFileChangedOutsideTheToolIsRefused()
        {
            var schema = MainModel.Instance.Schema;
            schema.Reset();
            schema.EmbeddedDataObjects.Add(new EmbeddedDataObject { Tag = "Rate", SingleValue = "1.5" });
            var file = Path.GetTempFileName();
            MainModel.Instance.WriteModelDataFile(file);
            // Changing the value in the text without updating its hash must make the read throw
            // BuiltInTestException.
            File.WriteAllText(file, File.ReadAllText(file).Replace("1.5", "2.5"));

            Assert.Throws<BuiltInTestException>(() => MainModel.Instance.ReadModelDataFile(file, out _));
            // The failed read leaves the current schema object in place, still holding its old
            // value.
            Assert.Same(schema, MainModel.Instance.Schema);
            Assert.Equal("1.5", schema.EmbeddedDataObjects[0].SingleValue);
        }

        [Fact]
        public void UniqueTagTakesTheNextFreeSuffix()
        {
            var schema = MainModel.Instance.Schema;
            schema.Reset();
            schema.EmbeddedDataObjects.Add(new EmbeddedDataObject { Tag = "Foo" });
            // With "Foo" and "Foo-1" taken, the next free suffix is 2, giving "Foo-2".
            schema.EmbeddedDataObjects.Add(new EmbeddedDataObject { Tag = "Foo-1" });

            Assert.Equal("Foo-2", MainModel.Instance.GetUniqueTag("Foo"));
        }
    }
}
