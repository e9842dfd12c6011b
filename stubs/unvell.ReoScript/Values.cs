// Replacement for ReoScript's value types, written from this project's callers (ScriptInterface,
// LogicExecutive): only the members they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace unvell.ReoScript
{
    /// <summary>
    /// A script object: its members are set through the string indexer. Given to
    /// ScriptRunningMachine.SetGlobalVariable it becomes a script object with the same members;
    /// a plain script object coming back to .NET becomes one of these.
    /// </summary>
    public class ObjectValue
    {
        private readonly Dictionary<string, object> m_members = new Dictionary<string, object>();

        /// <summary>A missing member reads as null.</summary>
        public object this[string name]
        {
            get { return m_members.TryGetValue(name, out object value) ? value : null; }
            set { m_members[name] = value; }
        }

        internal IEnumerable<KeyValuePair<string, object>> Members => m_members;

        public override string ToString() => "[object Object]";
    }

    public delegate object NativeFunctionHandler(ScriptContext ctx, object owner, object[] args);

    /// <summary>
    /// A .NET function callable from scripts. The handler gets the arguments the script passed
    /// (converted as described on ScriptRunningMachine) and the ObjectValue it was called on
    /// (null when it was not called on one); its result goes back to the script.
    /// </summary>
    public class NativeFunctionObject
    {
        public NativeFunctionObject(string name, NativeFunctionHandler body)
        {
            Name = name;
            Body = body;
        }

        public string Name { get; }

        internal NativeFunctionHandler Body { get; }
    }

    /// <summary>What a native function is called in.</summary>
    public sealed class ScriptContext
    {
        internal ScriptContext(ScriptRunningMachine machine)
        {
            Machine = machine;
        }

        public ScriptRunningMachine Machine { get; }
    }

    /// <summary>A script array.</summary>
    public class ArrayObject
    {
        public ArrayList List { get; set; } = new ArrayList();

        public int Length => List.Count;

        public object this[int index]
        {
            get { return List[index]; }
            set { List[index] = value; }
        }

        /// <summary>The items joined with ",", as a script's join() does (null as empty).</summary>
        public override string ToString()
        {
            return string.Join(",", List.Cast<object>().Select(Format));
        }

        private static string Format(object item)
        {
            switch (item)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return item.ToString();
            }
        }
    }

    /// <summary>A script's NaN.</summary>
    public sealed class NaNValue
    {
        internal static readonly NaNValue Instance = new NaNValue();

        public override string ToString() => "NaN";
    }

    /// <summary>A script Date; DateTime is local time.</summary>
    public class DateObject
    {
        public DateObject(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; }

        public override string ToString() => DateTime.ToString();
    }
}
