/*
 * Validates a constant's tag through a binding group whose first item is the EmbeddedDataObject
 * being edited, checking in order for an empty tag, a reserved name, and a clash with another
 * constant in the loaded schema.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ValidationRules
{
    /// <summary>
    /// Validation rule for constant creation.
    /// </summary>
    public class ConstantTagRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Validation rule override.
        /// </summary>
        /// <param name="value">Binding group.</param>
        /// <param name="cultureInfo">Culture information.</param>
        /// <returns>Validation result.</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            System.Windows.Data.BindingGroup group = (System.Windows.Data.BindingGroup)value;
            EmbeddedDataObject target = (EmbeddedDataObject)group.Items[0];

            string missionTag = string.Empty;
            bool result = false;

            // Only ModelBase.Unnamed is reserved, and the Contains comparison is exact and
            // case-sensitive.
            List<string> bannedNames = new List<string>() { ModelBase.Unnamed };

            if (string.IsNullOrEmpty(target.Tag))
            {
                missionTag = "Enter a constant name.";
            }
            else if (bannedNames.Contains(target.Tag))
            {
                missionTag = $"Constant name cannot be \"{target.Tag}\".";
            }
            else if (MainModel.Instance.Schema.EmbeddedDataObjects.Any(x => x != target && x.Tag == target.Tag))
            {
                // The clash check skips the target by reference, so a constant never clashes with
                // its own tag.
                missionTag = "Enter a unique constant name.";
            }
            else
            {
                result = true;
            }

            // The message stays empty when the result is valid.
            return new System.Windows.Controls.ValidationResult(result, missionTag);
        }
    }
}
