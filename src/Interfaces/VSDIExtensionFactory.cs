using System.Drawing;
using com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// What an extension exports: it names itself and opens the content of a design file.
  /// </summary>
  public interface VSDIExtensionFactory
  {
    void InitExtension(VSDServiceProvider iServiceProvider);
    Image Icon { get; }
    string ExtensionName { get; }

    /// <summary>
    /// The id written as ExtensionName in the design files of this extension.
    /// </summary>
    string GetXMLNodeId();

    VSDIExtensionDocument OpenInstance(VSDModelObject iContent, VSDIEngineServiceProvider iServiceProvider);
  }
}
