/*
 * Declares embedded schema loading, a dev-tool mode check, and executable generation.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public interface IDiagnostic
    {
        bool LoadEmbeddedSchema();

        bool IsDevToolMode();

        void GenerateExecutable(string fileName);
    }
}
