using System.Resources;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Reads the message catalogs that ship as resources of this assembly, one per catalog.
  /// </summary>
  public static class VSDGlobalResourceHandler
  {
    /// <summary>
    /// The text of a key in a catalog, or null when the catalog has no such key.
    /// </summary>
    public static string GetMessage(string iCatalog, string iKey)
    {
      ResourceManager vManager = new ResourceManager(typeof(VSDGlobalResourceHandler).Namespace + ".Resources." + iCatalog, typeof(VSDGlobalResourceHandler).Assembly);
      return vManager.GetString(iKey);
    }
  }
}
