/*
 * Script model for validating a source file, holding the file settings, the data elements to
 * extract and the column labels.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class SourceObject : ScriptObject
    {
        public SourceObject()
        {
            ScriptType = ScriptType.SourceValidation;
            FileInfo = new SourceFileInfo();            
            ColumnLabels = new List<string>();
            Elements = new List<SourceDataObject>();
            // -1 marks that no column label row is set; the value is not serialized, so a
            // deserialized object keeps the -1 from this constructor.
            ColumnLabelRow = -1;
        }

        [XmlElement(ElementName = "SrcFileInfo")]
        public SourceFileInfo FileInfo { get; set; }

        public List<SourceDataObject> Elements { get; set; }

        public List<string> ColumnLabels { get; set; }

        [XmlIgnore]
        public int ColumnLabelRow { get; set; }
    }
}
