using System.Collections.Generic;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// The outcome of an analysis run: whether each script ran cleanly, by its tag.
    /// </summary>
    public class AnalysisResult
    {
        private readonly Dictionary<string, bool> m_scriptResults = new Dictionary<string, bool>();

        internal void SetScriptResult(string tag, bool success)
        {
            m_scriptResults[tag] = success;
        }

        /// <summary>
        /// Null for a script that did not run.
        /// </summary>
        public bool? GetScriptResult(string tag)
        {
            bool success;
            return m_scriptResults.TryGetValue(tag, out success) ? success : (bool?)null;
        }
    }
}
