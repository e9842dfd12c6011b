 /*
  * Pairs a deferred string-producing delegate with a description; the delegate can be swapped
  * later, but the description is fixed at construction.
  */
 using System;
using System.Windows.Forms;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class InfoVariableResolver
    {
        public InfoVariableResolver(Func<string> resolver, string description)
        {
            Resolver = resolver;
            Description = description;
        }

        public Func<string> Resolver { get; set; }
        public string Description { get; private set;  }
    }
}
