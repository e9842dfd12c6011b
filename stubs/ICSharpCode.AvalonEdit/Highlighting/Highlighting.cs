// Replacement for AvalonEdit's highlighting classes, written from this project's callers: named
// definitions made of rules (a regex and the colour of what it matches). Stand-in: the rules are kept,
// nothing is coloured on screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A brush for highlighted text; derive to give one.</summary>
    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush();
    }

    internal sealed class SolidHighlightingBrush : HighlightingBrush
    {
        private readonly SolidColorBrush m_brush;

        public SolidHighlightingBrush(Color color)
        {
            m_brush = new SolidColorBrush(color);
            m_brush.Freeze();
        }

        public override Brush GetBrush() => m_brush;
    }

    public class HighlightingColor
    {
        public HighlightingBrush Foreground { get; set; }
    }

    public class HighlightingRule
    {
        public Regex Regex { get; set; }

        public HighlightingColor Color { get; set; }
    }

    public class HighlightingRuleSet
    {
        public IList<HighlightingRule> Rules { get; } = new List<HighlightingRule>();
    }

    [TypeConverter(typeof(HighlightingDefinitionTypeConverter))]
    public interface IHighlightingDefinition
    {
        HighlightingRuleSet MainRuleSet { get; }
    }

    internal sealed class HighlightingDefinition : IHighlightingDefinition
    {
        public HighlightingRuleSet MainRuleSet { get; } = new HighlightingRuleSet();
    }

    /// <summary>Turns a definition name (as in XAML) into the definition registered under it.</summary>
    public sealed class HighlightingDefinitionTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string name ? HighlightingManager.Instance.GetDefinition(name) : base.ConvertFrom(context, culture, value);
    }

    public class HighlightingManager
    {
        private readonly Dictionary<string, IHighlightingDefinition> m_definitions = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        private HighlightingManager()
        {
            RegisterHighlighting("JavaScript", new[] { ".js" }, CreateJavaScript());
        }

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        /// <summary>Registers a definition by name; a later one of the same name replaces it.</summary>
        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            m_definitions[name] = highlighting;
        }

        /// <summary>The definition registered under name, or null.</summary>
        public IHighlightingDefinition GetDefinition(string name) =>
            m_definitions.TryGetValue(name, out var definition) ? definition : null;

        private static IHighlightingDefinition CreateJavaScript()
        {
            var definition = new HighlightingDefinition();
            void Add(string pattern, Color color) => definition.MainRuleSet.Rules.Add(new HighlightingRule
            {
                Regex = new Regex(pattern),
                Color = new HighlightingColor { Foreground = new SolidHighlightingBrush(color) }
            });
            Add(@"//.*|/\*[\s\S]*?\*/", Colors.Green);
            Add(@"""(\\.|[^""\\])*""|'(\\.|[^'\\])*'", Colors.Sienna);
            Add(@"\b(break|case|catch|continue|default|delete|do|else|false|finally|for|function|if|in|instanceof|new|null|return|switch|this|throw|true|try|typeof|var|void|while|with)\b", Colors.Blue);
            Add(@"\b\d+(\.\d+)?\b", Colors.DarkBlue);
            return definition;
        }
    }
}
