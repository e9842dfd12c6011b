// Replacement for AvalonEdit's input handler classes, written from this project's callers: handlers added
// to NestedInputHandlers are attached to their text area, and detached when removed.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Editing
{
    public interface ITextAreaInputHandler
    {
        TextArea TextArea { get; }

        void Attach();

        void Detach();
    }

    public class TextAreaDefaultInputHandler
    {
        internal TextAreaDefaultInputHandler()
        {
        }

        public ICollection<ITextAreaInputHandler> NestedInputHandlers { get; } = new HandlerCollection();

        private sealed class HandlerCollection : Collection<ITextAreaInputHandler>
        {
            /// <summary>
            /// Attaches at once, with no check that item is non-null or works for this text area;
            /// AvalonEdit throws on both.
            /// </summary>
            protected override void InsertItem(int index, ITextAreaInputHandler item)
            {
                base.InsertItem(index, item);
                item.Attach();
            }

            protected override void SetItem(int index, ITextAreaInputHandler item)
            {
                this[index].Detach();
                base.SetItem(index, item);
                item.Attach();
            }

            protected override void RemoveItem(int index)
            {
                this[index].Detach();
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                foreach (var handler in this) handler.Detach();
                base.ClearItems();
            }
        }
    }
}
