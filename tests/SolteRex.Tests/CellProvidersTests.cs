using System;
using System.IO;
using SolteRex;
using Xunit;

namespace SolteRex.Tests
{
    /// <summary>
    /// The operators list as the operators window keeps it: a new operator is saved before it joins
    /// ProvidersColl, a deleted one leaves the list and the file.
    /// </summary>
    public class CellProvidersTests
    {
        [Fact]
        public void SaveAddsTheNewOperatorsLineAndDeleteTakesItAway()
        {
            // The user's data folder (ApplicationData) follows XDG_CONFIG_HOME here; put back at the end.
            string xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "solterex-tests-" + Guid.NewGuid()));
            try
            {
                string file = Path.Combine(LibFs.DirAppData, ThisAppCellProviders.FileNameProvidersTxt);

                var mts = new CellProvider(ThisAppCellProviders.GetNextId(), "МТС", "provider.mts.ico", "*100#", "mts", "mts", "internet.mts.ru", "*111*0887#");
                Assert.True(ThisAppCellProviders.ProviderConfigSave(mts));
                ThisAppCellProviders.ProvidersColl.Add(mts);
                var own = new CellProvider(ThisAppCellProviders.GetNextId(), "Свой", "provider.others.ico", "", "", "", "", "");
                Assert.Equal(mts.Id + 1, own.Id);
                Assert.True(ThisAppCellProviders.ProviderConfigSave(own));

                // Header, МТС, then the operator not yet in the list.
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("МТС,", lines[1]);
                Assert.StartsWith("Свой,", lines[2]);

                Assert.True(ThisAppCellProviders.ProviderConfigDelete(mts));
                Assert.Empty(ThisAppCellProviders.ProvidersColl);
                Assert.Single(File.ReadAllLines(file));
            }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg); }
        }
    }
}
