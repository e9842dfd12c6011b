/*
 * Carries a terminated script's tag and error code for the ILogicExecutive.ScriptTerminated event;
 * both values are set once in the constructor.
 */
using System;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class ScriptTerminatedEventArgs : EventArgs
    {
        public ScriptTerminatedEventArgs(string scriptTag, string errorCode)
        {
            ScriptTag = scriptTag;
            ErrorCode = errorCode;
        }

        public string ScriptTag
        {
            get;
            private set;
        }

        public string ErrorCode
        {
            get;
            private set;
        }
    }
}
