using System.ComponentModel;

namespace FENLEVEL.DORVIVIO.Framework.DataModels
{
    public class ModelIdentityInfo
    {
        /// <summary>
        /// String properties never start null. An empty string serializes as an empty element
        /// rather than being omitted.
        /// </summary>
        public ModelIdentityInfo()
        {
            // Development is 0, the enum's default value.
            ReleaseTag = ReleaseType.Development;
            ExecutableVersion = "";
            ExecutableBuildDate = "";
            DiagnosticTag = "";
            ToolVersion = "";
            SchemaHash = "";
            TargetProduct = "";
            BuildUser = "";
            // DeploymentMode is static, so each construction resets it to empty for the whole
            // process. XmlSerializer ignores static members, so it is neither saved nor part of
            // the schema hash.
            DeploymentMode = "";
        }

        /// <summary>
        /// Gets/Sets the development level of the release: Development, Test, Production
        /// </summary>
        [Description("The Schema release tag information (Development, Test, or Production)")]
        public ReleaseType ReleaseTag
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the alphanumeric string identifying the version of the DORVIVIO analysis
        /// execuable for the Schema
        /// </summary>
        [Description("The version of the analysis application")]
        public string ExecutableVersion
        {
            get;
            set;
        }

        [Description("The build date of the analysis application")]
        public string ExecutableBuildDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the alphanumeric string identifying diagnostic purpose information for the Schema
        /// </summary>
        [Description("The user-defined diagnostic tag")]
        public string DiagnosticTag
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the alphanumeric string identifying the version of the development tool used
        /// to generate the schema
        /// </summary>
        [Description("The version of the development tool used to generate the analysis application")]
        public string ToolVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the alphanumeric string indicating the unique hash value of the
        /// schema data
        /// </summary>
        [Description("The unique ID of the Schema")]
        public string SchemaHash
        {
            // Set by UpdateSchemaHash, and kept empty while that hash is computed.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the name of the target product related to the schema data
        /// </summary>
        [Description("The name of the target product")]
        public string TargetProduct
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the user name who built the target analysis application
        /// </summary>
        [Description("The username of the user that built the analysis application")]
        public string BuildUser
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the deployment mode
        /// </summary>
        [Description("The Deployment Mode - Production vs. Development ")]
        public static string DeploymentMode
        {
            get; set;
        }

        public override string ToString()
        {
            // Empty until a hash has been assigned.
            return SchemaHash;
        }
    }
}
