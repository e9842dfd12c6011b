/*
 * Declares scanning a source file into a DataTable, then parsing that table under a source tag.
 */
using System;
using System.Data;

namespace FENLEVEL.DORVIVIO.Framework
{
    public interface IDataMiner
    {
        bool Scan(string fileName, SourceFileInfo fileInfo, DataTable table);

        bool Parse(DataTable table, string sourceTag);

        bool Parse(DataTable table, string sourceTag, Action<int, int, DataCellType, bool> DataGridStyler, string sourceElement);
    }
}
