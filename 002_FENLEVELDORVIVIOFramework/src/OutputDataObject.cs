using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Output data object that defines metadata about output data
    /// </summary>
    public class OutputDataObject : ModelBase
    {
        /// <summary>
        /// Raw value
        /// </summary>
        [XmlIgnore]
        public string Value { get; set; }
        public bool IsList { get; set; }
        public string ReportTag { get; set; }


        /// <summary>
        /// For a single or list, split out the elements and provide a an array of values (so we can add to reports, etc).
        /// Will split for comma-delimited sets or provide an array of 1.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetValueList()
        {
            if (this.IsList)
            {
                // There is no trimming, so "a, b" gives "a" and " b". Empty entries are kept, and
                // a null Value throws here.
                return this.Value.Split(',');
            }
            else
            {
                // A null Value is returned as a one-element array holding null.
                return new[] { this.Value };
            }
        }
    }
}
