/*
 * An internal class with no fields and only an empty constructor, deriving directly from object.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    class InvalidEmbeddedSchemaException
    {
        public InvalidEmbeddedSchemaException() { }
    }
}
