/*
 * ModelBase gives each model element a tag, "unnamed" by default, which ToString also returns.
 * EmbeddedDataObject adds storage for one extracted string or a list of them.
 */
using System.Collections.Generic;

namespace FENLEVEL.DORVIVIO.Framework
{
    public abstract class ModelBase
    {
        public static readonly string Unnamed = "unnamed";
        private string m_tag = Unnamed;


        protected ModelBase()
        {
            Description = "...";
        }


        public string Tag 
        {
            get => m_tag;
            // An empty string is ignored, so the tag keeps its previous value; null is not
            // filtered out and is stored.
            set
            {
                if (value != "")
                {
                    m_tag = value;
                }
            }
        }
        
        public string Description { set; get; }

        public override string ToString()
        {
            return Tag;
        }
    }

    public class EmbeddedDataObject : ModelBase
    {
        public EmbeddedDataObject()
        {
            ListValue = new List<string>();
            SingleValue = "";
        }

        public bool IsList { get; set; }

        public List<string> ListValue { get; set; }
       
        public string SingleValue { get; set; }
    }
}
