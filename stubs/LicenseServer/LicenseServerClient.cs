// Stand-in for the licence server, written from this project's caller (Accounting.Init). The
// real server can't be had here, so every request is refused: no serial or node passes it.
namespace LicenseServer
{
    public class LicenseServerClient
    {
        /// <summary>
        /// Asks the server whether the serial is licensed on the node; always false here.
        /// </summary>
        public bool RequestLicense(string serial, string node)
        {
            return false;
        }
    }
}
