/*
 * Shows a sample input file as a data grid and colours its cells according to how a parsing pass
 * classifies them. HighlightDataGrid rebuilds the static DataGridStyleMap, lets the data miner
 * parse the table and call StyleCell for each reported cell, then refreshes the grid. The
 * constructor subscribes the view to messenger requests for file prompts, dialogs, confirmations
 * and re-highlighting, so this work runs on view-model messages. The DataContext must be an
 * InputDataViewerViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System;
using FENLEVEL.DORVIVIO.DeveloperTool.Utilities;
using System.Data;
using System.Collections;
using System.Windows.Media.Animation;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    public partial class InputDataViewerView : UserControl
    {
        
        /// <summary>
        /// Background colour per cell classification. Types missing here fall back to white in
        /// StyleCell, and the transparent entry means anchor cells keep whatever colour they
        /// already have.
        /// </summary>
        private static IDictionary<DataCellType, Color> s_cellColors = new Dictionary<DataCellType, Color>
        {
            { DataCellType.ColumnLabelRow, Colors.LightGray },
            { DataCellType.IdentifiedColumnLabel, Colors.SandyBrown },
            { DataCellType.AnchorCell, Colors.Transparent },
            { DataCellType.DataSingleValue, Colors.LightSalmon },
            { DataCellType.DataListValue, Colors.Gold }
        };

        /// <summary>
        /// Holds one style entry per table cell, with one more row than the table. Each
        /// highlighting pass replaces the array, and StyleCell fills it in.
        /// </summary>
        public static DGCellStyle[,] DataGridStyleMap = null;
        public struct  DGCellStyle
        {
            public Color color;
            public FontWeight fontWeight;
        }
        /// <summary>
        /// Last scroll target, compared with the next anchor cell to decide which way to scroll.
        /// </summary>
        private int lastScrollRow = 0;
        private int lastScrollCol = 0;

        public InputDataViewerView()
        {
            InitializeComponent();
            App.Messenger.Register<SourceFileType>("PromptForSampleFile", PromptForSampleFile);
            App.Messenger.Register<IEnumerable<string>>("SampleFileSheetNotFound", s => MessageBox.Show(Window.GetWindow(this), string.Format("Please choose an Excel file containing the following tab(s): {0}.", string.Join(", ", s)), "Sample Data", MessageBoxButton.OK, MessageBoxImage.Exclamation));
            App.Messenger.Register("RefreshDataViewer", () => App.BusyManager.Run(
                new Action(() =>
                {
                    // Toggling AutoGenerateColumns off and on makes the grid regenerate its
                    // columns from the current table before highlighting is reapplied.
                    InputDataGrid.AutoGenerateColumns = false;
                InputDataGrid.AutoGenerateColumns = true;
                if (ActiveInputFile != null) { HighlightDataGrid(); }
                })
                ));
            App.Messenger.Register<string>("UpdateHighlighting", s => App.BusyManager.Run(new Action(() => HighlightDataGrid(s))));
            App.Messenger.Register<string>("DelimiterEditorRequested", (s) =>
            {
                var view = new DelimiterListView();
                // Screen position of the button's bottom-right corner. Subtracting the dialog
                // width right-aligns the dialog with the button and places it just below.
                var pos = btnEditDelimiters.PointToScreen(new Point(btnEditDelimiters.RenderSize.Width, btnEditDelimiters.RenderSize.Height));
                view.Top = pos.Y;
                view.Left = pos.X - view.Width;
                App.Messenger.NotifyColleagues("DelimiterUpdateRequested", s);
                view.ShowDialog(this);
            }); 

            App.Messenger.Register<IScript>("EditIdentificationScript", s =>
            {
                var editor = new ScriptEditorView();
                App.Messenger.NotifyColleagues("LoadScriptFile", s);
                editor.ShowDialog(this);
            });

            App.Messenger.Register<PrompterArg<string>>("ConfirmDeleteColumnName", a =>
            {
                // Only an explicit Yes confirms the deletion.
                a.Respond(MessageBox.Show(Window.GetWindow(this), string.Format("One or more input data elements use the column label \"{0}\". Are you sure you want to delete this column label?", (string)a.RequestValue), "Delete Column Label", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
            });

            CellStyleConverter.RegisterDataGridView(this);
        }
        
        /// <summary>
        /// These accessors cast DataContext on every read. A DataContext of another type throws,
        /// and a null one fails on member access.
        /// </summary>
        private DataTable TableData { get { return ((InputDataViewerViewModel)DataContext).TableData; } }
        private string SelectedSourceTag { get { var activeInputFile = ActiveInputFile; return activeInputFile != null ? activeInputFile.MySourceObject.Tag : ""; } }
        private InputFile ActiveInputFile { get { return ((InputDataViewerViewModel)DataContext).ActiveInputFile; } }

        private void _dataGrid_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            // Marking sorting as handled cancels the grid's own sort, so rows stay in the table
            // order that the DataGridStyleMap indices follow.
            e.Handled = true;
        }

        /// <summary>
        /// Callback passed to the data miner's Parse. It records the colour and weight for one cell
        /// and, for a selected anchor cell, scrolls the grid toward it.
        /// </summary>
        private void StyleCell(int row, int col, DataCellType cellType, bool selected)
        {
            var cellColor = s_cellColors.ContainsKey(cellType) ? s_cellColors[cellType] : Colors.White;
            
            if (selected & cellType == DataCellType.AnchorCell)
            {
                // The target overshoots the anchor by 10 rows and 3 columns in the direction of
                // travel. For example, with last row 0 and anchor row 50 in a 55-row grid, min(60,
                // 54) gives 54; going back up to row 20 gives 10.
                int rowBring;
                if (lastScrollRow < row)
                {
                    rowBring = Math.Min(row + 10, InputDataGrid.Items.Count-1);
                }
                else
                {
                    rowBring = Math.Min(row - 10, InputDataGrid.Items.Count-1);
                }

                int colBring;
                if (lastScrollCol < col)
                {
                    colBring = Math.Min(col + 3, InputDataGrid.Columns.Count-1);
                }
                else
                {
                    colBring = Math.Min(col - 3, InputDataGrid.Columns.Count-1);
                }
                // Clamps targets that went negative. Anchor row 5 reached from below gives -5 and
                // becomes 0, and an empty grid's -1 also becomes 0.
                rowBring = Math.Max(rowBring, 0);
                colBring = Math.Max(colBring, 0);

                lastScrollRow = rowBring;
                lastScrollCol = colBring;

                // Guards the empty grid, where target 0 is still not a valid item or column.
                if(rowBring < InputDataGrid.Items.Count && colBring < InputDataGrid.Columns.Count)
                    InputDataGrid.ScrollIntoView(InputDataGrid.Items[rowBring], InputDataGrid.Columns[colBring]);
            }

            if (row <= DataGridStyleMap.GetUpperBound(0) && col <= DataGridStyleMap.GetUpperBound(1))
            {
                // A transparent colour leaves the entry's current colour in place, so an anchor
                // cell keeps the colour another type gave it.
                if (cellColor != Colors.Transparent)
                {
                    DataGridStyleMap[row, col].color = cellColor;
                }
                if (selected)
                {
                    DataGridStyleMap[row, col].fontWeight = FontWeights.Bold;
                }
            }
        }
        private void ResetDataGridStyleMap()
        {   
            // Sized from the current table. Every entry starts transparent with normal weight,
            // which is how cells the parser never reports stay.
            DataGridStyleMap = new DGCellStyle[TableData.Rows.Count + 1, TableData.Columns.Count];
            for(int i = 0; i < DataGridStyleMap.GetLength(0); i++)
            {
                for(int j = 0; j < DataGridStyleMap.GetLength(1); j++)
                {
                    DataGridStyleMap[i, j].color = Colors.Transparent;
                    DataGridStyleMap[i, j].fontWeight = FontWeights.Normal;
                }
            }
        }

        public void HighlightDataGrid(string srcElement = null)
        {
            ResetDataGridStyleMap();
            // Parse reports cells through StyleCell, so the map must be reset first. srcElement is
            // passed through unchanged and is null by default.
            DORVIVIOHost.Instance.DataMiner.Parse(TableData, SelectedSourceTag, StyleCell, srcElement);
            
            InputDataGrid.Items.Refresh();
        }

        private string GetValueFromTable(DataTable table, int row, int col)
        {
            var item = table.Rows[row];
            
            // The cast requires a string cell; any other value, including DBNull, throws.
            var value = (string) item[col];
            
            return value;
        }

        private void PromptForSampleFile(SourceFileType fileType)
        {
            var dlg = new OpenFileDialog();
            // The filter follows the requested type, with Document as the fallback for any type
            // other than Excel or Text.
            dlg.Filter = fileType == SourceFileType.Excel ? "Excel Files|*.xls;*.xlsx" :
                        (fileType == SourceFileType.Text ? "Text Files|*.txt;*.csv|All Files|*.*" : "Documents|*.doc;*.docx;*.pdf|All Files|*.*");
            if (dlg.ShowDialog().Value)
            {
                // Excel prompts require an Excel file, while Text and Document prompts reject one.
                // Only a file that passes these checks is published as the new sample input.
                if(fileType == SourceFileType.Excel && !IOManager.SourceFileReader.IsExcelFile(dlg.FileName))
                {
                    MessageBox.Show(Window.GetWindow(this), "Please select an Excel file.", "Sample Data");
                }
                else if(fileType == SourceFileType.Text && IOManager.SourceFileReader.IsExcelFile(dlg.FileName))
                {
                    MessageBox.Show(Window.GetWindow(this), "Please select a Text file.", "Sample Data");
                }
                else if(fileType == SourceFileType.Document && IOManager.SourceFileReader.IsExcelFile(dlg.FileName))
                {
                    MessageBox.Show(Window.GetWindow(this), "Please select a Document file.", "Sample Data");
                }
                else
                {
                    App.Messenger.NotifyColleagues("UpdateSampleInputFile", dlg.FileName);
                }
            }
        }

        /// <summary>
        /// An element's own saved name does not count against it in the unique tag rule.
        /// </summary>
        private void DataElement_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            tagRule.OriginalValue = (e.NewValue as InputDataElement)?.OldName;
        }

        private void InputDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void InputDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            // Walks the default DataGrid template down to the top-left select-all button and
            // disables it. A template with a different layout makes these casts throw.
            if (VisualTreeHelper.GetChildrenCount(grid) > 0)
            {
                Border border = (Border)VisualTreeHelper.GetChild(grid, 0);
                ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                System.Windows.Controls.Grid topGrid = (System.Windows.Controls.Grid)VisualTreeHelper.GetChild(scrollViewer, 0);
                Button rootButton = (Button)VisualTreeHelper.GetChild(topGrid, 0);
                rootButton.IsEnabled = false;
            }
        }
        
    }
}
