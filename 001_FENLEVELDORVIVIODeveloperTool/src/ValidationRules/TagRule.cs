/*
 * Validates a tag for emptiness, the two reserved names and uniqueness across all schema tags, and
 * when Notify is set reports the outcome through the app messenger.
 */
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ValidationRules
{
    /// <summary>
    /// Validation rule for tag creation.
    /// </summary>
    public class TagRule : NotifyRuleBase
    {
        public string OriginalValue { get; set; }
        public bool Ignore { get; set; }
        string tag;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Ignore returns valid at once, without checking or sending any notification.
            if (Ignore) return ValidationResult.ValidResult;

            // A null value becomes an empty string and so fails the first check.
            tag = (value ?? "").ToString();
            string missionTag = string.Empty;
            bool result = false;

            if (string.IsNullOrWhiteSpace(tag))
            {
                missionTag = "Enter a tag.";
            }
            else if (tag == ModelBase.Unnamed)
            {
                missionTag = $"Tag cannot be \"{ModelBase.Unnamed}\".";
            }
            else if (tag == InputDataElement.TemporaryName)
            {
                missionTag = $"Tag cannot be \"{InputDataElement.TemporaryName}\".";
            }
            else if (tag != OriginalValue && MainModel.Instance.Schema.FindAllTags().Select(t => t.Trim()).Any(t => t == tag.Trim()))
            {
                // Reached when the tag differs from OriginalValue and matches an existing tag
                // after trimming, so " A" clashes with "A"; an unchanged tag is exempt so an item
                // is not flagged for its own tag.
                missionTag = "Enter a unique tag.";
            }
            else
            {
                result = true;
            }

            if (Notify)
            {
                if (!result)
                {
                    App.Messenger.NotifyColleagues("ValidationError", missionTag);
                }
                else
                {
                    App.Messenger.NotifyColleagues("ValidationErrorCleared");
                }
            }

            return new ValidationResult(result, missionTag);
        }
    }
}
