namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Contains identity information about the model that was created using DORVIVIO tools.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class DORVIVIOIdentityInfo : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the DORVIVIOIdentityInfo
        /// </summary>
        /// <param name="identityInfo">some text that identifies the model, or the core library environment</param>
        /// <param name="modelData">model identity information strings</param>
        public DORVIVIOIdentityInfo(string identityInfo, string modelData)
        {
            IdentityInfo = identityInfo;
            ModelData = modelData;
        }

        /// <summary>
        /// Gets some text that identifies the model, or the core library environment
        /// </summary>
        public string IdentityInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only through the constructor; like IdentityInfo, it cannot change after the
        /// attribute is built.
        /// </summary>
        public string ModelData
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the identity information string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns IdentityInfo alone and leaves out ModelData.
            return IdentityInfo;
        }
    }
}
