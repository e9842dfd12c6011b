/*
 * Dialog that asks for a script name, whose result is driven by messenger channels: a response
 * message closes it with a true result, and an error message shows the text in a message box.
 * ScriptName reads the view model's NewName, and both registrations are dropped when the window
 * closes.
 */
using System.ComponentModel;
using System.Windows;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    public partial class ScriptNamePrompt : Window
    {
        public ScriptNamePrompt()
        {
            InitializeComponent();
            // The icon is removed once the window handle exists.
            SourceInitialized += (s, e) => this.RemoveIcon();
            App.Messenger.Register<string>("ScriptNamePromptResponse",
                s => DialogResult = true);
            App.Messenger.Register<string>("ScriptNamePromptResponseError",
                s => MessageBox.Show(this, s, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk));
        }

        public string ScriptName { get { return ((ScriptNamePromptViewModel)DataContext).NewName; } }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            App.Messenger.UnregisterAll(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            scriptName.Focus();
            // Puts the caret after any text that is already in the name box.
            scriptName.SelectionStart = scriptName.Text.Length;
        }
    }
}
