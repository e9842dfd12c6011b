using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using FENLEVEL.DORVIVIO.DeveloperTool.Views;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// Gives a cell of the input data grid its colour (parameter "Background") or weight
    /// (parameter "FontWeight") from InputDataViewerView.DataGridStyleMap. The first value is the
    /// cell; the others are only there to re-evaluate it when its column or row item changes.
    /// </summary>
    public class CellStyleConverter : IMultiValueConverter
    {
        private static InputDataViewerView s_view;

        /// <summary>
        /// Sets the view whose grid rows give the row index of a cell.
        /// </summary>
        public static void RegisterDataGridView(InputDataViewerView view)
        {
            s_view = view;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var style = new InputDataViewerView.DGCellStyle { color = Colors.Transparent, fontWeight = FontWeights.Normal };
            var map = InputDataViewerView.DataGridStyleMap;
            if (values[0] is DataGridCell cell && cell.Column != null && s_view != null && map != null)
            {
                int row = s_view.InputDataGrid.Items.IndexOf(cell.DataContext);
                int col = cell.Column.DisplayIndex;
                // Cells outside the map keep the defaults.
                if (row >= 0 && col >= 0 && row <= map.GetUpperBound(0) && col <= map.GetUpperBound(1))
                {
                    style = map[row, col];
                }
            }

            if ((string)parameter == "FontWeight")
            {
                return style.fontWeight;
            }
            return new SolidColorBrush(style.color);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
