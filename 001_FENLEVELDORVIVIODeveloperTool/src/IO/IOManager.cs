/*
 * Static registry of the tool's file and schema services. The static constructor installs a
 * default implementation of each interface before first use. Every property has a public setter,
 * so any implementation can be swapped, and all code reading these properties then uses the
 * replacement, because this state is shared across the process.
 */
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    public static class IOManager
    {
        static IOManager()
        {
            InputFileGroupFactory = new InputFileGroupFactory();
            ModelDataImporterExporter = new SchemaImporterExporter();
            SourceFileReader = new SourceFileReader();
            ReportObjectFactory = new ReportObjectFactory();
            FileHistory = new FileHistory();
            SchemaEngine = new SchemaEngine();
        }

        public static IInputFileGroupFactory InputFileGroupFactory { get; set; }

        public static IImporterExporter ModelDataImporterExporter { get; set; }

        public static ISourceFileReader SourceFileReader { get; set; }

        public static IReportObjectFactory ReportObjectFactory { get; set; }

        public static IFileHistory FileHistory { get; set; }

        public static ISchemaEngine SchemaEngine { get; set; }
    }
}
