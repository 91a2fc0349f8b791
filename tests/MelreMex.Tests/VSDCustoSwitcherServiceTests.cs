/*
 * Checks the refusals of the licence and simulation entry points: a switcher over a package no
 * shell has sited throws the custo-not-found message for each request, and the pack version
 * simulator throws the not-authorized one.
 */
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using Xunit;

namespace com.quavanex.alsavel.codegen.Infra.Tests
{
  public class VSDCustoSwitcherServiceTests
  {
    /// <summary>
    /// Expected messages are looked up from the resources rather than written out, so the test does
    /// not depend on their wording.
    /// </summary>
    private static string Message(string iKey)
    {
      return VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", iKey);
    }

    [Fact]
    public void WithoutCustoEveryRequestIsRefused()
    {
      // No shell has sited the package: no DTE, so no custo is installed.
      VSDCustoSwitcherService vSwitcher = new VSDCustoSwitcherService(new VSDPackage());

      Assert.Equal(Message("LicenseCustoNotFound"), Assert.Throws<VSDErrorException>(() => vSwitcher.CheckLicenseSwitcher()).Message);
      Assert.Equal(Message("LicenseCustoNotFound"), Assert.Throws<VSDErrorException>(() => vSwitcher.GetAuthorizationLevelSwitcher()).Message);
      Assert.Equal(Message("LicenseCustoNotFound"), Assert.Throws<VSDErrorException>(() => vSwitcher.SimulateSwitcher(@"C:\ws\fw\mod\src\a.DSGen", null)).Message);
    }

    [Fact]
    public void PackVersionSimulationIsRefusedWithoutLicence()
    {
      VSDErrorException vError = Assert.Throws<VSDErrorException>(() => VSDPackVersionSimulator.GetInstance().Simulate(null, @"C:\ws\fw\mod\src\a.DSGen", null));

      Assert.Equal(Message("LicenseNotAuthorized"), vError.Message);
    }
  }
}
