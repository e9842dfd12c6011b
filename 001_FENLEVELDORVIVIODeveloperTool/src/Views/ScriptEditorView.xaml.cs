/*
 * Hosts an AvalonEdit-based script editor window. The constructor loads an embedded highlighting
 * definition, wires editor events, starts a two-second folding refresh timer and subscribes to
 * messenger channels. A "LoadScriptFile" message puts the script code into the editor and runs
 * ConfigureEditor, which sets up brace folding, C# indentation and purple highlighting of the
 * script proxy name. Typing "." or a quote after certain call prefixes, or pressing Ctrl+Space,
 * builds completion hints and shows them in the single CompletionWindow held in a field. The save
 * and name prompts reply to the integrity manager through messenger notifications, and
 * m_allowClose decides whether the window may close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Indentation.CSharp;
using ICSharpCode.AvalonEdit.Search;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Utilities;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using Microsoft.Win32;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    public partial class ScriptEditorView : Window
    {
        /// <summary>
        /// The open completion popup, or null when none is open; its Closed handler resets it, and
        /// TextEntering checks it to route Enter or to close the popup.
        /// </summary>
        private ICSharpCode.AvalonEdit.CodeCompletion.CompletionWindow m_completionWindow;
        /// <summary>
        /// Installed on the text area by the first ConfigureEditor call and reused on every later
        /// load.
        /// </summary>
        private ICSharpCode.AvalonEdit.Folding.FoldingManager m_foldingManager;
        /// <summary>
        /// Null until a script has been loaded, so timer ticks before then skip the folding update.
        /// </summary>
        private ICSharpCode.AvalonEdit.Folding.AbstractFoldingStrategy m_foldingStrategy;
        /// <summary>
        /// Lock object guarding the lazy build of m_scriptInterfaceMethods.
        /// </summary>
        private object m_syncRoot = new object();
        /// <summary>
        /// Window_Closing cancels the close unless this is true; it is set by the integrity
        /// manager's Close message or by answering No to the save prompt.
        /// </summary>
        private bool m_allowClose;
        /// <summary>
        /// Built on first request and then reused; it is filtered by the script type current at
        /// that moment and is not rebuilt later.
        /// </summary>
        private IList<ScriptInterfaceMethodInfo> m_scriptInterfaceMethods;

        public ScriptEditorView()
        {
            // Load our custom highlighting definition
            IHighlightingDefinition javaScriptHighlighting;
            // GetManifestResourceStream returns null when no resource has this exact name, hence
            // the explicit throw below.
            using (var s = this.GetType().Assembly.GetManifestResourceStream("FENLEVEL.DORVIVIO.DeveloperTool.Utilities.CustomHighlighting.xshd"))
            {
                if (s == null)
                {
                    throw new InvalidOperationException("Could not find embedded resource");
                }
                using (XmlTextReader reader = new XmlTextReader(s))
                {
                    javaScriptHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
            }
            // and register it in the HighlightingManager
            HighlightingManager.Instance.RegisterHighlighting("Custom Highlighting", new[] { ".cool" }, javaScriptHighlighting);

            InitializeComponent();

            // Adds the editor's search key bindings to the default input handling.
            textEditor.TextArea.DefaultInputHandler.NestedInputHandlers.Add(new SearchInputHandler(textEditor.TextArea));
            textEditor.TextArea.TextEntering += textEditor_TextArea_TextEntering;
            textEditor.TextArea.TextEntered += textEditor_TextArea_TextEntered;
            textEditor.TextArea.KeyDown += textEditor_TextArea_KeyDown;
            // Keeps the status labels in step with the caret's line and column after every move.
            textEditor.TextArea.Caret.PositionChanged += (s, e) =>
                {
                    columnNumber.Content = textEditor.TextArea.Caret.Column;
                    rowNumber.Content = textEditor.TextArea.Caret.Line;
                };

            // Folds are recomputed every two seconds rather than on each keystroke.
            DispatcherTimer foldingUpdateTimer = new DispatcherTimer();
            foldingUpdateTimer.Interval = TimeSpan.FromSeconds(2);
            foldingUpdateTimer.Tick += foldingUpdateTimer_Tick;
            foldingUpdateTimer.Start();

            toolbar.Loaded += (s, e) => ToolbarExtensions.RemoveOverflow((ToolBar)s);
            textEditor.Focus();
            // Each load replaces the whole editor text and reruns ConfigureEditor; for a new
            // script the caret moves to the end of the text.
            App.Messenger.Register<IScript>("LoadScriptFile",
                s =>
                {
                    textEditor.Text = s.Code;
                    if (s.IsNew) textEditor.SelectionStart = textEditor.Text.Length;
                    ConfigureEditor();
                });
            // Writes every edit back to the view model's script, so DataContext must already be a
            // ScriptEditorViewModel with a Script whenever the text changes.
            textEditor.TextChanged += (s, e) => ((ScriptEditorViewModel)DataContext).Script.Code = textEditor.Text;
            // These three channels form the integrity manager handshake: it asks for a name or a
            // save decision, then sends Close to allow the window to shut.
            App.Messenger.Register<IScript>("ScriptFileIntegrityManager-PromptForTag", PromptForScriptName);
            App.Messenger.Register<IScript>("ScriptFileIntegrityManager-PromptToSave", PromptToSave);
            App.Messenger.Register("ScriptFileIntegrityManager-Close", () => m_allowClose = true);
            App.Messenger.Register<IScript>("PromptToExportScript", ExportScript);
            App.Messenger.Register<string>("ScriptEditorSyntaxError",
                s => MessageBox.Show(this, String.Format("Error(s) found:\r\n{0}", s), "Syntax Error", MessageBoxButton.OK, MessageBoxImage.Exclamation));
            App.Messenger.Register<string>("ScriptEditorRunError",
                s => MessageBox.Show(this, String.Format("Error running script:\r\n\r\n{0}", s), "Error", MessageBoxButton.OK, MessageBoxImage.Hand));
            App.Messenger.Register("ScriptEditorSyntaxOK",
                () => MessageBox.Show(this, "Script syntax is correct.", "Check Syntax", MessageBoxButton.OK, MessageBoxImage.Asterisk));
            App.Messenger.Register("ScriptEditorRunOK",
                () => MessageBox.Show(this, "Script ran successfully.", "Run Script", MessageBoxButton.OK, MessageBoxImage.Asterisk));
        }

        /// <summary>
        /// Makes a new brace folding strategy on each call but installs the folding manager only
        /// once. It then runs one folding pass at once, so folds appear before the first timer
        /// tick.
        /// </summary>
        private void ConfigureEditor()
        {
            m_foldingStrategy = new BraceFoldingStrategy();
            if (m_foldingManager == null)
            {
                m_foldingManager = FoldingManager.Install(textEditor.TextArea);
            }
            m_foldingStrategy.UpdateFoldings(m_foldingManager, textEditor.Document);

            textEditor.TextArea.IndentationStrategy = new CSharpIndentationStrategy(textEditor.Options);

            // Add keywords highlighting
            var highlighting = HighlightingManager.Instance.GetDefinition("JavaScript");
            // Adds a rule to the shared "JavaScript" definition's main rule set, and each call
            // adds another one. With one name N the pattern below is \b(N)\b, so only whole words
            // are coloured.
            var keywordHiglighting = new HighlightingRule()
            {
                Color = new HighlightingColor()
                {
                    Foreground = new CustomizedBrush(Colors.Purple)
                }
            };
            var classes = new List<string>
            {
                LogicExecutive.ScriptProxy
            };

            if (classes.Any())
            {
                var classesRegex = String.Format(@"\b({0})\b", String.Join("|", classes));
                keywordHiglighting.Regex = new Regex(classesRegex);
                highlighting.MainRuleSet.Rules.Add(keywordHiglighting);
            }
        }

        /// <summary>
        /// The typed character is already in the text, so IsPreceededBy looks at the text just
        /// before it. For example, typing a quote right after GetInput( offers the script's input
        /// tags, and "." offers methods only when it directly follows the proxy name.
        /// </summary>
        private void textEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            IEnumerable<ICompletionData> hints = null;
            if (e.Text == ".")
            {
                if (IsPreceededBy(LogicExecutive.ScriptProxy))
                {
                    hints = GetScriptInterfaceMethods().Select(m => new MyCompletionData(m.Name, m.Description, MyCompletionData.DataType.Method));
                }
            }
            else if (e.Text == "\"")
            {
                if (IsPreceededBy("GetConstant("))
                {
                    hints = GetConstants();
                }
                else if (IsPreceededBy("GetInput("))
                {
                    hints = GetInputElements();
                }
                else if (IsPreceededBy("GetInfo("))
                {
                    hints = GetInfoElements();
                }
                else if (IsPreceededBy("Publish("))
                {
                    hints = GetOutputElements();
                }
                else if (IsPreceededBy("Reset("))
                {
                    hints = GetScriptNames();
                }
            }

            if (hints != null) ShowCompletionData(hints);
        }

        /// <summary>
        /// An empty hint set opens no popup. Duplicates are removed by the items' own equality and
        /// the rest are sorted by Text before being added.
        /// </summary>
        private void ShowCompletionData(IEnumerable<ICompletionData> hints)
        {
            if (hints.Any())
            {
                m_completionWindow = new CompletionWindow(textEditor.TextArea);
                hints.Distinct().OrderBy(d => d.Text).ToList().ForEach(d => m_completionWindow.CompletionList.CompletionData.Add(d));
                m_completionWindow.Show();
                // Clearing the field lets TextEntering tell that no popup is open.
                m_completionWindow.Closed += (s, a) => m_completionWindow = null;
            }
        }

        /// <summary>
        /// Turns each cached interface method into a method completion entry.
        /// </summary>
        private IEnumerable<ICompletionData> GetSchemaMethods()
        {
            return GetScriptInterfaceMethods().Select(m => new MyCompletionData(m.Name, m.Description, MyCompletionData.DataType.Method));
        }

        /// <summary>
        /// Compares, ignoring case, the value.Length characters that end just before the caret's
        /// last character. For example, with text GetInput(" the caret is at 10, index is 9, and
        /// Substring(0, 9) gives GetInput(. Too little text before the caret gives false.
        /// </summary>
        private bool IsPreceededBy(string value)
        {
            var index = textEditor.CaretOffset - 1;
            return index >= value.Length && textEditor.Text.Substring(index - value.Length, value.Length).Equals(value, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Embedded data objects of the schema are offered as constants by tag.
        /// </summary>
        private IEnumerable<ICompletionData> GetConstants()
        {
            return MainModel.Instance.Schema.EmbeddedDataObjects.Select(o => new MyCompletionData(o.Tag, o.Description, MyCompletionData.DataType.Constant));
        }

        /// <summary>
        /// Input tags come from the script being edited, not from the schema.
        /// </summary>
        private IEnumerable<ICompletionData> GetInputElements()
        {
            return ((ScriptEditorViewModel)DataContext).Script.GetInputElements().Select(o => new MyCompletionData(o.Tag, o.Description, MyCompletionData.DataType.InputVariable));
        }

        private IEnumerable<ICompletionData> GetInfoElements()
        {
            // Info variables come from the running host's script interface.
            return DORVIVIOHost.Instance.LogicExecutive.ScriptInterface.InfoVariables.Select(v => new MyCompletionData(v.Name, v.Description, MyCompletionData.DataType.InfoVariable));
        }

        private IEnumerable<ICompletionData> GetOutputElements()
        {
            // Schema output objects are joined with the unused tokens read from each report
            // object; Union drops entries that compare equal.
            return MainModel.Instance.Schema.OutputDataObjects.Select(o => new MyCompletionData(o.Tag, o.Description, MyCompletionData.DataType.OutputVariable))
                .Union(MainModel.Instance.Schema.ReportObjects.SelectMany(r => IOManager.ReportObjectFactory.ReadUnusedTokens(r)).Select(t => new MyCompletionData(t, MyCompletionData.DataType.OutputVariable)));
        }

        private IEnumerable<ICompletionData> GetScriptNames()
        {
            // Process objects of the schema are offered as script names for Reset(.
            return MainModel.Instance.Schema.ProcessObjects.Select(o => new MyCompletionData(o.Tag, o.Description, MyCompletionData.DataType.Script));
        }

        private void textEditor_TextArea_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Space is marked handled so no space is typed; it offers only the proxy class
            // name.
            if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                var hints = new List<ICompletionData>();
                hints.Add(new MyCompletionData(LogicExecutive.ScriptProxy, "The Schema object contains methods for working with Schema data.", MyCompletionData.DataType.Class));
                ShowCompletionData(hints);
            }
        }

        /// <summary>
        /// While a popup is open, Enter commits the selected entry, and any other text whose first
        /// character is not a letter or digit closes the popup. Letters and digits go on to filter
        /// the list.
        /// </summary>
        private void textEditor_TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (m_completionWindow != null)
            {
                if (e.Text == "\r\n")
                {
                    m_completionWindow.CompletionList.RequestInsertion(e);
                }
                else if (!Char.IsLetterOrDigit(e.Text[0]))
                {
                    m_completionWindow.Close();
                }
            }
        }

        /// <summary>
        /// The target script is sent once the dialog exists and before it is shown. OK sends the
        /// new tag and then Next; a cancelled dialog sends Finish.
        /// </summary>
        private void PromptForScriptName(IScript script)
        {
            var w = new ScriptNamePrompt();
            App.Messenger.NotifyColleagues("ScriptNamePromptTarget", script);
            if (w.ShowDialog(this).Value)
            {
                App.Messenger.NotifyColleagues("ScriptFileIntegrityManager-SetTag", w.ScriptName);
                App.Messenger.NotifyColleagues("ScriptFileIntegrityManager-Next");
            }
            else
            {
                App.Messenger.NotifyColleagues("ScriptFileIntegrityManager-Finish");
            }
        }

        /// <summary>
        /// Yes continues the integrity manager sequence. No ends it, reverts the script and allows
        /// the close. Cancel only ends it, so the close stays blocked.
        /// </summary>
        private void PromptToSave(IScript file)
        {
            var result = MessageBox.Show(this, String.Format("Save changes to {0}?", file), "Save Changes to Schema", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    App.Messenger.NotifyColleagues("ScriptFileIntegrityManager-Next");
                    break;
                case MessageBoxResult.No:
                    App.Messenger.NotifyColleagues("ScriptFileIntegrityManager-Finish");
                    file.Revert();
                    m_allowClose = true;
                    break;
                case MessageBoxResult.Cancel:
                    App.Messenger.NotifyColleagues("ScriptFileIntegrityManager-Finish");
                    break;
            }
        }

        /// <summary>
        /// Closing is announced first so listeners can start the save flow, and the close is
        /// cancelled unless it was allowed. Only an allowed close unregisters this window and its
        /// view model from the messenger.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            App.Messenger.NotifyColleagues("ScriptEditorClosing");
            e.Cancel = !m_allowClose;
            if (!e.Cancel)
            {
                App.Messenger.UnregisterAll(this);
                App.Messenger.UnregisterAll(DataContext);
            }
        }

        /// <summary>
        /// The suggested file name is the script tag plus .js, and the chosen path is sent on only
        /// when the user confirms.
        /// </summary>
        private void ExportScript(IScript script)
        {
            var d = new SaveFileDialog();
            d.Filter = "Script Files|*.js";
            d.FileName = script.Tag + ".js";
            if ((bool)d.ShowDialog(this))
            {
                App.Messenger.NotifyColleagues("ScriptEditorResumeExport", d.FileName);
            }
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Skips the update until ConfigureEditor has created a strategy and installed the manager.
        /// </summary>
        private void foldingUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (m_foldingStrategy != null)
            {
                m_foldingStrategy.UpdateFoldings(m_foldingManager, textEditor.Document);
            }
        }

        /// <summary>
        /// On first call, reflects over the public methods of ScriptInterface, keeping those whose
        /// attribute allows the current script type. SingleOrDefault throws if a method carries
        /// more than one such attribute. Each description is a short signature such as "Double
        /// Get(String tag)", followed by the attribute's description on a new line when it has one.
        /// </summary>
        private IEnumerable<ScriptInterfaceMethodInfo> GetScriptInterfaceMethods()
        {
            lock (m_syncRoot)
            {
                if (m_scriptInterfaceMethods == null)
                {
                    m_scriptInterfaceMethods = new List<ScriptInterfaceMethodInfo>();
                    foreach (var m in typeof(ScriptInterface).GetMethods())
                    {
                        var a = m.GetCustomAttributes(typeof(ScriptInterfaceMethodAttribute), true).Cast<ScriptInterfaceMethodAttribute>().SingleOrDefault();
                        if (a != null && a.AllowedScriptTypes.Contains(((ScriptEditorViewModel)DataContext).Script.ScriptType))
                        {
                            var d = String.Format("{0} {1}({2})", m.ReturnType.Name, m.Name, String.Join(", ", m.GetParameters().Select(p => String.Format("{0} {1}", p.ParameterType.Name, p.Name))));
                            if (!String.IsNullOrEmpty(a.Description)) d += "\r\n" + a.Description;
                            m_scriptInterfaceMethods.Add(new ScriptInterfaceMethodInfo() { Name = m.Name, Description = d });
                        }
                    }
                }
            }

            return m_scriptInterfaceMethods;
        }

        /// <summary>
        /// Name and display text pair for one completion method.
        /// </summary>
        private class ScriptInterfaceMethodInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
        }
    }
}
