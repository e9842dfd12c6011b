/*
 * Embeds an encrypted model schema in a copy of the entry assembly and reads it back at startup.
 * GenerateExecutable runs the prerequisite tests, gets a key from MainModel.UpdateSchemaHash,
 * serializes and encrypts MainModel's schema, and uses Mono.Cecil to write both strings as
 * attribute arguments into a new file. LoadEmbeddedSchema goes the other way: it finds the
 * attribute, decrypts and deserializes argument 1, checks the result with
 * BuiltInTest.SchemaIntegrityTest and hands it to MainModel. IsDevToolMode is the only method that
 * sets EmbeddedKey, from argument 0, and m_initialized caches that first lookup.
 */
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Reads and writes an DORVIVIOIdentityInfo attribute on the entry assembly. Constructor argument 0
    /// holds the model key and argument 1 holds the encrypted, serialized model.
    /// </summary>
    public class DiagnosticControl : IDiagnostic
    {
        /// <summary>
        /// Password input for the key derivation in Encrypt and Decrypt; both must derive the same
        /// key and IV from it, so changing it makes schemas embedded earlier unreadable.
        /// </summary>
        private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
        private IBuiltInTest m_builtInTest;
        /// <summary>
        /// Set by the first IsDevToolMode call; after that the method no longer reads the assembly
        /// file.
        /// </summary>
        private bool m_initialized = false;

        public DiagnosticControl(IBuiltInTest builtInTest)
        {
            // Stays empty until IsDevToolMode finds the attribute, and later IsDevToolMode calls
            // treat an empty key as dev tool mode.
            EmbeddedKey = "";
            m_builtInTest = builtInTest;
        }

        public string EmbeddedKey { get; private set; }

        public bool LoadEmbeddedSchema()
        {
            var isSchemaExists = false;

            try
            {
                // Cecil reads the assembly file on disk, so the attribute is found only if it was
                // written into that file.
                var assemblyDef = AssemblyDefinition.ReadAssembly(Assembly.GetEntryAssembly().Location);
                // Matched by simple type name only, so an attribute type with the same name in
                // another namespace also matches; the first match wins.
                var customAttr = assemblyDef.CustomAttributes.FirstOrDefault(a => a.Constructor.DeclaringType.Name == typeof(DORVIVIOIdentityInfo).Name);

                if (customAttr != null)
                {
                    // A null argument reaches Convert.FromBase64String and ends in the
                    // ArgumentNullException handler; a bad Base64 string ends in the
                    // FormatException handler, and a failed XML deserialization in the
                    // InvalidOperationException handler.
                    var newSchema = DecryptAndDeSerialize((string)customAttr.ConstructorArguments[1].Value);
                    // A schema that fails the integrity test is not loaded, so the method reaches
                    // the general error log below and returns false.
                    if (BuiltInTest.SchemaIntegrityTest(newSchema))
                    {
                        MainModel.Instance.LoadSchema(newSchema);
                        isSchemaExists = true;
                    }
                }
                else
                {
                    Log.Instance.WriteError("Embedded Schema not found.");
                }
            }
            catch (ArgumentNullException)
            {
                Log.Instance.WriteError("Embedded Schema not found.");
            }
            catch (ArgumentException)
            {
                Log.Instance.WriteError("Embedded Schema is not a valid string.");
            }
            catch (FormatException)
            {
                Log.Instance.WriteError("Embedded Schema is not a valid base64 string.");
            }
            catch (InvalidOperationException)
            {
                Log.Instance.WriteError("Invalid embedded Schema data.");
            }
            catch (NotSupportedException)
            {
                Log.Instance.WriteError("Embedded Schema encryption is invalid.");
            }

            // Reached on every failure path, including a failed integrity test that logs no
            // message of its own.
            if (!isSchemaExists)
            {
                Log.Instance.WriteError("Error detected in loading DORVIVIO model file!");
            }

            return isSchemaExists;
        }

        /// <summary>
        /// Dev tool mode means the entry assembly has no DORVIVIOIdentityInfo attribute. Only the first
        /// call reads the assembly and sets EmbeddedKey; later calls decide from EmbeddedKey alone.
        /// </summary>
        public bool IsDevToolMode()
        {
            var isDevToolMode = true;

            if (!m_initialized)
            {
                // Falls back to the executing assembly when there is no managed entry assembly.
                var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                var assemblyDef = AssemblyDefinition.ReadAssembly(entryAssembly.Location);
                var customAttr = assemblyDef.CustomAttributes.FirstOrDefault(a => a.Constructor.DeclaringType.Name == typeof(DORVIVIOIdentityInfo).Name);

                if (customAttr != null)
                {
                    // Argument 0 is the key; GenerateExecutable writes the key first and the
                    // schema second.
                    this.EmbeddedKey = (string)customAttr.ConstructorArguments[0].Value;
                    Log.Instance.WriteInfo($"DORVIVIO model identity: {this.EmbeddedKey}");
                    isDevToolMode = false;
                }

                // Set even when no attribute was found, so later calls see an empty EmbeddedKey
                // and keep returning true without rereading the file.
                m_initialized = true;
            }
            else
            {
                if (!string.IsNullOrEmpty(this.EmbeddedKey))
                {
                    isDevToolMode = false;
                }
            }

            return isDevToolMode;
        }

         public void GenerateExecutable(string fileName)
         {
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));
            
            // When the prerequisites fail, BuiltInTestException is thrown before anything is read
            // or written.
            if (m_builtInTest.RunPrerequisiteTests())
            {
                try
                {
                    // A null or empty key skips generation: no file is written and nothing is
                    // logged or thrown.
                    var key = MainModel.Instance.UpdateSchemaHash();
                    if (!string.IsNullOrEmpty(key))
                    {
                        // The running entry assembly is the template, so the output is a copy of
                        // this program with the attribute added.
                        var assemblyDef = AssemblyDefinition.ReadAssembly(Assembly.GetEntryAssembly().Location);
                        // Imports the two-string constructor into the target module so the
                        // attribute can refer to it; the arguments are added below in the order
                        // the readers expect.
                        var customAttr = new CustomAttribute(assemblyDef.MainModule.Import(typeof(DORVIVIOIdentityInfo).GetConstructor(new[] { typeof(string), typeof(string) })));
                        customAttr.ConstructorArguments.Add(new CustomAttributeArgument(assemblyDef.MainModule.TypeSystem.String, key));
                        customAttr.ConstructorArguments.Add(new CustomAttributeArgument(assemblyDef.MainModule.TypeSystem.String, SerializeAndEncrypt(MainModel.Instance.Schema)));
                        assemblyDef.CustomAttributes.Add(customAttr);

                        // Writes to fileName, leaving the running assembly file unchanged.
                        assemblyDef.Write(fileName);

                        Log.Instance.WriteInfo("Generated executable with embedded model. File: " + fileName);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including errors from serialization or writing, is rethrown
                    // with the original exception as the inner exception.
                    throw new ExecutableGenerationException("Error generating executable.", e);
                }
            }
            else
            {
                throw new BuiltInTestException();
            }
        }

        /// <summary>
        /// Encodes the text as UTF-16, encrypts it with AES using a 32-byte key and 16-byte IV
        /// derived from EncryptionKey and a fixed salt, and returns Base64. If Aes.Create returns
        /// null, the input text is returned unchanged.
        /// </summary>
        private static string Encrypt(string clearText)
        {
            var clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (var encryptor = Aes.Create())
            {
                using (var pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d }))
                {
                    if (encryptor != null)
                    {
                        // Key and IV come from one derivation stream, so Decrypt must take them in
                        // this order and with these sizes to get the same values.
                        encryptor.Key = pdb.GetBytes(32);
                        encryptor.IV = pdb.GetBytes(16);
                        using (var ms = new MemoryStream())
                        {
                            using (var cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                cs.Write(clearBytes, 0, clearBytes.Length);
                                // Closing the stream flushes the final padded block into ms;
                                // reading ms before this would miss that block.
                                cs.Close();
                            }
                            clearText = Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
            }
            return clearText;
        }

        /// <summary>
        /// Reverses Encrypt: it decodes the Base64 text, decrypts it with the same derived key and
        /// IV, and decodes the bytes as UTF-16.
        /// </summary>
        private static string Decrypt(string cipherText)
        {
            var cipherBytes = Convert.FromBase64String(cipherText);
            using (var encryptor = Aes.Create())
            {
                using (var pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d }))
                {
                    if (encryptor != null)
                    {
                        encryptor.Key = pdb.GetBytes(32);
                        encryptor.IV = pdb.GetBytes(16);
                        using (var ms = new MemoryStream())
                        {
                            using (var cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                            {
                                cs.Write(cipherBytes, 0, cipherBytes.Length);
                                cs.Close();
                            }
                            // Must use the same Unicode encoding as Encrypt, or the XML text comes
                            // out garbled.
                            cipherText = Encoding.Unicode.GetString(ms.ToArray());
                        }
                    }
                }
            }
            return cipherText;
        }

        /// <summary>
        /// Produces the string that GenerateExecutable stores as attribute argument 1.
        /// </summary>
        private static string SerializeAndEncrypt(ModelData data)
        {
            var ser = new XmlSerializer(typeof(ModelData));
            using (var ms = new StringWriter())
            {
                using (var w = XmlWriter.Create(ms, MainModel.XmlSettings))
                {
                    ser.Serialize(ms, data);
                    return Encrypt(ms.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the decrypted XML with DTDs prohibited and no resolver, so no DTD is processed and
        /// no external resource is fetched while the ModelData is built.
        /// </summary>
        private static ModelData DecryptAndDeSerialize(string serializedData)
        {
            using (var ms = new StringReader(Decrypt(serializedData)))
            {
                using (var r = new XmlTextReader(ms))
                {
                    r.DtdProcessing = DtdProcessing.Prohibit;
                    r.XmlResolver = null;
                    var ser = new XmlSerializer(typeof(ModelData));
                    var newSchema = (ModelData)ser.Deserialize(r);
                    return newSchema;
                }
            }
        }
    }
}
