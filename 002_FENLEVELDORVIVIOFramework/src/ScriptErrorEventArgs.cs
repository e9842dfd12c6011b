/*
 * Event data carrying one script error's message, which is fixed at construction.
 */
using System;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class ScriptErrorEventArgs : EventArgs
    {
        public ScriptErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }

    }
}
