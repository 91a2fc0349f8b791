// Stand-in for the IDD designer extension AlsaVelIDDDesigner.dll, an outside product that cannot
// be had here. It holds only what the package calls.
using System.Windows.Forms;
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel;

namespace AlsaVelIDDDesigner
{
  /// <summary>
  /// A design file's content, kept as it was given. Its design view is a plain panel with no
  /// properties, toolbox or commands, and it has no generated code views.
  /// </summary>
  internal class IDDDocument : VSDIExtensionDocument, VSDIExtensionDesignController
  {
    private VSDIExtensionFactory _factory;
    private VSDModelObject _content;
    private Panel _designView = new Panel();

    public IDDDocument(VSDIExtensionFactory iFactory, VSDModelObject iContent)
    {
      _factory = iFactory;
      _content = iContent;
    }

    #region VSDIExtensionDocument
    public VSDIExtensionDesignController GetDesignView()
    {
      return this;
    }

    public VSDIExtensionCodeController GetCodeImplementView()
    {
      return null;
    }

    public VSDIExtensionCodeController GetCodeHeaderView()
    {
      return null;
    }

    public void Reload(VSDModelObject iContent, VSDReloadCause iReloadCause)
    {
      _content = iContent;
    }

    public VSDModelObject Save()
    {
      return _content;
    }

    public VSDIExtensionFactory GetFactory()
    {
      return _factory;
    }
    #endregion

    #region VSDIExtensionDesignController
    public VSDIExtensionPropertiesUser GetPropertiesUser()
    {
      return null;
    }

    public VSDIExtensionToolboxUser GetToolboxUser()
    {
      return null;
    }

    public VSDIExtensionCommandUser GetCommandUser()
    {
      return null;
    }

    Control VSDIExtensionDesignController.GetDesignView()
    {
      return _designView;
    }

    public void Activated()
    {
    }

    public void LostFocus()
    {
    }
    #endregion
  }
}
