using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.Accounting;
using System;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    /// <summary>
    /// A singleton class that manages analyzers, accounts, logic executives, built-in tests, data miners, diagnostics, and document writers
    /// </summary>
    public class DORVIVIOHost
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of an DORVIVIOHost class. Initializes the accounting, data miners, document writers, logic execs, built-in tests, diagnostics, and analysis control
        /// </summary>
        DORVIVIOHost()
        {
            // Order matters because each service is passed to the later constructors. Moving one
            // would pass a null service to a later constructor.
            Accounting = new Accounting();
            DataMiner = new DataMiner();
            DocumentWriter = new DocumentWriter();
            LogicExecutive = new LogicExecutive(Accounting);
            BuiltInTest = new BuiltInTest(LogicExecutive, DocumentWriter);
            Diagnostic = new DiagnosticControl(BuiltInTest);
            Analysis = new AnalysisControl(Accounting, DataMiner, LogicExecutive, BuiltInTest, DocumentWriter);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Obtains the singleton instance of the application host.
        /// </summary>
        public static DORVIVIOHost Instance
        {
            get {
                // This runs on every access, not just the first.
                App.UpdateProgressBar(-1);
                // Lazy's default mode runs the constructor once across threads. If it throws, the
                // same exception is rethrown on every later access.
                return s_instance.Value; 
            }
        }
        
        /// <summary>
        /// Obtains the application's analyzer instance.  
        /// </summary>
        public IAnalyzer Analysis { get; private set; }
        /// <summary>
        /// Obtains the application's accounting instance.
        /// </summary>
        public IAccounting Accounting { get; private set; }
        /// <summary>
        /// Obtains the application's built in test instance.
        /// </summary>
        public IBuiltInTest BuiltInTest { get; private set; }
        /// <summary>
        /// Obtains the application's data miner instance.
        /// </summary>
        public IDataMiner DataMiner { get; private set; }
        /// <summary>
        /// Obtains the application's diagnostic instance.
        /// </summary>
        public IDiagnostic Diagnostic { get; private set; }
        /// <summary>
        /// Obtains the application's document writer instance.
        /// </summary>
        public IDocumentWriter DocumentWriter { get; private set; }
        /// <summary>
        /// Obtains the application's logical executive instance.
        /// </summary>
        public ILogicExecutive LogicExecutive { get; private set; }
        #endregion

        #region Data members

        /// <summary>
        /// shared lazily created instance
        /// </summary>
        private static Lazy<DORVIVIOHost> s_instance = new Lazy<DORVIVIOHost>(() => new DORVIVIOHost());

        #endregion
    }
}
