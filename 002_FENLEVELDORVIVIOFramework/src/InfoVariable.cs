/*
 * Holds a name and a description; both are set in the constructor and cannot be changed from
 * outside.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public class InfoVariable
    {
        public InfoVariable(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
    }
}
