// Stand-in for the IDD designer extension AlsaVelIDDDesigner.dll, an outside product that cannot
// be had here. It holds only what the package calls.
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace AlsaVelIDDDesigner
{
  /// <summary>
  /// The designer whose creation wizard asks for a name.
  /// </summary>
  public class IDDWizardDesignerFactory : IDDDesignerFactory, VSDIExtensionFactory2
  {
    public override string ExtensionName
    {
      get { return "IDD Named Designer"; }
    }

    public override string GetXMLNodeId()
    {
      return "IDDNamedDesigner";
    }

    public VSDIExtensionWizard GetWizard(VSDServiceProvider iServiceProvider)
    {
      return new IDDNameWizard();
    }
  }
}
