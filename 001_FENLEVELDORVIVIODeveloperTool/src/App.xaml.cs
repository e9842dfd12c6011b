using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Utilities;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.DeveloperTool.Views;
using FENLEVEL.DORVIVIO.Framework.Logging;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool
{
    /// <summary>
    /// The application: the development tool when the program carries no embedded schema, the
    /// analysis app generated from a schema otherwise.
    /// </summary>
    public partial class App : Application
    {
        static App()
        {
            // Resolves the assemblies embedded as resources in a single-file build.
            Costura.AssemblyLoader.Attach();
        }

        public static Messenger Messenger { get; } = new Messenger();

        internal static BusyManager BusyManager { get; } = new BusyManager();

        /// <summary>
        /// The licence server's answer at start-up.
        /// </summary>
        public static bool Licensed { get; private set; }

        /// <summary>
        /// The report feature keys that the licence grants.
        /// </summary>
        public static IEnumerable<string> FeatureKeys { get; } = Enumerable.Empty<string>();

        public static string Name => Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;

        public static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static void ReportError(string message)
        {
            Messenger.NotifyColleagues(AppMessage.ErrorMessage, message);
        }

        public static void ReportError(string message, IEnumerable<string> errors)
        {
            ReportError(string.Join(Environment.NewLine, new[] { message }.Concat(errors)));
        }

        public static void UpdateProgressBar(int value)
        {
            Messenger.NotifyColleagues(AppMessage.ProgressBar, value);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.Instance.WriteHeader(string.Format("{0} {1}", Name, Version));
            Log.Instance.File.Initialize();

            // The report features stay none: no licence granted here names any.
            Licensed = DORVIVIOHost.Instance.Accounting.Init(ConfigurationManager.AppSettings["Serial"] ?? "", Environment.MachineName);

            DORVIVIOHost.Instance.BuiltInTest.TestEnvironmentIntegrity();

            if (DORVIVIOHost.Instance.Diagnostic.IsDevToolMode())
            {
                MainWindow = new Views.MainWindow { DataContext = new DevToolViewModel() };
            }
            else if (DORVIVIOHost.Instance.Diagnostic.LoadEmbeddedSchema())
            {
                MainWindow = new MainWindowAnalysisApp { DataContext = new AnalysisAppViewModel() };
            }
            else
            {
                MessageBox.Show("The embedded schema is corrupt or was changed: it failed its integrity test.", Name, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
                return;
            }

            MainWindow.Show();
        }
    }
}
