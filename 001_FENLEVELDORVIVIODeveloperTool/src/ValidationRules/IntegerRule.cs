/*
 * Validates that a bound value parses as an Int32 within an inclusive range, and, when Notify is
 * set, broadcasts ValidationError with the message or ValidationErrorCleared through the app
 * messenger.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ValidationRules
{
    /// <summary>
    /// Confirms that an entered value is an integer and that it falls withing a specified range. 
    /// </summary>
    public class IntegerRule : NotifyRuleBase
    {
        public IntegerRule()
        {
            // Defaults span all of Int32, so by default only the parse can fail.
            InclusiveMinimum = Int32.MinValue;
            InclusiveMaximum = Int32.MaxValue;
        }

        public int InclusiveMinimum { get; set; }
        public int InclusiveMaximum { get; set; }
        public string FieldName { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string message = null;
            string fieldName = String.IsNullOrEmpty(FieldName) ? "Value" : FieldName;
            int typedValue;

            // The text parses with the default Int32 rules, not the cultureInfo argument; with a
            // range of 1 to 100, "0" gives the minimum message and "3.5" or "abc" the numeric one.
            if (Int32.TryParse(value.ToString(), out typedValue))
            {
                if (typedValue < InclusiveMinimum)
                {
                    message = $"{fieldName} must be greater than or equal to {InclusiveMinimum}";
                }
                else if (typedValue > InclusiveMaximum)
                {
                    message = $"{fieldName} must be less than or equal to {InclusiveMaximum}";
                }
            }

            else
            {
                message = $"{fieldName} must be numeric.";
            }

            // A null message means neither check failed.
            if (String.IsNullOrEmpty(message))
            {
                if (Notify) App.Messenger.NotifyColleagues("ValidationErrorCleared");
                return ValidationResult.ValidResult;
            }

            if (Notify) App.Messenger.NotifyColleagues("ValidationError", message);
            return new ValidationResult(false, message);
        }
    }
}
