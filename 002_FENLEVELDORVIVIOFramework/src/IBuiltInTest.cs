/*
 * Declares self-test checks that return pass or fail, plus a schema status query.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public interface IBuiltInTest
    {
        bool RunPrerequisiteTests();

        bool TestEnvironmentIntegrity();

        bool CheckSchemaConsistency();

        SchemaStatusResult GetSchemaStatus();
    }
}
