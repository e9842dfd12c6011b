using FENLEVEL.DORVIVIO.Framework;

namespace FENLEVEL.DORVIVIO.Tests
{
    /// <summary>
    /// The Framework's services wired as the program's DORVIVIOHost wires them. DocumentWriter
    /// cannot load under Mono (its interface names XpsDocument), so none is passed: the tests keep
    /// to paths that write no report.
    /// </summary>
    internal class Host
    {
        public Host()
        {
            Accounting = new Framework.Accounting.Accounting();
            DataMiner = new DataMiner();
            LogicExecutive = new LogicExecutive(Accounting);
            BuiltInTest = new BuiltInTest(LogicExecutive, null);
            Diagnostic = new DiagnosticControl(BuiltInTest);
            Analysis = new AnalysisControl(Accounting, DataMiner, LogicExecutive, BuiltInTest, null);
        }

        public IAccounting Accounting { get; }
        public DataMiner DataMiner { get; }
        public LogicExecutive LogicExecutive { get; }
        public BuiltInTest BuiltInTest { get; }
        public DiagnosticControl Diagnostic { get; }
        public AnalysisControl Analysis { get; }
    }
}
