using System;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Gives extensions the services of the package, by type.
  /// </summary>
  public interface VSDIEngineServiceProvider
  {
    object GetVSDService(Type iServiceType);
  }
}
