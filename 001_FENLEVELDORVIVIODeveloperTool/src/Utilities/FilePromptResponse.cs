namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// Class that's used to tell that the user has selected a file to be saved to disk or has cancelled the saving operation.
    /// If the file is to be saved, the path is also provided.
    /// </summary>
    public class FilePromptResponse
    {
        /// <summary>
        /// Path is set only by Save. For DoNotSave and Cancel, it stays null.
        /// </summary>
        public FilePromptResult Result { get; set; }
        public string Path { get; set; }
    
        /// <summary>
        /// A static class instance for the save response, passes in the string file path
        /// </summary>
        /// <param name="path">The file path for file to be saved</param>
        /// <returns></returns>
        public static FilePromptResponse Save(string path)
        {
            // Each call returns a new instance. For example, Save("report.xml") prints as "Save to
            // report.xml".
            return new FilePromptResponse() { Result = FilePromptResult.Save, Path = path };
        }
    
        public override string ToString()
        {
            if (Result == FilePromptResult.Save)
            {
                return $"{Result} to {Path}";
            }
            return $"{Result}";
        }

        /// <summary>
        /// A static class instance for if the user does not select a file or cancels prompt
        /// </summary>
        public static readonly FilePromptResponse DoNotSave = new FilePromptResponse() { Result = FilePromptResult.DoNotSave };
        /// <summary>
        /// A static class instance for if the user cancels the prompt
        /// </summary>
        public static readonly FilePromptResponse Cancel = new FilePromptResponse() { Result = FilePromptResult.Cancel };
    
        /// <summary>
        /// An enum of potential choices the user has to select from 
        /// </summary>
        public enum FilePromptResult
        {
            /// <summary>
            /// Member order fixes the underlying values: Save 0, DoNotSave 1, Cancel 2.
            /// </summary>
            Save,
            DoNotSave,
            Cancel
        }
    }
}
