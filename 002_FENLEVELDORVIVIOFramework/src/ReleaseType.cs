/*
 * Release levels of a schema, stored in ModelIdentityInfo.ReleaseTag.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public enum ReleaseType
    {
        Development = 0,
        Test = 1,
        Production = 2
    }
}
