using System;
using System.Collections.Generic;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Type-keyed table of services that the package hands to extensions.
  /// </summary>
  public class VSDServiceProvider : IServiceProvider
  {
    private Dictionary<Type, object> _services = new Dictionary<Type, object>();

    /// <summary>
    /// A service added again under the same type replaces the earlier one.
    /// </summary>
    public void AddService(Type iServiceType, object iService)
    {
      _services[iServiceType] = iService;
    }

    /// <summary>
    /// Null for a type that no service was added under.
    /// </summary>
    public object GetService(Type iServiceType)
    {
      object vService;
      _services.TryGetValue(iServiceType, out vService);
      return vService;
    }
  }
}
