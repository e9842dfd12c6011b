/*
 * Holds a display name and an optional existing path, both fixed by the constructor; PathIsKnown
 * reports whether a path was supplied.
 */
namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    public class FilePromptRequest
    {
        public FilePromptRequest(string displayName, string existingPath)
        {
            DisplayName = displayName;
            ExistingPath = existingPath;
        }

        public string DisplayName
        {
            get; private set;
        }

        public string ExistingPath
        {
            get; private set;
        }

        /// <summary>
        /// Null and empty string both count as unknown.
        /// </summary>
        public bool PathIsKnown
        {
            get {  return !string.IsNullOrEmpty(ExistingPath); }
        }

        /// <summary>
        /// String conversion shows the display name, not the path.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
