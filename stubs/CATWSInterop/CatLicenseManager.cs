// Stand-in for the licence server's interop library QuavaNex.VisualStudio.CATWSInterop, which
// cannot be had here. A licence server stand-in always refuses.
namespace QuavaNex.VisualStudio.CATWSInterop
{
  /// <summary>
  /// Licence questions to the licence server.
  /// </summary>
  public static class CatLicenseManager
  {
    /// <summary>
    /// Always false: no licence is granted without the real server.
    /// </summary>
    public static bool VerifyLicense()
    {
      return false;
    }

    /// <summary>
    /// Always false: no internal user.
    /// </summary>
    public static bool IsInternal()
    {
      return false;
    }
  }
}
