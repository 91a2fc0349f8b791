/*
 * Stores the shell's service provider, the text buffer helper and the editor controller given to
 * its constructor; each field is set there once, and no member of the class reassigns it.
 */
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using Microsoft.VisualStudio.Shell;

namespace com.quavanex.alsavel.codegen.Infra
{
  /// <summary>
  /// The code windows of one design document, offered to its extension.
  /// </summary>
  internal class VSDCodeWindowFactory : VSDICodeWindowFactory
  {
    private ServiceProvider _serviceProvider;
    private VSDCodeWindowUtils _codeWindowUtils;
    private VSDEditorController _editorController;

    internal VSDCodeWindowFactory(ServiceProvider iServiceProvider, VSDCodeWindowUtils iCodeWindowUtils, VSDEditorController iEditorController)
    {
      _serviceProvider = iServiceProvider;
      _codeWindowUtils = iCodeWindowUtils;
      _editorController = iEditorController;
    }
  }
}
