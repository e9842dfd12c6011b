using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// A highlighting brush of one colour, for the keyword rule the script editor adds.
    /// </summary>
    public class CustomizedBrush : HighlightingBrush
    {
        private readonly SolidColorBrush m_brush;

        public CustomizedBrush(Color color)
        {
            m_brush = new SolidColorBrush(color);
            m_brush.Freeze();
        }

        public override Brush GetBrush()
        {
            return m_brush;
        }
    }
}
