using System;
using System.ComponentModel;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel
{
  /// <summary>
  /// A component shown in the properties window.
  /// </summary>
  public class VSDComponent : Component
  {
    /// <summary>
    /// Answers from the component's site; null without a site.
    /// </summary>
    public new object GetService(Type iServiceType)
    {
      return base.GetService(iServiceType);
    }
  }
}
