using System;
using QuavaNex.VisualStudio.CATWSInterop;
using Microsoft.Win32;
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
  /// <summary>
  /// <para lang="en">
  /// NOTE: CATIA plugin is installed via an AFF file.
  /// The code below in VSDNewCustoLicencing class creates an instance of VSDNewCustoLicencing 
  /// and hooks up events sender in the CATWSInterop assembly. 
  /// The event senders have to be set up even if the AFF file is installed with CustoSwitcher.
  /// </para>
  /// </summary>
  internal class VSDNewCustoLicencing
  {
    #region Constructor
    public VSDNewCustoLicencing()
    {
      // The command events are hooked only when this registry key exists under the local machine
      // hive.
      RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuavaNex\\VisualPackage\\1.0");
      if (null != key)
      {
        CatEventManager.Instance().CmdRequested += new EventHandler<CatEventArgs>(OnCATBeforeEvent);
        CatEventManager.Instance().CmdExecuted += new EventHandler<CatAfterEventArgs>(OnCATAfterEvent);
      }
    }
    #endregion Constructor

    private void OnCATBeforeEvent(object sender, CatEventArgs args)
    {
      // Workshop status is changed only once it is past None; a command request marks it Starting.
      if (VSDPackage.CustoSwitcherService.WSEnvStatus != VSDWSEnvironmentStatus.None)
        VSDPackage.CustoSwitcherService.WSEnvStatus = VSDWSEnvironmentStatus.Starting;
    }
    /// <summary>
    /// Also subscribed to CmdExecuted with CatAfterEventArgs; a completed command marks the status
    /// Started.
    /// </summary>
    private void OnCATAfterEvent(object sender, CatEventArgs args)
    {
      if (VSDPackage.CustoSwitcherService.WSEnvStatus != VSDWSEnvironmentStatus.None)
        VSDPackage.CustoSwitcherService.WSEnvStatus = VSDWSEnvironmentStatus.Started;
    }
    internal bool CheckLicense()
    {
      return CatLicenseManager.VerifyLicense();
    }
    internal bool GetAuthorizationLevel()
    {
      return CatLicenseManager.IsInternal();
    }
  }
}
