using System.Runtime.CompilerServices;
using SolteRex;

namespace SolteRex.Tests
{
    /// <summary>
    /// The program folder (SLibX.DirName) is process-wide, and the output tactic templates are read
    /// from it (and the built-in ones written there) once per process: before any test, the folder
    /// points at a fresh temporary one and the templates are read there.
    /// </summary>
    static class TestProgramFolder
    {
        [ModuleInitializer]
        internal static void Init()
        {
            SLibX.DirName = Path.Combine(Path.GetTempPath(), "solterex-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(SLibX.DirName);
            _ = ThisAppOutUserTactics.BlockOutput2Coll;
        }
    }
}
