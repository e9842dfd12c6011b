/*
 * Tags a method with the list of script types it allows and an optional description; the list is
 * built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENLEVEL.DORVIVIO.Framework
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ScriptInterfaceMethodAttribute : Attribute
    {
        public ScriptInterfaceMethodAttribute(params ScriptType[] types)
        {
            AllowedScriptTypes = new List<ScriptType>(types);
            // Passing no types allows every ScriptType, so a bare [ScriptInterfaceMethod] yields
            // SourceValidation, DataProcessing and Unassigned.
            if (!AllowedScriptTypes.Any())
            {
                Enum.GetValues(typeof(ScriptType)).Cast<ScriptType>().ToList().ForEach(x => AllowedScriptTypes.Add(x));
            }
        }

        public string Description
        {
            get;
            set;
        }

        public IList<ScriptType> AllowedScriptTypes
        {
            get;
            private set;
        }
    }
}
