using System;
using System.Collections.Generic;
using System.Linq;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using NPOI.HPSF;
using NPOI.SS.Formula.Functions;
using FENLEVEL.DORVIVIO.Framework;

namespace FENLEVEL.DORVIVIO.Framework
{
    /**
     * @highlevel This is a pure data class that holds the live working model data. It is
     * designed to be easily serialziable for save and restore without further processing or
     * setup.
     **/
    [Serializable]
    public class ModelData
    {
        /**
         * The simple lists that hold all of the model data.
         **/

        public ModelData()
        {
            Configuration = new ModelIdentityInfo();
            SourceObjects = new List<SourceObject>();
            SourceDataObjects = new List<SourceDataObject>();
            EmbeddedDataObjects = new List<EmbeddedDataObject>();
            ProcessObjects = new List<ProcessObject>();
            ReportObjects = new List<ReportObject>();
            OutputDataObjects = new List<OutputDataObject>();
        }

        /// <summary>
        /// This holds the diagnostic tag and release tag information
        /// </summary>
        public DataModels.ModelIdentityInfo Configuration { get; set; }

        /// <summary>
        /// An ingestible data source
        /// </summary>
        public List<SourceObject> SourceObjects { get; set; }
        /// <summary>
        /// Source data elements (but also includes columns)
        /// </summary>
        public List<SourceDataObject> SourceDataObjects { get; set; }
        /// <summary>
        /// Process items
        /// </summary>
        public List<ProcessObject> ProcessObjects { get; set; }
        /// <summary>
        /// Includes embedded data items
        /// </summary>
        public List<EmbeddedDataObject> EmbeddedDataObjects { get; set; }
        /// <summary>
        /// Output data
        /// </summary>
        public List<OutputDataObject> OutputDataObjects { get; set; }

        /// <summary>
        /// Report items -- contain one or more fields in an order
        /// </summary>
        public List<ReportObject> ReportObjects { get; set; }

        /// <summary>
        /// Clear all model data. This is the best way to clear data rather than
        /// assigning new lists potentially orphaning item references.
        /// </summary>
        public void Reset()
        {
            // Reset changes the existing Configuration and lists in place, so any code holding
            // these same instances sees the cleared state.
            Configuration.DiagnosticTag = "";
            Configuration.ReleaseTag = ReleaseType.Development;
            Configuration.ToolVersion = "";

            SourceObjects.Clear();
            SourceDataObjects.Clear();
            EmbeddedDataObjects.Clear();
            ProcessObjects.Clear();
            ReportObjects.Clear();
            OutputDataObjects.Clear();
        }

        /// <summary>
        /// Check to see if the model is empty
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // DiagnosticTag is not checked, so a model with only a diagnostic tag still counts as
            // empty. ReleaseTag must equal the enum's zero value.
            return (string.IsNullOrEmpty(this.Configuration.ToolVersion) && (this.Configuration.ReleaseTag == default(ReleaseType)) &&
                    !this.SourceObjects.Any() &&
                    !this.SourceDataObjects.Any() &&
                    !this.EmbeddedDataObjects.Any() &&
                    !this.ProcessObjects.Any() &&
                    !this.ReportObjects.Any() &&
                    !this.OutputDataObjects.Any()
                    );
        }

        /// <summary>
        /// Obtain a continuous sequential list of all used tag names.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> FindAllTags()
        {
            // Union drops duplicate tags, so a tag shared by several objects appears once.
            // Evaluation is deferred and reads the lists when the result is enumerated.
            return SourceObjects
                .Select(o => o.Tag)
                .Union(SourceObjects.Where(o => o.FileInfo.FileType == SourceFileType.Excel)
                    .Select(o => o.Tag.Replace(SourceFileInfo.ExcelTabTagDelimiter + o.FileInfo.ExcelTabName, "")))
                .Union(SourceObjects.SelectMany(o => o.Elements.Select(e => e.Tag)))
                .Union(EmbeddedDataObjects.Select(o => o.Tag))
                .Union(OutputDataObjects.Select(o => o.Tag))
                .Union(ProcessObjects.Select(o => o.Tag))
                .Union(ReportObjects.Select(o => o.Tag))
                .Union(SourceDataObjects.Select(o => o.Tag));
        }

        /// <summary>
        /// Find a specific source data object by source file and object name.
        /// First attempts to get a direct parent if set in the source object and element object
        /// Otherwise will do a full search on the source data objects array.
        /// </summary>
        /// <param name="sourceTag">Source file tag name</param>
        /// <param name="name">Object index name</param>
        /// <returns>null if not found</returns>
        public SourceDataObject GetSourceDataObject(string sourceTag, string name)
        {
            // The lookup reads MainModel.Instance.Schema. Tags are compared exactly and
            // case-sensitively, and the first match wins.
            SourceObject file = MainModel.Instance.Schema.SourceObjects.FirstOrDefault(o => o.Tag == sourceTag);
            SourceDataObject obj = file?.Elements.FirstOrDefault(e => e.Tag == name);
            // This runs when no source has the tag or the source's elements hold no match.
            if (obj == null)
            {
                foreach (SourceDataObject item in MainModel.Instance.Schema.SourceDataObjects)
                {
                    // Both the element tag and its source tag must match.
                    if (item.Tag == name && item.SourceTag == sourceTag)
                    {
                        obj = item;
                        break;
                    }
                }
            }
            return obj;
        }


    }
}
