using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Resources;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
	/// <summary>
	/// Logic view.
	/// </summary>
	public partial class LogicView : UserControl
	{
		/// <summary>
		/// Initialize a new instance of the <see cref="LogicView"/> class.
		/// </summary>
		public LogicView()
		{
			InitializeComponent();

			// A new script goes through the same editor path as an existing one, so the editor
			// always receives a script through LoadScriptFile.
			App.Messenger.Register( AppMessage.AddNewScript, () =>
			{
				OpenScriptEditor( new AnalysisScript() );
			} );

			App.Messenger.Register<IScript>( AppMessage.EditScript, OpenScriptEditor );
			// These two registrations use literal keys instead of Messages constants, so whoever
			// sends them must use exactly the same text.
			App.Messenger.Register( "PromptToImportScript", ImportScript );
			App.Messenger.Register<IScript>( "PromptToDeleteScript", PromptToDeleteScript );
			App.Messenger.Register<string>( AppMessage.PromptToDeleteConstant, PromptToDeleteConstant );
		}

		/// <summary>
		/// Opens the script editor for the given script file.
		/// </summary>
		/// <param name="file">
		/// The script file to edit.
		/// </param>
		private void OpenScriptEditor( IScript file )
		{
			// The editor view is created before LoadScriptFile is sent, and the message goes out
			// before the dialog is shown.
			var w = new ScriptEditorView();
			App.Messenger.NotifyColleagues( AppMessage.ResumeEditScript, file );
			w.ShowDialog( this );
		}

		/// <summary>
		/// Presents the user with user interface for selecting script files which are then pasted
		/// into the view model.
		/// </summary>
		private void ImportScript()
		{
			var dialog =
				new OpenFileDialog
				{
					Filter = "Script Files|*.js|All Files|*.*"
				};

			// The dialog is owned by the window that contains this view, so it stays modal over
			// that window.
			bool? result = dialog.ShowDialog( Window.GetWindow( this ) );
			if ( result.Value )
			{
				// Only the chosen path is sent on; whichever colleague handles ResumeImportScript
				// does the actual import.
				App.Messenger.NotifyColleagues( AppMessage.ResumeImportScript, dialog.FileName );
			}
		}

		/// <summary>
		/// Prompts the user for confirmation to delete the given script file
		/// </summary>
		/// <param name="file">
		/// The script file to delete.
		/// </param>
		private void PromptToDeleteScript( IScript file )
		{
			var result = MessageBox.Show(
				Window.GetWindow( this ),
				string.Format("Are you sure you want to delete the script \"{0}\"?", file),
				"Delete Script",
				MessageBoxButton.YesNo,
				MessageBoxImage.Question );

			if ( result == MessageBoxResult.Yes )
			{
				App.Messenger.NotifyColleagues( AppMessage.ConfirmDeleteScript, file );
			}
		}

		/// <summary>
		/// Prompts the user for confirmation to delete the given constant.
		/// </summary>
		/// <param name="tag">
		/// The constant to delete.
		/// </param>
		private void PromptToDeleteConstant( string tag )
		{
			MessageBoxResult result = MessageBox.Show(
				Window.GetWindow( this ),
				string.Format("Are you sure you want to delete the constant \"{0}\"?", tag),
				"Delete Constant",
				MessageBoxButton.YesNo,
				MessageBoxImage.Question );

			if ( result == MessageBoxResult.Yes )
			{
				App.Messenger.NotifyColleagues( AppMessage.ConfirmDeleteConstant, tag );
			}
		}

		private void constants_TargetUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
		{
		}

		/// <summary>
		/// An edited constant name or value can change what the scripts publish.
		/// </summary>
		private void constants_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
		{
			App.Messenger.NotifyColleagues( AppMessage.ConstantsChanged );
		}

		/// <summary>
		/// Handle check events for the IsLibrary check boxes which occur most often because those
		/// are binding directly with data and not being led through the view model.
		/// </summary>
		/// <param name="sender">
		/// The event source.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void IsLibrary_Checked( object sender, RoutedEventArgs e )
		{
			// The check box binds IsLibrary OneWay, so it never writes back itself; this handler
			// and the one below set the flag on the row's script.
			var check = sender as FrameworkElement;
			var analysis = check.DataContext as AnalysisScript;
			analysis.IsLibrary = true;
		}

		/// <summary>
		/// Handle uncheck events for the IsLibrary check boxes.;
		/// </summary>
		/// <param name="sender">
		/// The event source.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void IsLibrary_Unchecked( object sender, RoutedEventArgs e )
		{
			var check = sender as FrameworkElement;
			var analysis = check.DataContext as AnalysisScript;
			analysis.IsLibrary = false;
		}

	}
}
