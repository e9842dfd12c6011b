/*
 * Builds input file groups either from a path chosen by the user or from source objects already
 * stored in the schema. A path becomes one group with a unique tag: an Excel workbook gives one
 * input file per sheet, while a document or text file gives a single file. Stored source objects
 * are regrouped by their base tag, so all sheets of one workbook land in the same group.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    public class InputFileGroupFactory : IInputFileGroupFactory
    {
        public IInputFileGroup Create(string fileName)
        {
            var tag = MainModel.Instance.GetUniqueTag(Path.GetFileNameWithoutExtension(fileName));
            InputFileGroup file;
            if (IOManager.SourceFileReader.IsExcelFile(fileName))
            {
                // If the sheet names cannot be read, GetExcelSheets reports the error and returns
                // no sheets, which gives a group with no files.
                file = new InputFileGroup(tag, true, IOManager.SourceFileReader.GetExcelSheets(fileName).Select(s => InputFile.CreateExcel(fileName, s)).ToArray());
            }
            else if (IOManager.SourceFileReader.IsDocumentFile(fileName))
            {
                file = new InputFileGroup(tag, false, InputFile.CreateDocument(fileName));
            }
            else
            {
                file = new InputFileGroup(tag, false, InputFile.CreateText(fileName));
            }

            file.FullPath = fileName;
            return file;
        }

        /// <summary>
        /// An Excel tag made of a base, the delimiter and a sheet name is cut back to the base, so
        /// sheets Sheet1 and Sheet2 under workbook tag Book form one group keyed Book.
        /// </summary>
        public IEnumerable<IInputFileGroup> Create(IEnumerable<SourceObject> files)
        {
            // Group by tag.  For Excel files the name used will be the original file name without the sheet name.
            return files.GroupBy(f => f.FileInfo.FileType == SourceFileType.Excel ? f.Tag.Replace(SourceFileInfo.ExcelTabTagDelimiter + f.FileInfo.ExcelTabName, "") : f.Tag).Select(f => Create(f.Key, f));
        }

        private InputFileGroup Create(string tag, IEnumerable<SourceObject> sourceObjects)
        {
            if (sourceObjects.First().FileInfo.FileType == SourceFileType.Excel)
            {
                return new InputFileGroup(tag, true, sourceObjects.Select(s => new InputFile(s)).ToArray());
            }

            // Single throws if more than one non-Excel source object shares a tag.
            return new InputFileGroup(tag, false, new InputFile(sourceObjects.Single()));
        }
    }
}
