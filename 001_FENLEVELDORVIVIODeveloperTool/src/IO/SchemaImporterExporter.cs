/*
 * Saves and loads the schema through MainModel and turns file errors into feedback for the user.
 * Writing reports failures through App.ReportError and returns the model's error string, or null
 * when an exception was caught. Reading instead logs the problem and broadcasts an ImportFileError
 * message, and it returns only the errors the model produced.
 */
using System;
using System.IO;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    internal class SchemaImporterExporter : IImporterExporter
    {
        public string WriteToFile(string path)
        {
            string error = null;
            try
            {
                error = MainModel.Instance.WriteModelDataFile(path);
            }
            catch (IOException e)
            {
                Log.Instance.WriteError($"Error writing to \"{path}\". {e.Message}.");
                App.ReportError($"Unable to save the Schema. {e.Message}.");
            }
            catch (UnauthorizedAccessException)
            {
                Log.Instance.WriteError($"Error writing to \"{path}\". Unauthorized.");
                App.ReportError("Unable to save the Schema. The file may be write protected, or your account does not have permission to access the file.");
            }

            return error;
        }

        public string WriteToString()
        {
            return MainModel.Instance.WriteModelDataToString();
        }

        public string ReadFromFile(string path)
        {
            string errors = null;
            string message = "";
            try
            {
                // If ReadModelDataFile throws, errors keeps whatever the call assigned before
                // throwing, which is null if nothing was assigned.
                MainModel.Instance.ReadModelDataFile(path, out errors);
            }
            catch (InvalidOperationException)
            {
                message = "Not a valid Schema file.";
            }
            catch (FileNotFoundException)
            {
                // This must stay above the IOException handler, because FileNotFoundException
                // derives from IOException.
                message = "File not found.";
            }
            catch (IOException ioex)
            {
                message = ioex.Message;
            }
            catch (UnauthorizedAccessException)
            {
                message = "Unable to open file. The file may be write protected, or your account does not have permission to access the file.";
            }
            catch (BuiltInTestException cex)
            {
                message = cex.Message;
            }

            // An empty message means no exception was caught.
            if (!string.IsNullOrEmpty(message))
            {
                Log.Instance.WriteError($"Error opening \"{path}\". {message}");
                App.Messenger.NotifyColleagues("ImportFileError", message);
            }

            return errors;
        }
    }
}
