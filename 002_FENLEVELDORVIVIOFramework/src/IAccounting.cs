using System.Diagnostics.Eventing;
using System.Timers;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Public interface.
    /// </summary>
    public interface IAccounting
    {
        /// <summary>
        /// Base level app event adding function.
        /// </summary>
        /// <param name="eEvent">The event to add.</param>
        /// <param name="extra">
        /// A string containing extra data to be logged</param>
        bool AddEvent(Accounting.Event eEvent, string extra = "");

        /// <summary>
        /// Both identifiers are passed as strings, and a bool reports the outcome.
        /// </summary>
        bool Init(string serial, string node);

        /// <summary>
        /// Validates whether the user can continue or be cut off access.
        /// </summary>
        bool CheckLicenseStatus();
    }
}
