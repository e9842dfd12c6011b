/*
 * Pairs a script tag with a file path and a flag that records whether the file's identification
 * was validated.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public class ScriptSource
    {
        public string Tag
        {
            get;
            set;
        }

        public string File
        {
            get;
            set;
        }

        public bool FileIdentificationValidated
        {
            get;
            set;
        }
    }
}
