// Replacement for ReoScript's script engine, written from this project's callers (LogicExecutive,
// ScriptInterface). The JavaScript work is handed to Jint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Acornima;
using Jint;
using Jint.Native;
using Jint.Native.Array;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace unvell.ReoScript
{
    public enum CoreFeatures
    {
        FullFeatures,
    }

    /// <summary>
    /// Held for the callers; the stub does not act on them (Jint's own .NET interop is always on,
    /// importing .NET types into scripts and binding .NET events are not provided).
    /// </summary>
    [Flags]
    public enum MachineWorkMode
    {
        None = 0,
        AllowImportTypeInScript = 1,
        AllowCLREventBind = 2,
        AllowDirectAccess = 4,
        IgnoreCLRExceptions = 8,
        AutoImportRelationType = 16,
        AutoUppercaseWhenCLRCalling = 32,
    }

    public sealed class CompilingError
    {
        internal CompilingError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public sealed class CompiledScript
    {
        /// <summary>
        /// Non-fatal errors. Jint's parser stops at the first error, which Compile throws, so this
        /// stays empty.
        /// </summary>
        public IList<CompilingError> CompilingErrors { get; } = new List<CompilingError>();
    }

    /// <summary>
    /// Runs scripts in one global scope until Reset. Values crossing between scripts and .NET:
    /// strings, booleans; numbers as int when integral (and in int range), double otherwise; NaN
    /// as NaNValue; undefined and null as null; arrays as ArrayObject; Date as DateObject; other
    /// script objects as ObjectValue. Going into scripts, ObjectValue members and
    /// NativeFunctionObjects become script members and functions, ArrayObject and other .NET
    /// arrays and lists become script arrays, except that Dictionary and List&lt;object&gt; (JSON
    /// data) are reached through Jint's wrapper and come back as themselves; any other .NET value
    /// is wrapped by Jint.
    /// </summary>
    public sealed class ScriptRunningMachine
    {
        private static readonly ScriptPreparationOptions s_preparation = new ScriptPreparationOptions
        {
            // A script may end early with a top-level return, whose value Run returns.
            ParsingOptions = new ScriptParsingOptions { AllowReturnOutsideFunction = true },
        };

        private Engine m_engine;
        private ScriptContext m_context;
        // The ObjectValue behind each script object made from one, so it comes back as itself.
        private ConditionalWeakTable<ObjectInstance, ObjectValue> m_objectValues;

        public ScriptRunningMachine(CoreFeatures features)
        {
            Reset();
        }

        public MachineWorkMode WorkMode { get; set; }

        /// <summary>Starts a fresh global scope: earlier globals and loaded scripts are gone.</summary>
        public void Reset()
        {
            m_engine = new Engine();
            m_context = new ScriptContext(this);
            m_objectValues = new ConditionalWeakTable<ObjectInstance, ObjectValue>();
        }

        /// <summary>
        /// Checks the syntax (in JavaScript strict mode when strict is set) without running the
        /// script. Throws ReoScriptCompilingException on a syntax error.
        /// </summary>
        public CompiledScript Compile(string script, bool strict)
        {
            Prepare(script, strict);
            return new CompiledScript();
        }

        /// <summary>Runs a library script in the global scope, so later runs can call its functions.</summary>
        public void Load(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                Execute(Prepare(reader.ReadToEnd(), false));
            }
        }

        /// <summary>Makes a value visible to scripts under that global name.</summary>
        public void SetGlobalVariable(string name, object value)
        {
            m_engine.SetValue(name, ToScript(value));
        }

        /// <summary>
        /// Runs a script in the global scope and returns the value of a top-level return, or null
        /// when the script ends without one.
        /// </summary>
        public object Run(string script)
        {
            Prepare(script, false);
            // The added last statement makes a script that ends normally complete with undefined
            // (rather than with its last expression's value); a return ends it before that.
            return ToClr(Execute(Prepare(script + "\n;void 0;", false)), null);
        }

        private static Prepared<Acornima.Ast.Script> Prepare(string script, bool strict)
        {
            try
            {
                return Engine.PrepareScript(script ?? "", null, strict, s_preparation);
            }
            catch (ScriptPreparationException ex)
            {
                // Acornima's column is 0-based.
                throw ex.InnerException is ParseErrorException parse
                    ? new ReoScriptCompilingException(parse.Description, parse.LineNumber, parse.Column + 1, ex)
                    : new ReoScriptCompilingException(ex.Message, 0, 0, ex);
            }
        }

        /// <summary>Exceptions thrown by native functions pass through unchanged.</summary>
        private JsValue Execute(Prepared<Acornima.Ast.Script> script)
        {
            try
            {
                return m_engine.Evaluate(script);
            }
            catch (JavaScriptException ex)
            {
                var start = ex.Location.Start;
                string message = ex.Error is ObjectInstance ? ex.Error.ToString() : ex.Message;
                throw new ReoScriptRuntimeException(message, start.Line, start.Line > 0 ? start.Column + 1 : 0, ex);
            }
            catch (JintException ex)
            {
                throw new ReoScriptRuntimeException(ex.Message, 0, 0, ex);
            }
        }

        private JsValue ToScript(object value)
        {
            switch (value)
            {
                case null:
                    return JsValue.Null;
                case JsValue js:
                    return js;
                case NaNValue _:
                    return JsNumber.Create(double.NaN);
                case DateObject date:
                    return new JsDate(m_engine, new DateTimeOffset(date.DateTime));
                case NativeFunctionObject function:
                    return new ClrFunction(m_engine, function.Name, (self, args) =>
                    {
                        ObjectValue owner = null;
                        if (self is ObjectInstance instance)
                        {
                            m_objectValues.TryGetValue(instance, out owner);
                        }
                        return ToScript(function.Body(m_context, owner, args.Select(a => ToClr(a, null)).ToArray()));
                    });
                case ObjectValue objectValue:
                    var obj = new JsObject(m_engine);
                    m_objectValues.Add(obj, objectValue);
                    foreach (var member in objectValue.Members)
                    {
                        obj.Set(member.Key, ToScript(member.Value));
                    }
                    return obj;
                case ArrayObject array:
                    return ToScriptArray(array.List);
                case string _:
                case IDictionary _:
                case List<object> _:
                    return JsValue.FromObject(m_engine, value);
                case IList list:
                    return ToScriptArray(list);
                default:
                    return JsValue.FromObject(m_engine, value);
            }
        }

        private JsArray ToScriptArray(IList items)
        {
            return new JsArray(m_engine, items.Cast<object>().Select(ToScript).ToArray());
        }

        /// <param name="seen">Objects converted so far in this value, so cycles stay cycles.</param>
        private object ToClr(JsValue value, Dictionary<ObjectInstance, object> seen)
        {
            switch (value.Type)
            {
                case Types.Undefined:
                case Types.Null:
                case Types.Empty:
                    return null;
                case Types.Boolean:
                    return value.AsBoolean();
                case Types.String:
                    return value.AsString();
                case Types.Number:
                    return ToClrNumber(value.AsNumber());
                case Types.Object:
                    break;
                default:
                    return value.ToString();
            }

            switch (value)
            {
                case IObjectWrapper wrapper:
                    return wrapper.Target;
                case JsDate date:
                    return double.IsNaN(date.DateValue) ? null
                        : new DateObject(DateTimeOffset.FromUnixTimeMilliseconds((long)date.DateValue).LocalDateTime);
            }

            var obj = (ObjectInstance)value;
            if (m_objectValues.TryGetValue(obj, out ObjectValue known))
            {
                return known;
            }
            seen = seen ?? new Dictionary<ObjectInstance, object>();
            if (seen.TryGetValue(obj, out object done))
            {
                return done;
            }

            if (obj is ArrayInstance array)
            {
                var result = new ArrayObject();
                seen[obj] = result;
                uint length = (uint)array.Get("length").AsNumber();
                for (uint i = 0; i < length; i++)
                {
                    result.List.Add(ToClr(array.Get(i), seen));
                }
                return result;
            }

            var objectValue = new ObjectValue();
            seen[obj] = objectValue;
            foreach (var property in obj.GetOwnProperties().ToList())
            {
                if (property.Key.IsString() && property.Value.Enumerable)
                {
                    objectValue[property.Key.AsString()] = ToClr(obj.Get(property.Key), seen);
                }
            }
            return objectValue;
        }

        private static object ToClrNumber(double number)
        {
            if (double.IsNaN(number))
            {
                return NaNValue.Instance;
            }
            if (number == Math.Truncate(number) && number >= int.MinValue && number <= int.MaxValue)
            {
                return (int)number;
            }
            return number;
        }
    }
}
