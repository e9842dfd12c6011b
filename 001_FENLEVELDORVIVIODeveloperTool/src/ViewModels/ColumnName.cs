/*
 * Lets a named column of a SourceObject add input data elements from a grid selection. The cached
 * command turns the first selected cell's offset from the column label into a scan direction and
 * step count. It then builds an element for the source's tag and broadcasts it under
 * "AddInputDataElement".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class ColumnName
    {
        private ICommand m_addElementCommand = null;
        private SourceObject m_mySource;

        public ColumnName(string name, SourceObject mySource)
        {
            Name = name;
            m_mySource = mySource;
        }

        public string Name
        {
            get;
            private set;
        }

        public ICommand AddElementCommand
        {
            get
            {
                // The command is built once, on first access. It can run only on a non-empty
                // selection whose first cell neighbors this column's label in ColumnLabelRow.
                return m_addElementCommand ?? (m_addElementCommand =
                    new RelayCommand<IList<DataGridCellInfo>>(o => AddElement(o.First().GetColumnLabelOffset(Name, m_mySource.ColumnLabelRow)),
                    o => o != null && o.Any() && o.First().NeighborsColumnLabel(Name, m_mySource.ColumnLabelRow)));
            }
        }

        public override string ToString()
        {
            return Name;
        }

        private void AddElement(System.Drawing.Point offset)
        {
            // X is checked before Y, and only the first nonzero axis counts: offset (-3, 2) gives
            // Left with count 3, while (0, 0) leaves None and 0.
            ScanDirection direction = ScanDirection.None;
            int count = 0;
            if(offset.X < 0)
            {
                direction = ScanDirection.Left;
                count = Math.Abs(offset.X);
            }
            else if(offset.X > 0)
            {
                direction = ScanDirection.Right;
                count = Math.Abs(offset.X);
            }
            else if(offset.Y < 0)
            {
                direction = ScanDirection.Up;
                count = Math.Abs(offset.Y);
            }
            else if (offset.Y > 0)
            {
                direction = ScanDirection.Down;
                count = Math.Abs(offset.Y);
            }
            InputDataElement element = InputDataElement.CreateNewByColumnName(m_mySource.Tag, Name, direction, count);
            App.Messenger.NotifyColleagues("AddInputDataElement", element);
        }
    }
}
