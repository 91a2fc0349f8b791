/*
 * Checks how VSDDocumentInfoProvider names the workspace, splits a document path of workspace,
 * framework, module, src folder and file into its parts, and builds the Concatenation list; each
 * test gets its own temporary workspace folder.
 */
using System;
using System.IO;
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using Xunit;

namespace com.quavanex.alsavel.codegen.Infra.Tests
{
  public class VSDDocumentInfoProviderTests : IDisposable
  {
    /// <summary>
    /// A GUID in the name keeps runs from sharing a folder.
    /// </summary>
    private string _workspace = Path.Combine(Path.GetTempPath(), "vsdws" + Guid.NewGuid().ToString("N"));

    public VSDDocumentInfoProviderTests()
    {
      Directory.CreateDirectory(_workspace);
    }

    public void Dispose()
    {
      // Recursive, since a test writes a file into the folder.
      Directory.Delete(_workspace, true);
    }

    [Fact]
    public void WorkspaceWithRuntimePathGivesItsNameAndThatPathAsConcatenation()
    {
      VSDDocumentInfoProvider vProvider = new VSDDocumentInfoProvider(@"C:\ws\MyWs", @"C:\runtime\bin");

      Assert.Equal("MyWs", vProvider.WorkspaceName);
      Assert.Equal(new[] { @"C:\runtime\bin" }, vProvider.Concatenation);
    }

    [Fact]
    public void DocumentNameGivesItsPlaceInTheWorkspaceAndTheSiblingWorkspaces()
    {
      // The provider built with a runtime path has no OS extension, so the file is Install_config_.
      File.WriteAllLines(Path.Combine(_workspace, "Install_config_"), new[] { "first line", "sibA;sibB" });
      VSDDocumentInfoProvider vProvider = new VSDDocumentInfoProvider(_workspace, @"C:\runtime\bin");

      // Traced: _workspace, then fw as framework, mod as module, src, and a.DSGen, whose title
      // drops the extension.
      vProvider.SetDocumentName(_workspace + @"\fw\mod\src\a.DSGen");

      Assert.Equal(_workspace, vProvider.WorkspacePath);
      Assert.Equal("fw", vProvider.FrameworkName);
      Assert.Equal("mod", vProvider.ModuleName);
      Assert.Equal("a", vProvider.FileTitle);
      // The workspace comes first, then each name of the file's second line split at ';', every
      // entry ending in a backslash.
      Assert.Equal(new[] { _workspace + @"\", @"sibA\", @"sibB\" }, vProvider.Concatenation);
    }

    [Fact]
    public void PathOfFewerThanFiveSegmentsIsRefused()
    {
      VSDDocumentInfoProvider vProvider = new VSDDocumentInfoProvider(@"C:\ws\MyWs", @"C:\runtime\bin");

      // Four segments, one short of the five the provider requires.
      VSDErrorException vError = Assert.Throws<VSDErrorException>(() => vProvider.SetDocumentName(@"fw\mod\src\a.DSGen"));
      Assert.Equal(VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "InvalidFilePath"), vError.Message);
    }
  }
}
