using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// Provides a completion data context wherein each context has its own saved image,
    /// type, text, description, and sorting priority
    /// </summary>
    public class MyCompletionData : ICompletionData
    {
        #region Constructors

        public MyCompletionData(string text) : this(text, "", DataType.Unknown) {}

        public MyCompletionData(string text, DataType myType) : this(text, "", myType) { }

        public MyCompletionData(string text, string description) : this(text, description, DataType.Unknown) { }

        /// <summary>
        /// MyType is assigned first because the icon lookup below uses it. Unknown gets no image
        /// and no prefix.
        /// </summary>
        public MyCompletionData(string text, string description, DataType myType)
        {
            Text = text;
            MyType = myType;

            // Set an image based on the type
            if (myType != DataType.Unknown)
            {
                // Icons are cached in a static dictionary shared by all instances and loaded once
                // per DataType. The lock guards that dictionary.
                lock (s_lock)
                {
                    if (!s_icons.ContainsKey(myType))
                    {
                        // The file name is the enum name, so DataType.Constant loads
                        // "../Views/Images/Intellisense/Constant.png". Any new or renamed DataType
                        // member needs a matching image resource.
                        var iconStreamInfo = Application.GetResourceStream(
                            new Uri($"../Views/Images/Intellisense/{MyType}.png", UriKind.Relative));

                        var newBitmap = new BitmapImage();
                        newBitmap.BeginInit();
                        newBitmap.StreamSource = iconStreamInfo.Stream;
                        newBitmap.EndInit();

                        s_icons[myType] = newBitmap;
                    }

                    Image = s_icons[myType];
                }

                // Method, Class and Script get an icon but no prefix.
                string prefix = "";

                switch (myType)
                {
                    case DataType.Constant:
                        prefix = "(Constant)";
                        break;
                    case DataType.InfoVariable:
                        prefix = "(System information)";
                        break;
                    case DataType.InputVariable:
                        prefix = "(Input data element)";
                        break;
                    case DataType.OutputVariable:
                        prefix = "(Output value)";
                        break;
                }

                // The prefix goes on its own line. For example, Constant with "Max speed" becomes
                // "(Constant)\r\nMax speed", and Constant with no description becomes
                // "(Constant)".
                if (!String.IsNullOrEmpty(prefix))
                    description = prefix + (String.IsNullOrEmpty(description) ? "" : "\r\n" + description);
            }
            DescriptionText = description;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Provides the image associated with this variable.
        /// </summary> 
        public ImageSource Image { get; private set; }

        /// <summary>
        /// Provides the type associated with this variable.
        /// </summary>
        public DataType MyType { get; private set; }

        /// <summary>
        /// Provides the text associated with this variable.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Provides the description associated with this variable.
        /// </summary>
        public string DescriptionText { get; private set; }
        #endregion

        #region Overrides

        /// <summary>
        /// Inserts the text into the editors document at the current caret position.
        /// </summary>
        /// <param name="textArea">the active text area</param>
        /// <param name="completionSegment">the segment holding the insertion</param>
        /// <param name="insertionRequestEventArgs">the request event's arguments</param>

        public void Complete(TextArea textArea, ISegment completionSegment,
            EventArgs insertionRequestEventArgs)
        {
            // Replaces what the user has typed in completionSegment. Variable and Script items get
            // a closing quote and Method gets "(", so "Speed" inserts as Speed" and "Abs" as Abs(.
            // Class and Unknown insert the bare text.
            string insertedText = Text;

            if (MyType == DataType.Constant || MyType == DataType.InputVariable ||
                MyType == DataType.OutputVariable || MyType == DataType.InfoVariable || MyType == DataType.Script)
            {
                insertedText += "\"";
            }

            else if (MyType == DataType.Method)
            {
                insertedText += "(";
            }

            textArea.Document.Replace(completionSegment, insertedText);
        }

        /// <summary>
        /// Provides the content object as the text we've provided.
        /// </summary>
        public object Content
        {
            get { return Text; }
        }

        /// <summary>
        /// Provides the description object as the transformed description text.
        /// </summary>
        public object Description
        {
            get { return DescriptionText; }
        }

        /// <summary>
        /// Provides the sorting priority as a constant of zero.
        /// </summary>
        public double Priority
        {
            // Every item has the same priority, so this gives no ranking between items.
            get { return 0; }
        }

        #endregion

        #region Data Members
        /// <summary>
        /// Provides a set of all the different data types for intellisense information
        /// </summary>
        public enum DataType
        {
            Unknown,
            Method,
            Constant,
            InputVariable,
            OutputVariable,
            Class,
            Script,
            InfoVariable
        }

        /// <summary>
        /// The dictionary of icons retrieved from the resource file
        /// </summary>
        private static IDictionary<DataType, ImageSource> s_icons = new Dictionary<DataType, ImageSource>();

        /// <summary>
        /// A private object for locking
        /// </summary>
        private static object s_lock = new object();
        #endregion
    }
}
