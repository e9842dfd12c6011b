/*
 * Rejects a binding group when any of its items, each cast to UIElement, already carries a WPF
 * validation error.
 */
using System.Globalization;
using System.Windows.Controls;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ValidationRules
{
    /// <summary>
    /// Single group rule for blocking data commit when invalid.
    /// </summary>
    class BindingGroupRule: ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;

            var group = (System.Windows.Data.BindingGroup)value;
            foreach (System.Windows.UIElement item in group.Items)
            {
                if (Validation.GetHasError(item))
                {
                    // Later items are still visited, but the result is the same single message
                    // however many fields fail.
                    result = new ValidationResult(false, "One or more fields contains an error.");
                }
            }

            return result;
        }
    }
}
