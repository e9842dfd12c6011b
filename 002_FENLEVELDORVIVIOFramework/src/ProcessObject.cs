/*
 * Script model for a data processing step, with a fixed script type, an Order value and its Tag as
 * display text.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public class ProcessObject : ScriptObject
    {
        public ProcessObject()
        {
            ScriptType = ScriptType.DataProcessing;
        }

        public int Order { get; set; }

        public override string ToString()
        {
            return Tag;
        }
    }
}
