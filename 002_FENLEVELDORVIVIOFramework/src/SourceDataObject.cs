/*
 * Describes one data item to extract from a source file: its tags plus the DataMiningControl
 * settings used to locate it. ListValue and SingleValue hold values found at run time and are not
 * serialized to XML; Copy duplicates the settings but not these values.
 */
using FENLEVEL.DORVIVIO.Framework.Logging;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class SourceDataObject : ModelBase
    {
        #region Properties

        /// <summary>
        /// Starts with empty values and an empty list, so a new instance has no null values.
        /// </summary>
        public SourceDataObject()
        {
            DataMiningInfo = new DataMiningControl();
            SourceTag = "";
            SingleValue = "";
            ListValue = new List<string>();
        }

        public DataMiningControl DataMiningInfo { get; set; }

        public string SourceTag { get; set; }

        /// <summary>
        /// for requirement export
        /// </summary>
        [XmlIgnore]
        public List<string> ListValue { get; set; }

        /// <summary>
        /// for requirement export
        /// </summary>
        [XmlIgnore]
        public string SingleValue { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Utility function to create new instance of SourceDataObject with data
        /// that the current instance has
        /// </summary>
        /// <returns></returns>
        public SourceDataObject Copy()
        {
            // The copy gets its own DataMiningControl from the constructor, and each setting is
            // copied one by one, so the two objects do not share one DataMiningControl.
            var sd = new SourceDataObject
            {
                Tag = Tag,
                Description = Description,
                SourceTag = SourceTag,                
            };

            sd.DataMiningInfo.SearchMethod = DataMiningInfo.SearchMethod;
            sd.DataMiningInfo.RowIndex = DataMiningInfo.RowIndex;
            sd.DataMiningInfo.ColumnIndex = DataMiningInfo.ColumnIndex;
            sd.DataMiningInfo.RegExPattern = DataMiningInfo.RegExPattern;
            sd.DataMiningInfo.ColumnName = DataMiningInfo.ColumnName;
            sd.DataMiningInfo.Direction = DataMiningInfo.Direction;
            sd.DataMiningInfo.DataOffset = DataMiningInfo.DataOffset;
            sd.DataMiningInfo.IsList = DataMiningInfo.IsList;
            sd.DataMiningInfo.ListOffset = DataMiningInfo.ListOffset;

            return sd;
        }

        /// <summary>
        /// Clears the list in place, so any code holding the same list instance sees it emptied.
        /// </summary>
        public void ClearDataValue()
        {
            SingleValue = "";
            ListValue.Clear();
        }
        #endregion
    }
}
