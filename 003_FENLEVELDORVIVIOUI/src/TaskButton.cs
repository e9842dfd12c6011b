/*
 * A radio button that carries an image and a text as dependency properties, so that styles and
 * bindings can use them, and that exposes its checked state inverted through IsNotChecked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace FENLEVEL.DORVIVIO.UI
{
    public class TaskButton : RadioButton
    {
        public static readonly DependencyProperty ImageProperty;
        public static readonly DependencyProperty TextProperty;

        static TaskButton()
        {
            // Without this override, WPF would look up the RadioButton style rather than one keyed
            // to TaskButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskButton), new FrameworkPropertyMetadata(typeof(TaskButton)));
            ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(TaskButton), new UIPropertyMetadata(null));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TaskButton), new UIPropertyMetadata(null));
        }

        [Description("The image displayed by the button")]
        [Category("Common Properties")]
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        [Description("The text displayed by the button.")]
        [Category("Common Properties")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsNotChecked
        {
            get
            {
                // A null (indeterminate) IsChecked counts as not checked, so this returns true for
                // both false and null.
                return (IsChecked != true);
            }
            set
            {
                // Assigning true sets IsChecked to false, and assigning false sets it to true, so
                // this setter never yields null.
                IsChecked = (value == false);
            }
        }
    }
}
