using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Resources;
using FENLEVEL.DORVIVIO.Framework.Accounting;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
	/// <summary>
	/// Main analysis application window.
	/// </summary>
	public partial class MainWindowAnalysisApp : Window
	{
		/// <summary>
		/// Initialize a new instance of the <see cref="MainWindowAnalysisApp"/> class.
		/// </summary>
		public MainWindowAnalysisApp()
		{
			InitializeComponent();

			// This runs on Loaded, once the toolbar has been built.
			toolbar.Loaded += ( s, e ) =>
			{
				( (ToolBar)s ).RemoveOverflow();
			};

			// Messenger registrations.

			App.Messenger.Register( AppMessage.ShowAboutDialog, () =>
			{
				new AboutSchemaDialog().ShowDialog(
					this );
			} );

			App.Messenger.Register( AppMessage.PromptForAnalysisFiles, PromptForFiles );

			App.Messenger.Register<string>( AppMessage.GenerateReportsComplete, s =>
				MessageBox.Show(
					this,
					s,
					Strings.RunReports,
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk ) );
			App.Messenger.Register( AppMessage.PromptForUserGuide, PromptForUserGuide );

			// Each unmatched path goes on its own line below the heading and a blank line.
			App.Messenger.Register<IEnumerable<string>>( AppMessage.UnexpectedFiles, f =>
			{
				// construct the message
				string m =
					string.Format(
						"{0}\r\n\r\n{1}",
						Strings.UnableToMatchFiles,
						string.Join(
							"\r\n",
							f ) );

				MessageBox.Show(
					this,
					m,
					Strings.OpenFilesTitle,
					MessageBoxButton.OK,
					MessageBoxImage.Exclamation );
			} );
		}

		/// <summary>
		/// Handle the mouse down event for this app's custom title bar.
		/// </summary>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
		{
			// The window has no system title bar (WindowStyle None), so a left-button drag on any
			// part that does not handle the button itself moves the window.
			base.OnMouseLeftButtonDown( e );
			DragMove();
		}

		/// <summary>
		/// Occurs when the <see cref="SystemCommands.CloseWindowCommand"/> has to determine if it
		/// can close its window.
		/// </summary>
		/// <param name="sender">
		/// The command event source. We see it as the <see cref="CommandBinding.Command"/>
		/// associated with this command. A <see cref="RoutedCommand"/> uses this source to evaluate
		/// its current state.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CommandCanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
			// Close and minimize are both always enabled.
			e.CanExecute = true;
		}

		/// <summary>
		/// Occurs when the command is being executed.
		/// </summary>
		/// <param name="sender">
		/// The command event source. We see it as the <see cref="CommandBinding.Command"/>
		/// associated with this command. A <see cref="RoutedCommand"/> uses this source to determine
		/// behavior. It might alter its state without ever executing.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CommandClose( object sender, ExecutedRoutedEventArgs e )
		{
			// CloseWindow raises Closing, so this close still records App_End in Window_Closing.
			SystemCommands.CloseWindow( this );
		}

		/// <summary>
		/// Occurs when the command is being executed.
		/// </summary>
		/// <param name="sender">
		/// The command event source. We see it as the <see cref="CommandBinding.Command"/>
		/// associated with this command. A <see cref="RoutedCommand"/> uses this source to determine
		/// behavior. It might alter its state without ever executing.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CommandMinimize( object sender, ExecutedRoutedEventArgs e )
		{
			SystemCommands.MinimizeWindow( this );
		}

		/// <summary>
		/// Presents the user with user interface for selecting script files which are then pasted
		/// into the view model.
		/// </summary>
		private void PromptForFiles()
		{
			// No filter is set, so any file type can be chosen, and all chosen paths are sent in
			// one message.
			OpenFileDialog dialog = new OpenFileDialog { Multiselect = true };
			if ( dialog.ShowDialog( this ).Value )
			{
				App.Messenger.NotifyColleagues( AppMessage.AddAnalysisFiles, dialog.FileNames );
			}
		}

		/// <summary>
		/// Prompts the user to pick a user guide pdf
		/// </summary>
		private void PromptForUserGuide()
		{
			var dialog = new OpenFileDialog { Filter = "PDF Files|*.pdf" };
			if ( dialog.ShowDialog( this ).Value )
			{
				// Process.Start with a file path opens the PDF in the program the shell associates
				// with it.
				Process.Start( dialog.FileName );
			}
		}

		/// <summary>
		/// Occurs when a drag-and-drop operation is completed.
		/// </summary>
		/// <param name="sender">
		/// The event source.
		/// </param>
		/// <param name="e">
		/// The event data.
		/// </param>
		private void files_Drop( object sender, DragEventArgs e )
		{
			if ( e.Data.GetDataPresent( DataFormats.FileDrop ) )
			{
				// Dropped items may be folders. They are flattened here so that AddAnalysisFiles
				// gets the same plain file list the dialog gives.
				var files =
					EnumerateFiles(
						(string[])e.Data.GetData(
							DataFormats.FileDrop,
							false ) );

				App.Messenger.NotifyColleagues( AppMessage.AddAnalysisFiles, files );
			}
		}

		/// <summary>
		/// Occurs when an object is dragged within the bounds of this particular control.
		/// </summary>
		/// <param name="sender">
		/// The event source.
		/// </param>
		/// <param name="de">
		/// Specifies drag-and-drop information.
		/// </param>
		private void files_DragEnter( object sender, DragEventArgs de )
		{
			// Starting from None means a drag without files shows the no-drop cursor.
			de.Effects = DragDropEffects.None;

			if ( de.Data.GetDataPresent( DataFormats.FileDrop ) )
			{
				de.Effects = DragDropEffects.Copy | DragDropEffects.Move;
			}
		}

		/// <summary>
		/// Enumerate a flat list of files from an array of path which might represents a mix of
		/// directories and single files.
		/// </summary>
		/// <param name="paths">
		/// The paths to be enumerated.
		/// </param>
		/// <returns>
		/// An enumeration of files represented by the argument.
		/// </returns>
		private static IEnumerable<string> EnumerateFiles( IEnumerable<string> paths )
		{
			// A folder with files at its top level gives only those files, and its subfolders are
			// ignored. A folder with no top-level files gives the files one level down, and
			// anything deeper is ignored. For example, a folder holding only x\1.csv and y\2.csv
			// gives both; add 0.csv at its top and only 0.csv is returned. Other paths are added
			// unchanged, without any check that they exist.
			var result = new List<string>();

			foreach ( var path in paths )
			{
				if ( Directory.Exists( path ) )
				{
					var subfiles = Directory.EnumerateFiles( path );
					if ( subfiles.Any() )
					{
						// enumerate the files at this level
						result.AddRange( subfiles );
					}
					else
					{
						// enumerate files one level down
						result.AddRange(
							Directory.EnumerateDirectories( path )
								.SelectMany( d => Directory.EnumerateFiles( d ) ) );
					}
				}
				else
				{
					result.Add( path );
				}
			}

			// The list is built in full here, so every directory is read during the drop and not
			// later.
			return result;
		}

		/// <summary>
		/// Occurs when the selection of a <see cref="System.Windows.Controls.TabControl"/> changes.
		/// </summary>
		/// <param name="sender">
		/// The event source.
		/// </param>
		/// <param name="e">
		/// The event data.
		/// </param>
		private void files_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
		}

		/// <summary>
		/// Raises the Loaded event when the Window has been initialized, rendered, and
		/// activated.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">Event data associated with the event.</param>
		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			// Request an indication of how many messages are waiting to be uploaded. The
			// count will be announced to the user in another message.

			App.Messenger.NotifyColleagues( AppMessage.FetchAIWaitingMessages, 0 );
		}

		/// <summary>
		/// Occurs when the window is about to close.
		/// </summary>
		/// <param name="sender">
		/// The event source.
		/// </param>
		/// <param name="e">
		/// The event data.
		/// </param>
		private void Window_Closing( object sender, CancelEventArgs e )
		{
			// Report the end of the application to the accounting system.

			DORVIVIOHost.Instance.Accounting.AddEvent( Event.App_End, "" );
		}

	}
}
