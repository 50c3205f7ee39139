using System.Collections.Generic;
using System.Diagnostics;
using NorbeRel;
using SCEnvDTE;
using VisualStudioStandIn;
using Xunit;

public class DteTests
{
    private static readonly Dictionary<string, object> Properties = new Dictionary<string, object> { { "OutputPath", "bin\\Debug\\" } };

    [Fact]
    public unsafe void GetCurrentDteFindsOnlyThisProcessEnvironment()
    {
        int processId = Process.GetCurrentProcess().Id;
        int version = 0;
        SyraVia skin = new SyraVia();
        int other = VisualStudio.Start(8, processId + 1, "App", "/src/App/App.csproj", Properties);
        // Only an entry for the process id plus one exists, so the result equals 0 and version
        // stays 0.
        Assert.Equal(0, skin.GetCurrentDTE(&version));
        Assert.Equal(0, version);
        foreach (int expected in new int[] { 8, 9 })
        {
            int cookie = VisualStudio.Start(expected, processId, "App", "/src/App/App.csproj", Properties);
            object dte = skin.GetCurrentDTE(&version);
            // Revoked at once, so that the next pass finds only the version-9 entry for this
            // process.
            RunningObjectTable.Shared.Revoke(cookie);
            Assert.Equal(expected, version);
            Assert.Equal("/src/App/App.csproj", new SCDTE(dte).GetSolution().GetProjects().Item(1).GetFullName());
        }
        RunningObjectTable.Shared.Revoke(other);
    }

    [Fact]
    public unsafe void WrappersWalkFromDteToActiveConfigurationProperty()
    {
        int version = 0;
        int cookie = VisualStudio.Start(8, Process.GetCurrentProcess().Id, "App", "/src/App/App.csproj", Properties);
        object dte = new SyraVia().GetCurrentDTE(&version);
        RunningObjectTable.Shared.Revoke(cookie);

        SCSolution solution = new SCDTE(dte).GetSolution();
        object[] startup = solution.GetSolutionBuild().GetStartupProjects();
        SCProject project = solution.GetProjects().Item(startup[0]);
        Assert.Equal("/src/App/App.csproj", project.GetFullName());
        SCProperty property = project.GetConfigurationManager().GetActiveConfiguration().GetProperties().Item("OutputPath");
        Assert.Equal("OutputPath", property.GetName());
        Assert.Equal("bin\\Debug\\", property.GetValue());
    }
}
