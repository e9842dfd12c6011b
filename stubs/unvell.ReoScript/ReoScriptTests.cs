// Replacement for ReoScript's self-check, written from this project's caller (BuiltInTest): runs
// small scripts on a fresh machine and counts the ones that give a wrong result.
using System;
using System.IO;
using System.Text;

namespace unvell.ReoScript.TestCase
{
    /// <summary>
    /// Runs every check in a fixed list and returns how many of them failed, so the result lies
    /// between 0 and the list's length. A check fails when it returns false or throws any
    /// exception. Throws&lt;T&gt; returns true only for an exception of type T, and any other
    /// exception passes out of the check and also counts as a failure. The Run helper builds a new
    /// ScriptRunningMachine for each script it runs, so no globals carry from one check to the
    /// next.
    /// </summary>
    public static class ReoScriptTests
    {
        /// <summary>Returns how many checks failed; 0 means the engine works.</summary>
        public static int TestScriptEngine()
        {
            int failed = 0;
            foreach (Func<bool> check in s_checks)
            {
                bool passed;
                try
                {
                    passed = check();
                }
                catch (Exception)
                {
                    passed = false;
                }
                if (!passed)
                {
                    failed++;
                }
            }
            return failed;
        }

        private static readonly Func<bool>[] s_checks =
        {
            // Arithmetic
            Returns("return 1 + 2 * 3;", 7),
            Returns("return 7 / 2;", 3.5),
            Returns("return (17 % 5) - Math.floor(2.7) + Math.max(1, 4);", 4),
            Returns("var s = 0; for (var i = 1; i <= 10; i++) { s += i; } return s;", 55),
            () => Run("return 0 / 0;") is NaNValue,
            // Strings
            Returns("return 'Hello' + ', ' + 'world';", "Hello, world"),
            Returns("return 'abcdef'.toUpperCase().substring(1, 3);", "BC"),
            Returns("return 'a;b;c'.split(';').length + 'x' + 1;", "3x1"),
            Returns("return 'n=' + (2.5).toFixed(1) + (1 == '1');", "n=2.5true"),
            // Arrays
            () => Run("var a = [3, 1, 2]; a.sort(); a.push('x'); return a;") is ArrayObject a
                && a.Length == 4 && Equals(a[0], 1) && a.ToString() == "1,2,3,x",
            Returns("return [1, 2, 3].map(function (x) { return x * 2; }).join('-');", "2-4-6"),
            Returns("var a = [1, 2, 3, 4]; return a.indexOf(3) + a.slice(1).length;", 5),
            // Functions
            Returns("function fact(n) { return n <= 1 ? 1 : n * fact(n - 1); } return fact(6);", 720),
            Returns("function counter() { var c = 0; return function () { return ++c; }; } var f = counter(); f(); return f();", 2),
            // Objects
            Returns("var o = { a: 1, b: 'two' }; o.c = o.a + 1; return o.c + o.b + typeof o.missing;", "2twoundefined"),
            () => Run("return { name: 'n', list: [1.5] };") is ObjectValue o
                && Equals(o["name"], "n") && o["list"] is ArrayObject list && Equals(list[0], 1.5),
            // Dates
            Returns("return new Date(2020, 1, 29).getDate();", 29),
            Returns("var d = new Date(2021, 0, 31); d.setDate(d.getDate() + 1); return d.getMonth() * 100 + d.getDate();", 101),
            () => Run("return new Date(2000, 0, 1, 12, 30);") is DateObject d && d.DateTime == new DateTime(2000, 1, 1, 12, 30, 0),
            // No return, errors
            Returns("var x = 1; x + 1;", null),
            () => Throws<ReoScriptRuntimeException>(() => Run("undefinedFunction();")),
            () => Throws<ReoScriptRuntimeException>(() => Run("throw new Error('stop');")),
            () => Throws<ReoScriptCompilingException>(() => new ScriptRunningMachine(CoreFeatures.FullFeatures).Compile("var = ;", true)),
            // Loaded library, native functions
            () =>
            {
                var machine = new ScriptRunningMachine(CoreFeatures.FullFeatures);
                machine.Load(new MemoryStream(Encoding.UTF8.GetBytes("function twice(x) { return x * 2; }")));
                var host = new ObjectValue();
                host["Add"] = new NativeFunctionObject("Add", (ctx, owner, args) => (int)args[0] + (double)args[1]);
                machine.SetGlobalVariable("Host", host);
                return Equals(machine.Run("return twice(Host.Add(1, 0.25));"), 2.5);
            },
        };

        private static object Run(string script)
        {
            return new ScriptRunningMachine(CoreFeatures.FullFeatures).Run(script);
        }

        private static Func<bool> Returns(string script, object expected)
        {
            return () => Equals(Run(script), expected);
        }

        private static bool Throws<T>(Action action) where T : Exception
        {
            try
            {
                action();
                return false;
            }
            catch (T)
            {
                return true;
            }
        }
    }
}
