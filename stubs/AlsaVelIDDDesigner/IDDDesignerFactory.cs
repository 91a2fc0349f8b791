// Stand-in for the IDD designer extension AlsaVelIDDDesigner.dll, an outside product that cannot
// be had here. It holds only what the package calls.
using System.Drawing;
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel;

namespace AlsaVelIDDDesigner
{
  /// <summary>
  /// The plain designer: no creation wizard.
  /// </summary>
  public class IDDDesignerFactory : VSDIExtensionFactory
  {
    private Image _icon = new Bitmap(64, 64);
    private VSDServiceProvider _serviceProvider;

    public void InitExtension(VSDServiceProvider iServiceProvider)
    {
      _serviceProvider = iServiceProvider;
    }

    public Image Icon
    {
      get { return _icon; }
    }

    public virtual string ExtensionName
    {
      get { return "IDD Designer"; }
    }

    public virtual string GetXMLNodeId()
    {
      return "IDDDesigner";
    }

    public VSDIExtensionDocument OpenInstance(VSDModelObject iContent, VSDIEngineServiceProvider iServiceProvider)
    {
      return new IDDDocument(this, iContent);
    }
  }
}
