using FENLEVEL.DORVIVIO.Framework.Logging;
using LicenseServer;

namespace FENLEVEL.DORVIVIO.Framework.Accounting
{
    /// <summary>
    /// The application events that are accounted for.
    /// </summary>
    public enum Event
    {
        OpenFDA_Query,
        AI_DataQuery,
        AI_FileQuery,
        App_End
    }

    /// <summary>
    /// Records application events and keeps the licence server's answer.
    /// </summary>
    public class Accounting : IAccounting
    {
        private readonly LicenseServerClient m_licenseServer = new LicenseServerClient();
        private bool m_licensed;

        public bool AddEvent(Event eEvent, string extra = "")
        {
            Log.Instance.WriteInfo(string.Format("Accounting event {0}: {1}", eEvent, extra));
            return true;
        }

        /// <summary>
        /// Asks the licence server once and keeps its answer for CheckLicenseStatus.
        /// </summary>
        public bool Init(string serial, string node)
        {
            m_licensed = m_licenseServer.RequestLicense(serial, node);
            if (!m_licensed)
            {
                Log.Instance.WriteWarning(string.Format("No valid licence for serial \"{0}\" on \"{1}\".", serial, node));
            }
            return m_licensed;
        }

        public bool CheckLicenseStatus()
        {
            return m_licensed;
        }
    }
}
