using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.Framework.DataModels
{
    /// <summary>
    /// Singleton utility class which manages the DORVIVIO data model.
    /// Software system intended to be a singleton hence the static members.
    /// </summary>
    public sealed class MainModel
    {
        /// <summary>
        /// The hash is taken over the text these settings produce. Changing them changes every
        /// computed hash and makes previously saved files fail the read check.
        /// </summary>
        internal static readonly XmlWriterSettings XmlSettings = new XmlWriterSettings
            { Encoding = Encoding.Unicode, Indent = true, NewLineHandling = NewLineHandling.Entitize };

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so only one MainModel is ever built.
        /// </summary>
        private static readonly Lazy<MainModel> s_instance = new Lazy<MainModel>(() => new MainModel());

        private string m_SchemaFileName;

        /// <summary>
        /// Hide the default constructor.  To be a singleton all access
        /// must use the static instance.
        /// </summary>
        private MainModel()
        {
            // initialize the data model during construction to ensure
            // any operation can be done safely.
            Schema = new ModelData();
        }

        /// <summary>
        /// Returns the singleton instance of the data model manager class.
        /// </summary>
        public static MainModel Instance
        {
            get
            {
                return s_instance.Value;
            }
        }

        /// <summary>
        /// Gets the DORVIVIO model data.
        /// </summary>
        public ModelData Schema
        {
            get;
            private set;
        }

        /// <summary>
        /// Forces an update to the schema hash value.
        /// </summary>
        public string UpdateSchemaHash()
        {
            // Clearing the hash first means it covers the document with an empty SchemaHash
            // element. That is the same text ReadModelDataFile rebuilds before comparing. Without
            // this, the old hash would be hashed into the new one.
            Schema.Configuration.SchemaHash = "";
            var hash = ComputeHash();
            Schema.Configuration.SchemaHash = hash;
            return hash;
        }

        /// <summary>
        /// Saves the DORVIVIO model data to the provided file name (including the
        /// extension).
        /// </summary>
        /// <param name="fileName">The full path of the file + extension.</param>
        /// <returns>The serialized model data.</returns>
        public string WriteModelDataFile(string fileName)
        {
            var xml = WriteModelDataToString();
            File.WriteAllText(fileName, xml);
            // Recorded only after the write succeeds. A failing write keeps the previous name,
            // though the in-memory hash has already been refreshed.
            m_SchemaFileName = fileName;
            Log.Instance.WriteInfo("DORVIVIO model data was written to file " + fileName);

            return xml;
        }

        /// <summary>
        /// Saves the DORVIVIO model data to an XML formatted string.
        /// </summary>
        /// <returns>The XML formatted Schema definition data.</returns>
        public string WriteModelDataToString()
        {
            // The hash is always refreshed first, so the returned XML carries a hash matching its
            // own contents with that element emptied.
            UpdateSchemaHash();
            return SerializeSchema();
        }

        /// <summary>
        /// Computes the hash of the Schema document.
        /// </summary>
        /// <param name="Schema">Optional Schema object used for hashing.  If no Schema object
        /// is provided the DORVIVIO model manager singleton Schema document is used.</param>
        /// <returns>The MD5 hash of the serialized Schema object.</returns>
        public string ComputeHash(ModelData Schema = null)
        {
            // A null argument hashes the singleton's Schema.
            return ComputeHash(SerializeSchema(Schema ?? this.Schema));
        }

        /// <summary>
        /// Computes the hash value of the provided string without logging the result.
        /// </summary>
        /// <param name="str">The string to compute the hash on.</param>
        /// <returns>The hash of the provided string value</returns>
        public string ComputeHashGeneral(string str)
        {
            return ComputeHash(str, silent: true);
        }

        /// <summary>
        /// Computes the hash of the passed string value.
        /// </summary>
        /// <param name="value">The string value to hash</param>
        /// <param name="silent">Hide the string logging from the log.</param>
        /// <returns>The MD5 hash of the string</returns>
        public string ComputeHash(string value, bool silent = false)
        {
            // Compute the checksum of the Schema document to determine if it
            // has changed.  This is done by computing a MD5 hash of the
            // schema xml text.
            var hash = "";
            using (var md5 = MD5.Create())
            {
                // The bytes are UTF-16 (Encoding.Unicode), so the same text encoded otherwise
                // hashes differently. A null value throws from GetBytes.
                using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(value)))
                {
                    // The 16 MD5 bytes become hyphen-joined hex pairs, 47 characters, for example
                    // "9E-10-...".
                    hash = BitConverter.ToString(md5.ComputeHash(ms));

                    if (!silent) Log.Instance.WriteInfo("Schema hash: " + hash);
                }
            }

            return hash;
        }

        /// <summary>
        /// Loads the DORVIVIO model data from the specified file name.
        /// </summary>
        /// <param name="fileName">The full path of the file + extension.</param>
        /// <param name="xml">The XML Schema data.</param>
        public void ReadModelDataFile(string fileName, out string xml)
        {
            xml = File.ReadAllText(fileName);

            // The match stays on one line because "." does not cross newlines.
            var regex = new Regex("<SchemaHash>(.*)</SchemaHash>");
            var match = regex.Match(xml);
            string schemaHash = string.Empty;

            // With no match the stored hash stays empty, can never equal a computed hash, and the
            // file is rejected.
            if (match.Success)
            {
                schemaHash = match.Groups[1].Value;
                // This restores the empty element that was present when the hash was computed. The
                // write side must serialize an empty SchemaHash in exactly this form.
                xml = xml.Replace(match.Value, "<SchemaHash />");
            }
            bool valid = schemaHash == ComputeHash(xml, silent: false);

            if (!valid)
            {
                throw new BuiltInTestException("Schema file was corrupt or modified outside of the development tool.");
            }

            // The schema and file name are replaced only after the check passes. A rejected file
            // leaves the current schema in place.
            var schema = DeserializeSchema(xml);
            Schema = schema;
            m_SchemaFileName = fileName;
            Log.Instance.WriteInfo("Schema was read from file " + fileName);
        }

        /// <summary>
        /// Returns a unique data model object tag for the provided tag.
        /// </summary>
        /// <param name="tag">The tag name.</param>
        /// <param name="existingObject">Optional existing data model object <see cref="ModelBase"/>.</param>
        /// <returns>Tag value guaranteed to be unique.</returns>
        public string GetUniqueTag(string tag, ModelBase existingObject = null)
        {
            var tags = Schema.FindAllTags();

            // Every tag equal to the existing object's tag is filtered out, including one held by
            // another object, so keeping its own tag returns it unsuffixed.
            if (existingObject != null)
                tags = tags.Where(t => t != existingObject.Tag);

            // Example: if "Foo" and "Foo-1" are taken, the result is "Foo-2".
            return GetUniqueTag(tag, tags, 0);
        }

        public int GetTagCount(string tag)
        {
            int count = 0;
            // A null or empty tag counts 0. A tag used in two collections counts 2.
            if (!string.IsNullOrEmpty(tag))
            {
                count += Schema.SourceObjects.Count(x => x.Tag == tag);
                count += Schema.SourceDataObjects.Count(x => x.Tag == tag);
                count += Schema.ProcessObjects.Count(x => x.Tag == tag);
                count += Schema.EmbeddedDataObjects.Count(x => x.Tag == tag);
                count += Schema.ReportObjects.Count(x => x.Tag == tag);
            }
            return count;
        }

        /// <summary>
        /// Replaces the currect DORVIVIO model data document with the provided document.
        /// </summary>
        /// <param name="modelData"></param>
        internal void LoadSchema(ModelData modelData)
        {
            // Schema is never set to null.
            if (modelData == null)
                throw new ArgumentNullException("modelData");

            Schema = modelData;
        }

        /// <summary>
        /// Serializes the provided DORVIVIO Schema Definition into an XML formatted string.
        /// If no DORVIVIO Schema Definition document is provided a serialized string of the
        /// singleton document using for the development tool is returned.
        /// </summary>
        /// <param name="Schema">The DORVIVIO Schema Definition.</param>
        /// <returns>The serialized Schema object as an XML formatted string.</returns>
        private string SerializeSchema(object Schema = null)
        {
            // if no Schema is passed use the singleton Schema document in the
            // MainModel class
            var schema = (Schema != null) ? (object)Schema : this.Schema;

            // The serializer is built from the runtime type, so a subclass serializes with its own
            // members.
            var xmlSerializer = new XmlSerializer(schema.GetType());

            // Over a StringWriter the XML declaration reports UTF-16, and XmlSettings.Encoding
            // does not apply.
            using (var writer = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer, XmlSettings))
            {
                xmlSerializer.Serialize(xmlWriter, schema);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Serializes the provided DORVIVIO Schema Definition into an output stream.
        /// </summary>
        /// <param name="Schema">The DORVIVIO Schema Definition object to serialize.</param>
        /// <param name="s">The output stream.</param>
        private static void SerializeSchema(ModelData Schema, Stream s)
        {
            var xmlSerializer = new XmlSerializer(Schema.GetType());

            // Output uses XmlSettings' Unicode encoding. CloseOutput defaults to false, so the
            // caller's stream stays open.
            using (var xmlWriter = XmlWriter.Create(s, XmlSettings))
            {
                xmlSerializer.Serialize(xmlWriter, Schema);
            }
        }

        /// <summary>
        /// Deserializes the DORVIVIO Schema Definition XML formatted string into an
        /// DORVIVIO Schema Definition object.
        /// </summary>
        /// <param name="xml">The DORVIVIO Schema Definition xml.</param>
        /// <returns>The DORVIVIO Schema Definition data.</returns>
        private ModelData DeserializeSchema(string xml)
        {
            // The current Schema's runtime type determines the type the XML is read as.
            var xmlSerializer = new XmlSerializer(Schema.GetType());

            using (var reader = new StringReader(xml))
            using (var xmlReader = new XmlTextReader(reader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
            {
                return (ModelData)xmlSerializer.Deserialize(xmlReader);
            }
        }

        /// <summary>
        /// Recursively finds a unique tag value to match the provided tag name.
        /// Unique is defined as no object contains that tag value.
        /// </summary>
        /// <param name="tag">The tag name to check.</param>
        /// <param name="tags">The collection of tags already used.</param>
        /// <param name="counter">The index in processing.</param>
        /// <returns>A unique tag based on the provided tag value.</returns>
        private string GetUniqueTag(string tag, IEnumerable<string> tags, int counter)
        {
            // Checked on every recursive call, so a blank tag fails before any lookup.
            if (string.IsNullOrWhiteSpace(tag))
                throw new ArgumentException("Tag cannot be null or whitespace.", "tag");

            // Counter 0 tries the plain tag; later attempts append "-N".
            var tempTag = (counter == 0) ? tag : string.Format("{0}-{1}", tag, counter);
            if (tags.Any(t => t == tempTag))
            {
                // Each step rescans every tag, and recursion depth grows with the number of
                // suffixes already taken.
                return GetUniqueTag(tag, tags, counter += 1);
            }
            else return tempTag;
        }
    }
}
