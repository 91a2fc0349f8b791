using System;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// An error meant for the user: its message is shown as it is.
  /// </summary>
  public class VSDErrorException : Exception
  {
    public VSDErrorException(string iMessage)
      : base(iMessage)
    {
    }

    /// <summary>
    /// Takes its message from a message catalog.
    /// </summary>
    public VSDErrorException(string iCatalog, string iKey)
      : base(VSDGlobalResourceHandler.GetMessage(iCatalog, iKey))
    {
    }
  }
}
