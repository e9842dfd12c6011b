using System.Windows.Controls;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ValidationRules
{
    /// <summary>
    /// Used to check if validation errors have been found. 
    /// </summary>
    public abstract class NotifyRuleBase : ValidationRule
    {
        /// <summary>
        /// When true, derived rules send "ValidationError" or "ValidationErrorCleared" through
        /// App.Messenger on every validation.
        /// </summary>
        public bool Notify { get; set; }
    }
}
