using System;
using System.Collections.Generic;

namespace FENLEVEL.DORVIVIO.Framework
{
    public interface ILogicExecutive
    {
        /// <summary>
        /// Handlers receive the terminated script's tag and an error code.
        /// </summary>
        event EventHandler<ScriptTerminatedEventArgs> ScriptTerminated;

        /// <summary>
        /// Gets the script interface instance.
        /// </summary>
        ScriptInterface ScriptInterface
        {
            get;
        }

        /// <summary>
        /// Indicates if source input has been identified.
        /// </summary>
        bool InputIdentified
        {
            get;
        }

        /// <summary>
        /// Every Compile and Execute overload returns a sequence of strings rather than a single
        /// status.
        /// </summary>
        IEnumerable<string> Compile(string script);

        IEnumerable<string> Execute(string code, string tag, ScriptType scriptType);

        IEnumerable<string> Execute(ScriptObject sourceObject);

        IEnumerable<string> Execute(ScriptObject sourceObject, string file, string sheetname);
    }
}
