using System;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Reports failures and errors to the user, closing what they affect.
  /// </summary>
  public interface VSDIMessaging
  {
    void ThrowFailure(Exception iException);
    void ThrowError(string iMessage);
  }
}
