/*
 * Compiles and runs scripts on a ReoScript engine and gives them schema data through a
 * ScriptInterface published as a global variable. The ScriptObject overload records the input file
 * and sheet, then the string overload resets the interface and compiles the code. Only after a
 * clean compile does it call Init to rebuild the engine's globals and data maps, and then Run.
 * Errors from compiling, from exceptions caught in Run and from ScriptError events are gathered,
 * logged and returned. A non-success return value from the script raises ScriptTerminated instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using unvell.ReoScript;
using System.IO;
using System.Text;
using FENLEVEL.DORVIVIO.Framework.Logging;
using FENLEVEL.DORVIVIO.Framework.DataModels;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Manages business logic for data mining.
    /// </summary>
    public class LogicExecutive : ILogicExecutive
    {
        public event EventHandler<ScriptTerminatedEventArgs> ScriptTerminated;

        private IAccounting m_accounting;
        /// <summary>
        /// This is the global variable name under which scripts reach the ScriptInterface, set at
        /// the end of Init.
        /// </summary>
        public static readonly string ScriptProxy = "Schema";

        private ScriptRunningMachine s_scriptEngine = new ScriptRunningMachine(CoreFeatures.FullFeatures);
        /// <summary>
        /// Run's catch blocks and the interface error handler both write here. Init clears it, and
        /// Run succeeds only if it stays empty.
        /// </summary>
        private List<string> m_scriptErrors = new List<string>();

        private string m_inputFileName = "";
        /// <summary>
        /// Each Execute call that has a file adds a tag:fullpath entry here, and nothing here
        /// clears the list. The Filename value therefore lists every file seen by this instance.
        /// </summary>
        private List<string> m_inputFiles = new List<string>();
        private string m_inputSheetName = "";

        private string m_scriptTag = "";

        public LogicExecutive(IAccounting accounting)
        {
            m_accounting = accounting;
            this.ScriptInterface = new ScriptInterface(accounting);
            // Errors the interface raises during a script land in m_scriptErrors, where Run counts
            // them as failures.
            this.ScriptInterface.ScriptError += new EventHandler<ScriptErrorEventArgs>(ScriptInterface_ScriptError);
        }

        protected void OnScriptTerminated(string scriptTag, string errorCode)
        {
            if (ScriptTerminated != null)
            {
                ScriptTerminated(this, new ScriptTerminatedEventArgs(scriptTag, errorCode));
            }
        }
        #region ILogicExecutive Members

        /// <summary>
        /// Exposes the script interface so that the script may interface with the accounting object.
        /// </summary>
        public ScriptInterface ScriptInterface
        {
            get;
            private set;
        }

        public bool InputIdentified
        {
            get { return this.ScriptInterface.IdentifyValue; }
        }

        /// <summary>
        /// Compiles in strict mode only as a syntax check, treating a null script as empty text. A
        /// thrown compile exception gives one message, otherwise CompilingErrors are copied, so an
        /// empty result means the code compiled.
        /// </summary>
        public IEnumerable<string> Compile(string script)
        {
            List<string> errors = new List<string>();
            CompiledScript compiledScript = null;

            try
            {
                compiledScript = s_scriptEngine.Compile(script ?? "", // compile script to AST tree
                    true); // Strict mode.
            }
            catch (ReoScriptCompilingException ex)
            {
                errors.Add("Compile error: " + ex.GetFullErrorInfo());
            }
            finally
            {
                if (compiledScript != null)
                {
                    errors.AddRange(compiledScript.CompilingErrors.Select(e => e.Message));
                }
            }

            return errors;
        }

        public IEnumerable<string> Execute(string code, string tag, ScriptType scriptType)
        {
            List<string> errors = new List<string>();

            // The tag is stored before Init, because Init looks up the SourceObject of a
            // SourceValidation script by this tag.
            m_scriptTag = tag;
            this.ScriptInterface.Reset(tag);

            if (! string.IsNullOrEmpty(code))
            {
                errors.AddRange(Compile(code));

                if (! errors.Any())
                {
                    Init(scriptType);

                    // A ScriptTerminated return value counts as success here. Only the errors Run
                    // collected are added.
                    if (Run(code))
                    {
                        Log.Instance.WriteInfo(string.Format("Script \"{0}\" was executed successfully.", m_scriptTag));
                    }
                    else 
                    {
                        errors.AddRange(m_scriptErrors);
                    }
                }
            }
            else
            {
                Log.Instance.WriteWarning(string.Format("Script \"{0}\" is empty.", m_scriptTag));
            }

            // Errors from the interface test are still returned but are not logged.
            if (tag != "Script interface test")
            {
                errors.ForEach(Log.Instance.WriteError);
            }   

            return errors;
        }

        public IEnumerable<string> Execute(ScriptObject sourceObject)
        {
            return (Execute(sourceObject, null, null));
        }

        /// <summary>
        /// Executes the script object.
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        /// <param name="file">The file.</param>
        /// <param name="sheetname">The sheet name.</param>
        /// <returns></returns>
        public IEnumerable<string> Execute(ScriptObject sourceObject, string file, string sheetname)
        {
            // With no file, the given value is kept and nothing is added to m_inputFiles. A path
            // adds its full path, keyed by the object's tag.
            this.m_inputFileName = file;

            if (!string.IsNullOrEmpty(file))
            {
                this.m_inputFileName = Path.GetFileName(file);
                this.m_inputFiles.Add(string.Join(":", new string[] { sourceObject.Tag, Path.GetFullPath(file) }));
            }

            this.m_inputSheetName = sheetname;

            return Execute(sourceObject.Script, sourceObject.Tag, sourceObject.ScriptType);
        }

        #endregion

        private void ScriptInterface_ScriptError(object sender, ScriptErrorEventArgs e)
        {
            this.m_scriptErrors.Add(e.Message);
        }

        private object GetObjectValue(bool list, object obj)
        {
            object value = null;

            if (obj is EmbeddedDataObject)
            {
                if (list)
                {
                    value = (obj as EmbeddedDataObject).ListValue;
                }
                else
                {
                    value = (obj as EmbeddedDataObject).SingleValue;
                }
            }
            else if (obj is SourceDataObject)
            {
                if (list)
                {
                    value = (obj as SourceDataObject).ListValue;
                }
                else
                {
                    value = (obj as SourceDataObject).SingleValue;
                }
            }

            return value;
        }

        private void Init(ScriptType scriptType)
        {
            this.s_scriptEngine.Reset();
            this.m_scriptErrors.Clear();
            // The flags are set after Reset and before any library is loaded, so libraries and the
            // script run in the same mode.
            this.s_scriptEngine.WorkMode = MachineWorkMode.AllowImportTypeInScript
                | MachineWorkMode.AllowCLREventBind
                | MachineWorkMode.AllowDirectAccess
                | MachineWorkMode.IgnoreCLRExceptions
                | MachineWorkMode.AutoImportRelationType
                | MachineWorkMode.AutoUppercaseWhenCLRCalling;

            this.ScriptInterface.InputDataMap.Clear();
            this.ScriptInterface.ConstantMap.Clear();

            foreach (EmbeddedDataObject obj in MainModel.Instance.Schema.EmbeddedDataObjects)
            {
                this.ScriptInterface.ConstantMap.Add(obj.Tag, GetObjectValue(obj.IsList, obj));
            }

            if (scriptType == ScriptType.DataProcessing)
            {
                // Libraries are loaded only for data processing scripts, and before the script
                // runs, so their definitions are available to it.
                foreach (var item in MainModel.Instance.Schema.ProcessObjects.Where(i => i.IsLibrary))
                {
                    s_scriptEngine.Load(new MemoryStream(Encoding.UTF8.GetBytes(item.Script ?? "")));
                }

                foreach (SourceDataObject obj in MainModel.Instance.Schema.SourceDataObjects)
                {
                    this.ScriptInterface.InputDataMap.Add(obj.Tag, GetObjectValue(obj.DataMiningInfo.IsList, obj));
                }
            }
            else if (scriptType == ScriptType.SourceValidation)
            {
                // Only the elements of the source object whose tag matches the running script are
                // mapped. An unknown tag leaves the input map empty.
                SourceObject sourceObject = MainModel.Instance.Schema.SourceObjects.FirstOrDefault(o => o.Tag == this.m_scriptTag);
                
                if (sourceObject != null)
                {
                    foreach (SourceDataObject obj in sourceObject.Elements)
                    {
                        this.ScriptInterface.InputDataMap.Add(obj.Tag, GetObjectValue(obj.DataMiningInfo.IsList, obj));
                    }
                }
            }

            //Update the info map to include filename and spreadsheet
            this.ScriptInterface.InfoMap["Filename"].Resolver = () => string.Join(",", this.m_inputFiles);
            // The resolvers read the fields only when a script asks, so they reflect the latest
            // Execute call. For example, tag Src1 with a.xlsx yields "Src1:" plus the full path,
            // with entries joined by commas.
            this.ScriptInterface.InfoMap["Spreadsheet"].Resolver = () => this.m_inputSheetName;

            this.s_scriptEngine.SetGlobalVariable(ScriptProxy, this.ScriptInterface);
        }

        private bool Run(string code)
        {
            List<string> errors = new List<string>();

            try
            {
                object result = this.s_scriptEngine.Run(code);

                //Handle return codes of several types.
                if (result != null)
                {

                    //DialogResult.OK is not an error
                    if (result is DialogResult)
                    {
                        // A DialogResult.OK or an int 0 is success and is cleared to null. Any
                        // other value, such as 3, raises ScriptTerminated with its text, "3".
                        if ((DialogResult)result == DialogResult.OK)
                        {
                            result = null;
                        }
                    }

                    //int 0 is okay meaning the function succeeded
                    if (result is int)
                    {
                        if ((int)result == 0)
                        {
                            result = null;
                        }
                    }
                }

                //Check my return value
                if (result != null)
                {
                    OnScriptTerminated(this.m_scriptTag, result.ToString());
                }
            }
            catch (ReoScriptRuntimeException ex)
            {
                // The specific script exceptions come first so each message gets its own prefix,
                // and no exception leaves Run.
                this.m_scriptErrors.Add("Run-time error: " + ex.GetFullErrorInfo());
            }
            catch (ReoScriptException ex)
            {
                this.m_scriptErrors.Add("Script engine error: " + ex.GetFullErrorInfo());
            }
            catch (FormatException fex)
            {
                this.m_scriptErrors.Add("Run-time error (FormatException): " + fex.Message);
            }
            catch (Exception ex)
            {
                this.m_scriptErrors.Add("Run-time error (Exception): " + ex.Message);
            }

            return !this.m_scriptErrors.Any();
        }
    }
}
