namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Licence answer of the code designer add-in.
  /// </summary>
  public enum VSDAddinLicenseStatus
  {
    LicenseOK,
    LicenseNOK
  }
}
