/*
 * Holds a script's text and type, and extracts its code lines with comments removed.
 * EnumerateCodeLines feeds both the pattern search in ContainsTag and the input tag extraction in
 * GetInputTags.
 */
using FENLEVEL.DORVIVIO.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class ScriptObject : ModelBase
    {
        #region Properties

        public string Script { get; set; }

        bool m_test;
        public bool IsLibrary
        {
            get { return m_test; }
            set { m_test = value; }
        }

        public ScriptType ScriptType { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// A null pattern becomes an empty regex, which matches any line, so the result is then
        /// true whenever the script has at least one code line.
        /// </summary>
        public bool ContainsTag(string pattern) => EnumerateCodeLines().Any(l => new Regex(pattern ?? "").IsMatch(l));

        public IEnumerable<string> GetInputTags()
        {
            foreach (var line in EnumerateCodeLines())
            {
                // For Schema.GetInput("Speed") this captures Speed; only the first call on each
                // line is matched.
                var match = Regex.Match(line, @"Schema.GetInput\s*\(\s*""(.*?)""");
                if (match.Success)
                {
                    yield return match.Groups[1].Value;
                }
            }
        }

        public IEnumerable<string> EnumerateCodeLines()
        {
            // Splitting on CR and LF separately turns CRLF into an extra empty entry, which the
            // empty check below drops.
            var lines = (Script ?? "").Split(new[] {'\r', '\n'});
            foreach (var line in lines)
            {
                // Everything from the first // onward is dropped, even inside a string literal;
                // lines that are empty or start with // are skipped, but lines of only whitespace
                // are kept.
                var code = Regex.Split(line, @"//");
                if (!string.IsNullOrEmpty(code[0]))
                {
                    yield return code[0];
                }
            }
        }

        #endregion
    }
}
