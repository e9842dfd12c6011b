// Replacement for AvalonEdit's .xshd loader, written from this project's callers. It reads the named
// Color elements (foreground) and, from the main (unnamed) RuleSet, Rule (a regex), Keywords (Word
// elements) and Span (begin and end regexes, as attributes or Begin/End elements) into rules. Other
// elements, imported rule sets and font settings are not read.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        /// <summary>Reads an .xshd definition; resolver would serve references to other definitions, which are not read.</summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            var root = XElement.Load(reader);
            var colors = new Dictionary<string, HighlightingColor>();
            foreach (var color in Children(root, "Color"))
            {
                colors[(string)color.Attribute("name") ?? ""] = ReadColor(color);
            }

            var definition = new HighlightingDefinition();
            var ruleSet = Children(root, "RuleSet").FirstOrDefault(r => r.Attribute("name") == null);
            if (ruleSet != null)
            {
                var options = RegexOptions.Multiline;
                if ((string)ruleSet.Attribute("ignoreCase") == "true") options |= RegexOptions.IgnoreCase;
                foreach (var element in ruleSet.Elements())
                {
                    string pattern = ReadPattern(element);
                    if (pattern == null) continue;
                    var colorName = (string)element.Attribute("color");
                    definition.MainRuleSet.Rules.Add(new HighlightingRule
                    {
                        Regex = new Regex(pattern, options),
                        Color = colorName != null && colors.TryGetValue(colorName, out var named) ? named : ReadColor(element)
                    });
                }
            }
            return definition;
        }

        private static IEnumerable<XElement> Children(XElement parent, string name) =>
            parent.Elements().Where(e => e.Name.LocalName == name);

        private static HighlightingColor ReadColor(XElement element)
        {
            var foreground = (string)element.Attribute("foreground");
            return new HighlightingColor
            {
                Foreground = foreground == null ? null : new SolidHighlightingBrush((Color)ColorConverter.ConvertFromString(foreground))
            };
        }

        private static string ReadPattern(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Rule":
                    return element.Value.Trim();
                case "Keywords":
                    return @"\b(?:" + string.Join("|", Children(element, "Word").Select(w => Regex.Escape(w.Value.Trim()))) + @")\b";
                case "Span":
                    string begin = (string)element.Attribute("begin") ?? Children(element, "Begin").FirstOrDefault()?.Value;
                    string end = (string)element.Attribute("end") ?? Children(element, "End").FirstOrDefault()?.Value;
                    if (begin == null) return null;
                    // Without an end the span runs to the end of the line.
                    if (end == null) return "(?:" + begin + ").*";
                    return (string)element.Attribute("multiline") == "true"
                        ? "(?:" + begin + @")[\s\S]*?(?:" + end + @"|\z)"
                        : "(?:" + begin + ").*?(?:" + end + "|$)";
                default:
                    return null;
            }
        }
    }
}
