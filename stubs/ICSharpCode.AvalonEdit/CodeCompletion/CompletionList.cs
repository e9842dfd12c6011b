// Replacement for AvalonEdit's CompletionList, written from this project's callers: a ListBox over the
// completion data, filtered by the text typed since its window opened.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// This list is itself a ListBox; AvalonEdit's CompletionList is a Control that holds its list
    /// box, reached through its ListBox property.
    /// </summary>
    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            var data = new ObservableCollection<ICompletionData>();
            data.CollectionChanged += (s, e) => SelectFirst();
            CompletionData = data;
            ItemsSource = data;
            Focusable = false;
            MinWidth = 200;
            MaxHeight = 200;

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding(nameof(ICompletionData.Image)));
            image.SetValue(WidthProperty, 16.0);
            image.SetValue(HeightProperty, 16.0);
            image.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(ICompletionData.Content)));
            panel.AppendChild(image);
            panel.AppendChild(content);
            ItemTemplate = new DataTemplate { VisualTree = panel };

            var itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(ToolTipProperty, new Binding(nameof(ICompletionData.Description))));
            ItemContainerStyle = itemStyle;

            MouseDoubleClick += (s, e) => RequestInsertion(e);
        }

        public IList<ICompletionData> CompletionData { get; }

        /// <summary>Inserts the selected entry and closes the window; e is handed to ICompletionData.Complete.</summary>
        public void RequestInsertion(EventArgs e) => InsertionRequested?.Invoke(this, e);

        internal event EventHandler InsertionRequested;

        /// <summary>Shows only the entries whose Text contains the typed text, ignoring case.</summary>
        internal void Filter(string typed)
        {
            // Matching here is only a case-insensitive substring test, and Priority is never read;
            // AvalonEdit also ranks the matches, Priority among them, to pick the selected entry.
            Items.Filter = typed.Length == 0 ? null : (Predicate<object>)(o => ((ICompletionData)o).Text.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0);
            SelectFirst();
        }

        internal void MoveSelection(int by)
        {
            if (Items.Count == 0) return;
            SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, SelectedIndex + by));
            ScrollIntoView(SelectedItem);
        }

        private void SelectFirst()
        {
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
            if (SelectedItem != null) ScrollIntoView(SelectedItem);
        }
    }
}
