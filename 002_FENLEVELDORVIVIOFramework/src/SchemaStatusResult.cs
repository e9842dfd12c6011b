/*
 * Holds a schema state together with its messages, and Messages always starts as an empty list.
 */
using System.Collections.Generic;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class SchemaStatusResult
    {
        public SchemaStatusResult()
        {
            Messages = new List<string>();
        }

        public SchemaState State { get; set; }
        public IList<string> Messages { get; private set; }
    }
}
