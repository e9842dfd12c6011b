/*
 * Rejects missing or blank values with a "Required value" error, announcing the outcome through
 * the app messenger when Notify is set.
 */
using System.Globalization;
using System.Windows.Controls;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ValidationRules
{
    /// <summary>
    /// Checks that the entered value is not null, empty, or white space.
    /// </summary>
    public class NullOrWhitespaceRule : NotifyRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any non-string value fails too, since the as cast turns it into null.
            if (value == null || string.IsNullOrWhiteSpace(value as string))
            {
                const string message = "Required value";
                if (Notify) App.Messenger.NotifyColleagues("ValidationError", message);
                return new ValidationResult(false, message);
            }

            if (Notify) App.Messenger.NotifyColleagues("ValidationErrorCleared");
            return ValidationResult.ValidResult;
        }
    }
}
